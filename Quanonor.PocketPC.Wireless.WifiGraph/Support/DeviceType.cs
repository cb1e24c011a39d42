namespace Quanonor.PocketPC.Wireless.WifiGraph.Support
{
    /// <summary>
    /// Possible type of devices
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// The device is internal to the OS
        /// </summary>
        Internal = 0,
        /// <summary>
        /// The device is a Compact Flash device.
        /// </summary>
        CompactFlash,
        /// <summary>
        /// The device is a SDIO device.
        /// </summary>
        Sdio,
        /// <summary>
        /// The device can't be identified
        /// </summary>
        Unknown,
    }

}
