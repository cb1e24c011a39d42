/*
 * Handler signature for update notifications carrying UpdatedEventArgs.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
    public delegate void UpdatedEventHandler(object sender, UpdatedEventArgs args);
}
