/*
 * Draws a text string either with Graphics.DrawString (when UseSystemFont is set) or by blitting a
 * cached bitmap rendered by Helper through the shared ImageAttr. Changing text, color, font or
 * style disposes the cached bitmap, clears the measured size and invalidates. Int32.MinValue in
 * _width and _height means "not measured yet", so the size is computed lazily on the next read.
 * When AutoResize is on, Width and Height report that measured size instead of the base bounds.
 * _lastUseSystemFont remembers which mode the cached size came from, so a mode switch forces a
 * re-measure.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.TheLibrary.Screen;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex
{
    public class TextDrawable : Drawable2
    {
        /// <summary>
        /// One instance shared by all TextDrawables and passed to every bitmap draw in
        /// InternalDraw.
        /// </summary>
        private static ImageAttributes ImageAttr = Helper.CreateImageAttributes(Color.Cyan, Color.Cyan);

        private bool    _autoResize;
        private Bitmap  _bitmap;
        private Color   _color;
        private Font    _font;
        private int     _height;
        private bool    _lastUseSystemFont;
        private string  _text;
        private bool    _useSystemFont;
        private int     _width;

        public TextDrawable()
        {
            // Font size shrinks as the reported DPI grows: 96 DPI gives 8, 192 DPI gives 4.
            float fontHeight = (768f / OrientationAware.GetDpi());

            _autoResize = false;
            _bitmap = null;
            _color = Color.Black;
            _font = new Font(FontFamily.GenericSansSerif, fontHeight, FontStyle.Regular);
            // Int32.MinValue is the "not measured" sentinel that GetMeasuredWidth and
            // GetMeasuredHeight test before re-measuring.
            _height = Int32.MinValue;
            _text = String.Empty;
            _useSystemFont = false;
            _width = Int32.MinValue;
        }

        protected override void Dispose(bool disposing)
        {
            Helper.DisposeBitmap(ref _bitmap);
            base.Dispose(disposing);
        }

        public bool AutoResize
        {
            get { return _autoResize; }
            set
            {
                if (_autoResize != value)
                {
                    _autoResize = value;
                    // Bounds is read after the flag changes, so the event carries the measured
                    // size when AutoResize has just turned on.
                    OnBoundsChanged(new BoundsChangedEventArgs(Bounds));
                }
            }
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    // Clearing the bitmap and size first makes the next measure or draw rebuild
                    // the bitmap with the new color.
                    ResetBitmap();
                    _color = value;
                    Invalidate();
                }
            }
        }

        public Font Font
        {
            get { return _font; }
            set
            {
                if (_font != value)
                {
                    ResetBitmap();
                    _font = value;
                    Invalidate();
                }
            }
        }

        public FontStyle FontStyle
        {
            get { return Font.Style; }
            set
            {
                if (Font.Style != value)
                {
                    ResetBitmap();
                    // The replacement font keeps the current name and size and changes only the
                    // style.
                    _font = new Font(Font.Name, Font.Size, value);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Records the mode the cached size was measured in; the measuring methods write the field
        /// directly so that the setter's ResetBitmap does not wipe the size they just computed.
        /// </summary>
        protected bool LastUseSystemFont
        {
            get { return _lastUseSystemFont; }
            set
            {
                if (_lastUseSystemFont != value)
                {
                    ResetBitmap();
                    _lastUseSystemFont = value;
                    Invalidate();
                }
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // Null is rejected, but an empty string is accepted.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (_text != value)
                {
                    ResetBitmap();
                    _text = value;
                    Invalidate();
                }
            }
        }

        public bool UseSystemFont
        {
            get { return _useSystemFont; }
            set
            {
                if (_useSystemFont != value)
                {
                    // Invalidate runs once under each mode. The bitmap is kept, and the cached
                    // size is refreshed later because _lastUseSystemFont no longer matches.
                    Invalidate();
                    _useSystemFont = value;
                    Invalidate();
                }
            }
        }

        public override int Width
        {
            get
            {
                if (AutoResize)
                {
                    // With AutoResize on, the setter still writes base.Width, but that value is
                    // ignored until AutoResize is turned off.
                    return GetMeasuredWidth();
                }
                else
                {
                    return base.Width;
                }
            }
            set
            {
                base.Width = value;
            }
        }

        public override int Height
        {
            get
            {
                if (AutoResize)
                {
                    return GetMeasuredHeight();
                }
                else
                {
                    return base.Height;
                }
            }
            set
            {
                base.Height = value;
            }
        }

        private int GetMeasuredWidth()
        {
            // Re-measures when no size is cached or when the font mode has changed since the last
            // measurement.
            if (_width == Int32.MinValue || LastUseSystemFont != UseSystemFont)
            {
                MeasureString();
                _lastUseSystemFont = UseSystemFont;
            }
            return _width;
        }

        private int GetMeasuredHeight()
        {
            if (_height == Int32.MinValue || LastUseSystemFont != UseSystemFont)
            {
                MeasureString();
                _lastUseSystemFont = UseSystemFont;
            }
            return _height;
        }

        private void MeasureString()
        {
            if (UseSystemFont)
            {
                Bitmap bitmap = null;
                try
                {
                    // A 1x1 bitmap exists only to obtain a Graphics to measure with; the finally
                    // block disposes it even on the early return.
                    bitmap = new Bitmap(1, 1);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {

                        SizeF textSize;
                        try
                        {
                            textSize = g.MeasureString(Text, Font);
                        }
                        catch (Exception)
                        {
                            // A failed measurement yields a 0x0 size instead of an exception.
                            _height = 0;
                            _width = 0;
                            return;
                        }
                        // A measured size of 40.1 x 13.2 becomes width 41 + 1 = 42 and height 14 -
                        // 2 = 12. The 2 trimmed rows match the upward 2-pixel shift in
                        // InternalDraw.
                        _height = ((int)Math.Ceiling(textSize.Height)) - 2;
                        _width = ((int)Math.Ceiling(textSize.Width)) + 1;
                    }
                }
                finally
                {
                    if (bitmap != null)
                        bitmap.Dispose();
                }
            }
            else
            {
                // In bitmap mode the size is the rendered bitmap's size, and GetBitmap builds the
                // bitmap if none is cached.
                _height = GetBitmap().Height;
                _width = GetBitmap().Width;
            }
        }

        private Bitmap GetBitmap()
        {
            if (_bitmap == null)
            {
                // Built from Text, the font style and Color only, so font name and size do not
                // affect it. It stays cached until ResetBitmap runs.
                _bitmap = Helper.DrawStringAsBitmap(Text, Font.Style, Color);
            }
            return _bitmap;
        }

        private void ResetBitmap()
        {
            _height = Int32.MinValue;
            _width = Int32.MinValue;
            // GetBitmap rebuilds only when _bitmap is null, so this disposal must leave the field
            // empty for the next draw to succeed.
            Helper.DisposeBitmap(ref _bitmap);
        }

        protected override void InternalDraw(Graphics g, Point offset)
        {
            if (IsVisible)
            {
                // With AutoResize on, Width and Height here are the measured values and may
                // trigger a measurement.
                Rectangle rect = new Rectangle(0, 0, Width, Height);
                rect.Offset(offset.X, offset.Y);

                if (UseSystemFont)
                {
                    rect.Offset(0, -2);
                    using (SolidBrush brush = new SolidBrush(Color))
                    {
                        // In auto-resize mode the text is drawn from a point without a layout box.
                        // Otherwise it is laid out inside the fixed bounds.
                        if (AutoResize)
                            g.DrawString(Text, Font, brush, rect.Left, rect.Top);
                        else
                            g.DrawString(Text, Font, brush, rect);
                    }
                }
                else
                {
                    // Copies the top-left Width x Height pixels of the bitmap into rect at the
                    // same scale, filtered through ImageAttr.
                    g.DrawImage(GetBitmap(), rect, 0, 0, Width, Height, GraphicsUnit.Pixel, ImageAttr);
                }
            }
        }
    }
}
