/*
 * Paints an IDrawable Target through an offscreen BackBuffer and redraws only the dirty areas. The
 * target's Invalidated and BoundsChanged events add rectangles to _invalidatedRegion and queue a
 * repaint. OnPaint trims that region to the requested clip and the client area, clears it to
 * BackColor, lets the target draw inside it, copies the whole buffer to the screen and empties the
 * region. A null region stands for a full redraw, because CheckInvalidatedRegion rebuilds it over
 * the whole client area; setting Target, resizing and ResetInvalidatedRegion all drop it to force
 * that.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public class DrawableControl : Control
    {
        private BackBuffer _backBuffer;
        /// <summary>
        /// Counts every OnPaint call, including those made while there is no Target.
        /// </summary>
        private int _framesCount;
        /// <summary>
        /// Holds the area still to be redrawn, in control coordinates; while null it is rebuilt as
        /// the full client rectangle on the next paint or event.
        /// </summary>
        private Region _invalidatedRegion;
        private IDrawable _target;

        public DrawableControl()
        {
            _backBuffer = null;
            _framesCount = 0;
            _invalidatedRegion = null;
            _target = null;
        }

        /// <summary>
        /// The buffer and the pending region are freed after the base disposal, so the control must
        /// not paint after this. The handlers come off a target that lives on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose (disposing);

            if (disposing)
                Target = null;

            DestroyBackBuffer();
            DestroyInvalidatedRegion();
        }

        // Invalidation

        private void SetupInvalidatedRegion()
        {
            DestroyInvalidatedRegion();

            _invalidatedRegion = new Region();
            // A new Region is infinite, so it is emptied first to leave exactly the client
            // rectangle after the union.
            _invalidatedRegion.MakeEmpty();
            _invalidatedRegion.Union(new Rectangle(0, 0, Width, Height));

            // Queues a paint of the whole control so the screen catches up with the full-area
            // region.
            Invalidate();
        }

        private void DestroyInvalidatedRegion()
        {
            if (_invalidatedRegion != null)
            {
                _invalidatedRegion.Dispose();
                _invalidatedRegion = null;
            }
        }

        protected void CheckInvalidatedRegion()
        {
            if (_invalidatedRegion == null)
            {
                SetupInvalidatedRegion();
            }
        }

        protected void ResetInvalidatedRegion()
        {
            DestroyInvalidatedRegion();
        }

        // BackBuffer
        
        private void SetupBackBuffer()
        {
            DestroyBackBuffer();

            if (Target != null)
            {
                _backBuffer = new BackBuffer(Width, Height);
                // A fresh buffer holds no earlier frames, so it is cleared to BackColor before a
                // partial redraw copies its untouched pixels to the screen.
                _backBuffer.Graphics.Clear(BackColor);
            }
        }

        private void DestroyBackBuffer()
        {
            if (_backBuffer != null)
            {
                _backBuffer.Dispose();
                _backBuffer = null;
            }
        }

        /// <summary>
        /// Builds the buffer on first use and rebuilds it only when the control grows past it, so
        /// shrinking keeps the larger bitmap. With a 240 by 320 buffer, a 240 by 300 control keeps
        /// it and a 320 by 240 control rebuilds it. With no Target it disposes any buffer and
        /// returns null.
        /// </summary>
        internal BackBuffer BackBuffer
        {
            get
            {
                if (Target == null)
                {
                    DestroyBackBuffer();
                }
                else if (_backBuffer == null)
                {
                    SetupBackBuffer();
                }
                else if (Width > _backBuffer.Width || Height > _backBuffer.Height)
                {
                    SetupBackBuffer();
                }

                return _backBuffer;
            }
        }

        public int FramesCount
        {
            get
            {
                return _framesCount;
            }
        }

        public virtual IDrawable Target
        {
            get
            {
                return _target;
            }
            set
            {
                // Unhooks the previous target first so that its later events no longer mark areas
                // of this control dirty.
                if (_target != null)
                {
                    _target.Invalidated -= new InvalidatedEventHandler(ProcessInvalidated);
                    _target.BoundsChanged -= new BoundsChangedEventHandler(ProcessBoundsChanged);
                }

                _target = value;

                if (_target != null)
                {
                    _target.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);
                    _target.BoundsChanged += new BoundsChangedEventHandler(ProcessBoundsChanged);

                    DestroyInvalidatedRegion();
                }

                // Dropping the region makes the next paint redraw the whole client area for the
                // new target.
                ResetInvalidatedRegion();
            }
        }
  
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Target != null && BackBuffer != null)
            {
                CheckInvalidatedRegion();
                // Limits the redraw to the area this paint refreshes and to the client rectangle.
                _invalidatedRegion.Intersect(e.Graphics.Clip);
                _invalidatedRegion.Intersect(new Rectangle(0, 0, Width, Height));

                BackBuffer.Graphics.Clip = _invalidatedRegion;
                BackBuffer.Graphics.Clear(BackColor);
                // The clear above covers the whole dirty area, including space the target has left
                // after a move, while the target itself is drawn only inside its current Bounds.
                _invalidatedRegion.Intersect(Target.Bounds);
                BackBuffer.Graphics.Clip = _invalidatedRegion;
                // Point.Empty matches the clip above, which treats Target.Bounds as control
                // coordinates.
                Target.Draw(BackBuffer.Graphics, Point.Empty);
                // Resetting the clip means later drawing on the buffer starts unclipped.
                BackBuffer.Graphics.ResetClip();
                // The whole bitmap is copied, and pixels outside the dirty area still hold earlier
                // frames, so they reappear unchanged.
                e.Graphics.DrawImage(BackBuffer.Bitmap, 0, 0);

                // Everything dirty has been redrawn, so the next paint starts from an empty region
                // and only new events add to it.
                _invalidatedRegion.MakeEmpty();
            }

            _framesCount ++;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Disable background painting to disable flicker
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize (e);
            if (BackBuffer != null)
                BackBuffer.Size = Size;
            // A rebuilt buffer starts blank, so the next paint redraws the whole area.
            ResetInvalidatedRegion();
        }

        private void ProcessInvalidated(object sender, InvalidatedEventArgs e)
        {
            Rectangle rect = e.Rectangle;
            // Event rectangles are in the target's own coordinates, and shifting them by its
            // position moves them into control coordinates. A target at (10, 20) that reports (0,
            // 0, 5, 5) dirties (10, 20, 5, 5).
            rect.Offset(Target.Left, Target.Top);
            try
            {
                CheckInvalidatedRegion();
                _invalidatedRegion.Union(rect);
                base.Invalidate(rect);
            }
            catch
            {
            }
        }

        private void ProcessBoundsChanged(object sender, BoundsChangedEventArgs e)
        {
            try
            {
                CheckInvalidatedRegion();
                // Both the vacated and the newly covered areas are marked, so the old spot is
                // cleared to background and the target appears at its new spot. Moving a 50 by 50
                // target from x 0 to x 30 dirties x 0 to 80.
                _invalidatedRegion.Union(e.OldBounds);
                _invalidatedRegion.Union(Target.Bounds);
                base.Invalidate(e.OldBounds);
                base.Invalidate(Target.Bounds);
            }
            catch
            {
            }
        }
    }
}
