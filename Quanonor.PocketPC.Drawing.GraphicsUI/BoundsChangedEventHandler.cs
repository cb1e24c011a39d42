									
/*
 * Declares the handler signature for events reporting changed bounds.
 */
namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
	public delegate void BoundsChangedEventHandler(object sender,
		BoundsChangedEventArgs e);
}
