/*
 * Groups drawable children into one drawable that is positioned and painted as a single item, with
 * an area stretching from its own origin to the farthest right and bottom edge of any child. Every
 * insert, remove, set or clear recomputes the child extent, drops the cached mask and subscribes
 * or unsubscribes the collection's handlers on the child. Those handlers turn a child's bounds,
 * invalidation and mask events into invalidations of this collection, offset into its own
 * coordinates. The mask is rebuilt lazily on the next read of Mask, and Draw uses it to clip every
 * child.
 */
using System;
using System.Collections;
using System.Drawing;


namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
	public class DrawableCollection2 : CollectionBase, IDisposable, IDrawable
	{
		#region Data Members

			private Color					_backColor;
			/// <summary>
			/// Union of the children's bounds in local coordinates, with left and top clamped to no
			/// less than zero; Width and Height are its Right and Bottom, so the size always runs
			/// from the local origin.
			/// </summary>
			private Rectangle				_childBounds;
			private bool					_isDisposed;
			private bool					_isVisible;
			/// <summary>
			/// Position of the collection in its parent's coordinates; only these change through
			/// Bounds, Location, Left and Top, never the size.
			/// </summary>
			private int						_left;
			private int						_top;
			/// <summary>
			/// Cached union of the children's masks; null means stale, and the Mask getter rebuilds
			/// it before returning it.
			/// </summary>
			private Region					_mask;

		#endregion

		#region Constructors and Destructors

			public DrawableCollection2()
			{
				_backColor		= Color.Transparent;
				_childBounds	= Rectangle.Empty;
				_isDisposed		= false;
				_isVisible		= true;
				_left			= _top = 0;
				_mask			= null;

			} // end constructor

			~DrawableCollection2()
			{
				Dispose(false);

			} // end destructor

			public void Dispose() 
			{
				Dispose(true);
			
			} // end Dispose

			/// <summary>
			/// Frees only the mask region and marks the object disposed; the children are left as
			/// they are and keep their handlers.
			/// </summary>
			protected virtual void Dispose (bool disposing) 
			{
				DestroyMask();
				_isDisposed = true;
				GC.SuppressFinalize(this);

			} // end Dispose

		#endregion

		#region Masking

			protected virtual void CheckDispose()
			{
				if (IsDisposed == true)
				{
					throw new ObjectDisposedException(GetType().Name);
				}

			} // end CheckDispose
	
			public void SetupMask()
			{
				CheckDispose();
				DestroyMask();
				_mask = new Region();
			
			} // end SetupMask
			
			public void DestroyMask()
			{
				if (_mask != null)
				{
					_mask.Dispose();
					_mask = null;
				}
			
			} // end DestroyMask
			
			/// <summary>
			/// Builds the mask as the union of each child's mask shifted to that child's position.
			/// Each child mask is cloned so the translation does not move the child's own region,
			/// and the clone is disposed even if Union throws. Clipping to the local area keeps
			/// children from drawing outside Width and Height.
			/// </summary>
			protected virtual void ResetMask()
			{
				if (_mask == null)
				{
					SetupMask();
				}
	
				_mask.MakeEmpty();
	
				foreach (IDrawable drawable in List)
				{
					int		x		= drawable.Left;					
					int		y		= drawable.Top;
					Region	mask	= drawable.Mask.Clone();
	
					try
					{
						mask.Translate(x, y);
						_mask.Union(mask);
					}
					finally
					{
						if (mask != null)
						{
							mask.Dispose();
						}
					}
				}
	
				//intersect this out according to its clipping rect,
				//if re-calcs are done b4 drawing, then this will cause
				//the child to be drawn w/ its proper bounds
				_mask.Intersect(new Rectangle(0, 0, Width, Height));
			
			} // end ResetMask

			/// <summary>
			/// Dropping the region and raising MaskChanged lets a parent collection drop its own
			/// cached mask as well, so the change moves up the whole tree.
			/// </summary>
			protected virtual void InvalidateMask()
			{
				DestroyMask();
				OnMaskChanged(EventArgs.Empty);
			
			} // end InvalidateMask

		#endregion

		#region Child Dimension Calculations

			protected virtual void ResetChildBounds()
			{
				// An empty collection has zero size, because Width and Height read Right and
				// Bottom of Rectangle.Empty.
				if (List.Count == 0)
				{
					ChildBounds = Rectangle.Empty;
				}
				else
				{
					int 	left 	= int.MaxValue;
					int 	top 	= int.MaxValue;
					int 	right 	= int.MinValue;
					int 	bottom 	= int.MinValue;
	
					//we need to process all the bounds and then recalc the region
					//based on the left,top,right and bottom
					foreach(IDrawable drawable in List)
					{
						// Each test also passes while its accumulator still holds its start value,
						// so the first child always seeds all four edges. For children at
						// (5,5,10x10) and (-3,20,4x4): left becomes 5 and then Max(0,-3)=0, top
						// stays 5, right 15, bottom 24, giving FromLTRB(0,5,15,24), so Width is 15
						// and Height 24.
						if ((drawable.Bounds.Left < left) || (left == int.MaxValue) ) 
							left = Math.Max(0, drawable.Bounds.Left);
	
						if ((drawable.Bounds.Top < top) || (top == int.MaxValue) )
							top = Math.Max(0, drawable.Bounds.Top);
	
						if ((drawable.Bounds.Right > right) || (right == int.MinValue))
							right = drawable.Bounds.Right;
	
						if ((drawable.Bounds.Bottom > bottom) || (bottom == int.MinValue))
							bottom = drawable.Bounds.Bottom;
					}
	
					ChildBounds = Rectangle.FromLTRB(left,top,right,bottom);	
				}
				
			} // end ResetChildBounds

			/// <summary>
			/// The bounds must be recomputed before the mask is dropped, since ResetMask clips to
			/// the Width and Height that come from ChildBounds.
			/// </summary>
			private void InvalidateChildBounds()
			{
				ResetChildBounds();
				InvalidateMask();

			} // end InvalidateChildBounds

		#endregion

		#region Properties

			public virtual Color BackColor
			{
				get {	return _backColor;  }
				set
				{
					_backColor = value;
					Invalidate();
				}
			} // end BackColor

			/// <summary>
			/// Only the position may change; a rectangle with a different size throws, because size
			/// is derived from the children.
			/// </summary>
			public Rectangle Bounds
			{
				get {	return new Rectangle(_left, _top, Width, Height); }
				set
				{
					if ((Width != value.Width) || (Height != value.Height))
					{
						throw new InvalidOperationException("Bounds size is read-only");
					}

					if ((_left != value.Left) || (_top != value.Top))
					{						
						// The event args are built before the move so they carry the old bounds.
						BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);
						
						// Invalidate reports the local area (0,0,Width,Height), which a parent
						// offsets by Left and Top, so calling it before and after the move
						// repaints both the old and the new place.
						Invalidate();
						_left	= value.Left;
						_top	= value.Top;
						Invalidate();					

						OnBoundsChanged(e);
					}
				}				
			} // end Bounds

			public Point Location
			{
				get { return new Point(_left, _top); }
				set
				{
					if (Location != value)
					{
						BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);
						
						Invalidate();
						_left 	= value.X;
						_top 	= value.Y;
						Invalidate();					

						OnBoundsChanged(e);
					}
				}
			} // end Location

			/// <summary>
			/// Reading Mask rebuilds the cached region when it is null; the caller gets the cached
			/// instance itself, so changing it alters the collection's clipping until the next
			/// invalidation.
			/// </summary>
			public Region Mask
			{
				get
				{
					if (InvalidMask == true)
					{
						ResetMask();
					}

					return _mask;
				}

			} // end Mask

			protected virtual bool InvalidMask 
			{
				get {	return (_mask == null);	}
		
			} // end InvalidMask
	
			public Size Size
			{
				get {	return new Size(Width, Height);	}
				set {	throw new InvalidOperationException("Bounds size is read-only");	}
			} // end Size
	
			public int Left
			{
				get {	return _left; }	
				set
				{
					if (_left != value)
					{
						BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);
						
						Invalidate();
						_left = value;
						Invalidate();

						OnBoundsChanged(e);
					}
				}
			} // end Left
	
			public int Top
			{
				get {	return _top; }
				set
				{
					if (_top != value)
					{
						BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);
						
						Invalidate();
						_top = value;
						Invalidate();

						OnBoundsChanged(e);
					}				
				}
			} // end Top

			public int Width
			{
				get {	return ChildBounds.Right;	}	
				set {	throw new InvalidOperationException("Bounds size is read-only");	}
			} // end Width

			public int Height
			{
				get {	return ChildBounds.Bottom;	}
				set {	throw new InvalidOperationException("Bounds size is read-only");	}
			} // end Height

			protected Rectangle ChildBounds
			{
				get { return _childBounds; }
				set
				{
					bool leftTopChanged 		= (_childBounds.Left != value.Left) || (_childBounds.Top != value.Top);
					bool widthHeightChanged 	= (_childBounds.Width != value.Width) || (_childBounds.Height != value.Height);
	
					if (leftTopChanged == true || widthHeightChanged == true)
					{
						// BoundsChanged fires only when Right or Bottom moves, since only those
						// feed Width and Height. For example, going from (0,0,10,10) to (2,0,8,10)
						// keeps Right at 10, so the value is stored without an event.
						if ((_childBounds.Right != value.Right) || 
							(_childBounds.Bottom != value.Bottom))
						{
							BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);
							_childBounds = value;
							OnBoundsChanged(e);
						}
						else
						{
							_childBounds = value;
						}
					}				
				}
			} // endChildBounds

			public bool IsDisposed
			{
				get {	return _isDisposed; }
			} // end IsDisposed

			public bool IsVisible
			{
				get {	return _isVisible; }
				set
				{
					if (_isVisible != value)
					{
						_isVisible = value;
						Invalidate();
					}
				}
			} // end IsVisible

		#endregion

		#region Drawing

			public virtual void Draw(Graphics g, Point offset)
			{
				CheckDispose();
				
				if (IsVisible == true)
				{
					// Reading g.Clip gives a region that this method owns and disposes; it is put
					// back on the graphics at the end so callers see their clip unchanged.
					using(Region clippingRegion = g.Clip)
					{
						if (BackColor != Color.Transparent)
						{					
							// The background fills only the part of the bounds, shifted by the
							// parent offset, that lies inside the current clip, and nothing is
							// cleared when that part is empty.
							using(Region drawBoundsRegion = new Region(Bounds))
							{						
								drawBoundsRegion.Translate(offset.X, offset.Y);
								drawBoundsRegion.Intersect(clippingRegion);
						
								if (drawBoundsRegion.IsEmpty(g) == false)
								{
									g.Clip = drawBoundsRegion;
									g.Clear(BackColor);
								}
							}
						}

						//build a region of the collection that we'll use to clip the 
						//children from drawing into
						using(Region clippedCollectionRegion = Mask.Clone())
						{
							// The mask is in local coordinates, so it is moved by this
							// collection's position and then by the parent offset to match the
							// device coordinates of the clip.
							clippedCollectionRegion.Translate(Left,Top);
							clippedCollectionRegion.Translate(offset.X,offset.Y);
							clippedCollectionRegion.Intersect(clippingRegion);
						
							if (clippedCollectionRegion.IsEmpty(g) == false)
							{
								foreach (IDrawable drawable in List)
								{
									// The clip is set again before each child, because a child's
									// Draw may change it; each child gets this collection's
									// location plus the parent offset as its origin.
									g.Clip = clippedCollectionRegion;
									Point localOffset = this.Location;
									localOffset.Offset(offset.X,offset.Y);
									drawable.Draw(g, localOffset);
								}
							}
						}
					
						//set clipping region back to original
						g.Clip = clippingRegion;
					}
				}
			
			} // end Draw

		#endregion

		#region Events

			private event BoundsChangedEventHandler		BoundsChangedEvent;
			private event InvalidatedEventHandler		InvalidatedEvent;
			private event EventHandler					MaskChangedEvent;


			/// <summary>
			/// OldBounds is the child's former area in this collection's coordinates, so repainting
			/// it clears the child's old place; the extent and mask are then recomputed and the
			/// child's new area is repainted.
			/// </summary>
			private void ProcessBoundsChanged(object sender, BoundsChangedEventArgs e)
			{
				if (IsDisposed == false)
				{
					Invalidate(e.OldBounds);
					InvalidateChildBounds();
					Invalidate(((IDrawable)sender).Bounds);
				}
					
			} // end ProcessBoundsChanged

			private void ProcessInvalidated(object sender, InvalidatedEventArgs args)
			{
				if (IsDisposed == false)
				{
					// A child reports invalidated rectangles in its own coordinates; shifting them
					// by the child's position makes them local to this collection before they are
					// passed up.
					IDrawable drawable = (IDrawable)sender;
					Rectangle rect = args.Rectangle;
					rect.Offset(drawable.Left, drawable.Top);
					Invalidate(rect);
				}

			} // end ProcessInvalidated

			private void ProcessMaskChanged(object sender, EventArgs args)
			{
				if (IsDisposed == false)
				{
					InvalidateMask();
				}

			} // end ProcessMaskChanged


			public event BoundsChangedEventHandler BoundsChanged
			{
				// Synchronized accessors take a lock on this instance, so adding and removing
				// handlers from several threads does not lose a subscription.
				[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
				add { BoundsChangedEvent += value; }
					
				[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
				remove { BoundsChangedEvent -= value; }

			} // end BoundsChanged

			public event InvalidatedEventHandler Invalidated
			{
				[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
				add { InvalidatedEvent += value; }
					
				[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
				remove { InvalidatedEvent -= value; }

			} // end Invalidated

			public event EventHandler MaskChanged
			{
				[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )] 
				add { MaskChangedEvent += value; }
					
				[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
				remove { MaskChangedEvent -= value; }

			} // end MaskChanged


			protected virtual void OnBoundsChanged(BoundsChangedEventArgs args)
			{
				if (BoundsChangedEvent != null)
				{
					BoundsChangedEvent(this, args);
				}

			} // end OnBoundsChanged

			protected virtual void OnInvalidated(InvalidatedEventArgs args)
			{
				if (InvalidatedEvent != null)
				{
					InvalidatedEvent(this, args);
				}

			} // end OnInvalidated
			
			protected virtual void OnMaskChanged(EventArgs e)
			{
				if (MaskChangedEvent != null)
				{
					MaskChangedEvent(this, e);
				}

			} // end OnMaskChanged


			protected virtual void InvalidateChild(IDrawable child)
			{		
				Invalidate(child.Bounds);
			
			} // end InvalidateChild


			public virtual void Invalidate()
			{
				Invalidate(new Rectangle(0, 0, Width, Height));
			
			} // end Invalidate

			/// <summary>
			/// Once disposed, the collection stops raising Invalidated, so a parent still holding
			/// its handler gets no further repaint requests.
			/// </summary>
			public virtual void Invalidate(Rectangle rect)
			{
				if (IsDisposed == false)
				{
					OnInvalidated(new InvalidatedEventArgs(rect));
				}

			} // end Invalidate

		#endregion

		#region Public Interface

			public virtual void Add(IDrawable drawable)
			{
				this.List.Add(drawable);
			
			} // end Add

			public virtual bool Contains(IDrawable drawable)
			{
				return List.Contains(drawable);
			
			} // end Contains

			/// <summary>
			/// Returns the first visible hit in list order. A nested collection, unless it is a
			/// ViewportDrawable, is searched with the point shifted into its coordinates and is
			/// skipped when nothing inside it matches; any other child matches when its bounds
			/// contain the point.
			/// </summary>
			public virtual IDrawable DrawableAt(int x, int y)
			{
				foreach (IDrawable drawable in List)
				{
					if (drawable.IsVisible)
					{
						if ((drawable is DrawableCollection2) && !(drawable is ViewportDrawable))
						{
							IDrawable childDrawable = ((DrawableCollection2)drawable).DrawableAt(x - drawable.Left, y - drawable.Top);
					
							if (childDrawable == null)
							{
								continue;
							}
							else
							{
								return childDrawable;
							}
						}
						else
						{
							if (drawable.Bounds.Contains(x, y))
							{
								return drawable;
							}
						}
					}
				}
				
				//not found
				return null;
			
			} // end DrawableAt

			/// <summary>
			/// Unlike DrawableAt this collects every visible hit, and it searches any nested
			/// collection, including a ViewportDrawable, with the point shifted into that
			/// collection's coordinates.
			/// </summary>
			public virtual IDrawable[] DrawablesAt(int x, int y)
			{
				ArrayList drawables = new ArrayList();

				foreach (IDrawable drawable in List)
				{
					if (drawable.IsVisible)
					{
						if (drawable is DrawableCollection2)
						{
							drawables.AddRange(((DrawableCollection2)drawable).DrawablesAt(x - drawable.Left, y - drawable.Top));
						}
						else
						{
							if (drawable.Bounds.Contains(x, y))
							{
								drawables.Add(drawable);
							}
						}
					}
				}

				// The typed ToArray returns an IDrawable array, and it is empty when nothing
				// matches.
				return (IDrawable[])drawables.ToArray(typeof(IDrawable));

			} // end DrawablesAt

			public virtual int IndexOf(IDrawable drawable)
			{
				return List.IndexOf(drawable);
			
			} // end IndexOf

			public virtual void Insert(int index, IDrawable drawable)
			{
				List.Insert(index, drawable);
			
			} // end Insert

			public virtual IDrawable this[int index]
			{
				get { return (IDrawable)List[index]; }
				set { List[index] = value; }
			
			} // end this

			public virtual void Remove(IDrawable drawable)
			{
				List.Remove(drawable);
			
			} // end Remove

		#endregion

		#region Events

			protected override void OnClear()
			{
				//remove event handlers
				foreach (IDrawable drawable in List)
				{
					// A new delegate compares equal to the one subscribed when target and method
					// match, so these lines detach the handlers added on insert.
					drawable.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
					drawable.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
					drawable.MaskChanged -= new EventHandler(ProcessMaskChanged);
				}

				base.OnClear ();
			
			} // end OnClear

			/// <summary>
			/// Runs after the list is empty, so the bounds become Rectangle.Empty and the mask is
			/// dropped.
			/// </summary>
			protected override void OnClearComplete()
			{
				InvalidateChildBounds();
				Invalidate();

				base.OnClearComplete();
			
			} // end OnClearComplete

			/// <summary>
			/// Null passes this check and only non-drawable objects are rejected here; OnValidate
			/// does the same test on every change.
			/// </summary>
			protected override void OnInsert(int index, object value)
			{
				if ((value != null) && ((value is IDrawable) == false))
				{
					throw new ArgumentException("value must be of type IDrawable", "value");
				}
				
				base.OnInsert (index, value);
			
			} // end OnInsert

			/// <summary>
			/// The extent is recomputed first so that InvalidateChild and later events see the new
			/// size, and then the collection subscribes to the child's events.
			/// </summary>
			protected override void OnInsertComplete(int index, object value)
			{
				InvalidateChildBounds();

				IDrawable drawable = (IDrawable)value;

				//add bounds changed, invalidate, mask changed event handlers
				drawable.BoundsChanged += new BoundsChangedEventHandler(ProcessBoundsChanged);
				drawable.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);
				drawable.MaskChanged += new EventHandler(ProcessMaskChanged);

				InvalidateChild(drawable);

				base.OnInsertComplete (index, value);

			} // end OnInsertComplete

			protected override void OnRemove(int index, object value)
			{
				if ((value != null) && ((value is IDrawable) == false))
				{
					throw new ArgumentException("value must be of type IDrawable", "value");
				}

				base.OnRemove (index, value);
			
			} // end OnRemove

			/// <summary>
			/// After removal the extent shrinks and the handlers are detached; the child's area is
			/// still repainted so its pixels are cleared.
			/// </summary>
			protected override void OnRemoveComplete(int index, object value)
			{
				InvalidateChildBounds();

				IDrawable drawable = (IDrawable)value;

				drawable.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
				drawable.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);	
				drawable.MaskChanged -= new EventHandler(ProcessMaskChanged);
				InvalidateChild(drawable);

				base.OnRemoveComplete (index, value);			

			} // end OnRemoveComplete

			protected override void OnSet(int index, object oldValue, object newValue)
			{
				if ((oldValue != null) && ((oldValue is IDrawable) == false))
				{
					throw new ArgumentException("oldValue must be of type IDrawable", "oldValue");
				}

				if ((newValue != null) && ((newValue is IDrawable) == false))
				{
					throw new ArgumentException("newValue must be of type IDrawable", "newValue");
				}
				
				base.OnSet (index, oldValue, newValue);
			
			} // end OnSet

			/// <summary>
			/// The handlers move from the old child to the new one, and both areas are repainted
			/// because the two may hold different bounds.
			/// </summary>
			protected override void OnSetComplete(int index, object oldValue, object newValue)
			{
				InvalidateChildBounds();

				IDrawable drawableOld = (IDrawable)oldValue;
				IDrawable drawableNew = (IDrawable)newValue;
				
				drawableOld.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
				drawableNew.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);

				drawableOld.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
				drawableNew.BoundsChanged += new BoundsChangedEventHandler(ProcessBoundsChanged);	

				drawableOld.MaskChanged -= new EventHandler(ProcessMaskChanged);
				drawableNew.MaskChanged += new EventHandler(ProcessMaskChanged);	
				
				InvalidateChild(drawableOld);
				InvalidateChild(drawableNew);

				base.OnSetComplete (index, oldValue, newValue);
			
			} // end OnSetComplete

			protected override void OnValidate(object value)
			{
				if ((value != null) && ((value is IDrawable) == false))
				{
					throw new ArgumentException("value must be of type IDrawable", "value");
				}
			
				base.OnValidate(value);
			
			} // end OnValidate

		#endregion

	} // end class DrawableCollection2

} // end namespace Quanonor.PocketPC.Drawing.GraphicsUI
