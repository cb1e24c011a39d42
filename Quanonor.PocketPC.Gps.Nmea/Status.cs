namespace Quanonor.PocketPC.Gps.Nmea
{
    /// <summary>
    /// Provides the possible values of an <see cref="Event"/>'s <see cref="Event.Status"/>.
    /// </summary>
    public enum Status
    {
        Valid,
        /// <summary>
        /// Marks data the receiver reports as not usable.
        /// </summary>
        Invalid,
    }
}
