namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
	/// <summary>
	/// Draws a bitmap at its own size, keyed by ColorKey: a WrappingBitmapDrawable left at offset 0.
	/// </summary>
	public class BitmapDrawable : WrappingBitmapDrawable
	{
	}
}
