using System.Windows.Forms;

namespace Quanonor.PocketPC.TheLibrary.Windows.Forms
{
    /// <summary>
    /// Contains event data for the <see cref="TabControlInitializer.Initialize"/> event.
    /// </summary>
    public class InitializeEventArgs
    {
        /// <summary>
        /// Internal, so only the library creates these. The class does not derive from EventArgs,
        /// which is why a dedicated delegate type is used.
        /// </summary>
        internal InitializeEventArgs(TabPage tabPage)
        {
            _tabPage = tabPage;
        }

        /// <summary>
        /// Gets the <see cref="TabPage"/> that is being initialized.
        /// </summary>
        public TabPage TabPage
        {
            get
            {
                return _tabPage;
            }
        }

        private TabPage _tabPage;
    }
}
