/*
 * Power modes: continuous access or one of two power-saving levels.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public enum PowerMode
    {
        ContinuousAccessMode,
        MaximumPowerSaving,
        FastPowerSaving
    }
}
