/*
 * Holds icon drawing resources, built once in the static constructor and shared within the
 * assembly: background and selected-background brushes, a border pen, and image attributes keyed
 * on Color.Transparent. The private constructor prevents instances.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Quanonor.PocketPC.Drawing.GraphicsUI
{
    internal class Settings
    {
        internal static readonly Brush IconBackgroundBrush;
        internal static readonly Brush IconSelectedBackgroundBrush;
        internal static readonly Pen IconBorderPen;
        internal static readonly ImageAttributes IconImageAttributes;

        private Settings()
        {
        }

        static Settings()
        {
            IconBackgroundBrush = new SolidBrush(Color.White);
            IconSelectedBackgroundBrush = new SolidBrush(Color.Navy);
            IconBorderPen = new Pen(Color.FromArgb(0x999999));
            IconImageAttributes = new ImageAttributes();
            IconImageAttributes.SetColorKey(Color.Transparent, Color.Transparent);
        }
    }
}
