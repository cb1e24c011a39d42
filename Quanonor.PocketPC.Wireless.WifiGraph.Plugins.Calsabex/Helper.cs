/*
 * Renders text with a bitmap font kept as an embedded GIF sheet, and supplies small drawing,
 * clamping and disposal utilities. Two static maps give each character's rectangle on the sheet,
 * one per FontStyle: Regular reads the small glyphs and Bold the large ones. Drawing in a color
 * first makes a recolored copy of the black sheet, cached per color, then an ImageAttributes whose
 * color key hides the sheet's background, also cached. The draw methods copy glyph rectangles left
 * to right through that key. DrawStringAsBitmap and DrawStringAsDrawable build on MeasureString
 * and DrawString to give text as a standalone image on cyan.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Quanonor.PocketPC.Drawing.GraphicsUI;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex
{
	/// <summary>
	/// Static field initializers run in the order the fields appear, so FontImages holds the black
	/// sheet before any font lookup, and EmptyBitmap is built after the font tables.
	/// </summary>
	internal sealed class Helper
	{
		// This is a static class, ensure that we do not forget
		private Helper()
		{
		}

		/// <summary>
		/// Creates missing ancestors first by recursing through Parent, then the directory itself,
		/// so the deepest call creates the topmost missing folder. An existing directory ends the
		/// recursion without doing any work.
		/// </summary>
		public static void CreateDirectoryRecursive(DirectoryInfo di)
		{
			if (!Directory.Exists(di.FullName))
			{
				Helper.CreateDirectoryRecursive(di.Parent);
				di.Create();
			}
		}

		#region Fonts

		/// <summary>
		/// Recolored font sheets keyed by Color. It starts with only the original sheet under
		/// Color.Black, which CreateFontImage uses as the source for every other color.
		/// </summary>
		private static Hashtable FontImages = CreateFontImages();
		/// <summary>
		/// ImageAttributes per Color, filled lazily by GetImageAttributes.
		/// </summary>
		private static Hashtable FontAttrs = new Hashtable();
		/// <summary>
		/// Character-to-sheet-rectangle maps. The small glyphs occupy rows starting at y 0, 7, 14
		/// and 21; the large ones start right below at y 28 (four rows of 7) and step down by 9.
		/// </summary>
		private static Hashtable SmallFontMap = CreateSmallFontMap();
		private static Hashtable LargeFontMap = CreateLargeFontMap();

		/// <summary>
		/// Returns the cached attributes for this color, or builds ones that treat the color of the
		/// recolored sheet's pixel at (0, 0) as background. Equal low and high keys mean only that
		/// exact color is hidden. The result is cached and handed to every caller that asks for the
		/// same color.
		/// </summary>
		public static ImageAttributes GetImageAttributes(Color color)
		{
			if (FontAttrs.Contains(color))
				return (ImageAttributes)FontAttrs[color];
			Color colorKey = GetFontImage(color).GetPixel(0, 0);
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorKey(colorKey, colorKey);
			FontAttrs[color] = ia;
			return ia;
		}
		
		/// <summary>
		/// Gets the sheet for this color, creating and caching it on first request.
		/// </summary>
		private static Bitmap GetFontImage(Color color)
		{
			if (FontImages.Contains(color))
				return (Bitmap)FontImages[color];
			return CreateFontImage(color);
		}

		/// <summary>
		/// Recolors the black sheet. The new bitmap is cleared to the target color, and the black
		/// sheet is drawn over it with black keyed out. Wherever the sheet was black, the target
		/// color shows through; every other pixel is copied unchanged. For example, asking for
		/// Color.Red turns each black pixel red.
		/// </summary>
		private static Bitmap CreateFontImage(Color color)
		{
			// This entry exists from CreateFontImages, so this lookup relies on FontImages having
			// been initialized first.
			Bitmap blackFont = (Bitmap)FontImages[Color.Black];
			Bitmap font = new Bitmap(blackFont.Width, blackFont.Height);
			using (Graphics g = Graphics.FromImage(font))
			{
				ImageAttributes fontAttribs = new ImageAttributes();
				fontAttribs.SetColorKey(Color.Black, Color.Black);
				g.Clear(color);
				g.DrawImage(blackFont, new Rectangle(0, 0, blackFont.Width, blackFont.Height), 0, 0, blackFont.Width, blackFont.Height, GraphicsUnit.Pixel, fontAttribs);
			}
			FontImages[color] = font;
			return font;
		}

		/// <summary>
		/// Seeds the cache with the sheet loaded from this assembly's embedded resource, stored
		/// under Color.Black, the key CreateFontImage reads.
		/// </summary>
		private static Hashtable CreateFontImages()
		{
			Bitmap font = Helper.CreateBitmapFromResource("Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Font.gif");
			Hashtable fontImages = new Hashtable();
			fontImages.Add(Color.Black, font);
			return fontImages;
		}

		/// <summary>
		/// Lays out the small font by walking each row left to right. AddFontMap returns the next
		/// x, so glyph positions are the running sum of earlier widths. For example, A and B are 4
		/// wide, so C lands at (8, 0); A through L total 48, so the 6-wide M sits at (48, 0) and N
		/// at 54. Each row resets x to 0 and moves y down by the glyph height of 7. One wrong width
		/// shifts every later glyph in its row.
		/// </summary>
		private static Hashtable CreateSmallFontMap()
		{
			Hashtable map = new Hashtable(93);
			int x = 0;
			int y = 0;
			x = Helper.AddFontMap(map, 'A', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'B', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'C', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'D', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'E', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'F', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'G', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'H', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'I', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'J', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'K', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'L', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'M', x, y, 6, 7);
			x = Helper.AddFontMap(map, 'N', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'O', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'P', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'Q', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'R', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'S', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'T', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'U', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'V', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'W', x, y, 6, 7);
			x = Helper.AddFontMap(map, 'X', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'Y', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'Z', x, y, 4, 7);
			x = 0;
			y += 7;
			x = Helper.AddFontMap(map, 'a', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'b', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'c', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'd', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'e', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'f', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'g', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'h', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'i', x, y, 2, 7);
			x = Helper.AddFontMap(map, 'j', x, y, 2, 7);
			x = Helper.AddFontMap(map, 'k', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'l', x, y, 2, 7);
			x = Helper.AddFontMap(map, 'm', x, y, 6, 7);
			x = Helper.AddFontMap(map, 'n', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'o', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'p', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'q', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'r', x, y, 3, 7);
			x = Helper.AddFontMap(map, 's', x, y, 4, 7);
			x = Helper.AddFontMap(map, 't', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'u', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'v', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'w', x, y, 6, 7);
			x = Helper.AddFontMap(map, 'x', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'y', x, y, 4, 7);
			x = Helper.AddFontMap(map, 'z', x, y, 4, 7);
			x = 0;
			y += 7;
			x = Helper.AddFontMap(map, '1', x, y, 4, 7);
			x = Helper.AddFontMap(map, '2', x, y, 4, 7);
			x = Helper.AddFontMap(map, '3', x, y, 4, 7);
			x = Helper.AddFontMap(map, '4', x, y, 4, 7);
			x = Helper.AddFontMap(map, '5', x, y, 4, 7);
			x = Helper.AddFontMap(map, '6', x, y, 4, 7);
			x = Helper.AddFontMap(map, '7', x, y, 4, 7);
			x = Helper.AddFontMap(map, '8', x, y, 4, 7);
			x = Helper.AddFontMap(map, '9', x, y, 4, 7);
			x = Helper.AddFontMap(map, '0', x, y, 4, 7);
			x = Helper.AddFontMap(map, ' ', x, y, 3, 7);
			x = 0;
			y += 7;
			x = Helper.AddFontMap(map, '!', x, y, 2, 7);
			x = Helper.AddFontMap(map, '@', x, y, 5, 7);
			x = Helper.AddFontMap(map, '#', x, y, 6, 7);
			x = Helper.AddFontMap(map, '$', x, y, 6, 7);
			x = Helper.AddFontMap(map, '%', x, y, 4, 7);
			x = Helper.AddFontMap(map, '^', x, y, 4, 7);
			x = Helper.AddFontMap(map, '&', x, y, 5, 7);
			x = Helper.AddFontMap(map, '*', x, y, 6, 7);
			x = Helper.AddFontMap(map, '(', x, y, 3, 7);
			x = Helper.AddFontMap(map, ')', x, y, 3, 7);
			x = Helper.AddFontMap(map, '<', x, y, 4, 7);
			x = Helper.AddFontMap(map, '>', x, y, 4, 7);
			x = Helper.AddFontMap(map, '{', x, y, 3, 7);
			x = Helper.AddFontMap(map, '}', x, y, 3, 7);
			x = Helper.AddFontMap(map, '+', x, y, 4, 7);
			x = Helper.AddFontMap(map, '-', x, y, 4, 7);
			x = Helper.AddFontMap(map, '/', x, y, 4, 7);
			x = Helper.AddFontMap(map, '\\', x, y, 4, 7);
			x = Helper.AddFontMap(map, '[', x, y, 3, 7);
			x = Helper.AddFontMap(map, ']', x, y, 3, 7);
			x = Helper.AddFontMap(map, '|', x, y, 2, 7);
			x = Helper.AddFontMap(map, '?', x, y, 4, 7);
			x = Helper.AddFontMap(map, ',', x, y, 2, 7);
			x = Helper.AddFontMap(map, '.', x, y, 2, 7);
			x = Helper.AddFontMap(map, '=', x, y, 4, 7);
			x = Helper.AddFontMap(map, ':', x, y, 2, 7);
			x = Helper.AddFontMap(map, ';', x, y, 2, 7);
			x = Helper.AddFontMap(map, '~', x, y, 6, 7);
			x = Helper.AddFontMap(map, '\'', x, y, 2, 7);
			x = Helper.AddFontMap(map, '`', x, y, 3, 7);
			x = Helper.AddFontMap(map, '"', x, y, 4, 7);
			return map;
		}

		/// <summary>
		/// Same walk for the large glyphs, with a row height of 9 and the first row at y 28,
		/// directly below the four 7-pixel rows of the small font.
		/// </summary>
		private static Hashtable CreateLargeFontMap()
		{
			Hashtable map = new Hashtable(93);
			int x = 0;
			int y = 28;
			x = Helper.AddFontMap(map, 'A', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'B', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'C', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'D', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'E', x, y, 5, 9);
			x = Helper.AddFontMap(map, 'F', x, y, 5, 9);
			x = Helper.AddFontMap(map, 'G', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'H', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'I', x, y, 3, 9);
			x = Helper.AddFontMap(map, 'J', x, y, 4, 9);
			x = Helper.AddFontMap(map, 'K', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'L', x, y, 5, 9);
			x = Helper.AddFontMap(map, 'M', x, y, 8, 9);
			x = Helper.AddFontMap(map, 'N', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'O', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'P', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'Q', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'R', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'S', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'T', x, y, 5, 9);
			x = Helper.AddFontMap(map, 'U', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'V', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'W', x, y, 8, 9);
			x = Helper.AddFontMap(map, 'X', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'Y', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'Z', x, y, 6, 9);
			x = 0;
			y += 9;
			x = Helper.AddFontMap(map, 'a', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'b', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'c', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'd', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'e', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'f', x, y, 4, 9);
			x = Helper.AddFontMap(map, 'g', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'h', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'i', x, y, 3, 9);
			x = Helper.AddFontMap(map, 'j', x, y, 4, 9);
			x = Helper.AddFontMap(map, 'k', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'l', x, y, 3, 9);
			x = Helper.AddFontMap(map, 'm', x, y, 8, 9);
			x = Helper.AddFontMap(map, 'n', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'o', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'p', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'q', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'r', x, y, 5, 9);
			x = Helper.AddFontMap(map, 's', x, y, 6, 9);
			x = Helper.AddFontMap(map, 't', x, y, 5, 9);
			x = Helper.AddFontMap(map, 'u', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'v', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'w', x, y, 8, 9);
			x = Helper.AddFontMap(map, 'x', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'y', x, y, 6, 9);
			x = Helper.AddFontMap(map, 'z', x, y, 6, 9);
			x = 0;
			y += 9;
			x = Helper.AddFontMap(map, '1', x, y, 5, 9);
			x = Helper.AddFontMap(map, '2', x, y, 6, 9);
			x = Helper.AddFontMap(map, '3', x, y, 6, 9);
			x = Helper.AddFontMap(map, '4', x, y, 6, 9);
			x = Helper.AddFontMap(map, '5', x, y, 6, 9);
			x = Helper.AddFontMap(map, '6', x, y, 6, 9);
			x = Helper.AddFontMap(map, '7', x, y, 6, 9);
			x = Helper.AddFontMap(map, '8', x, y, 6, 9);
			x = Helper.AddFontMap(map, '9', x, y, 6, 9);
			x = Helper.AddFontMap(map, '0', x, y, 6, 9);
			x = Helper.AddFontMap(map, ' ', x, y, 6, 9);
			x = 0;
			y += 9;
			x = Helper.AddFontMap(map, '!', x, y, 3, 9);
			x = Helper.AddFontMap(map, '@', x, y, 6, 9);
			x = Helper.AddFontMap(map, '#', x, y, 8, 9);
			x = Helper.AddFontMap(map, '$', x, y, 6, 9);
			x = Helper.AddFontMap(map, '%', x, y, 7, 9);
			x = Helper.AddFontMap(map, '^', x, y, 6, 9);
			x = Helper.AddFontMap(map, '&', x, y, 7, 9);
			x = Helper.AddFontMap(map, '*', x, y, 8, 9);
			x = Helper.AddFontMap(map, '(', x, y, 4, 9);
			x = Helper.AddFontMap(map, ')', x, y, 4, 9);
			x = Helper.AddFontMap(map, '<', x, y, 6, 9);
			x = Helper.AddFontMap(map, '>', x, y, 6, 9);
			x = Helper.AddFontMap(map, '{', x, y, 5, 9);
			x = Helper.AddFontMap(map, '}', x, y, 5, 9);
			x = Helper.AddFontMap(map, '+', x, y, 7, 9);
			x = Helper.AddFontMap(map, '-', x, y, 6, 9);
			x = Helper.AddFontMap(map, '/', x, y, 5, 9);
			x = Helper.AddFontMap(map, '\\', x, y, 5, 9);
			x = Helper.AddFontMap(map, '[', x, y, 4, 9);
			x = Helper.AddFontMap(map, ']', x, y, 4, 9);
			x = Helper.AddFontMap(map, '|', x, y, 3, 9);
			x = Helper.AddFontMap(map, '?', x, y, 6, 9);
			x = Helper.AddFontMap(map, ',', x, y, 4, 9);
			x = Helper.AddFontMap(map, '.', x, y, 3, 9);
			x = Helper.AddFontMap(map, '=', x, y, 5, 9);
			x = Helper.AddFontMap(map, ':', x, y, 3, 9);
			x = Helper.AddFontMap(map, ';', x, y, 4, 9);
			x = Helper.AddFontMap(map, '~', x, y, 9, 9);
			x = Helper.AddFontMap(map, '\'', x, y, 3, 9);
			x = Helper.AddFontMap(map, '`', x, y, 4, 9);
			x = Helper.AddFontMap(map, '"', x, y, 6, 7);
			return map;
		}


		/// <summary>
		/// Records one glyph and returns the x where the next glyph in the row starts.
		/// Hashtable.Add throws on a repeated key, so each character may appear only once per map.
		/// </summary>
		private static int AddFontMap(Hashtable fontMap, char c, int x, int y, int width, int height)
		{
			fontMap.Add(c, new Rectangle(x, y, width, height));
			return x + width;
		}

		/// <summary>
		/// Looks up a small glyph. A character with no entry, such as an accented letter, falls
		/// back to the space glyph (3 by 7), because the Hashtable indexer yields null for a
		/// missing key.
		/// </summary>
		public static Rectangle GetSmallFontRect(char c)
		{
			object o = SmallFontMap[c];
			if (o != null)
				return (Rectangle)o;
			return (Rectangle)SmallFontMap[' '];
		}

		/// <summary>
		/// Same lookup on the large map, where the fallback space glyph is 6 by 9.
		/// </summary>
		public static Rectangle GetLargeFontRect(char c)
		{
			object o = LargeFontMap[c];
			if (o != null)
				return (Rectangle)o;
			return (Rectangle)LargeFontMap[' '];
		}

		/// <summary>
		/// Sums glyph widths and keeps the tallest glyph height, with no spacing between glyphs.
		/// For example, "Hi" in Regular measures 4 + 2 = 6 by 7. An empty string measures 0 by 0
		/// and never reaches the style check.
		/// </summary>
		public static SizeF MeasureString(string text, FontStyle style)
		{
			int width = 0;
			int height = 0;
			for (int index = 0; index < text.Length; index++)
			{
				Rectangle rect;
				switch (style)
				{
					case FontStyle.Regular:
						rect = GetSmallFontRect(text[index]);
						break;

					case FontStyle.Bold:
						rect = GetLargeFontRect(text[index]);
						break;

					// Only Regular and Bold are accepted. Any other value, including combined
					// flags such as Bold | Italic, throws.
					default:
						throw new InvalidOperationException("Invalid FontStyle");
				}
				width += rect.Width;
				height = Math.Max(height, rect.Height);
			}
			return new SizeF(width, height);
		}

		/// <summary>
		/// Draws glyph by glyph from the recolored sheet, advancing posX by each glyph's width, so
		/// the output covers exactly the size MeasureString reports. The float position is
		/// truncated to whole pixels once, before the loop.
		/// </summary>
		public static void DrawString(Graphics g, string text, FontStyle style, Color color, float x, float y)
		{
			int posX = (int)x;
			int posY = (int)y;
			
			// The sheet and attributes are fetched once for the whole string rather than per
			// glyph.
			Bitmap fontImage = GetFontImage(color);
			ImageAttributes fontAttr = GetImageAttributes(color);

			for (int index = 0; index < text.Length; index++)
			{
				Rectangle rect;
				switch (style)
				{
					case FontStyle.Regular:
						rect = GetSmallFontRect(text[index]);
						break;

					case FontStyle.Bold:
						rect = GetLargeFontRect(text[index]);
						break;

					default:
						throw new InvalidOperationException("Invalid FontStyle");
				}
				g.DrawImage(fontImage, new Rectangle(posX, posY, rect.Width, rect.Height), rect.X, rect.Y, rect.Width, rect.Height, GraphicsUnit.Pixel, fontAttr);
				posX += rect.Width;
			}
		}

		/// <summary>
		/// Variant that stops at a pixel budget: width shrinks by each glyph's width, and each
		/// glyph is clipped to what remains, down to zero. For example, Regular "ABC" with width 10
		/// draws A and B whole and only the left 2 columns of C. Here the sheet and attributes are
		/// looked up for each glyph, and x is truncated at each draw.
		/// </summary>
		public static void DrawString(Graphics g, string text, FontStyle style, Color color, float x, float y, float width)
		{
			for (int index = 0; index < text.Length; index++)
			{
				Rectangle rect;
				switch (style)
				{
					case FontStyle.Regular:
						rect = GetSmallFontRect(text[index]);
						break;

					case FontStyle.Bold:
						rect = GetLargeFontRect(text[index]);
						break;

					default:
						throw new InvalidOperationException("Invalid FontStyle");
				}

				g.DrawImage(GetFontImage(color), new Rectangle((int)x, (int)y, (int)Math.Min(Math.Max(0, width), rect.Width), rect.Height), rect.X, rect.Y, (int)Math.Min(Math.Max(0, width), rect.Width), rect.Height, GraphicsUnit.Pixel, GetImageAttributes(color));
				
				x += rect.Width;
				width -= rect.Width;
			}
		}

		#endregion Fonts

		#region Image loading

		/// <summary>
		/// Loads the image from the assembly of the method that calls this one, so the resource
		/// name must exist in that caller's assembly. The finally block closes the stream even when
		/// the Bitmap constructor throws. The null check covers GetManifestResourceStream returning
		/// null for an unknown name.
		/// </summary>
		public static Bitmap CreateBitmapFromResource(String name)
		{
			Stream s = null;
			try
			{
				s = Assembly.GetCallingAssembly().GetManifestResourceStream(name);
				return new Bitmap(s);
			}
			finally
			{
				if (s != null)
					s.Close();
			}
		}

		#endregion Image loading


		#region Image attributes

		/// <summary>
		/// When these attributes are used, pixels whose color lies between colorLow and colorHigh
		/// are drawn as transparent.
		/// </summary>
		public static ImageAttributes CreateImageAttributes(Color colorLow, Color colorHigh)
		{
			ImageAttributes attrs = new ImageAttributes();
			attrs.SetColorKey(colorLow, colorHigh);
			return attrs;
		}

		#endregion Image attributes

		#region Miscellaneous

		/// <summary>
		/// Clamps value into the inclusive range. For example, with 0 and 10, a value of 12 gives
		/// 10 and -3 gives 0.
		/// </summary>
		public static int BoundValue(int value, int minValue, int maxValue)
		{
			if (minValue > maxValue)
				throw new ArgumentException("minValue must be smaller or equal to maxValue", "minValue");
			return Math.Max(minValue, Math.Min(maxValue, value));
		}

		/// <summary>
		/// Folds value into the range from minValue up to but excluding maxValue by repeatedly
		/// subtracting the range length. For example, 25 with 0 and 10 becomes 15, then 5. Values
		/// already in range come back unchanged, and values below minValue throw instead of
		/// wrapping upward.
		/// </summary>
		public static int WrapValue(int value, int minValue, int maxValue)
		{
			if (value < minValue)
				throw new ArgumentException("value must be equal or larger than minValue", "value");
			while (value >= maxValue)
				value -= (maxValue - minValue);
			return value;
		}

		#endregion Miscellaneous

		#region Disposal helper methods & fields

		/// <summary>
		/// A 1x1 cyan bitmap, the same as DrawStringAsBitmap gives for an empty string.
		/// </summary>
		public static readonly Bitmap EmptyBitmap = CreateEmptyBitmap();

		/// <summary>
		/// Disposes the object and nulls the caller's variable through ref, so a second call with
		/// the same variable does nothing.
		/// </summary>
		public static void DisposeBitmap(ref Bitmap bitmap)
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}

		/// <summary>
		/// The overloads that follow repeat this pattern for each drawable type, because a ref
		/// argument must match the parameter's declared type exactly.
		/// </summary>
		public static void DisposeDrawable(ref Quanonor.PocketPC.Drawing.GraphicsUI.Drawable2 drawable)
		{
			if (drawable != null)
			{
				drawable.Dispose();
				drawable = null;
			}
		}

		/// <summary>
		/// Removes the drawable from the container before disposing it, so the container no longer
		/// holds a disposed item. A null container skips the removal.
		/// </summary>
		public static void DisposeDrawable(ref Quanonor.PocketPC.Drawing.GraphicsUI.Drawable2 drawable, Quanonor.PocketPC.Drawing.GraphicsUI.DrawableCollection2 container)
		{
			if (drawable != null)
			{
				if (container != null)
				{
					container.Remove(drawable);
				}
				drawable.Dispose();
				drawable = null;
			}
		}

		public static void DisposeDrawable(ref Quanonor.PocketPC.Drawing.GraphicsUI.BitmapDrawable drawable)
		{
			if (drawable != null)
			{
				drawable.Dispose();
				drawable = null;
			}
		}

		public static void DisposeDrawable(ref Quanonor.PocketPC.Drawing.GraphicsUI.BitmapDrawable drawable, Quanonor.PocketPC.Drawing.GraphicsUI.DrawableCollection2 container)
		{
			if (drawable != null)
			{
				if (container != null)
				{
					container.Remove(drawable);
				}
				drawable.Dispose();
				drawable = null;
			}
		}

		public static void DisposeDrawable(ref Quanonor.PocketPC.Drawing.GraphicsUI.DrawableCollection2 drawable)
		{
			if (drawable != null)
			{
				drawable.Dispose();
				drawable = null;
			}
		}

		public static void DisposeDrawable(ref TextDrawable drawable)
		{
			if (drawable != null)
			{
				drawable.Dispose();
				drawable = null;
			}
		}

		public static void DisposeDrawable(ref TextDrawable drawable, Quanonor.PocketPC.Drawing.GraphicsUI.DrawableCollection2 container)
		{
			if (drawable != null)
			{
				if (container != null)
				{
					container.Remove(drawable);
				}
				drawable.Dispose();
				drawable = null;
			}
		}

		#endregion Disosal helper methods & fields

		#region Misc. helper methods & fields

		/// <summary>
		/// Builds a new 1 by 1 cyan bitmap on every call.
		/// </summary>
		private static Bitmap CreateEmptyBitmap()
		{
			Bitmap bitmap = new Bitmap(1, 1);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(Color.Cyan);
			return bitmap;
		}

		public static Bitmap DrawStringAsBitmap(string message, FontStyle style, Color color)
		{
			// Each empty string gets its own bitmap, since callers dispose what they are given.
			if (message.Length == 0)
				return CreateEmptyBitmap();
			// Sizes the bitmap from MeasureString, rounded up, then clears it to cyan and draws at
			// the origin. Because the glyph background is keyed out, cyan remains around the
			// strokes. For example, "Hi" in Regular yields a 6 by 7 bitmap.
			SizeF stringSize = MeasureString(message, style);
			Bitmap bitmap = new Bitmap((int)Math.Ceiling(stringSize.Width), (int)Math.Ceiling(stringSize.Height));
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Cyan);
				DrawString(g, message, style, color, 0, 0);
			}
			return bitmap;
		}

		/// <summary>
		/// Wraps the bitmap from DrawStringAsBitmap in a new BitmapDrawable and returns it typed as
		/// Drawable2.
		/// </summary>
		public static Drawable2 DrawStringAsDrawable(string message, FontStyle style, Color color)
		{
			Bitmap bitmap = DrawStringAsBitmap(message, style, color);
			BitmapDrawable drawable = new BitmapDrawable();
			drawable.Bitmap = bitmap;
			return drawable;
		}

		/// <summary>
		/// Copies the top-left area of the image, the same size as destRect, at 1:1 into destRect,
		/// so a larger image is cropped rather than scaled to fit.
		/// </summary>
		public static void DrawImageUnscaled(Graphics g, Image image, Rectangle destRect, ImageAttributes imageAttr)
		{
			g.DrawImage(image, destRect, 0, 0, destRect.Width, destRect.Height, GraphicsUnit.Pixel, imageAttr);
		}

		#endregion Misc. helper methods & fields
	}
}
