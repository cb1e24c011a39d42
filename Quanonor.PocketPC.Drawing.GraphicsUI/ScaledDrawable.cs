/*
 * Presents Target scaled by ScaleX and ScaleY: Width and Height are the target's size times the
 * factors, rounded, or 0 without a target. Size cannot be assigned, and Bounds accepts only a
 * position change at the current size. A scale change captures the old bounds, invalidates the
 * area both before and after the new factors apply, then raises BoundsChanged with the old bounds
 * so that listeners can redraw both areas.
 */
using System;
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public class ScaledDrawable : DistortedDrawable
    {
        private float _scaleX;
        private float _scaleY;

        public ScaledDrawable()
        {
            // Both factors start at 1, so a new instance reports the target's own size.
            _scaleX = _scaleY = 1;
        }

        // IDrawable Members

        public override Rectangle Bounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                if (value.Width != Width || value.Height != Height)
                {
                    throw new InvalidOperationException("Bounds size cannot be set");
                }

                base.Bounds = value;
            }
        }

        public override Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                throw new InvalidOperationException("Bounds size cannot be set");
            }
        }

        public override int Width
        {
            get
            {
                if (Target == null)
                {
                    return 0;
                }

                // Math.Round rounds halves to even: a 101-pixel target at 0.5 gives 50.5, reported
                // as 50, while a 103-pixel target gives 51.5, reported as 52.
                return (int)Math.Round(Target.Width * _scaleX);
            }
            set
            {
                throw new InvalidOperationException("Bounds size cannot be set");
            }
        }

        public override int Height
        {
            get
            {
                if (Target == null)
                {
                    return 0;
                }

                return (int)Math.Round(Target.Height * _scaleY);
            }
            set
            {
                throw new InvalidOperationException("Bounds size cannot be set");
            }
        }

        public virtual float ScaleX
        {
            get
            {
                return _scaleX;
            }
            set
            {
                // Assigning the current value does nothing, so no repaint or event follows.
                if (_scaleX != value)
                {
                    // Bounds is read before the factor changes, since the size it reports follows
                    // the scale.
                    BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);

                    // The first Invalidate covers the area at the old size and the second covers
                    // it at the new size, so shrinking also clears the pixels no longer covered.
                    Invalidate();
                    _scaleX = value;
                    Invalidate();

                    OnBoundsChanged(e);
                }
            }
        }

        public virtual float ScaleY
        {
            get
            {
                return _scaleY;
            }
            set
            {
                if (_scaleY != value)
                {
                    BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);

                    Invalidate();
                    _scaleY = value;
                    Invalidate();

                    OnBoundsChanged(e);
                }
            }
        }

        public virtual void SetScale(float scaleX, float scaleY)
        {
            // Changing both factors here gives a single pair of invalidations and one
            // BoundsChanged, where two setter calls would raise two.
            if (_scaleX != scaleX || _scaleY != scaleY)
            {
                BoundsChangedEventArgs e = new BoundsChangedEventArgs(Bounds);

                Invalidate();
                _scaleX = scaleX;
                _scaleY = scaleY;
                Invalidate();

                OnBoundsChanged(e);
            }
        }
    }
}
