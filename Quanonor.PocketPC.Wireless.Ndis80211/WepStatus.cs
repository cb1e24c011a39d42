/*
 * Integer codes for an adapter's WEP state; Enabled is 0, so a default-initialised WepStatus reads
 * as Enabled.
 */
namespace Quanonor.PocketPC.Wireless.Ndis80211 {
    public enum WepStatus {
        Enabled = 0,
        Disabled = 1,
        KeyAbsent = 2,
        NotSupported = 3
    }
}
