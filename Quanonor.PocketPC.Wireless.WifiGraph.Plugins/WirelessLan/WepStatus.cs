/*
 * Possible WEP states: enabled, disabled, key absent or not supported.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public enum WepStatus
    {
        Enabled,
        Disabled,
        KeyAbsent,
        NotSupported
    }
}
