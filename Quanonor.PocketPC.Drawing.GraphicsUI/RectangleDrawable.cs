/*
 * Draws a rectangle filled with BackColor and outlined in Color, and skips either part whose color
 * is Transparent. The Brush and Pen are created on first use and disposed when their color
 * changes, so the next draw rebuilds them from the current color.
 */
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public class RectangleDrawable : Drawable2
    {
        private Brush _brush;
        private Color _color;
        private Pen _pen;

        public RectangleDrawable()
        {
            _brush = null;
            // The outline starts transparent, so a new instance draws only its fill until Color is
            // set.
            _color = Color.Transparent;
            _pen = null;
        }

        private void DestroyBrush()
        {
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }
        }

        private void DestroyPen()
        {
            if (_pen != null)
            {
                _pen.Dispose();
                _pen = null;
            }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;

                // Disposing the cached brush makes the next fill use the new BackColor.
                DestroyBrush();
            }
        }

        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;

                // A repaint is requested before the pen is dropped, and the pen is rebuilt from
                // the new Color on the next draw.
                Invalidate();
                DestroyPen();
            }
        }

        private Brush Brush
        {
            get
            {
                if (_brush == null)
                {
                    _brush = new SolidBrush(BackColor);
                }

                return _brush;
            }
        }

        private Pen Pen
        {
            get
            {
                if (_pen == null)
                {
                    _pen = new Pen(Color);
                }

                return _pen;
            }
        }

        protected override void InternalDraw(Graphics g, Point offset)
        {
            // The rectangle is local to the drawable and shifted by offset. With offset (5, 5) and
            // a 10 by 10 size, the fill covers (5, 5, 10, 10) and the outline call gets (5, 5, 9,
            // 9), touching pixels 5 to 14.
            Rectangle rect = new Rectangle(0, 0, Width, Height);
            rect.Offset(offset.X, offset.Y);

            if (BackColor != Color.Transparent)
            {
                g.FillRectangle(Brush, rect);
            }
            if (Color != Color.Transparent)
            {
                // DrawRectangle covers Width + 1 by Height + 1 pixels, so the outline is one less.
                g.DrawRectangle(Pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            }
        }
    }
}
