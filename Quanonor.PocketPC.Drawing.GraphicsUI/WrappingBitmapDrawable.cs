/*
 * Draws a bitmap scrolled by a wrap-around offset, so the part pushed past the right or bottom
 * edge reappears at the left or top edge. The bitmap sets the element's size, so the size setters
 * throw. Changing the bitmap, bounds or offset invalidates the drawn area, and an optional color
 * key makes one color transparent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
	public class WrappingBitmapDrawable : Drawable2
	{
		private Bitmap _bitmap = null;
		private Color _colorKey = Color.Transparent;
		private ImageAttributes _imageAttribute = null;
		private Point _offset = Point.Empty;

		public WrappingBitmapDrawable() { }

		public virtual Bitmap Bitmap
		{
			get { return _bitmap; }
			// The old area is invalidated before the swap and the new area after it, so both get
			// repainted. Width and Height already read the new bitmap when the offset is wrapped.
			set
			{
				if(_bitmap != value)
				{
					if(_bitmap != null)
						Invalidate();
					_bitmap = value;
					// The offset is wrapped again into the new bitmap's size.
					_offset = new Point(Helper.WrapValue(_offset.X, 0, Width), Helper.WrapValue(_offset.Y, 0, Height));
					if(_bitmap != null)
						Invalidate();
					
					InvalidateMask();
				}
			}
		}

		public override Rectangle Bounds
		{
			get { return base.Bounds; }
			// Only moves are allowed. The event arguments hold the old bounds, captured before the
			// change.
			set
			{
				if(Bounds != value)
				{
					if(Size != value.Size)
						throw new NotSupportedException();

					BoundsChangedEventArgs bcea = new BoundsChangedEventArgs(Bounds);

					Invalidate();					
					base.Bounds = value;
					Invalidate();

					OnBoundsChanged(bcea);
				}
			}
		}

		public Color ColorKey
		{
			get { return _colorKey; }
			// Color.Transparent means no key. The old attributes are disposed before being
			// replaced or cleared.
			set
			{
				_colorKey = value;
				if(_imageAttribute != null)
					_imageAttribute.Dispose();
				if(_colorKey != Color.Transparent)
				{
					_imageAttribute = new ImageAttributes();
					// Using the same color as both the low and high key makes only that exact
					// color transparent.
					_imageAttribute.SetColorKey(value, value);
				}
				else
					_imageAttribute = null;
			}
		}

		public override int Height
		{
			get
			{
				if(Bitmap == null)
					return 0;
				else
					return Bitmap.Height;
			}
			// Width and Height come from the bitmap, or are 0 when there is none, so they cannot
			// be set.
			set { throw new NotSupportedException(); }
		}

		public override Size Size
		{
			get { return base.Size; }
			set { throw new NotSupportedException(); }
		}

		public override int Width
		{
			get
			{
				if(Bitmap == null)
					return 0;
				else
					return Bitmap.Width;
			}
			set { throw new NotSupportedException(); }
		}

		public Point Offset
		{
			get { return _offset; }
			set
			{
				if(_offset != value)
				{
					// The offset is only compared before wrapping, so a value that wraps to the
					// current offset still invalidates.
					value.X = Helper.WrapValue(value.X, 0, Width);
					value.Y = Helper.WrapValue(value.Y, 0, Height);

					_offset = value;

					Invalidate();
				}
			}
		}

		private void DrawImage(Graphics g, int x, int y, int srcX, int srcY, int srcWidth, int srcHeight)
		{
			// Both overloads copy the source rectangle at its own pixel size, so nothing is
			// scaled.
			if(_imageAttribute == null)
				g.DrawImage(Bitmap, x, y, new Rectangle(srcX, srcY, srcWidth, srcHeight), GraphicsUnit.Pixel);
			else
				g.DrawImage(Bitmap, new Rectangle(x, y, srcWidth, srcHeight), srcX, srcY, srcWidth, srcHeight, GraphicsUnit.Pixel, _imageAttribute);
		}

		protected override void InternalDraw(Graphics g, Point offset)
		{
			// Draws up to four pieces. For example, with Width 10 and Offset.X 3, source columns 3
			// to 9 go to the left at width 7, and columns 0 to 2 go after them at x + 7.
			if(Bitmap != null)
			{
				DrawImage(
					g,
					offset.X,
					offset.Y,
					Offset.X,
					Offset.Y,
					Width - Offset.X,
					Height - Offset.Y);
				
				if(Offset.X != 0)
					DrawImage(
						g,
						Width - Offset.X + offset.X,
						offset.Y,
						0,
						Offset.Y,
						Offset.X,
						Height - Offset.Y);

				if(Offset.Y != 0)
					DrawImage(
						g,
						offset.X,
						Height - Offset.Y + offset.Y,
						Offset.X,
						0,
						Width - Offset.X,
						Offset.Y);

				if(Offset.X != 0)
					if(Offset.Y != 0)
						DrawImage(
							g,
							Width - Offset.X + offset.X,
							Height - Offset.Y + offset.Y,
							0,
							0,
							Offset.X,
							Offset.Y);
			}
		}
	}
}
