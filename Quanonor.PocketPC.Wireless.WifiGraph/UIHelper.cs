/*
 * Lays out text and rulers down a form's drawing surface, one row below another. Each stacking
 * draw paints at the left border and the current OffsetY, then moves OffsetY down by the measured
 * height plus a gap. Callers must therefore make their calls in top-to-bottom order. The
 * DrawString overload that takes x and y draws without moving the offset.
 */
using System;
using System.Drawing;
using System.Drawing.Text;

using Quanonor.PocketPC.TheLibrary.Drawing;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// Provides an easy way to draw some object. With offset calculation which automatically keep track of the drawn position for next process to start.
	/// </summary>
	internal class UIHelper
	{
		#region Fields
		public static readonly Font NormalFont = new Font(FontFamily.GenericSansSerif, 7F, FontStyle.Regular);
		public static readonly Font NormalBoldFont = new Font(FontFamily.GenericSansSerif, 7F, FontStyle.Bold);
		public static readonly Font LargeBoldFont = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);

		public static readonly Brush DefaultFontBrush = new SolidBrush(Color.Black);

		// some visual stuff on the object
		public static readonly Font OptionsBoldFont = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
		public static readonly Font OptionsRegularFont = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Regular);

		public static readonly SolidBrush OptionsFontBrush = new SolidBrush(Color.Black);
		public static readonly Pen OptionsRulerPen = new Pen(Color.LightGray);



		/// <summary>
		/// _offsetY starts at the border and grows with each stacking draw. No method changes
		/// _offsetX after the constructor.
		/// </summary>
		private Graphics _graphics;
		private int _formWidth;
		private int _offsetX;
		private int _offsetY;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the UIHelper class.
		/// </summary>
		public UIHelper(Graphics g, int formWidth)
		{
			_formWidth = formWidth;
			_graphics = g;
			_offsetX = WindowConstants.FormDefaultBorder;
			_offsetY = WindowConstants.FormDefaultBorder;
		}
		#endregion

		#region Properties
		public int FormWidth
		{
			get { return _formWidth; }
		}

		public Graphics Graphics
		{
			get { return _graphics; }
		}

		public int OffsetX
		{
			get { return _offsetX; }
		}

		public int OffsetY
		{
			get { return _offsetY; }
			set { _offsetY = value; }
		}
		#endregion

		#region Methods
		#region DrawStringBold
		public void DrawStringBold(String text)
		{
			this.Graphics.DrawString(text, OptionsBoldFont, OptionsFontBrush, WindowConstants.FormDefaultBorder, OffsetY);
			// The 6 pixel gap separates rows, and the cast truncates: text measuring 11.4 high
			// moves the offset by (int)17.4 = 17.
			this.OffsetY += (int)(this.Graphics.MeasureString(text, OptionsBoldFont).Height + 6);
		}
		#endregion

		#region DrawString
		public void DrawString(String text)
		{
			this.Graphics.DrawString(text, OptionsRegularFont, OptionsFontBrush, WindowConstants.FormDefaultBorder, OffsetY);
			this.OffsetY += (int)(this.Graphics.MeasureString(text, OptionsRegularFont).Height + 6);
		}

		/// <summary>
		/// Draws at the given point and leaves OffsetY unchanged, so text can be placed beside a
		/// stacked row.
		/// </summary>
		public void DrawString(String text, int x, int y)
		{
			this.Graphics.DrawString(text, OptionsRegularFont, OptionsFontBrush, x, y);
		}
		#endregion

		#region DrawRuler
		/// <summary>
		/// The line starts one pixel left of the border and ends the border's width short of the
		/// right edge. It then leaves a 4 pixel gap.
		/// </summary>
		public void DrawRuler()
		{
			// draws a line the full form
			this.Graphics.DrawLine(
				OptionsRulerPen,
				WindowConstants.FormDefaultBorder - 1,
				OffsetY,
				FormWidth - WindowConstants.FormDefaultBorder,
				OffsetY
				);

			// moves the offset down a little
			OffsetY += 4;
		}
		#endregion

		#region DrawStringCentered
		public void DrawStringCentered(String text, Font font)
		{
			SizeF textSize = Graphics.MeasureString(text, font);
			// Centres the text by halving the spare width: text 100 wide on a form 240 wide starts
			// at x = 70.
			Graphics.DrawString(text, font, DefaultFontBrush, (int)((this.FormWidth - textSize.Width) / 2), OffsetY);

			// update the offset
			OffsetY += (int)(textSize.Height + 4);
		}
		#endregion
		#endregion
	}
}
