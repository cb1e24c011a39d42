/*
 * Draws another drawable as a grid of copies, RepeatX across and RepeatY down, and presents the
 * whole grid as one drawable. Its size is derived from the target rather than stored: each tile is
 * as wide as the target's right edge and as tall as its bottom edge, so the target's own Left and
 * Top become spacing inside every tile. The combined clip mask is built lazily from the target's
 * mask, one translated copy per tile, and cached until a repeat count, the target or the target's
 * mask changes. Events from the target are raised again as this object's own bounds, invalidation
 * and mask events, scaled to the grid.
 */
namespace Quanonor.PocketPC.Drawing.GraphicsUI {
	using System;
	using System.Drawing;

	public class RepeaterDrawable : IDrawable, IDisposable {
		private Color _backColor = Color.Transparent;
		private bool _cleanedUp = false;
		private bool _isVisible = true;
		private int _left = 0;
		private int _top = 0;
		/// <summary>
		/// Cached union of all tile masks in local coordinates; null marks it stale, and the Mask
		/// getter rebuilds it on the next read.
		/// </summary>
		private Region _mask = null;
		private int _repeatX = 1;
		private int _repeatY = 1;
		private IDrawable _target = null;

		#region implementation of IDrawable
		public event BoundsChangedEventHandler BoundsChanged;
		public event InvalidatedEventHandler Invalidated;
		public event EventHandler MaskChanged;

		public Color BackColor { 
			get { return _backColor; } 
			set {
				if (BackColor != value) {
					_backColor = value;
					Invalidate();
				}
			}
		}

		public bool IsVisible { 
			get { return _isVisible; }
			set {
				if (IsVisible != value) {
					_isVisible = value;
					Invalidate();
				}
			}
		}

		public int Left { 
			get { return _left; }
			set {
				if (Left != value) {
					// Old bounds are captured before the field changes so BoundsChanged handlers
					// get the previous rectangle; moving leaves the mask alone because it is kept
					// in local coordinates.
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					_left = value;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		public int Top { 
			get { return _top; }
			set {
				if (Top != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					_top = value;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		public int Width {
			// Tile width is the target's right edge, not its width: a target at Left 5 with width
			// 20 has Right 25, so RepeatX 3 yields 75. With no target the size is zero.
			get { if (Target == null) return 0; return Target.Bounds.Right * RepeatX; }
			set {
				if (Width != value) {
					// Only a real change throws; assigning the current width is a no-op.
					throw new NotSupportedException();
				}
			}
		}

		public int Height { 
			get { if (Target == null) return 0; return Target.Bounds.Bottom * RepeatY; }
			set {
				if (Height != value) {
					throw new NotSupportedException();
				}
			}
		}

		public Point Location {
			get { return new Point(Left, Top); }
			set {
				if (Location != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					this._left = value.X;
					this._top = value.Y;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		public Size Size {
			get { return new Size(Width, Height); }
			set {
				if (Size != value) {
					throw new NotSupportedException();
				}
			}
		}

		public Rectangle Bounds {
			get { return new Rectangle(Left, Top, Width, Height); }
			set {
				if (Bounds != value) {
					// Only moves are accepted; a rectangle whose size differs from the derived
					// size is rejected before any state changes.
					if (Size != value.Size)
						throw new NotSupportedException();
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					this._left = value.X;
					this._top = value.Y;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		public Region Mask {
			get { 
				if (InvalidMask)
					ResetMask();
				return _mask;
			}
		}

		public virtual IDrawable Target {
			get { return _target; }
			set {
				if (_target != value) {
					// Old bounds are taken before the swap because Width and Height depend on the
					// target. BoundsChanged is raised for a null target too, whose size is zero.
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					if (_target != null) {
						Target.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
						Target.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
						Target.MaskChanged -= new EventHandler(ProcessMaskChanged);
						// This Invalidate reports the area at the old target's size; the one after
						// the swap reports the new target's size.
						Invalidate();
					}
					_target = value;
					// The cached mask is dropped for any swap, including to or from null, and
					// MaskChanged is raised.
					InvalidateMask();
					if (_target != null) {
						Target.BoundsChanged += new BoundsChangedEventHandler(ProcessBoundsChanged);
						Target.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);
						Target.MaskChanged += new EventHandler(ProcessMaskChanged);
						Invalidate();
					}
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}
		#endregion

		#region nonstandard IDrawable functions
		public int RepeatX { 
			get { return _repeatX; }
			set {
				// Counts below one are rejected, so the grid has at least one tile.
				if (value < 1) throw new ArgumentException("value must be >= 1");
				if (_repeatX != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					_repeatX = value;
					// A new count changes the tile layout, so the combined mask must be rebuilt.
					InvalidateMask();
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		public int RepeatY { 
			get { return _repeatY; }
			set {
				if (value < 1) throw new ArgumentException("value must be >= 1");
				if (_repeatY != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					_repeatY = value;
					InvalidateMask();
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}
		#endregion

		public RepeaterDrawable() {
		}

		~RepeaterDrawable() { Dispose(false); }
		public void Dispose() { Dispose(true); }
		/// <summary>
		/// Marks the object cleaned up and releases the cached mask; the target subscriptions stay
		/// attached, and each handler returns early once CleanedUp is set.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			//clean up
			_cleanedUp = true;
			DestroyMask();

			GC.SuppressFinalize(this);
		}

		#region implementation of IDrawable mask
		protected bool InvalidMask {
			get { return (_mask == null); }
		}
		private void SetupMask() {
			if (_mask == null)
				_mask = new Region();
		}
		private void DestroyMask() {
			if (_mask != null) {
				_mask.Dispose();
				_mask = null;
			}
		}
		/// <summary>
		/// Rebuilds the cache as the union of one copy of the target mask per tile, each shifted by
		/// the target's position plus the tile stride: with Target.Left 5, Right 25 and p 1, the
		/// copy moves 30 to the right. A null target leaves an empty region rather than null.
		/// </summary>
		private void ResetMask() {
			if (InvalidMask)
				SetupMask();
			_mask.MakeEmpty();
			if (Target != null) {
				for (int n = 0; n < RepeatY; n++) {
					for (int p = 0; p < RepeatX; p++) {
						// Each clone is disposed right after the union, so one temporary region
						// exists at a time.
						using(Region tempMask = Target.Mask.Clone()) {
							tempMask.Translate(Target.Left + p * Target.Bounds.Right,
								Target.Top + n * Target.Bounds.Bottom);
							_mask.Union(tempMask);
						}
					}
				}
			}
		}
		/// <summary>
		/// Drops the cache and notifies listeners; the new mask is computed only when Mask is next
		/// read.
		/// </summary>
		protected virtual void InvalidateMask() {
			DestroyMask();
			OnMaskChanged(EventArgs.Empty);
		}
		#endregion

		#region  implementation of IDrawable
		public void Draw(Graphics g, Point offset) {
			if (IsVisible && Target != null) {
				// The caller's clip is saved and put back at the end, since the background fill
				// and every tile draw replace g.Clip.
				using(Region oldClip = g.Clip) {
					// branch on backColor
					// this would be more efficient (better clipping) if we intersected with the newer target
					// clip
					if (BackColor != Color.Transparent)
						using(Region repeaterRegion = new Region(Bounds)) {
						// Bounds already include Left and Top, so only the draw offset is added
						// before limiting the fill to the caller's clip.
						repeaterRegion.Translate(offset.X, offset.Y);
						repeaterRegion.Intersect(oldClip);
						if (!repeaterRegion.IsEmpty(g)) {
							g.Clip = repeaterRegion;
							g.Clear(BackColor);
						}
					}
					using(Region tempMask = Mask.Clone()) {
						// The mask is in local coordinates, so it is moved by this object's
						// position and then by the caller's offset.
						tempMask.Translate(Left, Top);
						tempMask.Translate(offset.X, offset.Y);
						tempMask.Intersect(oldClip);
						if (!tempMask.IsEmpty(g)) {
							for (int n = 0; n < RepeatY; n++) {
								for (int p = 0; p < RepeatX; p++) {
									// The clip is reassigned before each tile, so every tile
									// starts from the combined mask whatever the previous
									// Target.Draw left in g.Clip.
									g.Clip = tempMask;
									Point newPoint = Location;
									// Tile (p, n) is drawn at Location plus p times the target's
									// right edge across and n times its bottom edge down.
									newPoint.Offset(p * Target.Bounds.Right, n * Target.Bounds.Bottom);
									newPoint.Offset(offset.X, offset.Y);
									Target.Draw(g, newPoint);
								}
							}
						}
					}
					g.Clip = oldClip;
				}
			}
		}

		public void Invalidate() {
			// The rectangle is local, starting at (0, 0) rather than at Left and Top.
			Invalidate(new Rectangle(0, 0, Width, Height));
		}

		public void Invalidate(Rectangle rect) {
			OnInvalidated(new InvalidatedEventArgs(rect));
		}
		#endregion

		#region nonstandard implementation of IDrawable
		protected virtual void OnBoundsChanged(BoundsChangedEventArgs e) {
			if (BoundsChanged != null)
				BoundsChanged(this, e);
		}
		protected virtual void OnInvalidated(InvalidatedEventArgs e) {
			if (Invalidated != null)
				Invalidated(this, e);
		}
		protected virtual void OnMaskChanged(EventArgs e) {
			if (MaskChanged != null)
				MaskChanged(this, e);
		}
		#endregion

		#region event handlers
		private void ProcessBoundsChanged(object sender, BoundsChangedEventArgs e) {
			if (CleanedUp)
				return;
			// Rebuilds this object's previous bounds from the target's old edges: an old target
			// Right of 25 with RepeatX 3 gives an old width of 75. The current position is used,
			// since target changes do not move the repeater.
			OnBoundsChanged(new BoundsChangedEventArgs(new Rectangle(this.Left, this.Top, e.OldBounds.Right * RepeatX, e.OldBounds.Bottom * RepeatY)));
		}
		private void ProcessInvalidated(object sender, InvalidatedEventArgs e) {
			if (CleanedUp)
				return;
			// The whole area is invalidated first, then the target's rectangle is repeated once
			// per tile, shifted by the target's position and the tile stride into local
			// coordinates.
			Invalidate();
			for (int n = 0; n < RepeatY; n++) {
				for (int p = 0; p < RepeatX; p++) {
					Rectangle rect = e.Rectangle;
					rect.Offset(Target.Left + p * Target.Bounds.Right, Target.Top + n * Target.Bounds.Bottom);
					Invalidate(rect);
				}
			}
		}
		private void ProcessMaskChanged(object sender, EventArgs e) {
			if (CleanedUp)
				return;
			InvalidateMask();
		}
		#endregion

		protected bool CleanedUp { get { return _cleanedUp; } }
	}
}
