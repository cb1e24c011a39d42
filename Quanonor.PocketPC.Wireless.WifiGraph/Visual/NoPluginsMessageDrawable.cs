/*
 * Draws a fixed two-line gray message into a bitmap once, at construction, sizes the bitmap to fit
 * the text, and exposes that bitmap for drawing.
 */
using System;
using System.Drawing;
using Quanonor.PocketPC.Drawing.GraphicsUI;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Visual
{
	public class NoPluginsMessageDrawable : BitmapDrawable
	{
		public NoPluginsMessageDrawable()
		{
			SizeF strSize;

			// A 1x1 scratch bitmap supplies a Graphics used only for measuring. The field
			// initializers for Message and Font have already run at this point.
			using (Bitmap b = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(b))
			{
				strSize = g.MeasureString(Message, Font);
			}

			// Rounding up keeps the last partial pixel, so the text is not clipped. For example, a
			// measured width of 150.2 becomes 151.
			_bitmap = new Bitmap((int)Math.Ceiling(strSize.Width), (int)Math.Ceiling(strSize.Height));

			using (Graphics g = Graphics.FromImage(_bitmap))
			{
				g.Clear(BackColor);
				using (SolidBrush brush = new SolidBrush(Color))
					g.DrawString(Message, Font, brush, 0, 0);
			}
		}

		public Color Color
		{
			get { return _color; }
		}

		public Font Font
		{
			get { return _font; }
		}

		public string Message
		{
			get { return _message; }
		}

		#region Resource management
		/// <summary>
		/// Releases the bitmap and the font this instance created. Setting them to null means a
		/// second Dispose call skips them.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_bitmap != null)
			{
				_bitmap.Dispose();
				_bitmap = null;
			}
			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}

			base.Dispose(disposing);
		}
		#endregion Resource management

		#region Public properties
		public override Bitmap Bitmap
		{
			get { return _bitmap; }
		}
		#endregion Public properties

		#region Private fields
		private Bitmap _bitmap;
		private Color _color = Color.Gray;
		private Font _font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
		private string _message = "No plug-ins is currently active.\nYou can start one from the Plug-ins menu.";
		#endregion Private fields
	}
}
