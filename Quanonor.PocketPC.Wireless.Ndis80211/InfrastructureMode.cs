/*
 * Fixed integer codes for how a wireless network is organised, ad-hoc or through an access point.
 */
namespace Quanonor.PocketPC.Wireless.Ndis80211 {
    public enum InfrastructureMode {
        Ibss = 0,		    // ad-hoc
        Infrastructure = 1,	// access point
        AutoUnknown = 2
    }
}
