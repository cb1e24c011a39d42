namespace Quanonor.PocketPC.Gps.Nmea
{
    /// <summary>
    /// Provides the possible values of an <see cref="Event"/>'s <see cref="Event.Indicator"/>.
    /// </summary>
    public enum Indicator
    {
        North,
        East,
        South,
        West,
        /// <summary>
        /// Used when a received direction is not one of the four letters.
        /// </summary>
        Unknown
    }
}
