using System;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.TheLibrary.Screen
{
    /// <summary>
    /// Provides methods to query screen size, orientation and resolution.
    /// </summary>
    public sealed class OrientationAware
    {
        /// <summary>
        /// Provides identifiers for system settings.
        /// </summary>
        public enum SystemMetric
        {
            /// <summary>
            /// Screen width in pixels.
            /// </summary>
            ScreenWidth,

            /// <summary>
            /// Screen height in pixels.
            /// </summary>
            ScreenHeight,
        }

        /// <summary>
        /// Retrieves the specified system metric.
        /// </summary>
        /// <param name="nIndex">Specifies the system metric to be retrieved.</param>
        /// <returns>The requested system metric. If the specified metric is unknown, the method returns 0.</returns>
        [DllImport("coredll.dll")]
        public static extern int GetSystemMetrics(SystemMetric nIndex);

        /// <summary>
        /// Gets the zoom factor compared to an 240x320 Pocket PC (e.g. a 480x640 device returns 2).
        /// </summary>
        /// <returns>Zoom factor.</returns>
        public static int GetFactor()
        {
            // Integer division: 96 dpi gives 1 and 192 dpi gives 2. Throws whenever GetDpi or
            // GetOrientation throws.
            return GetDpi()/96;
        }

        /// <summary>
        /// Gets the DPI of the device.
        /// </summary>
        /// <returns>DPI of device.</returns>
        /// <exception cref="System.InvalidOperationException">GetOrientation() failed.</exception>
        public static int GetDpi()
        {
            // DPI is inferred from the size class, not queried. Every QVGA orientation maps to 96
            // and every VGA orientation to 192.
            switch (GetOrientation())
            {
                case ScreenOrientation.QvgaLandscape:
                    return 96;
                case ScreenOrientation.QvgaPortrait:
                    return 96;
                case ScreenOrientation.QvgaSquare:
                    return 96;
                case ScreenOrientation.VgaLandscape:
                    return 192;
                case ScreenOrientation.VgaPortrait:
                    return 192;
                case ScreenOrientation.VgaSquare:
                    return 192;
            }
            // Not reached while GetOrientation returns only the six members, because it throws
            // first for unknown sizes.
            throw new InvalidOperationException("Unknown DPI");
        }

        /// <summary>
        /// Gets the screen width (240 px, 320 px, 480 px or 640 px).
        /// </summary>
        /// <returns>Screen width</returns>
        public static int GetScreenWidth()
        {
            // The implicit enum values, 0 for ScreenWidth and 1 for ScreenHeight, are the indexes
            // passed to the native call, so the member order must stay.
            return GetSystemMetrics(SystemMetric.ScreenWidth);
        }

        /// <summary>
        /// Gets the screen height.
        /// </summary>
        /// <returns>Screen height</returns>
        public static int GetScreenHeight()
        {
            return GetSystemMetrics(SystemMetric.ScreenHeight);
        }

        /// <summary>
        /// Gets the current screen orientation.
        /// </summary>
        /// <returns><see cref="ScreenOrientation"/> value.</returns>
        /// <exception cref="System.InvalidOperationException">Unknown screen size.</exception>
        public static ScreenOrientation GetOrientation()
        {
            int width = GetScreenWidth();
            int height = GetScreenHeight();

            // Only the width is matched exactly. Height only separates square from portrait, and
            // widths 320 and 640 count as landscape whatever the height. Example: 240x320 is
            // QvgaPortrait and 240x240 is QvgaSquare. Any other width throws.
            if (width == 240)
            {
                if (height <= 240)
                {
                    return ScreenOrientation.QvgaSquare;
                }
                else
                {
                    return ScreenOrientation.QvgaPortrait;
                }
            }
            else if (width == 320)
            {
                return ScreenOrientation.QvgaLandscape;
            }
            else if (width == 480)
            {
                if (height <= 480)
                {
                    return ScreenOrientation.VgaSquare;
                }
                else
                {
                    return ScreenOrientation.VgaPortrait;
                }
            }
            else if (width == 640)
            {
                return ScreenOrientation.VgaLandscape;
            }
            throw new InvalidOperationException(string.Format("Unknown orientation with size {0}x{1}", width, height));
        }
    }
}
