/*
 * Static helpers for integer ranges, plus one shared ImageAttributes that keys out cyan; the
 * private constructor prevents instances.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    public sealed class Helper
    {
        public static readonly ImageAttributes TransparentImageAttribute;

        static Helper()
        {
            TransparentImageAttribute = new ImageAttributes();
            // The low and high keys are both cyan, so only that exact color is drawn as
            // transparent with these attributes.
            TransparentImageAttribute.SetColorKey(Color.Cyan, Color.Cyan);
        }

        private Helper()
        {
        }

        /// <summary>
        /// Clamps into [minValue, maxValue]: in 0..10, 15 gives 10 and -3 gives 0. If minValue
        /// exceeds maxValue, minValue wins.
        /// </summary>
        public static int BoundValue(int value, int minValue, int maxValue)
        {
            return Math.Max(minValue, Math.Min(value, maxValue));
        }

        /// <summary>
        /// Wraps into the half-open range [minValue, maxValue) by adding or subtracting the span
        /// one step at a time. With 0..10, 12 gives 2 and -3 gives 7. An empty span returns
        /// minValue.
        /// </summary>
        public static int WrapValue(int value, int minValue, int maxValue)
        {
            int diff = maxValue - minValue;

            if (diff < 0)
            {
                throw new ArgumentException("maxValue must be >= minValue");
            }
            if (diff == 0)
            {
                return minValue;
            }

            while (value < minValue)
            {
                value += diff;
            }

            while (value >= maxValue)
            {
                value -= diff;
            }

            return value;
        }
    }
}
