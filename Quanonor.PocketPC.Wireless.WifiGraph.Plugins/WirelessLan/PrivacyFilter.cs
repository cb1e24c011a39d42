/*
 * Two privacy filter settings: AcceptAll and Filter8021xWep.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public enum PrivacyFilter
    {
        AcceptAll,
        Filter8021xWep
    }
}
