/*
 * Radio kinds a Bss reports through its NetworkType property.
 */
namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public enum NetworkType
    {
        FrequencyHopping,
        DirectSequencing,
        Ofdm24Ghz,
        Ofdm5Ghz
    }
}
