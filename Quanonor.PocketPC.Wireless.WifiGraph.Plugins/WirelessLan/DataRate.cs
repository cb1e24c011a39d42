using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    /// <summary>
    /// Supported rates a network reports; a network can list several, one bit each.
    /// </summary>
    [Flags]
    public enum DataRate
    {
        DataRate54Mbps = 1 << 0,
        DataRate48Mbps = 1 << 1,
        DataRate36Mbps = 1 << 2,
        DataRate24Mbps = 1 << 3,
        DataRate18Mbps = 1 << 4,
        DataRate12Mbps = 1 << 5,
        DataRate9Mbps = 1 << 6,
        DataRate6Mbps = 1 << 7,
        DataRate11Mbps = 1 << 8,
        DataRate5dot5Mbps = 1 << 9,
        DataRate2Mbps = 1 << 10,
        DataRate1Mbps = 1 << 11
    }
}
