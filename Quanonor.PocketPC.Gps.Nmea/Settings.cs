/*
 * Fixed constants for reading and parsing, shared through Default: the serial read chunk size and
 * the number styles used for NMEA fields.
 */
using System.Globalization;
namespace Quanonor.PocketPC.Gps.Nmea
{
    internal class Settings
    {
        public static readonly Settings Default = new Settings();

        internal readonly int BufferSize = 1024;

        /// <summary>
        /// Allows only digits and surrounding spaces: no sign, no thousands separator.
        /// </summary>
        internal readonly NumberStyles PureIntegerStyle =
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite;

        internal readonly NumberStyles PureFloatStyle =
            NumberStyles.AllowDecimalPoint |
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite;

        public Settings()
        {
        }
    }
}
