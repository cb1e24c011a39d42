/*
 * Shows a rectangular window onto another drawable, scrolled by Offset, and acts as a drawable
 * itself. Position and size are stored here independently of the target, and Offset is clamped so
 * the window stays within the target's right and bottom edges. The clip mask is the target's mask
 * moved to the target's position, shifted back by Offset and cut to the window, cached until the
 * size, offset, target mask or target bounds change. Target events are translated into window
 * coordinates and raised again; after Dispose the object stops raising invalidations and Draw
 * throws.
 */
namespace Quanonor.PocketPC.Drawing.GraphicsUI {
	using System;
	using System.Drawing;

	public class ViewportDrawable : IDrawable, IDisposable {
		#region Member Variables
		private Color _backColor;
		/// <summary>
		/// Every assignment invalidates, even when the color is unchanged.
		/// </summary>
		public virtual Color BackColor { 
			get { return _backColor; } 
			set {
				_backColor = value;
				Invalidate();
			}
		}

		//IDrawable bounds
		public Rectangle Bounds {
			get { return new Rectangle(Left, Top, Width, Height); }
			set {
				// Location and size changes are detected separately because only a size change
				// affects the mask, which lives in local coordinates.
				bool locChanged = (Left != value.Left || Top != value.Top);
				bool sizeChanged = (Width != value.Width || Height != value.Height);
				if (locChanged || sizeChanged) {
					BoundsChangedEventArgs oldBoundsArg = new BoundsChangedEventArgs(Bounds);
					// Invalidating before and after the update reports both the old and the new
					// extent, each as a local rectangle from (0, 0).
					Invalidate();
					_left = value.Left;
					_top = value.Top;
					_width = value.Width;
					_height = value.Height;
					if (sizeChanged)
						InvalidateMask();
					Invalidate();
					OnBoundsChanged(oldBoundsArg);
				}
			}
		}

		public Point Location {
			get { return new Point(Left, Top); }
			set {
				if (_left != value.X || _top != value.Y) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					Invalidate();
					_left = value.X;
					_top = value.Y;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		public Point Offset {
			get { return _offset; }
			set {
				// Each axis is clamped to the range from 0 to the target's edge minus the window
				// size: with target Right 200 and Width 50, X 180 becomes 150 and -5 becomes 0; a
				// target narrower than the window pins that axis at 0. It reads Target, so a
				// target must be set.
				Point newOffset = new Point(Math.Max(0, Math.Min(value.X, Target.Bounds.Right - Width)), Math.Max(0, Math.Min(value.Y, Target.Bounds.Bottom - Height)));
				if (Offset != newOffset) {
					_offset = newOffset;
					// Scrolling changes which part of the target's mask falls inside the window,
					// so the mask is rebuilt.
					InvalidateMask();
					Invalidate();
				}
			}
		}

		//IDrawable mask
		public Region Mask {
			get {
				if (InvalidMask)
					ResetMask();
				return _mask;
			}
		}

		public Size Size {
			get { return new Size(Width, Height); }
			set {
				if (Size != value) {
					BoundsChangedEventArgs oldBoundsArg = new BoundsChangedEventArgs(Bounds);
					Invalidate();
					_width = value.Width;
					_height = value.Height;
					InvalidateMask();
					Invalidate();
					OnBoundsChanged(oldBoundsArg);
				}
			}
		}

		//non-IDrawable functions
		private int _left;
		public int Left {
			get { return _left; }
			set {
				if (_left != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					Invalidate();
					_left = value;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		private int _top;
		public int Top {
			get { return _top; }
			set {
				if (_top != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					Invalidate();
					_top = value;
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}

		/// <summary>
		/// Set by Dispose; it guards Draw, mask setup, invalidation and the target event handlers.
		/// </summary>
		bool _isDisposed;
		public bool IsDisposed {
			get { return _isDisposed; }
		}

		bool _isVisible;
		public bool IsVisible {
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		private int _width;
		public int Width {
			get { return _width; }
			set {
				if (_width != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					Invalidate();
					_width = value;
					InvalidateMask();
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}
		private int _height;
		public int Height {
			get { return _height; }
			set {
				if (_height != value) {
					BoundsChangedEventArgs oldBoundsArgs = new BoundsChangedEventArgs(Bounds);
					Invalidate();
					_height = value;
					InvalidateMask();
					Invalidate();
					OnBoundsChanged(oldBoundsArgs);
				}
			}
		}
		Point _offset;
		IDrawable _target;
		public IDrawable Target {
			get { return _target; }
			set { 
				if (_target != value) {
					// Invalidated before and after the swap so listeners repaint for both the old
					// and the new target.
					Invalidate();
					if (_target != null) {
						_target.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
						_target.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
						_target.MaskChanged -= new EventHandler(ProcessMaskChanged);
					}
					_target = value;
					if (_target != null) {
						_target.BoundsChanged += new BoundsChangedEventHandler(ProcessBoundsChanged);
						_target.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);
						_target.MaskChanged += new EventHandler(ProcessMaskChanged);
					}
					Invalidate();
				}
			}
		}
		#endregion

		/// <summary>
		/// Starts empty at the origin, visible and transparent, with no target; Target must be
		/// assigned before Offset or Mask is read or a visible viewport is drawn, since those read
		/// it.
		/// </summary>
		public ViewportDrawable() {
			_backColor = Color.Transparent;
			_isDisposed = false;
			_isVisible = true;
			_left = _top = _width = _height = 0;
			_offset = Point.Empty;
			_mask = null;
		}
		~ViewportDrawable() { Dispose(false); }

		public void Dispose() { Dispose(true); }
		/// <summary>
		/// Unsubscribes from the target only when called from Dispose(), not from the finalizer,
		/// where other objects may already have been finalized; the handlers also return early once
		/// IsDisposed is set.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			//clean up
			if (disposing && _target != null) {
				_target.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
				_target.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
				_target.MaskChanged -= new EventHandler(ProcessMaskChanged);
			}
			DestroyMask();
			
			//mark us as disposed
			_isDisposed = true;

			GC.SuppressFinalize(this);
		}
		protected virtual void CheckDispose() {
			if (_isDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		#region implementation of IDrawable mask
		Region _mask;

		private void SetupMask() {
			// Throws once disposed, so the mask cannot be recreated on a disposed object.
			CheckDispose();
			DestroyMask();
			_mask = new Region();
		}

		private void DestroyMask() {
			if (_mask != null) {
				_mask.Dispose();
				_mask = null;
			}
		}

		/// <summary>
		/// Rebuilds the cache from the target mask, moved to the target's position, shifted back by
		/// Offset and cut to (0, 0, Width, Height): with target Left 10 and Offset.X 30, a target
		/// mask point at x 40 lands at local x 20.
		/// </summary>
		protected virtual void ResetMask() {
			if (_mask == null)
				SetupMask();
			_mask.MakeEmpty();
			_mask.Union(Target.Mask);
			_mask.Translate(Target.Left, Target.Top);
			_mask.Translate(-Offset.X, -Offset.Y);
			_mask.Intersect(new Rectangle(0, 0, Width, Height));
		}

		/// <summary>
		/// Drops the cache and raises MaskChanged; the rebuild waits for the next read of Mask.
		/// </summary>
		protected virtual void InvalidateMask() {
			DestroyMask();
			OnMaskChanged(EventArgs.Empty);
		}

		protected virtual bool InvalidMask {
			get { return (_mask == null); } 
		}
		#endregion

		#region  implementation of IDrawable
		public event BoundsChangedEventHandler BoundsChanged;
		public event InvalidatedEventHandler Invalidated;
		public event EventHandler MaskChanged;

		protected virtual void OnBoundsChanged(BoundsChangedEventArgs args) {
			if (BoundsChanged != null)
				BoundsChanged(this, args);
		}

		protected virtual void OnInvalidated(InvalidatedEventArgs args) {
			if (Invalidated != null)
				Invalidated(this, args);
		}

		protected virtual void OnMaskChanged(EventArgs e) {
			if (MaskChanged != null)
				MaskChanged(this, e);
		}

		public void Draw(Graphics g, Point offset) {
			CheckDispose();
			if (IsVisible) {
				using(Region oldClip = g.Clip) {
					// branch on backColor
					// this would be more efficient (better clipping) if we intersected with the newer target
					// clip
					if (BackColor != Color.Transparent)
						using(Region viewportRegion = new Region(Bounds)) {
						viewportRegion.Translate(offset.X, offset.Y);
						viewportRegion.Intersect(oldClip);
						if (!viewportRegion.IsEmpty(g)) {
							g.Clip = viewportRegion;
							g.Clear(BackColor);
						}
					}
					//draw our view of the target
					using(Region tempRegion = Mask.Clone()) {
						// The mask is local, so it is moved by the viewport's position and by the
						// caller's offset before being intersected with the caller's clip.
						tempRegion.Translate(Left, Top);
						tempRegion.Translate(offset.X, offset.Y);
						tempRegion.Intersect(oldClip);
						if (!tempRegion.IsEmpty(g)) {
							g.Clip = tempRegion;
							// The target's origin is placed so its point at Offset lands on the
							// viewport's top-left: with Left 5, Offset.X 30 and caller offset 0,
							// the target draws at x -25.
							if (Target.IsVisible)
								Target.Draw(g, new Point(offset.X + Left - Offset.X, offset.Y + Top - Offset.Y));
						}
					}
					// The caller's clip is restored whether or not anything was drawn.
					g.Clip = oldClip;
				}
			}
		}

		public void Invalidate() {
			// The rectangle is local, starting at (0, 0) rather than at Left and Top.
			Invalidate(new Rectangle(0, 0, Width, Height));
		}

		public void Invalidate(Rectangle rect) {
			// After disposal no Invalidated events are raised.
			if (!IsDisposed)
				OnInvalidated(new InvalidatedEventArgs(rect));
		}
		#endregion

		private void ProcessBoundsChanged(object sender, BoundsChangedEventArgs e) {
			if (IsDisposed)
				return;
			//re-apply the offset to ensure that it is within range
			Offset = Offset;
			//reset our mask
			InvalidateMask();
			//invalidate the rect the target just came from, in our coordinates
			Rectangle rect = e.OldBounds;
			//normalize our rect
			rect.Offset( -Offset.X, -Offset.Y);
			// Trimming to the window keeps only the visible part; a rectangle fully outside the
			// window becomes empty.
			rect.Intersect(new Rectangle(0, 0, Width, Height));
			Invalidate(rect);
			//invalidate the rect the target is currently at, in our coordinates
			rect = Target.Bounds;
			//normalize our rect
			rect.Offset(-Offset.X, -Offset.Y);
			rect.Intersect(new Rectangle(0, 0, Width, Height));
			Invalidate(rect);
		}
		private void ProcessInvalidated(object sender, InvalidatedEventArgs e) {
			if (IsDisposed)
				return;
			//offset and normalize the rect so it is relative to us
			Rectangle rect = e.Rectangle;
			// The target's rectangle is in its own coordinates, so it is moved to the target's
			// position, shifted back by Offset and trimmed to the window: with target Left 10 and
			// Offset.X 30, a rectangle at x 40 becomes x 20.
			rect.Offset(Target.Left, Target.Top);
			rect.Offset(-Offset.X, -Offset.Y);
			rect.Intersect(new Rectangle(0, 0, Width, Height));
			Invalidate(rect);
		}
		private void ProcessMaskChanged(object sender, EventArgs e) {
			if (IsDisposed)
				return;
			// The mask is only dropped here; it is rebuilt lazily on the next Mask read.
			InvalidateMask();
		}
	}
}
