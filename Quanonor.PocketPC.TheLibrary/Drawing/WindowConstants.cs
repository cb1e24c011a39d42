namespace Quanonor.PocketPC.TheLibrary.Drawing
{
    /// <summary>
    /// Provides layout constants shared by the forms.
    /// </summary>
    public sealed class WindowConstants
    {
        private WindowConstants()
        {
        }

        /// <summary>
        /// Margin, in pixels, between a form's edge and its content; the indent ruler runs from
        /// one pixel inside it to the same margin from the right edge.
        /// </summary>
        public const int FormDefaultBorder = 8;
    }
}
