using System;

namespace Quanonor.PocketPC.TheLibrary.Math
{
    /// <summary>
    /// Provides methods to convert units.
    /// </summary>
    public sealed class UnitConverter
    {
        private UnitConverter()
        {
        }

        /// <summary>
        /// Convert knots to miles per hour.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double KnotsToMilesPerHour(double value)
        {
            // A knot is one nautical mile per hour, so the distance factor applies directly to the
            // speed.
            return NauticalMileToMiles(value);
        }

        /// <summary>
        /// Convert miles per hour to kilometers per hour.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double MilesPerHourToKilometersPerHour(double value)
        {
            // Miles per hour use the plain distance factor in the same way.
            return MilesToKilometers(value);
        }

        /// <summary>
        /// Convert knots to kilometers per hour.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double KnotsToKilometersPerHour(double value)
        {
            // Chains both factors: 1 knot is 1.1508 * 1.609, about 1.8516 km/h.
            return MilesToKilometers(KnotsToMilesPerHour(value));
        }

        /// <summary>
        /// Convert nautical miles to miles.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double NauticalMileToMiles(double value)
        {
            // The factor is rounded, so results are approximate. Example: 10 nautical miles gives
            // 11.508 miles.
            return value*1.1508;
        }

        /// <summary>
        /// Convert miles to kilometers.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double MilesToKilometers(double value)
        {
            return value*1.609;
        }

        /// <summary>
        /// Convert miles to feet.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double MilesToFeet(double value)
        {
            // Example: 2 miles is 10560 feet.
            return value*5280;
        }

        /// <summary>
        /// Convert kilograms to pounds.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double KilogramsToPounds(double value)
        {
            // Also a rounded factor: 5 kg gives 11 pounds.
            return value*2.2;
        }

        /// <summary>
        /// Convert pounds to ounces.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Converted value.</returns>
        public static double PoundsToOunces(double value)
        {
            // Example: 2.5 pounds is 40 ounces.
            return value*16;
        }
    }
}
