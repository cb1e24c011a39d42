using System;
using System.Collections;
using System.Windows.Forms;

namespace Quanonor.PocketPC.TheLibrary.Windows.Forms
{
    /// <summary>
    /// Provides the event handler for the <see cref="TabControlInitializer.Initialize"/> event.
    /// </summary>
    public delegate void InitializeEventHandler(object sender, InitializeEventArgs args);

    /// <summary>
    /// Provides means to initialize <see cref="TabControl"/>s if the feature to initilize the control invisibly is enabled.
    /// </summary>
    public class TabControlInitializer
    {
        /// <summary>
        /// Creates a new TabControlInitializer.
        /// </summary>
        /// <param name="tabControl"></param>
        public TabControlInitializer(TabControl tabControl)
        {
            _tabControl = tabControl;
            // Only selection changes raise Initialize. The page selected when this object is
            // created is reported only if it is selected again later.
            _tabControl.SelectedIndexChanged += new EventHandler(ProcessSelectedIndexChanged);
            // The capacity is only a hint; pages added later are still tracked.
            _visitedTabPages = new ArrayList(_tabControl.TabPages.Count);
        }

        /// <summary>
        /// Raised when a <see cref="TabPage"/> is initialized.
        /// </summary>
        public event InitializeEventHandler Initialize;

        /// <summary>
        /// Raises the InitializeEvent.
        /// </summary>
        /// <param name="args">Inforamation to raise the event with.</param>
        protected virtual void OnInitialize(InitializeEventArgs args)
        {
            if (Initialize != null)
            {
                Initialize(this, args);
            }
        }

        private void ProcessSelectedIndexChanged(object sender, EventArgs args)
        {
            // With no page selected there is nothing to initialize.
            if (_tabControl.SelectedIndex < 0)
                return;
            TabPage tabPage = _tabControl.TabPages[_tabControl.SelectedIndex];
            // Pages are tracked by reference, so each TabPage raises Initialize at most once per
            // initializer.
            if (!_visitedTabPages.Contains(tabPage))
            {
                _visitedTabPages.Add(tabPage);
                OnInitialize(new InitializeEventArgs(tabPage));
            }
        }

        private TabControl _tabControl;
        private ArrayList _visitedTabPages;
    }
}
