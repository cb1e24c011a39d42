/*
 * Fixed integer codes for an adapter's power setting, from continuous access to two levels of
 * power saving.
 */
namespace Quanonor.PocketPC.Wireless.Ndis80211 {
    public enum PowerMode {
        ContinuousAccessMode = 0,
        MaximumPowerSaving = 1,
        FastPowerSaving = 2
    }
}
