using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Quanonor.PocketPC.Drawing.GraphicsUI {
    #region GraphicsUI helpers

    /// <summary>
    /// Provides a simple helper class for creating double-buffered graphics.
    /// </summary>
    internal class BackBuffer : IDisposable {
        #region Fields

        /// <summary>
        /// The backing bitmap object.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// The Graphics object used to draw into the bitmap.
        /// </summary>
        private Graphics _graphics;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new BackBuffer with the specified dimensions.
        /// </summary>
        /// <param name="width">
        /// The width, in pixels, of the back buffer bitmap.
        /// </param>
        /// <param name="height">
        /// The height, in pixels, of the back buffer bitmap.
        /// </param>
        public BackBuffer(int width, int height) {
            SetupGdiObjects(width, height);
        }

        /// <summary>
        /// Creates a new BackBuffer with the specified dimensions.
        /// </summary>
        /// <param name="size">
        /// The desired size of the back buffer.
        /// </param>
        public BackBuffer(Size size) : this(size.Width, size.Height) {
        }

        /// <summary>
        /// Destroys this instance of BackBuffer.
        /// </summary>
        ~BackBuffer() {
            Dispose(false);
        }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// Disposes this instance of BackBuffer.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Disposes this instance of BackBuffer.
        /// </summary>
        /// <param name="disposing">
        /// Called from Dispose().
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // Release references to GDI objects
            DestroyGdiObjects();
            // We are disposed, so we don't need to finalize
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets up the backing bitmap and graphics objects with the
        /// specified dimensions.
        /// </summary>
        /// <param name="width">
        /// The desired width, in pixels.
        /// </param>
        /// <param name="height">
        /// The desired height, in pixels.
        /// </param>
        private void SetupGdiObjects(int width, int height) {
            // Any previous pair is freed first, so resizing does not keep the old bitmap alive.
            // Contents are not carried over; the new bitmap starts blank.
            DestroyGdiObjects();
            // Bitmap rejects zero or negative sizes with ArgumentException, so both dimensions
            // must be positive.
            _bitmap = new Bitmap(width, height);
            _graphics = Graphics.FromImage(_bitmap);
        }

        /// <summary>
        /// Destroys the backing bitmap and graphics objects.
        /// </summary>
        private void DestroyGdiObjects() {
            // The Graphics is released before the Bitmap it draws into. Since both fields are
            // nulled, repeated calls do nothing.
            if(_graphics != null) {
                _graphics.Dispose();
                _graphics = null;
            }
            if(_bitmap != null) {
                _bitmap.Dispose();
                _bitmap = null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The backing bitmap object.
        /// </summary>
        public Bitmap Bitmap { get { return _bitmap; } }
        /// <summary>
        /// The Graphics object used to draw into Bitmap.
        /// </summary>
        public Graphics Graphics { get { return _graphics; } }

        /// <summary>
        /// Gets or sets the height of Bitmap in pixels.
        /// </summary>
        public int Height {
            get { return Bitmap.Height; }
            set {
                // Resizing replaces both the bitmap and its Graphics, so references obtained
                // earlier from Bitmap or Graphics now point to disposed objects. An equal value
                // skips the rebuild.
                if(Bitmap.Height != value) {
                    SetupGdiObjects(Width, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of Bitmap in pixels.
        /// </summary>
        public Size Size {
            get { return Bitmap.Size; }
            set {
                // One rebuild covers both dimensions, where setting Width and then Height would
                // rebuild twice.
                if(Bitmap.Size != value) {
                    SetupGdiObjects(value.Width, value.Height);
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of Bitmap in pixels.
        /// </summary>
        public int Width {
            get { return Bitmap.Width; }
            set {
                if(Bitmap.Width != value) {
                    SetupGdiObjects(value, Height);
                }
            }
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Provides a base abstract implementation of IDrawable.
    /// </summary>
    public abstract class Drawable2 : IDrawable, IDisposable {
        #region Fields

        /// <summary>
        /// The backing store for BackColor.
        /// </summary>
        private Color _backColor;
        /// <summary>
        /// The backing store for Left.
        /// </summary>
        private int _left;
        /// <summary>
        /// The backing store for Top.
        /// </summary>
        private int _top;
        /// <summary>
        /// The backing store for Width.
        /// </summary>
        private int _width;
        /// <summary>
        /// The backing store for Height.
        /// </summary>
        private int _height;
        /// <summary>
        /// The backing store for InvalidMask.
        /// </summary>
        private bool _invalidMask;
        /// <summary>
        /// The backing store for IsDisposed.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// The backing store for IsVisible.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// The backing store for Mask.
        /// </summary>
        protected Region _mask;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of Drawable2.
        /// </summary>
        public Drawable2() {
            // Transparent makes Draw skip the background pass.
            _backColor = Color.Transparent;
            _left = _top = _width = _height = 0;
            // True, so the first Mask read builds the outline from InternalCreateMask().
            _invalidMask = true;
            _isDisposed = false;
            _isVisible = true;
            _mask = new Region();
            // Region() starts infinite, so it is emptied until the first rebuild.
            _mask.MakeEmpty();
        }

        /// <summary>
        /// Destroys this instance of Drawable2.
        /// </summary>
        ~Drawable2() {
            Dispose(false);
        }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// Disposes this instance of Drawable2.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Disposes this instance of Drawable2.
        /// </summary>
        /// <param name="disposing">
        /// Called from Dispose().
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // Release our references to GDI+ objects
            if(_mask != null) {
                _mask.Dispose();
                _mask = null;
            }
            // Let clients know we're destroyed
            _isDisposed = true;
            // We are disposed, so we don't need to finalize
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Throws ObjectDisposedException if this instance has been
        /// disposed.
        /// </summary>
        protected virtual void CheckDispose() {
            if(IsDisposed) {
                // The message is the runtime type name, so subclasses report their own name.
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        #endregion

        #region Invalidation

        /// <summary>
        /// Invalidates the mask of this Drawable.
        /// </summary>
        protected virtual void InvalidateMask() {
            // This only flags the mask, which is rebuilt lazily on the next Mask read. The event
            // fires on every call, even when the mask is already flagged.
            _invalidMask = true;
            // Let clients know the mask changed
            OnMaskChanged(EventArgs.Empty);
        }

        #endregion

        #region Events

        /// <summary>
        /// Notifies clients when the bounds of this drawable have been
        /// changed.
        /// </summary>
        public event BoundsChangedEventHandler BoundsChanged;
        /// <summary>
        /// Notifies clients when a region of this drawable has been
        /// invalidated.
        /// </summary>
        public event InvalidatedEventHandler Invalidated;
        /// <summary>
        /// Notifies clients that the non-rectangular mask of this Drawable
        /// has changed.
        /// </summary>
        public event EventHandler MaskChanged;

        /// <summary>
        /// Raises the BoundsChanged event.
        /// </summary>
        /// <param name="e">
        /// A BoundsChangedEventArgs containing information for the
        /// BoundsChanged event.
        /// </param>
        protected virtual void OnBoundsChanged(BoundsChangedEventArgs e) {
            if(BoundsChanged != null) {
                BoundsChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the Invalidated event.
        /// </summary>
        /// <param name="e">
        /// An InvalidatedEventArgs containing invalidation data for the
        /// Invalidated event.
        /// </param>
        protected virtual void OnInvalidated(InvalidatedEventArgs e) {
            if(Invalidated != null) {
                Invalidated(this, e);
            }
        }

        /// <summary>
        /// Raises the MaskChanged event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the MaskChanged event data.
        /// </param>
        protected virtual void OnMaskChanged(EventArgs e) {
            if(MaskChanged != null) {
                MaskChanged(this, e);
            }
        }

        /// <summary>
        /// Invalidates the this instance.
        /// </summary>
        public void Invalidate() {
            Invalidate(new Rectangle(0, 0, Width, Height));
        }

        /// <summary>
        /// Invalidates the specified region of this instance.
        /// </summary>
        /// <param name="rect">
        /// The region to invalidate, in local space.
        /// </param>
        public void Invalidate(Rectangle rect) {
            // A disposed instance raises no Invalidated events, and Dispose itself raises none.
            if(!IsDisposed) {
                OnInvalidated(new InvalidatedEventArgs(rect));
            }
        }

        #endregion
    
        #region IDrawable Members

        #region Properties

        /// <summary>
        /// Gets or sets the dimensions, in pixels, of this instance.
        /// </summary>
        public virtual Rectangle Bounds {
            get { return new Rectangle(Left, Top, Width, Height); }
            set {
                bool locationChanged = (_left != value.X) || (_top != value.Y);
                bool sizeChanged = (_width != value.Width) || (_height != value.Height);
                if(locationChanged || sizeChanged) {
                    // Order matters here. The args capture the old bounds before any field
                    // changes. The first Invalidate() reports the old area while listeners still
                    // read the old position, and the second reports the new one. BoundsChanged
                    // comes last, when the new bounds are readable. Invalidate() uses local
                    // coordinates (0,0,Width,Height), so listeners place it with the sender's Left
                    // and Top at the moment it is raised.
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _left = value.X;
                    _top = value.Y;
                    _width = value.Width;
                    _height = value.Height;
                    // The mask depends only on size, so a pure move keeps it.
                    if(sizeChanged) InvalidateMask();
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets or sets the horizontal position, in pixels, of this
        /// instance within its parent.
        /// </summary>
        public virtual int Left {
            get { return _left; }
            set {
                if(_left != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _left = value;
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical position, in pixels, of this instance
        /// within its parent.
        /// </summary>
        public virtual int Top {
            get { return _top; }
            set {
                if(_top != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _top = value;
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets or sets the width, in pixels, of this instance.
        /// </summary>
        public virtual int Width {
            get { return _width; }
            set {
                if(_width != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _width = value;
                    InvalidateMask();
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets or sets the height, in pixels, of this instance.
        /// </summary>
        public virtual int Height {
            get { return _height; }
            set {
                if(_height != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _height = value;
                    InvalidateMask();
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color of this instance.
        /// </summary>
        public virtual Color BackColor {
            get { return _backColor; }
            set {
                if(_backColor != value) {
                    _backColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the position, in pixels, of the upper-left corner
        /// of this instance within its parent.
        /// </summary>
        public virtual Point Location {
            get { return new Point(Left, Top); }
            set {
                if((_left != value.X) || (_top != value.Y)) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _left = value.X;
                    _top = value.Y;
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets the outline mask of this instance.
        /// </summary>
        public virtual Region Mask {
            get {
                if(InvalidMask) {
                    // The mask is rebuilt in place rather than replaced, so Region references
                    // obtained earlier from Mask see the new outline. The temporary region is
                    // disposed after copying.
                    using(Region n = InternalCreateMask()) {
                        _mask.MakeEmpty();
                        _mask.Union(n);
                    }
                }
                return _mask;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not InternalCreateMask()
        /// needs to be called.
        /// </summary>
        protected virtual bool InvalidMask {
            get { return _invalidMask; }
        }

        /// <summary>
        /// Gets or sets the dimensions, in pixels, of this instance.
        /// </summary>
        public virtual Size Size {
            get { return new Size(Width, Height); }
            set {
                if((_width != value.Width) || (_height != value.Height)) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _width  = value.Width;
                    _height = value.Height;
                    InvalidateMask();
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        #endregion

        #endregion
    
        /// <summary>
        /// Gets a value indicating if this instance has been disposed.
        /// </summary>
        protected virtual bool IsDisposed {
            get { return _isDisposed; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not this instance is
        /// visible.
        /// </summary>
        public virtual bool IsVisible {
            get { return _isVisible; }
            set {
                if(_isVisible != value) {
                    _isVisible = value;
                    Invalidate();
                }
            }
        }

        #region Common drawing

        /// <summary>
        /// As an explicit interface member, this is reachable only through an IDrawable reference.
        /// offset is the parent's origin in g, and ourOffset is this element's origin: an offset of
        /// (5,5) with Left and Top of (10,20) gives (15,25).
        /// </summary>
        void IDrawable.Draw(Graphics g, Point offset) {
            CheckDispose();
            if(IsVisible) {
                Point ourOffset = offset;
                ourOffset.Offset(Left, Top);
                // Graphics.Clip returns a copy, so clipMask stays the caller's clip while g.Clip
                // is replaced below. It is disposed at the end.
                using(Region clipMask = g.Clip) {
                    // Background
                    if(BackColor != Color.Transparent) {
                        // Bounds is already in parent space, so only offset is added. The
                        // background is painted only where it meets the caller's clip.
                        using(Region background = new Region(Bounds)) {
                            background.Translate(offset.X, offset.Y);
                            background.Intersect(clipMask);
                            // IsEmpty needs g for its transform. An element lying wholly outside
                            // the clip paints nothing.
                            if(!background.IsEmpty(g)) {
                                g.Clip = background;
                                InternalClearBackground(g, ourOffset);
                            }
                        }
                    }
                    // Drawable area
                    using(Region drawMask = Mask.Clone()) {
                        // The mask is local, so unlike Bounds above it needs both this element's
                        // position and the parent offset.
                        drawMask.Translate(Left, Top);
                        drawMask.Translate(offset.X, offset.Y);
                        drawMask.Intersect(clipMask);
                        if(!drawMask.IsEmpty(g)) {
                            g.Clip = drawMask;
                            // InternalDraw sees a clip equal to the mask intersected with the
                            // caller's clip. A zero Width or Height gives an empty mask, which
                            // skips this call.
                            InternalDraw(g, ourOffset);
                        }
                    }
                    // The caller's clip is put back, so siblings drawn after this one are not cut
                    // to this element's mask.
                    g.Clip = clipMask;
                }
            }
        }

        /// <summary>
        /// Returns an outline mask generated from the current Bounds.
        /// </summary>
        /// <returns>
        /// A Region object representing the outline mask for this instance.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This method is called by Mask when InvalidateMask() has been
        /// called.
        /// </para>
        /// </remarks>
        protected virtual Region InternalCreateMask() {
            CheckDispose();
            Region mask = new Region();
            mask.MakeEmpty();
            // Built in local space from (0,0), not from Bounds; Draw does the placement. The Mask
            // getter disposes the returned region after copying it.
            mask.Union(new Rectangle(0, 0, Width, Height));
            return mask;
        }

        /// <summary>
        /// Draws the background color of this instance.
        /// </summary>
        /// <param name="g">
        /// The target Graphics object.
        /// </param>
        /// <param name="offset">
        /// The target offset of Graphics, if any.
        /// </param>
        protected virtual void InternalClearBackground(Graphics g, Point offset) {
            CheckDispose();
            // Draw sets the clip to this element's bounds, intersected with the caller's clip,
            // before calling this.
            g.Clear(BackColor);
        }

        /// <summary>
        /// Draws the contents of this instance.
        /// </summary>
        /// <param name="g">
        /// The target Graphics object.
        /// </param>
        /// <param name="offset">
        /// The target offset of Graphics, if any.
        /// </param>
        protected abstract void InternalDraw(Graphics g, Point offset);

        #endregion
    }

    /// <summary>
    /// Provides an implementation of IDrawable that draws its target
    /// scaled to its own bounds.
    /// </summary>
    public class DistortedDrawable : IDrawable, IDisposable {
        #region Static Fields

        /// <summary>
        /// The ImageAttributes used to draw cyan-masked transparent
        /// bitmaps.
        /// </summary>
        private static ImageAttributes CyanImageAttribute;

        #endregion
    
        #region Static Constructors

        /// <summary>
        /// Initializes static members of DistortedDrawable.
        /// </summary>
        static DistortedDrawable() {
            // Setup our ImageAttribute object for drawing cyan-colored
            // transparency
            CyanImageAttribute = new ImageAttributes();
            // The low and high keys are both cyan, so only exactly cyan pixels become transparent.
            // One static instance is shared by every DistortedDrawable.
            CyanImageAttribute.SetColorKey(Color.Cyan, Color.Cyan);
        }

        #endregion

        #region Fields

        /// <summary>
        /// The backing store for BackBuffer.
        /// </summary>
        private BackBuffer _backBuffer;
        /// <summary>
        /// The backing store for BackColor.
        /// </summary>
        private Color _backColor;
        /// <summary>
        /// Indicates the area, in Target space, that has been invalidated
        /// and thus needs to be redrawn into BackBuffer.
        /// </summary>
        private Region _childInvalidatedRegion;
        /// <summary>
        /// The backing store for Left.
        /// </summary>
        private int _left;
        /// <summary>
        /// The backing store for Top.
        /// </summary>
        private int _top;
        /// <summary>
        /// The backing store for Width.
        /// </summary>
        private int _width;
        /// <summary>
        /// The backing store for Height.
        /// </summary>
        private int _height;
        /// <summary>
        /// The backing store for InvalidMask.
        /// </summary>
        private bool _invalidMask;
        /// <summary>
        /// The backing store for IsDisposed.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// The backing store for IsVisible.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// The backing store for Mask.
        /// </summary>
        private Region _mask;
        /// <summary>
        /// The backing store for Target.
        /// </summary>
        private IDrawable _target;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of DistortedDrawable.
        /// </summary>
        public DistortedDrawable() {
            // Created lazily by the BackBuffer property once a Target exists.
            _backBuffer = null;
            _backColor = Color.Transparent;
            _childInvalidatedRegion = new Region();
            // Infinite, so the first Draw redraws the whole target into the buffer.
            _childInvalidatedRegion.MakeInfinite();
            _left = _top = _width = _height = 0;
            _invalidMask = true;
            _isDisposed = false;
            _isVisible = true;
            // Its contents are rebuilt by ResetMask() before first use, since _invalidMask starts
            // true.
            _mask = new Region();
            _target = null;
        }

        /// <summary>
        /// Destroys this instance of DistortedDrawable.
        /// </summary>
        ~DistortedDrawable() {
            Dispose(false);
        }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// Disposes this instance of DistortedDrawable.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Disposes this instance of DistortedDrawable.
        /// </summary>
        /// <param name="disposing">
        /// Called from Dispose().
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // The handlers come off a target that lives on
            if(disposing && _target != null) {
                _target.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
                _target.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
                _target.MaskChanged -= new EventHandler(ProcessMaskChanged);
            }
            // Release our references to GDI+ objects
            DestroyBackBuffer();
            DestroyChildInvalidatedRegion();
            DestroyMask();
            // Let clients know we're destroyed
            _isDisposed = true;
            // We are disposed, so we don't need to finalize
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Throws ObjectDisposedException if this instance has been
        /// disposed.
        /// </summary>
        protected virtual void CheckDispose() {
            if(IsDisposed) {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        #endregion

        #region BackBuffer

        /// <summary>
        /// Creates a new BackBuffer using the dimensions of the target and
        /// ourselves.
        /// </summary>
        private void SetupBackBuffer() {
            CheckDispose();
            DestroyBackBuffer();
            if(Target != null) {
                // Sized to the target, not to this instance; scaling happens only when painting.
                _backBuffer = new BackBuffer(Target.Width, Target.Height);
            }
        }

        /// <summary>
        /// Destroys the internal back buffer.
        /// </summary>
        private void DestroyBackBuffer() {
            if(_backBuffer != null) {
                _backBuffer.Dispose();
                _backBuffer = null;
            }
        }

        /// <summary>
        /// This method is called when BackBuffer becomes invalid.
        /// </summary>
        protected virtual void InvalidateBackBuffer() {
            // Dropping the buffer is enough, since the BackBuffer property rebuilds it on the next
            // read.
            DestroyBackBuffer();
        }

        #endregion

        #region ChildInvalidatedRegion

        /// <summary>
        /// Destroys the internal region that represents the region of the
        /// target that has been invalidated and which thus needs to be
        /// redrawn and blit to this instance.
        /// </summary>
        private void DestroyChildInvalidatedRegion() {
            if(_childInvalidatedRegion != null) {
                _childInvalidatedRegion.Dispose();
                _childInvalidatedRegion = null;
            }
        }

        #endregion

        #region Mask

        /// <summary>
        /// Destroys the outline mask.
        /// </summary>
        private void DestroyMask() {
            if(_mask != null) {
                _mask.Dispose();
                _mask = null;
            }
        }

        /// <summary>
        /// Resets the drawing area region to the rectangle of this instance.
        /// </summary>
        protected virtual void ResetMask() {
            _mask.MakeEmpty();
            // The target's full rectangle is scaled into local space and then clipped to this
            // instance's own rectangle. A ceiling that rounds one pixel past Width or Height is
            // trimmed by the intersection. This reads Target.Width and Target.Height; the mask
            // stays empty while Target is null.
            if(Target != null) {
                _mask.Union(ToLocalSpace(new Rectangle(0, 0, Target.Width, Target.Height)));
            }
            _mask.Intersect(new Rectangle(0, 0, Width, Height));
            // The flag is cleared only here, and InvalidateMask() sets it again.
            _invalidMask = false;
        }

        /// <summary>
        /// Invalidates the mask of this Drawable.
        /// </summary>
        protected virtual void InvalidateMask() {
            _invalidMask = true;
            // Let clients know the mask changed
            OnMaskChanged(EventArgs.Empty);
        }

        #endregion

        #region Events

        /// <summary>
        /// Notifies clients when the bounds of this drawable have been
        /// changed.
        /// </summary>
        public event BoundsChangedEventHandler BoundsChanged;
        /// <summary>
        /// Notifies clients when a region of this drawable has been
        /// invalidated.
        /// </summary>
        public event InvalidatedEventHandler Invalidated;
        /// <summary>
        /// Notifies clients that the non-rectangular mask of this Drawable
        /// has changed.
        /// </summary>
        public event EventHandler MaskChanged;

        /// <summary>
        /// Raises the BoundsChanged event.
        /// </summary>
        /// <param name="e">
        /// A BoundsChangedEventArgs containing information for the
        /// BoundsChanged event.
        /// </param>
        protected virtual void OnBoundsChanged(BoundsChangedEventArgs e) {
            if(BoundsChanged != null) {
                BoundsChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the Invalidated event.
        /// </summary>
        /// <param name="e">
        /// An InvalidatedEventArgs containing invalidation data for the
        /// Invalidated event.
        /// </param>
        protected virtual void OnInvalidated(InvalidatedEventArgs e) {
            if(Invalidated != null) {
                Invalidated(this, e);
            }
        }

        /// <summary>
        /// Raises the MaskChanged event.
        /// </summary>
        /// <param name="e">
        /// An EventArgs that contains the MaskChanged event data.
        /// </param>
        protected virtual void OnMaskChanged(EventArgs e) {
            if(MaskChanged != null) {
                MaskChanged(this, e);
            }
        }

        /// <summary>
        /// Invalidates the this instance.
        /// </summary>
        public void Invalidate() {
            Invalidate(new Rectangle(0, 0, Width, Height));
        }

        /// <summary>
        /// Invalidates the specified region of this instance.
        /// </summary>
        /// <param name="rect">
        /// The region to invalidate, in local space.
        /// </param>
        public void Invalidate(Rectangle rect) {
            if(!IsDisposed) {
                OnInvalidated(new InvalidatedEventArgs(rect));
            }
        }

        #endregion
    
        #region Instance properties

        /// <summary>
        /// Gets an internal back buffer.
        /// </summary>
        internal BackBuffer BackBuffer {
            get {
                // The buffer is rebuilt when it is missing or when the target has grown past it. A
                // target that shrinks keeps the larger buffer until InvalidateBackBuffer() drops
                // it. With Target null, the result is null.
                if(_backBuffer == null || (Target != null && (Target.Width > _backBuffer.Width || Target.Height > _backBuffer.Height))) {
                    SetupBackBuffer();
                }
                return _backBuffer;
            }
        }

        #endregion

        #region IDrawable Members

        #region Properties
        
        /// <summary>
        /// Gets or sets the dimensions, in pixels, of this instance.
        /// </summary>
        public virtual Rectangle Bounds {
            get { return new Rectangle(Left, Top, Width, Height); }
            set {
                if(Bounds != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _left   = value.Left;
                    _top    = value.Top;
                    _width  = value.Width;
                    _height = value.Height;
                    InvalidateMask();
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets or sets the horizontal position, in pixels, of this
        /// instance within its parent.
        /// </summary>
        public virtual int Left {
            get { return _left; }
            set {
                // These four setters have no equality check. Every assignment, even of the current
                // value, raises two invalidations and BoundsChanged.
                BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                Invalidate();
                _left = value;
                Invalidate();
                OnBoundsChanged(args);
            }
        }

        /// <summary>
        /// Gets or sets the vertical position, in pixels, of this instance
        /// within its parent.
        /// </summary>
        public virtual int Top {
            get { return _top; }
            set {
                BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                Invalidate();
                _top = value;
                Invalidate();
                OnBoundsChanged(args);
            }
        }

        /// <summary>
        /// Gets or sets the width, in pixels, of this instance.
        /// </summary>
        public virtual int Width {
            get { return _width; }
            set {
                BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                Invalidate();
                _width = value;
                InvalidateMask();
                Invalidate();
                OnBoundsChanged(args);
            }
        }

        /// <summary>
        /// Gets or sets the height, in pixels, of this instance.
        /// </summary>
        public virtual int Height {
            get { return _height; }
            set {
                BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                Invalidate();
                _height = value;
                InvalidateMask();
                Invalidate();
                OnBoundsChanged(args);
            }
        }

        /// <summary>
        /// Gets or sets the background color of this instance.
        /// </summary>
        public virtual Color BackColor {
            get { return _backColor; }
            set {
                if(_backColor != value) {
                    _backColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the position, in pixels, of the upper-left corner
        /// of this instance within its parent.
        /// </summary>
        public virtual Point Location {
            get { return new Point(Left, Top); }
            set {
                if(Location != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _left = value.X;
                    _top  = value.Y;
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets the outline mask of this instance.
        /// </summary>
        public virtual Region Mask {
            get {
                if(InvalidMask) {
                    ResetMask();
                }
                return _mask;
            }
        }

        /// <summary>
        /// Gets or sets the dimensions, in pixels, of this instance.
        /// </summary>
        public virtual Size Size {
            get { return new Size(Width, Height); }
            set {
                if(Size != value) {
                    BoundsChangedEventArgs args = new BoundsChangedEventArgs(Bounds);
                    Invalidate();
                    _width  = value.Width;
                    _height = value.Height;
                    InvalidateMask();
                    Invalidate();
                    OnBoundsChanged(args);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not ResetMask() needs to be
        /// called.
        /// </summary>
        protected virtual bool InvalidMask {
            get { return _invalidMask; }
        }
        /// <summary>
        /// Gets a value indicating if this instance has been disposed.
        /// </summary>
        protected virtual bool IsDisposed {
            get { return _isDisposed; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not this instance is
        /// visible.
        /// </summary>
        public virtual bool IsVisible {
            get { return _isVisible; }
            set {
                if(_isVisible != value) {
                    _isVisible = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the target Drawable of this distortion.
        /// </summary>
        /// <remarks>
        /// By default, this value is null.
        /// </remarks>
        public virtual IDrawable Target {
            get { return _target; }
            set {
                // This is a reference comparison, so assigning the same instance does nothing even
                // if the target overrides Equals.
                if(!object.ReferenceEquals(_target, value)) {
                    Rectangle oldBounds = this.Bounds;
                    Invalidate();
                    if(_target != null) {
                        // Handlers come off the old target before the field changes, so it no
                        // longer drives this instance. Removal works with new delegate instances
                        // because delegates compare by target and method.
                        _target.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
                        _target.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
                        _target.MaskChanged -= new EventHandler(ProcessMaskChanged);
                    }
                    _target = value;
                    if(_target != null) {
                        _target.BoundsChanged += new BoundsChangedEventHandler(ProcessBoundsChanged);
                        _target.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);
                        _target.MaskChanged += new EventHandler(ProcessMaskChanged);
                    }
                    // The earlier Invalidate() covers the area before the swap; this one repaints
                    // it with the new target, whose buffer is rebuilt and drawn in full.
                    InvalidateBackBuffer();
                    InvalidateTarget();
                    Invalidate();
                    InvalidateMask();
                    if(Bounds != oldBounds) {
                        InvalidateMask();
                        OnBoundsChanged(new BoundsChangedEventArgs(oldBounds));
                    }
                }
            }
        }

        #endregion

        #region Common drawing

        /// <summary>
        /// Draws the contents of this instance.
        /// </summary>
        /// <param name="g">
        /// The target Graphics object.
        /// </param>
        /// <param name="offset">
        /// The target offset of Graphics, if any.
        /// </param>
        public void Draw(Graphics g, Point offset) {
            CheckDispose();
            if(Target != null && IsVisible) {
                // Update BackBuffer
                if(!_childInvalidatedRegion.IsEmpty(BackBuffer.Graphics)) {
                    // The dirty region may be infinite, so it is bounded to the buffer's rectangle
                    // before it is tested and cleared.
                    using(Region clipMask = new Region(new Rectangle(0, 0, BackBuffer.Width, BackBuffer.Height))) {
                        // Intersect invalidated area with the back buffer
                        clipMask.Intersect(_childInvalidatedRegion);
                        if(!clipMask.IsEmpty(BackBuffer.Graphics)) {
                            // The clip confines the clear to the dirty part of the buffer. It is
                            // reset afterwards so the target pass sets its own clip.
                            BackBuffer.Graphics.Clip = clipMask;
                            // Background
                            if(BackColor == Color.Transparent) {
                                // When transparent, the dirty area is filled with cyan, which
                                // CyanImageAttribute keys out when the buffer is painted. Any
                                // target pixel that is exactly cyan is keyed out the same way.
                                BackBuffer.Graphics.Clear(Color.Cyan);
                            } else {
                                BackBuffer.Graphics.Clear(BackColor);
                            }
                            BackBuffer.Graphics.ResetClip();
                        }
                    }
                    // Target.Mask and _childInvalidatedRegion are both in target-local space. Only
                    // the parts of the target that lie inside its outline and are marked dirty are
                    // redrawn; the rest of the buffer keeps its earlier pixels.
                    using(Region drawMask = Target.Mask.Clone()) {
                        drawMask.Intersect(_childInvalidatedRegion);
                        if(!drawMask.IsEmpty(BackBuffer.Graphics)) {
                            BackBuffer.Graphics.Clip = drawMask;
                            // Drawable2's Draw adds the target's own Left and Top back onto this
                            // offset, so the two cancel and target-local (0,0) lands on buffer
                            // (0,0). For a target at (30,40) the offset is (-30,-40), and its
                            // mask, translated by (30,40) and then by (-30,-40), stays over the
                            // buffer origin.
                            Target.Draw(BackBuffer.Graphics, new Point(-Target.Left, -Target.Top));
                            BackBuffer.Graphics.ResetClip();
                        }
                    }
                    // Everything dirty has now been redrawn. Until the target reports another
                    // change, later Draw calls only repaint the cached buffer.
                    _childInvalidatedRegion.MakeEmpty();
                }
                // Ready to draw
                {
                    // Our render box
                    Rectangle drawingBox = this.Bounds;
                    // Bounds already carries Left and Top, so only the parent offset is added.
                    // Bounds (10,20,100,50) with an offset of (5,5) gives (15,25,100,50).
                    drawingBox.Offset(offset.X, offset.Y);
                    // Graphics.Clip returns a copy, so the saved region is unaffected by the clip
                    // changes below. It is restored and then disposed.
                    using(Region savedClipMask = g.Clip) {
                        using(Region drawMask = this.Mask.Clone()) {
                            // The mask is local. Left and Top place it in parent space, and offset
                            // then places it in g's space, matching drawingBox.
                            drawMask.Translate(Left, Top);
                            drawMask.Translate(offset.X, offset.Y);
                            drawMask.Intersect(savedClipMask);
                            if(!drawMask.IsEmpty(g)) {
                                g.Clip = drawMask;
                                if(BackColor != Color.Transparent) {
                                    // The source rectangle is the whole buffer and the destination
                                    // is drawingBox, so the target's image is stretched to this
                                    // instance's size. With a 100x50 target and a Size of 200x100,
                                    // every target pixel covers a 2x2 block.
                                    g.DrawImage(BackBuffer.Bitmap, drawingBox, new Rectangle(0, 0, BackBuffer.Width, BackBuffer.Height), GraphicsUnit.Pixel);
                                } else {
                                    // This is the keyed copy. Cyan pixels from the clear above are
                                    // left out, so whatever was underneath shows through.
                                    g.DrawImage(BackBuffer.Bitmap, drawingBox, 0, 0, BackBuffer.Width, BackBuffer.Height, GraphicsUnit.Pixel, CyanImageAttribute);
                                }
                            }
                        }
                        // Restores the caller's clip, which drawMask replaced above.
                        g.Clip = savedClipMask;
                    }
                }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Converts a single point from Target space into local space.
        /// </summary>
        /// <param name="targetPoint">
        /// The Point to convert.
        /// </param>
        /// <returns>
        /// targetPoint expressed in local space.
        /// </returns>
        private Point ToLocalSpace(Point targetPoint) {
            // With no target, the result is Point.Empty rather than a scaled point.
            if(Target == null) {
                return Point.Empty;
            }
            float xScale = (float)Width / Target.Width;
            float yScale = (float)Height / Target.Height;
            // Math.Round rounds halves to even. With a scale of 1.5, a point at 3 maps to 4 (4.5
            // rounds down) and a point at 5 maps to 8 (7.5 rounds up).
            return new Point((int)Math.Round(targetPoint.X * xScale), (int)Math.Round(targetPoint.Y * yScale));
        }

        /// <summary>
        /// Converts a single rectangle from Target space into local space.
        /// </summary>
        /// <param name="targetRect">
        /// The Rectangle to convert.
        /// </param>
        /// <returns>
        /// targetRect expressed in local (DistortedDrawable) space.
        /// </returns>
        private Rectangle ToLocalSpace(Rectangle targetRect) {
            // Requires Target to be set. Each scale is local size over target size; for example,
            // 200 / 100 gives 2.
            float xScale = (float)Width / Target.Width;
            float yScale = (float)Height / Target.Height;
            Point min, max;
            // Left and top are floored and right and bottom are ceiled, so the result covers every
            // local pixel the target rectangle touches. With Width 150 and Target.Width 100, the
            // scale is 1.5. A target span from 3 to 7 then maps to 4.5..10.5, which is widened to
            // 4..11.
            min = new Point((int)Math.Floor(targetRect.Left * xScale), (int)Math.Floor(targetRect.Top * yScale));
            max = new Point((int)Math.Ceiling(targetRect.Right * xScale), (int)Math.Ceiling(targetRect.Bottom * yScale));
            return Rectangle.FromLTRB(min.X, min.Y, max.X, max.Y);
        }

        #endregion

        #region Invalidation of target

        /// <summary>
        /// Invalidates the entire area of the target Drawable.
        /// </summary>
        protected virtual void InvalidateTarget() {
            // An infinite region marks everything dirty. Draw bounds it to the buffer and to the
            // target's mask.
            _childInvalidatedRegion.MakeInfinite();
        }
        
        /// <summary>
        /// Invalidates the specified region, in target space.
        /// </summary>
        /// <param name="targetRect">
        /// The rectangle to invalidate, in target coordinates.
        /// </param>
        protected virtual void InvalidateTarget(Rectangle targetRect) {
            // Dirty areas accumulate in target-local space until the next Draw consumes them.
            _childInvalidatedRegion.Union(targetRect);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Processes the BoundsChanged event of the target.
        /// </summary>
        /// <param name="sender">
        /// The target object.
        /// </param>
        /// <param name="e">
        /// A BoundsChangedEventArgs that contains the event data.
        /// </param>
        private void ProcessBoundsChanged(object sender, BoundsChangedEventArgs e) {
            // Each handler returns early once this instance is disposed.
            if(IsDisposed) return;
            // The target's size may have changed. The buffer is dropped and rebuilt at the new
            // size on the next Draw, and the mask is rebuilt from the new size. The whole target
            // is marked dirty so the fresh buffer is fully redrawn.
            InvalidateBackBuffer();
            InvalidateMask();
            InvalidateTarget();
            // Repaints the areas derived from both the target's old and new sizes, taken in the
            // target's own space. Target is the sender here, so it is set.
            Invalidate(ToLocalSpace(new Rectangle(Point.Empty, e.OldBounds.Size)));
            Invalidate(ToLocalSpace(new Rectangle(Point.Empty, Target.Bounds.Size)));
        }
        
        /// <summary>
        /// Processes the Invalidated event of the target.
        /// </summary>
        /// <param name="sender">
        /// The target object.
        /// </param>
        /// <param name="e">
        /// An InvalidatedEventArgs that contains the event data.
        /// </param>
        private void ProcessInvalidated(object sender, InvalidatedEventArgs e) {
            if(IsDisposed) return;
            // e.Rectangle is in target-local space. It is kept unscaled for the buffer redraw and
            // scaled for this instance's own repaint.
            InvalidateTarget(e.Rectangle);
            Invalidate(ToLocalSpace(e.Rectangle));
        }
        
        /// <summary>
        /// Processes the MaskChanged event of the target.
        /// </summary>
        /// <param name="sender">
        /// The target object.
        /// </param>
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        private void ProcessMaskChanged(object sender, EventArgs e) {
            if(IsDisposed) return;
            // Target.Mask is read afresh in each Draw, so only this instance's own mask flag is
            // raised here.
            InvalidateMask();
        }
        
        #endregion

        #endregion
    }
}
