/*
 * Network modes: Ibss, Infrastructure, or AutoUnknown.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public enum InfrastructureMode
    {
        Ibss,
        Infrastructure,
        AutoUnknown
    }
}
