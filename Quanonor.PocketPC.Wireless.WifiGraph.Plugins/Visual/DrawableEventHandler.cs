/*
 * Delegate signature for events that pass a single IDrawable.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual
{
    public delegate void DrawableEventHandler(object sender, DrawableEventArgs e);
}
