/*
 * Declares the handler signature for events reporting invalidated areas.
 */
namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
	public delegate void InvalidatedEventHandler(object sender, InvalidatedEventArgs e);
}
