namespace Quanonor.PocketPC.Wireless.Ndis80211 {
    /// <summary>
    /// Values are list positions, not rates, and are not in speed order, so comparing values does
    /// not compare speeds.
    /// </summary>
    public enum DataRate {
        DataRate54Mbps = 0,
        DataRate48Mbps = 1,
        DataRate36Mbps = 2,
        DataRate24Mbps = 3,
        DataRate18Mbps = 4,
        DataRate12Mbps = 5,
        DataRate9Mbps = 6,
        DataRate6Mbps = 7,
        DataRate11Mbps = 8,
        DataRate5dot5Mbps = 9,
        DataRate2Mbps = 10,
        DataRate1Mbps = 11,
    }
}
