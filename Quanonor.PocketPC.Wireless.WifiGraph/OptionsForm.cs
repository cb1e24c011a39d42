/*
 * Builds a tabbed options window for the program. Its pages let the user open a visualizer
 * plug-in's settings, mark data feeder types for auto-start, start, stop and configure a TCP
 * server, read the disclaimer, browse tested devices and environments, and watch a scrolling
 * credit list. The form holds no data model of its own: it reads and writes Settings.Default,
 * queries the Aggregator and Visualizer objects its owner assigns, and loads the device list once
 * on demand. Controls are created first, then the credit viewport is added, then every control is
 * sized for the current screen orientation, and that sizing runs again on each resize. Some pages
 * are filled when a TabControlInitializer raises its Initialize event, others on Load or when the
 * Aggregator changes, and settings are saved when the form closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;
using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Quanonor.PocketPC.Wireless.WifiGraph.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual;
using Quanonor.PocketPC.Wireless.WifiGraph.Data.Tcp;
using Quanonor.PocketPC.Wireless.WifiGraph.Support;
using Quanonor.PocketPC.Wireless.WifiGraph.Visual;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
    /// <summary>
    /// The feeder auto-start list, the TCP auto-start flag and the port are written to
    /// Settings.Default as soon as they change. The disclaimer flag is copied, and
    /// Settings.Default.Save is called, only when the form closes.
    /// </summary>
    public class OptionsForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TabPage displayTabPage;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage disclaimerTabPage;
        private System.Windows.Forms.TextBox disclaimerTextBox;
        private System.Windows.Forms.CheckBox doNotShowDisclaimerCheckBox;
        private System.Windows.Forms.TabPage supportTabPage;
        private System.Windows.Forms.ListView deviceListView;
        private ImageList imageList;
        private ListView environListView;
        private ColumnHeader nameColumnHeader;
        private ColumnHeader descriptionColumnHeader;
        private MainMenu mainMenu;
        private Label testedDevicesLabel;
        private Label testedEnvironmentsLabel;
        private Label disclaimerLabel;
        private Label displayLabel;
        private ColumnHeader visualizerColumnHeader;
        private Button settingsButton;
        private ListView visualizerListView;
        private ColumnHeader versionColumnHeader;
        /// <summary>
        /// Ticks every 50 ms while it is enabled; only tabControl_SelectedIndexChanged turns it on
        /// or off.
        /// </summary>
        private Timer creditScrollTimer;
        private TabPage feederTabPage;
        private TabPage tcpServerTabPage;
        private TreeView feederTreeView;
        private CheckBox autoStartCheckBox;
        private Label pluginsLabel;
        private NumericUpDown tcpPortNumberNumericUpDown;
        private Button selfTestButton;
        private CheckBox tcpAutoStartCheckBox;
        private Label tcpServerSettingsLabel;
        private ListBox activeClientsListBox;
        private Label activeClientsLabel;
        private Button tcpServerStopButton;
        private Button tcpServerStartButton;
        private Label portNumberLabel;
        private TabPage aboutTabPage;
        /// <summary>
        /// Source of the registered feeder types and owner of the TCP server. While it is null, the
        /// feeder tree, the client list and the TCP widgets are disabled, and the TCP handlers
        /// return without doing anything.
        /// </summary>
        private Data.Aggregator _aggregator;
        /// <summary>
        /// Supplies the data-entry types and their visualizer plug-ins for the Display page. It is
        /// read only in RefreshVisualizerListView, which runs on Load, so assigning it after Load
        /// does not refill the list.
        /// </summary>
        private Visualizer _visualizer;
        /// <summary>
        /// Holds the pre-rendered credit bitmap; created in InitializeAboutTabPage and used as the
        /// target of the viewport drawable.
        /// </summary>
        private BitmapDrawable _creditBitmapDrawable;
        /// <summary>
        /// Shows a window onto the credit bitmap. The scroll timer moves its Offset, and it is
        /// reset to the top whenever the About page is selected.
        /// </summary>
        private ViewportDrawable _creditViewportDrawable;
        /// <summary>
        /// Child control on the About page that hosts the viewport drawable. It is created in the
        /// constructor before any layout, because every LayoutComponentFor method sets its Bounds.
        /// </summary>
        private DrawableControl _creditViewportControl;
        /// <summary>
        /// Signed scroll rate in offset units per second. The tick handler negates it whenever the
        /// drawable does not keep the offset it was given, so the credits run back and forth.
        /// </summary>
        private int _creditScrollSpeed;
        /// <summary>
        /// Running clock for the scroll; each tick reads it to measure the time since the previous
        /// tick.
        /// </summary>
        private StopWatch _creditScrollStopWatch;
        /// <summary>
        /// Stopwatch reading taken at the previous tick; it starts at zero when the About page is
        /// built.
        /// </summary>
        private TimeSpan _lastScrollTime;
        /// <summary>
        /// Device array cached by DeviceList on first use. Its order is the row order of
        /// deviceListView, and deviceListView_SelectedIndexChanged relies on that.
        /// </summary>
        private Device[] _deviceList;

        /// <summary>
        /// The order of these calls matters. InitializeCustomComponent must create the credit
        /// viewport control before LayoutComponent sets its Bounds; otherwise the layout would
        /// dereference a null field.
        /// </summary>
        public OptionsForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Initialize controls
            //
            InitializeCustomComponent();
            // Hooks ProcessTabPageInitialize, so the About, Data, Disclaimer and Support pages are
            // filled when the initializer raises Initialize for them.
            InitializeTabControlInitializer();
            // Applies the orientation-specific bounds once now; OptionsForm_Resize repeats this on
            // every resize.
            LayoutComponent();

            //
            // Hook event handlers
            //
            this.Resize += new EventHandler(OptionsForm_Resize);

            // Both support lists get the same 8-point regular sans-serif font. It is set after
            // layout and replaces the form's Tahoma 8 for these two lists.
            this.deviceListView.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            this.environListView.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);

            // Every page except About draws a ruler in its Paint handler; About paints its header
            // text instead.
            this.displayTabPage.Paint += new PaintEventHandler(this.displayTabPage_Paint);
            this.feederTabPage.Paint += new PaintEventHandler(this.feederTabPage_Paint);
            this.tcpServerTabPage.Paint += new PaintEventHandler(this.tcpServerTabPage_Paint);
            this.supportTabPage.Paint += new PaintEventHandler(this.supportTabPage_Paint);
            this.disclaimerTabPage.Paint += new PaintEventHandler(this.disclaimerTabPage_Paint);
            this.aboutTabPage.Paint += new PaintEventHandler(this.aboutTabPage_Paint);

            // Closing the form runs SaveSettings, which copies the disclaimer choice and persists
            // Settings.Default.
            this.Closed += new EventHandler(OptionsForm_Closed);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the base disposal runs. The child controls, including the credit viewport
            // control parented to the About page, are part of the control tree that Form disposal
            // covers.
            base.Dispose(disposing);
        }

        #region Form initializer

        /// <summary>
        /// Prepares the form for reuse. It returns to the first page and reloads the disclaimer
        /// checkbox from Settings.Default, which drops any unsaved change to that box.
        /// </summary>
        public void Reset()
        {
            // Index 0 is the Display page, the first page added to the tab control.
            tabControl.SelectedIndex = 0;
            LoadSettings();
        }

        /// <summary>
        /// Sizes the credit viewport from the screen dpi, so it starts below the About header and
        /// leaves room at the bottom. With dpi 96 and a reported 240 by 320 screen the bounds are
        /// (0, 88, 240, 152). With dpi 192 and 480 by 640 they are (0, 176, 480, 304). These are
        /// the same values the layout methods assign later.
        /// </summary>
        private void InitializeCustomComponent()
        {
            int dpi = OrientationAware.GetDpi();

            _creditViewportControl = new ViewportControl();
            _creditViewportControl.Bounds = new Rectangle
            (
                0,
                88 * dpi / 96,
                OrientationAware.GetScreenWidth(),
                OrientationAware.GetScreenHeight() - 168 * dpi / 96
            );
            // Parenting the control to the About page makes it show only on that page.
            _creditViewportControl.Parent = aboutTabPage;
        }

        private void InitializeTabControlInitializer()
        {
            // Only the event subscription is kept; the initializer itself is not stored in a field
            // of the form.
            TabControlInitializer initializer = new TabControlInitializer(tabControl);
            initializer.Initialize += new InitializeEventHandler(ProcessTabPageInitialize);
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OptionsForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.displayTabPage = new System.Windows.Forms.TabPage();
            this.settingsButton = new System.Windows.Forms.Button();
            this.visualizerListView = new System.Windows.Forms.ListView();
            this.visualizerColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.versionColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.displayLabel = new System.Windows.Forms.Label();
            this.tcpServerTabPage = new System.Windows.Forms.TabPage();
            this.tcpPortNumberNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.selfTestButton = new System.Windows.Forms.Button();
            this.tcpAutoStartCheckBox = new System.Windows.Forms.CheckBox();
            this.tcpServerSettingsLabel = new System.Windows.Forms.Label();
            this.activeClientsListBox = new System.Windows.Forms.ListBox();
            this.activeClientsLabel = new System.Windows.Forms.Label();
            this.tcpServerStopButton = new System.Windows.Forms.Button();
            this.tcpServerStartButton = new System.Windows.Forms.Button();
            this.portNumberLabel = new System.Windows.Forms.Label();
            this.disclaimerTabPage = new System.Windows.Forms.TabPage();
            this.disclaimerLabel = new System.Windows.Forms.Label();
            this.doNotShowDisclaimerCheckBox = new System.Windows.Forms.CheckBox();
            this.disclaimerTextBox = new System.Windows.Forms.TextBox();
            this.feederTabPage = new System.Windows.Forms.TabPage();
            this.feederTreeView = new System.Windows.Forms.TreeView();
            this.autoStartCheckBox = new System.Windows.Forms.CheckBox();
            this.pluginsLabel = new System.Windows.Forms.Label();
            this.supportTabPage = new System.Windows.Forms.TabPage();
            this.testedDevicesLabel = new System.Windows.Forms.Label();
            this.environListView = new System.Windows.Forms.ListView();
            this.descriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.testedEnvironmentsLabel = new System.Windows.Forms.Label();
            this.aboutTabPage = new System.Windows.Forms.TabPage();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.creditScrollTimer = new System.Windows.Forms.Timer();
            this.tabControl.Controls.Add(this.displayTabPage);
            this.tabControl.Controls.Add(this.feederTabPage);
            this.tabControl.Controls.Add(this.tcpServerTabPage);
            this.tabControl.Controls.Add(this.disclaimerTabPage);
            this.tabControl.Controls.Add(this.supportTabPage);
            this.tabControl.Controls.Add(this.aboutTabPage);
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(240, 269);
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // displayTabPage
            // 
            this.displayTabPage.Controls.Add(this.settingsButton);
            this.displayTabPage.Controls.Add(this.visualizerListView);
            this.displayTabPage.Controls.Add(this.displayLabel);
            this.displayTabPage.Location = new System.Drawing.Point(4, 4);
            this.displayTabPage.Size = new System.Drawing.Size(232, 244);
            this.displayTabPage.Text = "Display";
            // 
            // settingsButton
            // 
            this.settingsButton.Location = new System.Drawing.Point(8, 152);
            this.settingsButton.Text = "&Settings";
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // visualizerListView
            // 
            this.visualizerListView.Columns.Add(this.visualizerColumnHeader);
            this.visualizerListView.Columns.Add(this.versionColumnHeader);
            this.visualizerListView.FullRowSelect = true;
            this.visualizerListView.Location = new System.Drawing.Point(8, 32);
            this.visualizerListView.Size = new System.Drawing.Size(224, 112);
            this.visualizerListView.View = System.Windows.Forms.View.Details;
            this.visualizerListView.SelectedIndexChanged += new System.EventHandler(this.visualizerListView_SelectedIndexChanged);
            // 
            // visualizerColumnHeader
            // 
            this.visualizerColumnHeader.Text = "Visualizer Plug-in";
            this.visualizerColumnHeader.Width = 138;
            // 
            // versionColumnHeader
            // 
            this.versionColumnHeader.Text = "Version";
            this.versionColumnHeader.Width = 70;
            // 
            // displayLabel
            // 
            this.displayLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.displayLabel.Location = new System.Drawing.Point(8, 8);
            this.displayLabel.Size = new System.Drawing.Size(224, 20);
            this.displayLabel.Text = "Display";
            // 
            // tcpServerTabPage
            // 
            this.tcpServerTabPage.Controls.Add(this.tcpPortNumberNumericUpDown);
            this.tcpServerTabPage.Controls.Add(this.selfTestButton);
            this.tcpServerTabPage.Controls.Add(this.tcpAutoStartCheckBox);
            this.tcpServerTabPage.Controls.Add(this.tcpServerSettingsLabel);
            this.tcpServerTabPage.Controls.Add(this.activeClientsListBox);
            this.tcpServerTabPage.Controls.Add(this.activeClientsLabel);
            this.tcpServerTabPage.Controls.Add(this.tcpServerStopButton);
            this.tcpServerTabPage.Controls.Add(this.tcpServerStartButton);
            this.tcpServerTabPage.Controls.Add(this.portNumberLabel);
            this.tcpServerTabPage.Location = new System.Drawing.Point(4, 4);
            this.tcpServerTabPage.Size = new System.Drawing.Size(232, 244);
            this.tcpServerTabPage.Text = "TCP";
            // 
            // tcpPortNumberNumericUpDown
            // 
            this.tcpPortNumberNumericUpDown.Location = new System.Drawing.Point(96, 96);
            this.tcpPortNumberNumericUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.tcpPortNumberNumericUpDown.Size = new System.Drawing.Size(72, 19);
            this.tcpPortNumberNumericUpDown.Value = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.tcpPortNumberNumericUpDown.ValueChanged += new System.EventHandler(this.tcpPortNumberNumericUpDown_ValueChanged);
            // 
            // selfTestButton
            // 
            this.selfTestButton.Enabled = false;
            this.selfTestButton.Location = new System.Drawing.Point(152, 64);
            this.selfTestButton.Size = new System.Drawing.Size(64, 20);
            this.selfTestButton.Text = "Self-Test";
            this.selfTestButton.Click += new System.EventHandler(this.selfTestButton_Click);
            // 
            // tcpAutoStartCheckBox
            // 
            this.tcpAutoStartCheckBox.Location = new System.Drawing.Point(8, 40);
            this.tcpAutoStartCheckBox.Size = new System.Drawing.Size(192, 20);
            this.tcpAutoStartCheckBox.Text = "Start automatically on startup";
            this.tcpAutoStartCheckBox.CheckStateChanged += new System.EventHandler(this.tcpAutoStartCheckBox_CheckStateChanged);
            // 
            // tcpServerSettingsLabel
            // 
            this.tcpServerSettingsLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.tcpServerSettingsLabel.Location = new System.Drawing.Point(8, 8);
            this.tcpServerSettingsLabel.Size = new System.Drawing.Size(216, 20);
            this.tcpServerSettingsLabel.Text = "TCP Server Settings";
            // 
            // activeClientsListBox
            // 
            this.activeClientsListBox.Location = new System.Drawing.Point(8, 160);
            this.activeClientsListBox.Size = new System.Drawing.Size(224, 62);
            // 
            // activeClientsLabel
            // 
            this.activeClientsLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.activeClientsLabel.Location = new System.Drawing.Point(8, 128);
            this.activeClientsLabel.Size = new System.Drawing.Size(104, 20);
            this.activeClientsLabel.Text = "Active Clients";
            // 
            // tcpServerStopButton
            // 
            this.tcpServerStopButton.Enabled = false;
            this.tcpServerStopButton.Location = new System.Drawing.Point(80, 64);
            this.tcpServerStopButton.Size = new System.Drawing.Size(64, 20);
            this.tcpServerStopButton.Text = "S&top";
            this.tcpServerStopButton.Click += new System.EventHandler(this.tcpServerStopButton_Click);
            // 
            // tcpServerStartButton
            // 
            this.tcpServerStartButton.Location = new System.Drawing.Point(8, 64);
            this.tcpServerStartButton.Size = new System.Drawing.Size(64, 20);
            this.tcpServerStartButton.Text = "&Start";
            this.tcpServerStartButton.Click += new System.EventHandler(this.tcpServerStartButton_Click);
            // 
            // portNumberLabel
            // 
            this.portNumberLabel.Location = new System.Drawing.Point(8, 96);
            this.portNumberLabel.Size = new System.Drawing.Size(88, 20);
            this.portNumberLabel.Text = "Port number:";
            // 
            // disclaimerTabPage
            // 
            this.disclaimerTabPage.Controls.Add(this.disclaimerLabel);
            this.disclaimerTabPage.Controls.Add(this.doNotShowDisclaimerCheckBox);
            this.disclaimerTabPage.Controls.Add(this.disclaimerTextBox);
            this.disclaimerTabPage.Location = new System.Drawing.Point(4, 4);
            this.disclaimerTabPage.Size = new System.Drawing.Size(232, 244);
            this.disclaimerTabPage.Text = "Disclaimer";
            // 
            // disclaimerLabel
            // 
            this.disclaimerLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.disclaimerLabel.Location = new System.Drawing.Point(8, 8);
            this.disclaimerLabel.Text = "Disclaimer";
            // 
            // doNotShowDisclaimerCheckBox
            // 
            this.doNotShowDisclaimerCheckBox.Location = new System.Drawing.Point(8, 216);
            this.doNotShowDisclaimerCheckBox.Size = new System.Drawing.Size(216, 20);
            this.doNotShowDisclaimerCheckBox.Text = "Do not show disclaimer next time";
            // 
            // disclaimerTextBox
            // 
            this.disclaimerTextBox.BackColor = System.Drawing.Color.White;
            this.disclaimerTextBox.Location = new System.Drawing.Point(8, 32);
            this.disclaimerTextBox.Multiline = true;
            this.disclaimerTextBox.ReadOnly = true;
            this.disclaimerTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.disclaimerTextBox.Size = new System.Drawing.Size(216, 176);
            this.disclaimerTextBox.Text = "";
            // 
            // feederTabPage
            // 
            this.feederTabPage.Controls.Add(this.feederTreeView);
            this.feederTabPage.Controls.Add(this.autoStartCheckBox);
            this.feederTabPage.Controls.Add(this.pluginsLabel);
            this.feederTabPage.Location = new System.Drawing.Point(4, 4);
            this.feederTabPage.Size = new System.Drawing.Size(232, 244);
            this.feederTabPage.Text = "Data";
            // 
            // feederTreeView
            // 
            this.feederTreeView.ImageIndex = -1;
            this.feederTreeView.Location = new System.Drawing.Point(8, 32);
            this.feederTreeView.SelectedImageIndex = -1;
            this.feederTreeView.Size = new System.Drawing.Size(216, 120);
            this.feederTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.feederTreeView_AfterSelect);
            // 
            // autoStartCheckBox
            // 
            this.autoStartCheckBox.Enabled = false;
            this.autoStartCheckBox.Location = new System.Drawing.Point(8, 160);
            this.autoStartCheckBox.Size = new System.Drawing.Size(136, 20);
            this.autoStartCheckBox.Text = "&Auto-start on startup";
            this.autoStartCheckBox.CheckStateChanged += new System.EventHandler(this.autoStartCheckBox_CheckStateChanged);
            // 
            // pluginsLabel
            // 
            this.pluginsLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.pluginsLabel.Location = new System.Drawing.Point(8, 8);
            this.pluginsLabel.Size = new System.Drawing.Size(112, 20);
            this.pluginsLabel.Text = "Plug-ins";
            // 
            // supportTabPage
            // 
            this.supportTabPage.Controls.Add(this.testedDevicesLabel);
            this.supportTabPage.Controls.Add(this.environListView);
            this.supportTabPage.Controls.Add(this.deviceListView);
            this.supportTabPage.Controls.Add(this.testedEnvironmentsLabel);
            this.supportTabPage.Location = new System.Drawing.Point(4, 4);
            this.supportTabPage.Size = new System.Drawing.Size(232, 244);
            this.supportTabPage.Text = "Support";
            // 
            // testedDevicesLabel
            // 
            this.testedDevicesLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.testedDevicesLabel.Location = new System.Drawing.Point(8, 8);
            this.testedDevicesLabel.Size = new System.Drawing.Size(224, 20);
            this.testedDevicesLabel.Text = "Tested Devices";
            // 
            // environListView
            // 
            this.environListView.Columns.Add(this.descriptionColumnHeader);
            this.environListView.FullRowSelect = true;
            this.environListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.environListView.Location = new System.Drawing.Point(8, 144);
            this.environListView.Size = new System.Drawing.Size(224, 88);
            this.environListView.SmallImageList = this.imageList;
            this.environListView.View = System.Windows.Forms.View.Details;
            // 
            // descriptionColumnHeader
            // 
            this.descriptionColumnHeader.Text = "Description";
            this.descriptionColumnHeader.Width = 460;
            // 
            // imageList
            // 
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // deviceListView
            // 
            this.deviceListView.Columns.Add(this.nameColumnHeader);
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.deviceListView.Location = new System.Drawing.Point(8, 28);
            this.deviceListView.Size = new System.Drawing.Size(224, 86);
            this.deviceListView.SmallImageList = this.imageList;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            this.deviceListView.SelectedIndexChanged += new System.EventHandler(this.deviceListView_SelectedIndexChanged);
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 260;
            // 
            // testedEnvironmentsLabel
            // 
            this.testedEnvironmentsLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.testedEnvironmentsLabel.Location = new System.Drawing.Point(8, 124);
            this.testedEnvironmentsLabel.Size = new System.Drawing.Size(224, 20);
            this.testedEnvironmentsLabel.Text = "Tested Environments";
            // 
            // aboutTabPage
            // 
            this.aboutTabPage.Location = new System.Drawing.Point(4, 4);
            this.aboutTabPage.Size = new System.Drawing.Size(232, 244);
            this.aboutTabPage.Text = "About";
            // 
            // creditScrollTimer
            // 
            this.creditScrollTimer.Interval = 50;
            this.creditScrollTimer.Tick += new System.EventHandler(this.creditScrollTimer_Tick);
            // 
            // OptionsForm
            // 
            this.Controls.Add(this.tabControl);
            this.Menu = this.mainMenu;
            this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Text = "Options";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.Closed += new System.EventHandler(this.OptionsForm_Closed);
        }

        #endregion

        /// <summary>
        /// Setting a new non-null aggregator refills the client list and the feeder tree and
        /// updates the TCP buttons. Assigning the same instance again does nothing. Assigning null
        /// stores it without touching the widgets, so they keep their last state until the next
        /// refresh.
        /// </summary>
        public Data.Aggregator Aggregator
        {
            get { return _aggregator; }
            set
            {
                if (_aggregator != value)
                {
                    _aggregator = value;
                    if (_aggregator != null)
                    {
                        RefreshActiveClientListBox();
                        RefreshFeederTreeView();
                        RefreshTcpServerWidgets();
                    }
                }
            }
        }

        /// <summary>
        /// Plain storage; the Display list reads this value only during Load.
        /// </summary>
        public Visualizer Visualizer
        {
            get { return _visualizer; }
            set { _visualizer = value; }
        }

        /// <summary>
        /// Sends each page the initializer reports to the method that fills it. The Display and TCP
        /// pages are not handled here, because OptionsForm_Load and the Aggregator setter fill
        /// them.
        /// </summary>
        private void ProcessTabPageInitialize
            (object sender, InitializeEventArgs args)
        {
            if (args.TabPage == this.aboutTabPage)
            {
                InitializeAboutTabPage();
            }
            else if (args.TabPage == this.feederTabPage)
            {
                RefreshFeederTreeView();
            }
            else if (args.TabPage == this.disclaimerTabPage)
            {
                InitializeDisclaimerTabPage();
            }
            else if (args.TabPage == this.supportTabPage)
            {
                InitializeSupportTabPage();
            }
        }

        /// <summary>
        /// Renders every distinct credit once into a bitmap and wires that bitmap into the
        /// scrolling viewport. It works in two passes with the same two fonts: a measuring pass
        /// sizes the bitmap, then a drawing pass writes into it. Finally it resets the scroll
        /// state.
        /// </summary>
        private void InitializeAboutTabPage()
        {
            // 
            // Copyright data
            // 

            ArrayList copyingList = new ArrayList();
            // Gathers the credits from every environment of every device. Contains uses Equals, so
            // a credit listed under several environments appears only once.
            foreach (Device device in DeviceList)
            {
                foreach (Environ environ in device.GetEnvirons())
                {
                    foreach (Credit credit in environ.GetCredits())
                    {
                        if (!copyingList.Contains(credit))
                        {
                            copyingList.Add(credit);
                        }
                    }
                }
            }
            // ArrayList.Sort relies on each Credit's IComparable implementation, so the credits
            // are drawn in that order.
            copyingList.Sort();

            // Calculate for approciate text image size
            using (Font ordinaryFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular))
            using (Font emphasizedFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold))
            {
                SizeF textImageSize = SizeF.Empty;
                // A 1 by 1 bitmap supplies a Graphics object to measure text with; nothing is
                // drawn on it.
                using (Bitmap fakeBitmap = new Bitmap(1, 1))
                using (Graphics fakeGraphics = Graphics.FromImage(fakeBitmap))
                {
                    foreach (Credit credit in copyingList)
                    {
                        SizeF textSize;
                        // Emphasized credits are measured in the bold font, because the drawing
                        // pass also draws them in bold; mixing the fonts would misjudge the width.
                        if (credit.Emphasize)
                        {
                            textSize = fakeGraphics.MeasureString(credit.Name, emphasizedFont);
                        }
                        else
                        {
                            textSize = fakeGraphics.MeasureString(credit.Name, ordinaryFont);
                        }
                        textImageSize.Width = Math.Max
                        (
                            textImageSize.Width,
                            textSize.Width
                        );
                        textImageSize.Height += textSize.Height + 2;
                    }
                }

                // Draw text image
                // The bitmap lives on in the credit drawable, which draws it while the tab shows.
                Bitmap textBitmap = new Bitmap((int)Math.Ceiling(textImageSize.Width), (int)Math.Ceiling(textImageSize.Height));
                {
                    // Top edge of the next line. It advances by the truncated text height plus the
                    // same 2-pixel gap used in measuring.
                    int textYCoord = 0;
                    using (Graphics textGraphics = Graphics.FromImage(textBitmap))
                    using (SolidBrush textBrush = new SolidBrush(Color.Black))
                    {
                        // Fills the whole bitmap white before the black text is drawn over it.
                        textGraphics.Clear(Color.White);

                        foreach (Credit credit in copyingList)
                        {
                            Font font;
                            if (credit.Emphasize)
                            {
                                font = emphasizedFont;
                            }
                            else
                            {
                                font = ordinaryFont;
                            }
                            // Each line is measured again on this Graphics in order to centre it.
                            // In a 120-wide bitmap, an 80-wide line starts at x = 20.
                            SizeF textSize = textGraphics.MeasureString(credit.Name, font);
                            textGraphics.DrawString(credit.Name, font, textBrush, (int)((textImageSize.Width - textSize.Width) / 2), textYCoord);
                            textYCoord += (int)textSize.Height + 2;
                        }
                    }

                    // Assingn drawing components
                    int dpi = OrientationAware.GetDpi();
                    // The bitmap drawable holds the rendered image; the viewport drawable shows
                    // part of it.
                    _creditBitmapDrawable = new BitmapDrawable();
                    _creditBitmapDrawable.Bitmap = textBitmap;

                    _creditViewportDrawable = new ViewportDrawable();
                    // Centres the visible column on the screen. For example, a 120-wide bitmap on
                    // a 240-wide screen starts at x = 60. The height uses the same dpi-scaled
                    // formula as the viewport control.
                    _creditViewportDrawable.Bounds = new Rectangle
                    (
                        (OrientationAware.GetScreenWidth() - textBitmap.Width) / 2,
                        0,
                        textBitmap.Width,
                        OrientationAware.GetScreenHeight() - 168 * dpi / 96
                    );
                    _creditViewportDrawable.Target = _creditBitmapDrawable;

                    // Completes the chain control → viewport → bitmap, so the control shows
                    // whichever part of the bitmap the offset selects.
                    _creditViewportControl.Target = _creditViewportDrawable;
                    // Scrolling starts at 20 units per second with a fresh clock and a zero
                    // previous reading, so the first tick measures from the moment the page was
                    // built.
                    _creditScrollSpeed = 20;
                    _creditScrollStopWatch = new StopWatch();
                    _lastScrollTime = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Moves the credits by speed times elapsed time. (_lastScrollTime - Current) is negative,
        /// so with speed 20 and 0.05 s since the last tick, Y changes by round(20 × -0.05) = -1. A
        /// negated speed moves the credits the other way.
        /// </summary>
        private void creditScrollTimer_Tick(object sender, EventArgs e)
        {
            Point newOffset = _creditViewportDrawable.Offset;
            newOffset.Y += (int)Math.Round(_creditScrollSpeed * (_lastScrollTime - _creditScrollStopWatch.Current).TotalSeconds);
            // The clock is read again rather than reusing the earlier reading, so the moment
            // between the two reads is counted in neither step.
            _lastScrollTime = _creditScrollStopWatch.Current;

            _creditViewportDrawable.Offset = newOffset;
            // If the drawable stored a different offset from the one assigned, the move went past
            // what it accepts. The direction then reverses, and the next tick moves back.
            if (_creditViewportDrawable.Offset != newOffset)
            {
                _creditScrollSpeed = -_creditScrollSpeed;
            }
        }

        private void aboutTabPage_Paint(object sender, PaintEventArgs e)
        {
            // Paint header text

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // The helper is given the form width for centring. Adding 8 to its OffsetY lowers the
            // next line to leave a gap after the ruler.
            UIHelper uiHelper = new UIHelper(e.Graphics, Width);
            uiHelper.DrawStringCentered(string.Format("WiFi Graph {0}.{1}.{2} is proudly developed by", version.Major, version.Minor, version.Revision), UIHelper.NormalFont);
            uiHelper.DrawStringCentered("Quanonor Consultant Group", UIHelper.LargeBoldFont);
            uiHelper.DrawStringCentered("a group of programming enthusiasts from Hong Kong", UIHelper.NormalFont);
            uiHelper.DrawRuler();
            uiHelper.OffsetY += 8;
            uiHelper.DrawStringCentered("Special thanks to:", UIHelper.LargeBoldFont);
        }

        private void feederTabPage_Paint(object sender, PaintEventArgs e)
        {
            FormHelper.DrawRuler(e.Graphics);
        }

        /// <summary>
        /// Rebuilds the tree with one root node per plug-in assembly and one child per feeder type.
        /// Groups are sorted by assembly title and children by caption. With no aggregator the tree
        /// is left empty and disabled.
        /// </summary>
        private void RefreshFeederTreeView()
        {
            // BeginUpdate and EndUpdate bracket the rebuild, so the tree is not redrawn for each
            // added node.
            feederTreeView.BeginUpdate();
            // Clearing first means that repeated calls from Load, the Aggregator setter and the
            // initializer replace the tree instead of adding to it.
            feederTreeView.Nodes.Clear();

            if (Aggregator != null)
            {

                // Produce a list of devices along with it's plug-in name
                Hashtable name2NodeMap = new Hashtable();
                foreach (Type feederType in Aggregator.GetRegisteredFeederTypes())
                {
                    string assemblyTitle;
                    try
                    {
                        // If the runtime throws NotSupportedException for attribute lookup on an
                        // assembly, the assembly's simple name is used as the group title instead.
                        assemblyTitle = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(feederType.Assembly, typeof(AssemblyTitleAttribute), false)).Title;
                    }
                    catch (NotSupportedException)
                    {
                        assemblyTitle = feederType.Assembly.GetName().Name;
                    }
                    ArrayList nodeList;
                    // Feeder types from the same assembly share one list, so they end up under one
                    // root node.
                    if (name2NodeMap.ContainsKey(assemblyTitle))
                    {
                        nodeList = (ArrayList)name2NodeMap[assemblyTitle];
                    }
                    else
                    {
                        nodeList = new ArrayList();
                        name2NodeMap.Add(assemblyTitle, nodeList);
                    }
                    nodeList.Add(new FeederTreeNode(feederType));
                }

                // Add to feeder tree
                ArrayList pluginList = new ArrayList(name2NodeMap.Count);
                // Hashtable keys come out in no defined order, so they are copied into a list and
                // sorted to give an alphabetical group order.
                foreach (string pluginName in name2NodeMap.Keys)
                {
                    pluginList.Add(pluginName);
                }
                pluginList.Sort();
                foreach (string pluginName in pluginList)
                {
                    TreeNode rootNode = new TreeNode(pluginName);
                    ArrayList nodeList = (ArrayList)name2NodeMap[pluginName];
                    // Sorting uses FeederTreeNode.CompareTo, which compares the caption text.
                    nodeList.Sort();
                    foreach (FeederTreeNode node in nodeList)
                    {
                        rootNode.Nodes.Add(node);
                    }
                    feederTreeView.Nodes.Add(rootNode);
                }

                // Expanding shows every feeder type without the user having to open each group.
                feederTreeView.ExpandAll();
                feederTreeView.Enabled = true;
            }
            else
            {
                // Without an aggregator the tree stays empty and cannot be selected, so the
                // auto-start checkbox stays off.
                feederTreeView.Enabled = false;
            }

            feederTreeView.EndUpdate();
        }

        /// <summary>
        /// Tree node that remembers the feeder Type it stands for. Only these nodes, not the group
        /// roots, can be marked for auto-start.
        /// </summary>
        private class FeederTreeNode : TreeNode, IComparable
        {
            private Type _feederType;

            public FeederTreeNode(Type feederType)
            {
                // Remember feeder-type
                _feederType = feederType;

                // Reset tree-node caption
                FeederAttribute feederAttribute;
                // The caption is the FeederAttribute name when the type carries one, and otherwise
                // the bare type name.
                if (FeederAttribute.TryGetAttribute(FeederType, out feederAttribute))
                {
                    Text = feederAttribute.Name;
                }
                else
                {
                    Text = feederType.Name;
                }
            }

            public Type FeederType
            {
                get { return _feederType; }
            }

            #region IComparable Members

            /// <summary>
            /// Orders nodes by caption text using string.CompareTo. Any object that is not a
            /// TreeNode sorts after this one.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is TreeNode)
                {
                    return Text.CompareTo(((TreeNode)obj).Text);
                }
                else
                {
                    return -1;
                }
            }

            #endregion
        }

        /// <summary>
        /// Null when nothing is selected or when the selection is a group root, which is a plain
        /// TreeNode.
        /// </summary>
        private FeederTreeNode SelectedFeederTreeNode
        {
            get
            {
                if (feederTreeView.SelectedNode != null)
                {
                    if (feederTreeView.SelectedNode is FeederTreeNode)
                    {
                        return (FeederTreeNode)feederTreeView.SelectedNode;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Keeps the auto-start name list free of duplicates: a name is added only if absent and
        /// removed only if present. This handler also runs when feederTreeView_AfterSelect sets
        /// Checked from the list; the checkbox then already matches the list, so nothing changes.
        /// </summary>
        private void autoStartCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (SelectedFeederTreeNode != null)
            {
                bool isContained;
                // The setting stores the qualified name built from the type, so this handler and
                // feederTreeView_AfterSelect must build the same string to find it.
                string qualifiedName = Data.Helper.CreateQualifiedName(SelectedFeederTreeNode.FeederType);
                isContained = Settings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Contains(qualifiedName);
                if (autoStartCheckBox.Checked && !isContained)
                {
                    Settings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Add(qualifiedName);
                }
                else if (!autoStartCheckBox.Checked)
                {
                    if (isContained)
                    {
                        Settings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Remove(qualifiedName);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the selected feeder's auto-start state into the checkbox. Selecting a group root
        /// unticks and disables the box. That untick leaves the list alone, because the
        /// check-change handler acts only when a feeder node is selected.
        /// </summary>
        private void feederTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (SelectedFeederTreeNode != null)
            {
                autoStartCheckBox.Checked = Settings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Contains(Data.Helper.CreateQualifiedName(SelectedFeederTreeNode.FeederType));
                autoStartCheckBox.Enabled = true;
            }
            else
            {
                autoStartCheckBox.Checked = false;
                autoStartCheckBox.Enabled = false;
            }
        }

        /// <summary>
        /// Lists the remote end points of the server's clients, but only while the server is
        /// running; otherwise the list is left empty.
        /// </summary>
        private void RefreshActiveClientListBox()
        {
            activeClientsListBox.Items.Clear();
            if (Aggregator != null && Aggregator.IsTcpServerStarted)
            {
                foreach (System.Net.IPEndPoint endPoint in Aggregator.TcpServer.GetClientEndPoints())
                {
                    activeClientsListBox.Items.Add(endPoint);
                }
            }
            // The box stays enabled when the server is stopped; it is disabled only when there is
            // no aggregator.
            activeClientsListBox.Enabled = (Aggregator != null);
        }

        /// <summary>
        /// Enables the controls to match the server state. Start and the port field are enabled
        /// only while the server is stopped, and Stop and Self-Test only while it runs; with no
        /// aggregator everything is off. After a successful start, for example, Start and the port
        /// field turn off and Stop and Self-Test turn on.
        /// </summary>
        private void RefreshTcpServerWidgets()
        {
            if (Aggregator == null)
            {
                tcpAutoStartCheckBox.Enabled = false;
                tcpServerStartButton.Enabled = false;
                tcpServerStopButton.Enabled = false;
                selfTestButton.Enabled = false;
                tcpPortNumberNumericUpDown.Enabled = false;
            }
            else
            {
                bool isTcpServerStarted = Aggregator.IsTcpServerStarted;
                tcpServerStartButton.Enabled = !isTcpServerStarted;
                tcpServerStopButton.Enabled = isTcpServerStarted;
                selfTestButton.Enabled = isTcpServerStarted;
                tcpPortNumberNumericUpDown.Enabled = !isTcpServerStarted;
                tcpAutoStartCheckBox.Enabled = true;
            }
        }

        /// <summary>
        /// Any exception from Aggregator.StartTcpServer skips the rest, so the widgets are left as
        /// they were, and the wait cursor is reset; the caller shows the error.
        /// </summary>
        private void StartTcpServer()
        {
            if (Aggregator != null)
            {
                // The wait cursor covers the time the start may block; the finally block puts the
                // default cursor back even when the start throws.
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    Aggregator.StartTcpServer();
                    // A freshly started server has no clients yet, so the old entries are dropped.
                    activeClientsListBox.Items.Clear();
                    RefreshTcpServerWidgets();
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Stops the server, empties the client list and switches Start and Stop back. The button
        /// handler first checks that the server is running.
        /// </summary>
        private void StopTcpServer()
        {
            if (Aggregator != null)
            {
                Cursor.Current = Cursors.WaitCursor;
                Aggregator.StopTcpServer();
                activeClientsListBox.Items.Clear();
                RefreshTcpServerWidgets();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens the self-test dialog against the running server's port and disposes it when the
        /// dialog closes. With no aggregator it does nothing; with a stopped server it only shows
        /// an error.
        /// </summary>
        private void selfTestButton_Click(object sender, EventArgs e)
        {
            if (Aggregator == null)
            {
                return;
            }
            if (!Aggregator.IsTcpServerStarted)
            {
                MessageBox.Show
                (
                    "TCP server is not started",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1
                );
                return;
            }
            SelfTestForm selfTestForm = new SelfTestForm(Aggregator.TcpServer.PortNumber);
            selfTestForm.ShowDialog();
            selfTestForm.Dispose();
        }

        private void tcpServerTabPage_Paint(object sender, PaintEventArgs e)
        {
            FormHelper.DrawRuler(e.Graphics);
            FormHelper.DrawRuler(e.Graphics, 148);
        }

        /// <summary>
        /// Refuses a second start and shows a message naming the current port. Errors from
        /// StartTcpServer are reported with the port read from Settings.Default, which is where the
        /// port field stores its value.
        /// </summary>
        private void tcpServerStartButton_Click(object sender, EventArgs e)
        {
            if (Aggregator == null)
            {
                return;
            }
            if (Aggregator.IsTcpServerStarted)
            {
                MessageBox.Show
                (
                    string.Format("TCP server is already started at port {0}", Aggregator.TcpServer.PortNumber),
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1
                );
                return;
            }

            // Catching every exception here pairs with StartTcpServer letting exceptions through
            // after it resets the cursor.
            try
            {
                StartTcpServer();
            }
            catch (Exception ex)
            {
                MessageBox.Show
                (
                    string.Format("Failed to start TCP server at port {0}\r\nDetails:\r\n{1}", Settings.Default.PluginsSettings.TcpSettings.PortNumber, ex.Message),
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1
                );
            }
        }

        /// <summary>
        /// Shows an error if the server is not running; otherwise it stops the server and updates
        /// the widgets.
        /// </summary>
        private void tcpServerStopButton_Click(object sender, EventArgs e)
        {
            if (Aggregator == null)
            {
                return;
            }
            if (!Aggregator.IsTcpServerStarted)
            {
                MessageBox.Show
                (
                    "TCP server is not started",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1
                );
                return;
            }
            StopTcpServer();
        }

        /// <summary>
        /// Writes the TCP auto-start flag only when it differs from the setting, so loading Checked
        /// from Settings.Default on Load does not prompt. Ticking the box asks for confirmation,
        /// with No as the default.
        /// </summary>
        private void tcpAutoStartCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (Aggregator == null)
            {
                return;
            }
            if (Settings.Default.PluginsSettings.TcpSettings.AutoStart != tcpAutoStartCheckBox.Checked)
            {
                if (tcpAutoStartCheckBox.Checked)
                {
                    if (MessageBox.Show
                    (
                        "Enabling TCP server may pose security risk and reveal your current position. Are you sure?",
                        "Caution",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2
                    ) == DialogResult.No)
                    {
                        // Unticking here runs this handler again. The re-entered call sees the
                        // setting still false and the box unticked, so it returns; the outer call
                        // then stores false.
                        tcpAutoStartCheckBox.Checked = false;
                    }
                }
                Settings.Default.PluginsSettings.TcpSettings.AutoStart = tcpAutoStartCheckBox.Checked;
            }
        }

        /// <summary>
        /// Copies the port into Settings.Default when it differs. The int setting is converted to
        /// decimal for the comparison, and the field's range is 0 to 65535.
        /// </summary>
        private void tcpPortNumberNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (Aggregator == null)
            {
                return;
            }
            if (Settings.Default.PluginsSettings.TcpSettings.PortNumber != tcpPortNumberNumericUpDown.Value)
            {
                Settings.Default.PluginsSettings.TcpSettings.PortNumber = (int)tcpPortNumberNumericUpDown.Value;
            }
        }

        /// <summary>
        /// Shows the same disclaimer text that DisclaimerForm holds.
        /// </summary>
        private void InitializeDisclaimerTabPage()
        {
            disclaimerTextBox.Text = DisclaimerForm.Disclaimer;
        }

        private void disclaimerTabPage_Paint(object sender, PaintEventArgs e)
        {
            FormHelper.DrawRuler(e.Graphics);
        }

        /// <summary>
        /// Shows one row per visualizer plug-in and groups into that row the data-entry types the
        /// visualizer handles. Nothing sorts the rows, so they follow Hashtable enumeration order.
        /// Without a Visualizer the list is only cleared.
        /// </summary>
        private void RefreshVisualizerListView()
        {
            visualizerListView.BeginUpdate();
            visualizerListView.Items.Clear();
            if (Visualizer != null)
            {
                Hashtable visualizer2DataEntryMap = new Hashtable();
                foreach (Type dataEntryType in Visualizer.GetRegisteredDataEntryTypes())
                {
                    IVisualizer visualizerPlugIn = Visualizer.GetVisualizer(dataEntryType);
                    // Entry types that no visualizer takes, such as the GPS ones, have no row.
                    if (visualizerPlugIn == null)
                    {
                        continue;
                    }
                    ArrayList dataEntryList;
                    // The IVisualizer instance is the key, so entry types mapped to the same
                    // instance share a row, while different instances get separate rows.
                    if (visualizer2DataEntryMap.ContainsKey(visualizerPlugIn))
                    {
                        dataEntryList = (ArrayList)visualizer2DataEntryMap[visualizerPlugIn];
                    }
                    else
                    {
                        dataEntryList = new ArrayList();
                        visualizer2DataEntryMap.Add(visualizerPlugIn, dataEntryList);
                    }
                    dataEntryList.Add(dataEntryType);
                }

                foreach (DictionaryEntry entry in visualizer2DataEntryMap)
                {
                    ArrayList dataEntryList = (ArrayList)entry.Value;
                    IVisualizer visualizerPlugIn = (IVisualizer)entry.Key;
                    // The grouped types are passed on as a Type[] and kept on the row.
                    visualizerListView.Items.Add(new DataEntryListViewItem(visualizerPlugIn, (Type[])dataEntryList.ToArray(typeof(Type))));
                }
            }
            visualizerListView.EndUpdate();
        }

        /// <summary>
        /// Settings is enabled only while exactly one row is selected, the same rule
        /// SelectedDataEntryListViewItem follows.
        /// </summary>
        private void visualizerListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedDataEntryListViewItem == null)
            {
                settingsButton.Enabled = false;
            }
            else
            {
                settingsButton.Enabled = true;
            }
        }

        /// <summary>
        /// Returns null when no row or more than one row is selected. Otherwise it casts the row,
        /// which is always a DataEntryListViewItem, because RefreshVisualizerListView adds only
        /// those.
        /// </summary>
        protected DataEntryListViewItem SelectedDataEntryListViewItem
        {
            get
            {
                if (visualizerListView.SelectedIndices == null ||
                    visualizerListView.SelectedIndices.Count != 1)
                {
                    return null;
                }
                return (DataEntryListViewItem)visualizerListView.Items[visualizerListView.SelectedIndices[0]];
            }
        }

        /// <summary>
        /// List row that pairs a visualizer plug-in with the data-entry types it serves, and
        /// forwards the settings request to that plug-in.
        /// </summary>
        protected class DataEntryListViewItem : ListViewItem, IComparable
        {
            private Type[] _dataEntryTypes;
            private IVisualizer _visualizer;

            public DataEntryListViewItem(IVisualizer visualizer, Type[] dataEntryTypes)
            {
                _dataEntryTypes = dataEntryTypes;
                _visualizer = visualizer;
                InitializeListViewItem();
            }

            public Type[] DataEntryTypes
            {
                get { return _dataEntryTypes; }
            }

            public IVisualizer Visualizer
            {
                get { return _visualizer; }
            }

            private void InitializeListViewItem()
            {
                VisualizerAttribute visualizerAttribute;
                if (VisualizerAttribute.TryGetAttribute(Visualizer.GetType(), out visualizerAttribute))
                {
                    Text = visualizerAttribute.Name;
                }
                else
                {
                    Text = Visualizer.GetType().Name;
                }
                Version version = Visualizer.GetType().Assembly.GetName().Version;
                SubItems.Add(string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Revision));
            }

            public void ShowSettingsForm()
            {
                // The settings form belongs to the plug-in; this row only passes the call on.
                Visualizer.ShowSettingsForm();
            }

            #region IComparable Members

            /// <summary>
            /// Orders rows by caption; an object that is not such a row sorts after this one.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is DataEntryListViewItem)
                {
                    return Text.CompareTo(((DataEntryListViewItem)obj).Text);
                }
                else
                {
                    return -1;
                }
            }

            #endregion
        }

        private void displayTabPage_Paint(object sender, PaintEventArgs e)
        {
            FormHelper.DrawRuler(e.Graphics);
        }

        /// <summary>
        /// Adds one row per device in DeviceList order, which keeps each row index equal to the
        /// array index used in deviceListView_SelectedIndexChanged. Image 0, 1 or 2 marks full,
        /// partial or no support; any other mode leaves the image unset.
        /// </summary>
        private void InitializeSupportTabPage()
        {
            foreach (Device device in DeviceList)
            {
                ListViewItem listViewItem = new ListViewItem(device.Name);
                switch (device.SupportMode)
                {
                    case SupportMode.FullySupported:
                        listViewItem.ImageIndex = 0;
                        break;
                    case SupportMode.PartiallySupported:
                        listViewItem.ImageIndex = 1;
                        break;
                    case SupportMode.NotSupported:
                        listViewItem.ImageIndex = 2;
                        break;
                }
                deviceListView.Items.Add(listViewItem);
            }
        }

        private void supportTabPage_Paint(object sender, PaintEventArgs e)
        {
            FormHelper.DrawRuler(e.Graphics);
        }

        /// <summary>
        /// Rebuilds the environment list for the first selected device, found by row index in
        /// _deviceList, which DeviceList filled when the Support page was initialised. When the
        /// selection is cleared, the previous environments stay listed.
        /// </summary>
        private void deviceListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (deviceListView.SelectedIndices.Count != 0)
            {
                environListView.Items.Clear();
                foreach (Environ environ in _deviceList[deviceListView.SelectedIndices[0]].GetEnvirons())
                {
                    ListViewItem listViewItem = new ListViewItem(environ.Description);
                    // Environments only ever get image 0 or 2, never the partial-support image 1.
                    if (environ.IsSupported)
                    {
                        listViewItem.ImageIndex = 0;
                    }
                    else
                    {
                        listViewItem.ImageIndex = 2;
                    }
                    environListView.Items.Add(listViewItem);
                }
            }
        }

        private void OptionsForm_Closed(object sender, EventArgs e)
        {
            // Runs on every close, so any change to the disclaimer box is kept.
            SaveSettings();
        }

        /// <summary>
        /// The checkbox is the inverse of the ShowDisclaimer setting: a setting of true shows an
        /// unticked box.
        /// </summary>
        private void LoadSettings()
        {
            doNotShowDisclaimerCheckBox.Checked = !Settings.Default.ShowDisclaimer;
        }

        /// <summary>
        /// Writes the inverse back and persists all of Settings.Default, including the plug-in and
        /// TCP values that the handlers changed earlier.
        /// </summary>
        private void SaveSettings()
        {
            Settings.Default.ShowDisclaimer = !doNotShowDisclaimerCheckBox.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Loads the devices through Bulkload on first access and returns the same array
        /// afterwards; the About and Support pages both read it.
        /// </summary>
        public Device[] DeviceList
        {
            get
            {
                if (_deviceList == null)
                {
                    _deviceList = Bulkload.Load();
                }
                return _deviceList;
            }
        }

        /// <summary>
        /// Pushes the stored TCP settings into their controls before refreshing. The change
        /// handlers then see equal values and write nothing back. Setting the port throws if the
        /// stored number lies outside 0 to 65535.
        /// </summary>
        private void OptionsForm_Load(object sender, EventArgs e)
        {
            tcpAutoStartCheckBox.Checked = Settings.Default.PluginsSettings.TcpSettings.AutoStart;
            tcpPortNumberNumericUpDown.Value = Settings.Default.PluginsSettings.TcpSettings.PortNumber;
            RefreshActiveClientListBox();
            RefreshFeederTreeView();
            RefreshTcpServerWidgets();
            // The visualizer list is filled only here, so it reflects the Visualizer assigned
            // before Load.
            RefreshVisualizerListView();
        }

        /// <summary>
        /// Opens the settings of the single selected visualizer; otherwise nothing happens.
        /// </summary>
        private void settingsButton_Click(object sender, EventArgs e)
        {
            if (SelectedDataEntryListViewItem != null)
            {
                SelectedDataEntryListViewItem.ShowSettingsForm();
            }
        }

        /// <summary>
        /// Runs the credit timer only while About is shown. Selecting About rewinds the credits to
        /// the top and starts the timer; any other page falls through to stop it. Selecting TCP
        /// also refreshes the client list if the server is running, and otherwise disables the list
        /// box.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (GetSelectedTabPage() == aboutTabPage)
            {
                if (_creditViewportDrawable != null)
                {
                    _creditViewportDrawable.Offset = Point.Empty;
                }
                creditScrollTimer.Enabled = true;
                // Returning here skips the line at the end that would stop the timer again.
                return;
            }
            else if (GetSelectedTabPage() == tcpServerTabPage)
            {
                if (Aggregator == null)
                {
                    activeClientsListBox.Enabled = false;
                }
                else
                {
                    if (Aggregator.IsTcpServerStarted)
                    {
                        RefreshActiveClientListBox();
                    }
                    else
                    {
                        activeClientsListBox.Enabled = false;
                    }
                }
            }
            creditScrollTimer.Enabled = false;
        }

        /// <summary>
        /// Expects SelectedIndex to point at an existing page; an index of -1 would make the
        /// indexer throw.
        /// </summary>
        private TabPage GetSelectedTabPage()
        {
            return tabControl.TabPages[tabControl.SelectedIndex];
        }

        private void OptionsForm_Resize(object sender, EventArgs args)
        {
            LayoutComponent();
        }

        /// <summary>
        /// Picks the layout for the orientation that OrientationAware reports; an orientation not
        /// listed leaves every bound unchanged.
        /// </summary>
        private void LayoutComponent()
        {
            switch (OrientationAware.GetOrientation())
            {
                case ScreenOrientation.QvgaPortrait:
                    LayoutComponentForQvgaPortrait();
                    break;
                case ScreenOrientation.QvgaLandscape:
                    LayoutComponentForQvgaLandscape();
                    break;
                case ScreenOrientation.QvgaSquare:
                    LayoutComponentForQvgaSquare();
                    break;
                case ScreenOrientation.VgaPortrait:
                    LayoutComponentForVgaPortrait();
                    break;
                case ScreenOrientation.VgaLandscape:
                    LayoutComponentForVgaLandscape();
                    break;
                case ScreenOrientation.VgaSquare:
                    LayoutComponentForVgaSquare();
                    break;
            }
        }

        /// <summary>
        /// Assigns fixed pixel bounds for QVGA sizes. Most match InitializeComponent, but the tab
        /// pages get (2, 2, 240, 246), the client list is 58 high and the settings button is 72
        /// wide.
        /// </summary>
        private void LayoutComponentForQvgaPortrait()
        {
            //
            // Display tab page
            //

            // visualizer scheming
            settingsButton.Bounds = new Rectangle(8, 152, 72, 20);
            visualizerColumnHeader.Width = 138;
            versionColumnHeader.Width = 70;
            visualizerListView.Bounds = new Rectangle(8, 32, 224, 112);

            // header scheming
            displayLabel.Bounds = new Rectangle(8, 8, 224, 20);

            // global scheming
            displayTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Feeder tab page
            //

            // feed crawler chain scheming
            feederTreeView.Bounds = new Rectangle(8, 32, 216, 120);
            autoStartCheckBox.Bounds = new Rectangle(8, 160, 136, 20);

            // header scheming
            pluginsLabel.Bounds = new Rectangle(8, 8, 112, 20);

            // global scheming
            feederTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // TCP server tab page
            //

            // numeric up & down scheming
            tcpPortNumberNumericUpDown.Bounds = new Rectangle(96, 96, 72, 19);

            // button scheming
            selfTestButton.Bounds = new Rectangle(152, 64, 64, 20);

            // check box scheming
            tcpAutoStartCheckBox.Bounds = new Rectangle(8, 40, 192, 20);

            // label scheming
            tcpServerSettingsLabel.Bounds = new Rectangle(8, 8, 216, 20);
            // The client list starts at y 160, below the Active Clients label, which ends at y
            // 148.
            activeClientsListBox.Bounds = new Rectangle(8, 160, 224, 58);
            activeClientsLabel.Bounds = new Rectangle(8, 128, 104, 20);

            // local scheming
            tcpServerStopButton.Bounds = new Rectangle(80, 64, 64, 20);
            tcpServerStartButton.Bounds = new Rectangle(8, 64, 64, 20);
            portNumberLabel.Bounds = new Rectangle(8, 96, 88, 20);


            // global scheming
            tcpServerTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Disclaimer tab page
            //

            // label scheming
            disclaimerLabel.Bounds = new Rectangle(8, 8, 100, 20);

            // check box scheming
            doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8, 216, 216, 20);

            // text box scheming
            disclaimerTextBox.Bounds = new Rectangle(8, 32, 216, 176);

            // global scheming
            disclaimerTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Support tab page
            //

            // label scheming
            testedDevicesLabel.Bounds = new System.Drawing.Rectangle(8, 8, 224, 20);

            // list view scheming
            descriptionColumnHeader.Width = 460;
            // The description and name columns, 460 and 260 wide, are wider than the 224-pixel
            // lists that contain them.
            environListView.Bounds = new System.Drawing.Rectangle(8, 144, 224, 88);
            nameColumnHeader.Width = 260;
            deviceListView.Bounds = new System.Drawing.Rectangle(8, 28, 224, 86);
            testedEnvironmentsLabel.Bounds = new System.Drawing.Rectangle(8, 124, 224, 20);

            // global scheming
            supportTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Credit window
            //
            _creditViewportControl.Bounds = new Rectangle(0, 88, 240, 152);

            //
            // About tab page
            //

            // global scheming
            aboutTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Tab control
            //

            // global scheming
            tabControl.Bounds = new Rectangle(0, 0, 240, 269);
        }

        /// <summary>
        /// Sets exactly the same values as LayoutComponentForQvgaPortrait, so a QVGA landscape
        /// screen gets the portrait arrangement.
        /// </summary>
        private void LayoutComponentForQvgaLandscape()
        {
            //
            // Display tab page
            //

            // visualizer scheming
            settingsButton.Bounds = new Rectangle(8, 152, 72, 20);
            visualizerColumnHeader.Width = 138;
            versionColumnHeader.Width = 70;
            visualizerListView.Bounds = new Rectangle(8, 32, 224, 112);

            // header scheming
            displayLabel.Bounds = new Rectangle(8, 8, 224, 20);

            // global scheming
            displayTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Feeder tab page
            //

            // feed crawler chain scheming
            feederTreeView.Bounds = new Rectangle(8, 32, 216, 120);
            autoStartCheckBox.Bounds = new Rectangle(8, 160, 136, 20);

            // header scheming
            pluginsLabel.Bounds = new Rectangle(8, 8, 112, 20);

            // global scheming
            feederTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // TCP server tab page
            //

            // numeric up & down scheming
            tcpPortNumberNumericUpDown.Bounds = new Rectangle(96, 96, 72, 19);

            // button scheming
            selfTestButton.Bounds = new Rectangle(152, 64, 64, 20);

            // check box scheming
            tcpAutoStartCheckBox.Bounds = new Rectangle(8, 40, 192, 20);

            // label scheming
            tcpServerSettingsLabel.Bounds = new Rectangle(8, 8, 216, 20);
            activeClientsListBox.Bounds = new Rectangle(8, 160, 224, 58);
            activeClientsLabel.Bounds = new Rectangle(8, 128, 104, 20);

            // local scheming
            tcpServerStopButton.Bounds = new Rectangle(80, 64, 64, 20);
            tcpServerStartButton.Bounds = new Rectangle(8, 64, 64, 20);
            portNumberLabel.Bounds = new Rectangle(8, 96, 88, 20);

            // global scheming
            tcpServerTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Disclaimer tab page
            //

            // label scheming
            disclaimerLabel.Bounds = new Rectangle(8, 8, 100, 20);

            // check box scheming
            doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8, 216, 216, 20);

            // text box scheming
            disclaimerTextBox.Bounds = new Rectangle(8, 32, 216, 176);

            // global scheming
            disclaimerTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Support tab page
            //

            // label scheming
            testedDevicesLabel.Bounds = new System.Drawing.Rectangle(8, 8, 224, 20);

            // list view scheming
            descriptionColumnHeader.Width = 460;
            environListView.Bounds = new System.Drawing.Rectangle(8, 144, 224, 88);
            nameColumnHeader.Width = 260;
            deviceListView.Bounds = new System.Drawing.Rectangle(8, 28, 224, 86);
            testedEnvironmentsLabel.Bounds = new System.Drawing.Rectangle(8, 124, 224, 20);

            // global scheming
            supportTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Credit window
            //
            _creditViewportControl.Bounds = new Rectangle(0, 88, 240, 152);

            //
            // About tab page
            //

            // global scheming
            aboutTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Tab control
            //

            // global scheming
            tabControl.Bounds = new Rectangle(0, 0, 240, 269);
        }

        /// <summary>
        /// Sets exactly the same values as the other two QVGA layouts.
        /// </summary>
        private void LayoutComponentForQvgaSquare()
        {
            //
            // Display tab page
            //

            // visualizer scheming
            settingsButton.Bounds = new Rectangle(8, 152, 72, 20);
            visualizerColumnHeader.Width = 138;
            versionColumnHeader.Width = 70;
            visualizerListView.Bounds = new Rectangle(8, 32, 224, 112);

            // header scheming
            displayLabel.Bounds = new Rectangle(8, 8, 224, 20);

            // global scheming
            displayTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Feeder tab page
            //

            // feed crawler chain scheming
            feederTreeView.Bounds = new Rectangle(8, 32, 216, 120);
            autoStartCheckBox.Bounds = new Rectangle(8, 160, 136, 20);

            // header scheming
            pluginsLabel.Bounds = new Rectangle(8, 8, 112, 20);

            // global scheming
            feederTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // TCP server tab page
            //

            // numeric up & down scheming
            tcpPortNumberNumericUpDown.Bounds = new Rectangle(96, 96, 72, 19);

            // button scheming
            selfTestButton.Bounds = new Rectangle(152, 64, 64, 20);

            // check box scheming
            tcpAutoStartCheckBox.Bounds = new Rectangle(8, 40, 192, 20);

            // label scheming
            tcpServerSettingsLabel.Bounds = new Rectangle(8, 8, 216, 20);
            activeClientsListBox.Bounds = new Rectangle(8, 160, 224, 58);
            activeClientsLabel.Bounds = new Rectangle(8, 128, 104, 20);

            // local scheming
            tcpServerStopButton.Bounds = new Rectangle(80, 64, 64, 20);
            tcpServerStartButton.Bounds = new Rectangle(8, 64, 64, 20);
            portNumberLabel.Bounds = new Rectangle(8, 96, 88, 20);

            // global scheming
            tcpServerTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Disclaimer tab page
            //

            // label scheming
            disclaimerLabel.Bounds = new Rectangle(8, 8, 100, 20);

            // check box scheming
            doNotShowDisclaimerCheckBox.Bounds = new Rectangle(8, 216, 216, 20);

            // text box scheming
            disclaimerTextBox.Bounds = new Rectangle(8, 32, 216, 176);

            // global scheming
            disclaimerTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Support tab page
            //

            // label scheming
            testedDevicesLabel.Bounds = new System.Drawing.Rectangle(8, 8, 224, 20);

            // list view scheming
            descriptionColumnHeader.Width = 460;
            environListView.Bounds = new System.Drawing.Rectangle(8, 144, 224, 88);
            nameColumnHeader.Width = 260;
            deviceListView.Bounds = new System.Drawing.Rectangle(8, 28, 224, 86);
            testedEnvironmentsLabel.Bounds = new System.Drawing.Rectangle(8, 124, 224, 20);

            // global scheming
            supportTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Credit window
            //
            _creditViewportControl.Bounds = new Rectangle(0, 88, 240, 152);

            //
            // About tab page
            //

            // global scheming
            aboutTabPage.Bounds = new Rectangle(2, 2, 240, 246);

            //
            // Tab control
            //

            // global scheming
            tabControl.Bounds = new Rectangle(0, 0, 240, 269);
        }

        /// <summary>
        /// Every bound and column width here is twice the QVGA value. For example, the settings
        /// button goes from (8, 152, 72, 20) to (16, 304, 144, 40) and the tab control from 240 by
        /// 269 to 480 by 538.
        /// </summary>
        private void LayoutComponentForVgaPortrait()
        {
            //
            // Display tab page
            //

            // visualizer scheming
            settingsButton.Bounds = new Rectangle(16, 304, 144, 40);
            visualizerColumnHeader.Width = 276;
            versionColumnHeader.Width = 140;
            visualizerListView.Bounds = new Rectangle(16, 64, 448, 224);

            // header scheming
            displayLabel.Bounds = new Rectangle(16, 16, 448, 40);

            // global scheming
            displayTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Feeder tab page
            //

            // feed crawler chain scheming
            feederTreeView.Bounds = new Rectangle(16, 64, 432, 240);
            autoStartCheckBox.Bounds = new Rectangle(16, 320, 272, 40);

            // header scheming
            pluginsLabel.Bounds = new Rectangle(16, 16, 224, 40);

            // global scheming
            feederTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // TCP server tab page
            //

            // numeric up & down scheming
            tcpPortNumberNumericUpDown.Bounds = new Rectangle(192, 192, 144, 38);

            // button scheming
            selfTestButton.Bounds = new Rectangle(304, 128, 128, 40);

            // check box scheming
            tcpAutoStartCheckBox.Bounds = new Rectangle(16, 80, 384, 40);

            // label scheming
            tcpServerSettingsLabel.Bounds = new Rectangle(16, 16, 432, 40);
            // The client list is 116 high, twice the QVGA 58, and starts below the label that ends
            // at y 296.
            activeClientsListBox.Bounds = new Rectangle(16, 320, 448, 116);
            activeClientsLabel.Bounds = new Rectangle(16, 256, 208, 40);

            // local scheming
            tcpServerStopButton.Bounds = new Rectangle(160, 128, 128, 40);
            tcpServerStartButton.Bounds = new Rectangle(16, 128, 128, 40);
            portNumberLabel.Bounds = new Rectangle(16, 192, 176, 40);

            // global scheming
            tcpServerTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Disclaimer tab page
            //

            // label scheming
            disclaimerLabel.Bounds = new Rectangle(16, 16, 200, 40);

            // check box scheming
            doNotShowDisclaimerCheckBox.Bounds = new Rectangle(16, 432, 432, 40);

            // text box scheming
            disclaimerTextBox.Bounds = new Rectangle(16, 64, 432, 352);

            // global scheming
            disclaimerTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Support tab page
            //

            // label scheming
            testedDevicesLabel.Bounds = new System.Drawing.Rectangle(16, 16, 448, 40);

            // list view scheming
            descriptionColumnHeader.Width = 920;
            // The support columns, 920 and 520 wide, are again double the QVGA widths.
            environListView.Bounds = new System.Drawing.Rectangle(16, 288, 448, 176);
            nameColumnHeader.Width = 520;
            deviceListView.Bounds = new System.Drawing.Rectangle(16, 56, 448, 172);
            testedEnvironmentsLabel.Bounds = new System.Drawing.Rectangle(16, 248, 448, 40);

            // global scheming
            supportTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Credit window
            //
            _creditViewportControl.Bounds = new Rectangle(0, 176, 480, 304);

            //
            // About tab page
            //

            // global scheming
            aboutTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Tab control
            //

            // global scheming
            tabControl.Bounds = new Rectangle(0, 0, 480, 538);
        }

        /// <summary>
        /// Sets exactly the same values as LayoutComponentForVgaPortrait.
        /// </summary>
        private void LayoutComponentForVgaLandscape()
        {
            //
            // Display tab page
            //

            // visualizer scheming
            settingsButton.Bounds = new Rectangle(16, 304, 144, 40);
            visualizerColumnHeader.Width = 276;
            versionColumnHeader.Width = 140;
            visualizerListView.Bounds = new Rectangle(16, 64, 448, 224);

            // header scheming
            displayLabel.Bounds = new Rectangle(16, 16, 448, 40);

            // global scheming
            displayTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Feeder tab page
            //

            // feed crawler chain scheming
            feederTreeView.Bounds = new Rectangle(16, 64, 432, 240);
            autoStartCheckBox.Bounds = new Rectangle(16, 320, 272, 40);

            // header scheming
            pluginsLabel.Bounds = new Rectangle(16, 16, 224, 40);

            // global scheming
            feederTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // TCP server tab page
            //

            // numeric up & down scheming
            tcpPortNumberNumericUpDown.Bounds = new Rectangle(192, 192, 144, 38);

            // button scheming
            selfTestButton.Bounds = new Rectangle(304, 128, 128, 40);

            // check box scheming
            tcpAutoStartCheckBox.Bounds = new Rectangle(16, 80, 384, 40);

            // label scheming
            tcpServerSettingsLabel.Bounds = new Rectangle(16, 16, 432, 40);
            activeClientsListBox.Bounds = new Rectangle(16, 320, 448, 116);
            activeClientsLabel.Bounds = new Rectangle(16, 256, 208, 40);

            // local scheming
            tcpServerStopButton.Bounds = new Rectangle(160, 128, 128, 40);
            tcpServerStartButton.Bounds = new Rectangle(16, 128, 128, 40);
            portNumberLabel.Bounds = new Rectangle(16, 192, 176, 40);

            // global scheming
            tcpServerTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Disclaimer tab page
            //

            // label scheming
            disclaimerLabel.Bounds = new Rectangle(16, 16, 200, 40);

            // check box scheming
            doNotShowDisclaimerCheckBox.Bounds = new Rectangle(16, 432, 432, 40);

            // text box scheming
            disclaimerTextBox.Bounds = new Rectangle(16, 64, 432, 352);

            // global scheming
            disclaimerTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Support tab page
            //

            // label scheming
            testedDevicesLabel.Bounds = new System.Drawing.Rectangle(16, 16, 448, 40);

            // list view scheming
            descriptionColumnHeader.Width = 920;
            environListView.Bounds = new System.Drawing.Rectangle(16, 288, 448, 176);
            nameColumnHeader.Width = 520;
            deviceListView.Bounds = new System.Drawing.Rectangle(16, 56, 448, 172);
            testedEnvironmentsLabel.Bounds = new System.Drawing.Rectangle(16, 248, 448, 40);

            // global scheming
            supportTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Credit window
            //
            _creditViewportControl.Bounds = new Rectangle(0, 176, 480, 304);

            //
            // About tab page
            //

            // global scheming
            aboutTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Tab control
            //

            // global scheming
            tabControl.Bounds = new Rectangle(0, 0, 480, 538);
        }

        /// <summary>
        /// Sets exactly the same values as the other two VGA layouts, all double the QVGA ones.
        /// </summary>
        private void LayoutComponentForVgaSquare()
        {
            //
            // Display tab page
            //

            // visualizer scheming
            settingsButton.Bounds = new Rectangle(16, 304, 144, 40);
            visualizerColumnHeader.Width = 276;
            versionColumnHeader.Width = 140;
            visualizerListView.Bounds = new Rectangle(16, 64, 448, 224);

            // header scheming
            displayLabel.Bounds = new Rectangle(16, 16, 448, 40);

            // global scheming
            displayTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Feeder tab page
            //

            // feed crawler chain scheming
            feederTreeView.Bounds = new Rectangle(16, 64, 432, 240);
            autoStartCheckBox.Bounds = new Rectangle(16, 320, 272, 40);

            // header scheming
            pluginsLabel.Bounds = new Rectangle(16, 16, 224, 40);

            // global scheming
            feederTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // TCP server tab page
            //

            // numeric up & down scheming
            tcpPortNumberNumericUpDown.Bounds = new Rectangle(192, 192, 144, 38);

            // button scheming
            selfTestButton.Bounds = new Rectangle(304, 128, 128, 40);

            // check box scheming
            tcpAutoStartCheckBox.Bounds = new Rectangle(16, 80, 384, 40);

            // label scheming
            tcpServerSettingsLabel.Bounds = new Rectangle(16, 16, 432, 40);
            activeClientsListBox.Bounds = new Rectangle(16, 320, 448, 116);
            activeClientsLabel.Bounds = new Rectangle(16, 256, 208, 40);

            // local scheming
            tcpServerStopButton.Bounds = new Rectangle(160, 128, 128, 40);
            tcpServerStartButton.Bounds = new Rectangle(16, 128, 128, 40);
            portNumberLabel.Bounds = new Rectangle(16, 192, 176, 40);

            // global scheming
            tcpServerTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Disclaimer tab page
            //

            // label scheming
            disclaimerLabel.Bounds = new Rectangle(16, 16, 200, 40);

            // check box scheming
            doNotShowDisclaimerCheckBox.Bounds = new Rectangle(16, 432, 432, 40);

            // text box scheming
            disclaimerTextBox.Bounds = new Rectangle(16, 64, 432, 352);

            // global scheming
            disclaimerTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Support tab page
            //

            // label scheming
            testedDevicesLabel.Bounds = new System.Drawing.Rectangle(16, 16, 448, 40);

            // list view scheming
            descriptionColumnHeader.Width = 920;
            environListView.Bounds = new System.Drawing.Rectangle(16, 288, 448, 176);
            nameColumnHeader.Width = 520;
            // At double scale the device list spans y 56 to 228, just above the environments label
            // at y 248.
            deviceListView.Bounds = new System.Drawing.Rectangle(16, 56, 448, 172);
            testedEnvironmentsLabel.Bounds = new System.Drawing.Rectangle(16, 248, 448, 40);

            // global scheming
            supportTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Credit window
            //
            _creditViewportControl.Bounds = new Rectangle(0, 176, 480, 304);

            //
            // About tab page
            //

            // global scheming
            aboutTabPage.Bounds = new Rectangle(4, 4, 480, 492);

            //
            // Tab control
            //

            // global scheming
            tabControl.Bounds = new Rectangle(0, 0, 480, 538);
        }
    }
}
