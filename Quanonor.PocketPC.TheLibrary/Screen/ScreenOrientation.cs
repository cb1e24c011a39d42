namespace Quanonor.PocketPC.TheLibrary.Screen
{
    /// <summary>
    /// Provides screen orientation values.
    /// </summary>
    public enum ScreenOrientation
    {
        /// <summary>QVGA Portrait (240x320).</summary>
        QvgaPortrait = 0,

        /// <summary>QVGA Landscape (320x240).</summary>
        QvgaLandscape = 1,

        /// <summary>QVGA Square (240x240).</summary>
        QvgaSquare = 2,

        /// <summary>VGA Portrait (480x640).</summary>
        VgaPortrait = 3,

        /// <summary>VGA Landscape (640x480).</summary>
        VgaLandscape = 4,

        /// <summary>VGA Square (480x480).</summary>
        VgaSquare = 5,
    }
}
