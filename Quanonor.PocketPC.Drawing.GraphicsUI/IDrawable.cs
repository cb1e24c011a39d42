/*
 * Sets out the members a drawable element exposes: position and size, which can be read or set as
 * a whole or one value at a time; a background color and visibility; a read-only mask; drawing at
 * an offset; and events raised on invalidation and on changes to bounds and mask.
 */
using System;
using System.Drawing;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
	public interface IDrawable
	{
		event BoundsChangedEventHandler BoundsChanged;

		event EventHandler MaskChanged;

		event InvalidatedEventHandler Invalidated;

		Rectangle Bounds { get; set; }

		Color BackColor { get; set; }

		Point Location { get; set; }

		Region Mask { get; }

		Size Size { get; set; }

		bool IsVisible { get; set; }

		int Left { get; set; }

		int Top { get; set; }

		int Width { get; set; }

		int Height { get; set; }

		void Draw(Graphics g, Point offset);

		void Invalidate();

		void Invalidate(Rectangle rect);
	}
}
