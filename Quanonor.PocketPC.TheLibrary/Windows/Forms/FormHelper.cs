using System.Drawing;

namespace Quanonor.PocketPC.TheLibrary.Windows.Forms
{
    /// <summary>
    /// Provides helper methods for user interface related stuff.
    /// </summary>
    public sealed class FormHelper
    {
        private FormHelper()
        {
        }

        /// <summary>
        /// Draws the "indent ruler" below the title control.
        /// </summary>
        /// <param name="g"><see cref="Graphics"/> instance to use to draw with.</param>
        public static void DrawRuler(Graphics g)
        {
            // 28 is a y position in 96-dpi units; the overload below doubles it on VGA.
            DrawRuler(g, 28);
        }

        /// <summary>
        /// Draws the "indent ruler" below the title control.
        /// </summary>
        /// <param name="g"><see cref="Graphics"/> instance to use to draw with.</param>
        /// <param name="offsetY">Absolute Y-coordinate to draw the ruler horizontaly.</param>
        public static void DrawRuler(Graphics g, int offsetY)
        {
            int screenWidth = Screen.OrientationAware.GetScreenWidth();

            // At 192 dpi the y position doubles and the insets widen from 7/8 to 15/16 pixels.
            // Example: DrawRuler(g) draws at y 28 on QVGA and y 56 on VGA.
            if (Screen.OrientationAware.GetDpi() == 96)
            {
                g.DrawLine(RulerPen, 7, offsetY, screenWidth - 8, offsetY);
            }
            else
            {
                g.DrawLine(RulerPen, 15, offsetY*2, screenWidth - 16, offsetY*2);
            }
        }

        private static readonly Pen RulerPen = new Pen(Color.LightGray);
    }
}
