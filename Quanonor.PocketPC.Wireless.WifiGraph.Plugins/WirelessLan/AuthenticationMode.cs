/*
 * Lists wireless authentication modes, from open and shared to WPA variants.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public enum AuthenticationMode
    {
        Open,
        Shared,
        AutoSwitch,
        Wpa,
        WpaPsk,
        WpaNone
    }
}
