using System;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Provides general helper methods.
    /// </summary>
    public sealed class Helper
    {
        private Helper()
        {
        }

        /// <summary>
        /// Bounds a value between two values.
        /// </summary>
        /// <param name="value">Value to bound.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <returns>Bounded value.</returns>
        /// <exception cref="System.ArgumentException"><paramref name="minValue" /> is larger than <paramref name="maxValue" />.</exception>
        public static int BoundValue(int value, int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentException("minValue must be smaller or equal to maxValue", "minValue");
            }
            // Example: BoundValue(15, 0, 10) is 10, BoundValue(-3, 0, 10) is 0 and BoundValue(7,
            // 0, 10) is 7.
            return System.Math.Max(minValue, System.Math.Min(maxValue, value));
        }

        /// <summary>
        /// Wraps a value the a specific range.
        /// </summary>
        /// <param name="value">Value to wrap.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <returns>Wrapped value.</returns>
        /// <exception cref="System.ArgumentException"><paramref name="value" /> is smaller than <paramref name="minValue" />.</exception>
        public static int WrapValue(int value, int minValue, int maxValue)
        {
            // maxValue is exclusive. Values at or above it drop by the range width until they fit,
            // and values already in range come back unchanged. Example: WrapValue(370, 0, 360) is
            // 10 and WrapValue(725, 0, 360) is 5.
            if (value < minValue)
            {
                throw new ArgumentException("value must be equal or larger than minValue", "value");
            }
            while (value >= maxValue)
            {
                value -= (maxValue - minValue);
            }
            return value;
        }
    }
}
