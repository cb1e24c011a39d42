using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    /// <summary>
    /// Supported rates a network reports; a network can list several.
    /// </summary>
    [Flags]
    public enum DataRate
    {
        DataRate54Mbps,
        DataRate48Mbps,
        DataRate36Mbps,
        DataRate24Mbps,
        DataRate18Mbps,
        DataRate12Mbps,
        DataRate9Mbps,
        DataRate6Mbps,
        DataRate11Mbps,
        DataRate5dot5Mbps,
        DataRate2Mbps,
        DataRate1Mbps
    }
}
