/*
 * Presents the wrapped Target at its own unscaled size. Width and Height are read from Target, or
 * are 0 when there is none, and every size setter throws, so only the position can change. A
 * Bounds assignment passes only when its size equals the current one: for a 100 by 50 target, (10,
 * 20, 100, 50) moves it, while (10, 20, 80, 50) throws.
 */
using System;
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public class BufferedDrawable : DistortedDrawable
    {
        public BufferedDrawable()
        {
            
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

        /// <summary>
        /// The live Target size is read on each call, so a resized target changes these bounds
        /// without any setter running.
        /// </summary>
        public override int Width
        {
            get
            {
                if (Target == null)
                {
                    return 0;
                }

                return Target.Width;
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

                return Target.Height;
            }
            set
            {
                throw new InvalidOperationException("Bounds size cannot be set");
            }
        }
    }
}
