/*
 * Draws a rectangle filled with BackColor and outlined one pixel wide in Color, skipping either
 * part when it is Transparent. The brush and pen are created on first use during drawing, then
 * discarded when their color changes or the drawable is disposed.
 */
using System.Drawing;
using Quanonor.PocketPC.Drawing.GraphicsUI;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex
{
	/// <summary>
	/// Color starts as Transparent, so no outline is drawn until Color is set.
	/// </summary>
	public class RectangleDrawable : Drawable2
	{
		public RectangleDrawable()
		{
			_color = Color.Transparent;
		}

		protected override void Dispose(bool disposing)
		{
			DestroyBrush();
			DestroyPen();
			base.Dispose(disposing);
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
				// Discarding the brush makes the next draw build one from the new color.
				base.BackColor = value;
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
				// Drops the cached pen for the same reason, and asks for a redraw.
				_color = value;
				Invalidate();
				DestroyPen();
			}
		}

		private Brush Brush
		{
			get
			{
				if (_brush == null)
					_brush = new SolidBrush(BackColor);
				return _brush;
			}
		}

		private Pen Pen
		{
			get
			{
				if (_pen == null)
					_pen = new Pen(Color);
				return _pen;
			}
		}

		protected override void InternalDraw(Graphics g, Point offset)
		{
			// Offset moves the drawable's zero-based bounds to its place on the target Graphics.
			Rectangle clipRect = new Rectangle(0, 0, Width, Height);
			clipRect.Offset(offset.X, offset.Y);

			if (BackColor != Color.Transparent)
				g.FillRectangle(Brush, clipRect);
			// DrawRectangle covers Width + 1 by Height + 1 pixels, so the outline is one less.
			if (Color != Color.Transparent)
				g.DrawRectangle(Pen, clipRect.X, clipRect.Y, clipRect.Width - 1, clipRect.Height - 1);
		}

		private Brush _brush;
		private Color _color;
		private Pen _pen;
	}
}
