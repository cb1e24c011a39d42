namespace Quanonor.PocketPC.Wireless.WifiGraph.Support
{
    /// <summary>
    /// Possible support states.
    /// </summary>
    public enum SupportMode
    {
        /// <summary>
        /// The device is fully supported
        /// </summary>
        FullySupported = 0,
        /// <summary>
        /// The device is partially supported
        /// </summary>
        PartiallySupported,
        /// <summary>
        /// The device is not supported
        /// </summary>
        NotSupported,
    }
}
