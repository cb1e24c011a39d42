/*
 * Delegate signature for events that pass a DebugMessageEventArgs message.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Diagnostics
{
    public delegate void DebugMessageEventHandler(object sender, DebugMessageEventArgs args);
}
