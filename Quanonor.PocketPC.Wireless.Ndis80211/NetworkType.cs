/*
 * Integer codes for radio network types; the declaration order differs from the numeric order,
 * since Ofdm5Ghz is 2 and Ofdm24Ghz is 3.
 */
namespace Quanonor.PocketPC.Wireless.Ndis80211 {
    public enum NetworkType {
        FrequencyHopping = 0,
        DirectSequencing = 1,
        Ofdm24Ghz = 3,
        Ofdm5Ghz = 2
    }
}
