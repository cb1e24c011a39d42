/*
 * Immutable event payloads for drawables: BoundsChangedEventArgs carries the bounds before a
 * change, and InvalidatedEventArgs carries the dirty rectangle. DrawableControl shifts the
 * Invalidated rectangle by the target's position but uses OldBounds directly as control
 * coordinates.
 */
using System;
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public class BoundsChangedEventArgs : EventArgs
    {
        private Rectangle _oldBounds;
        
        public BoundsChangedEventArgs(Rectangle oldBounds)
        {
            _oldBounds = oldBounds;
        }

        public Rectangle OldBounds
        {
            get
            {
                return _oldBounds;
            }
        }
    }

    public class InvalidatedEventArgs : EventArgs
    {
        private Rectangle _rectangle;

        public InvalidatedEventArgs(Rectangle rect)
        {
            _rectangle = rect;
        }

        public Rectangle Rectangle
        {
            get
            {
                return _rectangle;
            }
        }
    }
}
