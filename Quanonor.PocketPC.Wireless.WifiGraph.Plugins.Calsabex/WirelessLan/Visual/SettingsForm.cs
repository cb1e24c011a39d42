/*
 * Builds the options dialog, places its controls for the current screen, and copies values between
 * those controls and the shared Settings.Default instance. The constructor runs in a fixed order:
 * create the controls, apply the first layout, attach the resize, paint and close handlers, then
 * fill the controls from the settings. The check-state handlers keep linked controls in step. The
 * grid counts and the period track bar are enabled or disabled by their check boxes, and
 * unchecking one measurement box while the other is clear re-checks the other. When the form
 * closes, every control value is written back inside one BeginModify and EndModify bracket, and
 * the settings file is saved.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Quanonor.PocketPC.TheLibrary.Screen;
using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
    /// <summary>
    /// Options dialog for the signal graph. Controls are read from Settings.Default when the form
    /// is built and written back when it closes. Positions are set per screen orientation rather
    /// than by docking.
    /// </summary>
    public class SettingsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Every control field is created in InitializeComponent at QVGA designer coordinates, and
        /// its bounds are then replaced by whichever layout method matches the orientation.
        /// </summary>
        private System.Windows.Forms.TabPage displayTabPage;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.NumericUpDown numberOfRowsNumericUpDown;
        private System.Windows.Forms.NumericUpDown numberOfColumnsNumericUpDown;
        private System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// Checking this box greys out both grid up-downs through its CheckStateChanged handler.
        /// </summary>
        private System.Windows.Forms.CheckBox autoResizeCellsCheckBox;
        private System.Windows.Forms.CheckBox displayScanPanelCheckBox;
        private System.Windows.Forms.CheckBox showChannelAsFrequencyCheckBox;
        private System.Windows.Forms.CheckBox displayRelativeMeasurementsCheckBox;
        private System.Windows.Forms.CheckBox displayAbsoluteMeasurementsCheckBox;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.CheckBox useSystemFontCheckBox;
        /// <summary>
        /// The designer gives this label the text "seconds" alone, and it changes only when the
        /// track bar's ValueChanged event first fires.
        /// </summary>
        private System.Windows.Forms.Label secondsLabel;
        /// <summary>
        /// Its check state enables or disables the period track bar through
        /// removeInactiveAPCheckBox_CheckStateChanged.
        /// </summary>
        private System.Windows.Forms.CheckBox removeInactiveAPCheckBox;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.Label numberOfAPDisplay;
        private System.Windows.Forms.Label rowsLabel;
        private System.Windows.Forms.Label columnsLabel;
        private System.Windows.Forms.Label advancedLabel;
        /// <summary>
        /// Holds the inactive-AP period in whole seconds. The designer limits it to 2 through 30
        /// and starts it at 2 before LoadSettings runs.
        /// </summary>
        private System.Windows.Forms.TrackBar removeInactiveAPTrackBar;
        private System.Windows.Forms.Label generalLabel;

        private bool _requiresLayout = false;

        /// <summary>
        /// InitializeComponent must run first, because it creates every control and wires the
        /// check-state handlers. LoadSettings comes last, so those handlers react to the loaded
        /// values and update the linked controls.
        /// </summary>
        public SettingsForm()
        {
            InitializeComponent();

            // Applies the layout for the current screen before the first show. Later changes are
            // caught by the Resize handler.
            LayoutComponent();

            // This handler is attached only after the explicit first layout, so that first pass
            // does not depend on a Resize event being raised during construction.
            this.Resize += new EventHandler(SettingsForm_Resize);
            this.displayTabPage.Paint += new PaintEventHandler(displayTabPage_Paint);
            this.advancedTabPage.Paint += new PaintEventHandler(advancedTabPage_Paint);
            this.Closed += new EventHandler(SettingsForm_Closed);

            // By the time this reads Settings.Default, that instance has already been loaded from
            // its XML file and written back to it.
            LoadSettings();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the base disposal runs here. The form has nothing of its own to release.
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Sets the QVGA positions, the value ranges (rows and columns 1 to 4, period 2 to 30) and
        /// the check-state handlers, and creates the scan panel box disabled. ClientSize comes from
        /// OrientationAware when the form is built, and the layout methods never change it.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SettingsForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.displayTabPage = new System.Windows.Forms.TabPage();
            this.generalLabel = new System.Windows.Forms.Label();
            this.removeInactiveAPTrackBar = new System.Windows.Forms.TrackBar();
            this.columnsLabel = new System.Windows.Forms.Label();
            this.rowsLabel = new System.Windows.Forms.Label();
            this.numberOfAPDisplay = new System.Windows.Forms.Label();
            this.secondsLabel = new System.Windows.Forms.Label();
            this.removeInactiveAPCheckBox = new System.Windows.Forms.CheckBox();
            this.autoResizeCellsCheckBox = new System.Windows.Forms.CheckBox();
            this.numberOfRowsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.numberOfColumnsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.useSystemFontCheckBox = new System.Windows.Forms.CheckBox();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.advancedLabel = new System.Windows.Forms.Label();
            this.displayAbsoluteMeasurementsCheckBox = new System.Windows.Forms.CheckBox();
            this.displayRelativeMeasurementsCheckBox = new System.Windows.Forms.CheckBox();
            this.displayScanPanelCheckBox = new System.Windows.Forms.CheckBox();
            this.showChannelAsFrequencyCheckBox = new System.Windows.Forms.CheckBox();
            this.imageList = new System.Windows.Forms.ImageList();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.displayTabPage);
            this.tabControl.Controls.Add(this.advancedTabPage);
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(240, 269);
            // 
            // displayTabPage
            // 
            this.displayTabPage.Controls.Add(this.generalLabel);
            this.displayTabPage.Controls.Add(this.removeInactiveAPTrackBar);
            this.displayTabPage.Controls.Add(this.columnsLabel);
            this.displayTabPage.Controls.Add(this.rowsLabel);
            this.displayTabPage.Controls.Add(this.numberOfAPDisplay);
            this.displayTabPage.Controls.Add(this.secondsLabel);
            this.displayTabPage.Controls.Add(this.removeInactiveAPCheckBox);
            this.displayTabPage.Controls.Add(this.autoResizeCellsCheckBox);
            this.displayTabPage.Controls.Add(this.numberOfRowsNumericUpDown);
            this.displayTabPage.Controls.Add(this.numberOfColumnsNumericUpDown);
            this.displayTabPage.Controls.Add(this.useSystemFontCheckBox);
            this.displayTabPage.Location = new System.Drawing.Point(4, 4);
            this.displayTabPage.Size = new System.Drawing.Size(232, 244);
            this.displayTabPage.Text = "Display";
            // 
            // generalLabel
            // 
            this.generalLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.generalLabel.Location = new System.Drawing.Point(8, 8);
            this.generalLabel.Text = "General";
            // 
            // removeInactiveAPTrackBar
            // 
            this.removeInactiveAPTrackBar.Location = new System.Drawing.Point(16, 160);
            this.removeInactiveAPTrackBar.Maximum = 30;
            this.removeInactiveAPTrackBar.Minimum = 2;
            this.removeInactiveAPTrackBar.Size = new System.Drawing.Size(144, 45);
            this.removeInactiveAPTrackBar.Value = 2;
            this.removeInactiveAPTrackBar.ValueChanged += new System.EventHandler(this.removeInactiveAPTrackBar_ValueChanged);
            // 
            // columnsLabel
            // 
            this.columnsLabel.Location = new System.Drawing.Point(180, 58);
            this.columnsLabel.Size = new System.Drawing.Size(64, 20);
            this.columnsLabel.Text = "column(s)";
            // 
            // rowsLabel
            // 
            this.rowsLabel.Location = new System.Drawing.Point(60, 58);
            this.rowsLabel.Size = new System.Drawing.Size(66, 20);
            this.rowsLabel.Text = "row(s) and";
            // 
            // numberOfAPDisplay
            // 
            this.numberOfAPDisplay.Location = new System.Drawing.Point(8, 32);
            this.numberOfAPDisplay.Size = new System.Drawing.Size(216, 20);
            this.numberOfAPDisplay.Text = "Number of Access Points to display";
            // 
            // secondsLabel
            // 
            this.secondsLabel.Location = new System.Drawing.Point(160, 160);
            this.secondsLabel.Size = new System.Drawing.Size(64, 20);
            this.secondsLabel.Text = "seconds";
            this.secondsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // removeInactiveAPCheckBox
            // 
            this.removeInactiveAPCheckBox.Location = new System.Drawing.Point(8, 136);
            this.removeInactiveAPCheckBox.Size = new System.Drawing.Size(216, 20);
            this.removeInactiveAPCheckBox.Text = "Hide inactive AP after";
            this.removeInactiveAPCheckBox.CheckStateChanged += new System.EventHandler(this.removeInactiveAPCheckBox_CheckStateChanged);
            // 
            // autoResizeCellsCheckBox
            // 
            this.autoResizeCellsCheckBox.Location = new System.Drawing.Point(8, 88);
            this.autoResizeCellsCheckBox.Size = new System.Drawing.Size(216, 20);
            this.autoResizeCellsCheckBox.Text = "Auto-resize cells";
            this.autoResizeCellsCheckBox.CheckStateChanged += new System.EventHandler(this.autoResizeCellsCheckBox_CheckStateChanged);
            // 
            // numberOfRowsNumericUpDown
            // 
            this.numberOfRowsNumericUpDown.Location = new System.Drawing.Point(8, 56);
            this.numberOfRowsNumericUpDown.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numberOfRowsNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numberOfRowsNumericUpDown.Size = new System.Drawing.Size(48, 19);
            this.numberOfRowsNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numberOfColumnsNumericUpDown
            // 
            this.numberOfColumnsNumericUpDown.Location = new System.Drawing.Point(128, 56);
            this.numberOfColumnsNumericUpDown.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numberOfColumnsNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numberOfColumnsNumericUpDown.Size = new System.Drawing.Size(48, 19);
            this.numberOfColumnsNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // useSystemFontCheckBox
            // 
            this.useSystemFontCheckBox.Location = new System.Drawing.Point(8, 112);
            this.useSystemFontCheckBox.Size = new System.Drawing.Size(216, 20);
            this.useSystemFontCheckBox.Text = "Use system font";
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.advancedLabel);
            this.advancedTabPage.Controls.Add(this.displayAbsoluteMeasurementsCheckBox);
            this.advancedTabPage.Controls.Add(this.displayRelativeMeasurementsCheckBox);
            this.advancedTabPage.Controls.Add(this.displayScanPanelCheckBox);
            this.advancedTabPage.Controls.Add(this.showChannelAsFrequencyCheckBox);
            this.advancedTabPage.Location = new System.Drawing.Point(4, 4);
            this.advancedTabPage.Size = new System.Drawing.Size(232, 244);
            this.advancedTabPage.Text = "Advanced";
            // 
            // advancedLabel
            // 
            this.advancedLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.advancedLabel.Location = new System.Drawing.Point(8, 8);
            this.advancedLabel.Text = "Advanced";
            // 
            // displayAbsoluteMeasurementsCheckBox
            // 
            this.displayAbsoluteMeasurementsCheckBox.Location = new System.Drawing.Point(8, 32);
            this.displayAbsoluteMeasurementsCheckBox.Size = new System.Drawing.Size(216, 20);
            this.displayAbsoluteMeasurementsCheckBox.Text = "Display absolute measurements";
            this.displayAbsoluteMeasurementsCheckBox.CheckStateChanged += new System.EventHandler(this.displayAbsoluteMeasurementsCheckBox_CheckStateChanged);
            // 
            // displayRelativeMeasurementsCheckBox
            // 
            this.displayRelativeMeasurementsCheckBox.Location = new System.Drawing.Point(8, 56);
            this.displayRelativeMeasurementsCheckBox.Size = new System.Drawing.Size(216, 20);
            this.displayRelativeMeasurementsCheckBox.Text = "Display relative measurements";
            this.displayRelativeMeasurementsCheckBox.CheckStateChanged += new System.EventHandler(this.displayRelativeMeasurementsCheckBox_CheckStateChanged);
            // 
            // displayScanPanelCheckBox
            // 
            this.displayScanPanelCheckBox.Enabled = false;
            this.displayScanPanelCheckBox.Location = new System.Drawing.Point(8, 80);
            this.displayScanPanelCheckBox.Size = new System.Drawing.Size(216, 20);
            this.displayScanPanelCheckBox.Text = "Display scan panel";
            // 
            // showChannelAsFrequencyCheckBox
            // 
            this.showChannelAsFrequencyCheckBox.Location = new System.Drawing.Point(8, 104);
            this.showChannelAsFrequencyCheckBox.Size = new System.Drawing.Size(216, 20);
            this.showChannelAsFrequencyCheckBox.Text = "Show channel as frequency (GHz)";
            // 
            // imageList
            // 
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // SettingsForm
            // 
            this.Controls.Add(this.tabControl);
            this.Menu = this.mainMenu;
            this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Text = "Options";
            this.Closed += new System.EventHandler(this.SettingsForm_Closed);
        }
        #endregion

        /// <summary>
        /// Any resize, including a rotation, re-reads the orientation and places every control
        /// again.
        /// </summary>
        private void SettingsForm_Resize(object sender, EventArgs args)
        {
            LayoutComponent();
        }

        /// <summary>
        /// Chooses one fixed set of bounds from the orientation reported by OrientationAware. Any
        /// orientation not listed here leaves the controls where they already are.
        /// </summary>
        private void LayoutComponent()
        {
            // Portrait, landscape and square share one set of coordinates per resolution, so only
            // the choice between QVGA and VGA changes what appears.
            switch (OrientationAware.GetOrientation())
            {
                // The QVGA cases use designer-scale pixels. The VGA cases below use the same
                // arrangement at twice the size.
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
        /// QVGA bounds in pixels. They match the designer positions, so the page looks the same
        /// before and after the first layout.
        /// </summary>
        private void LayoutComponentForQvgaPortrait()
        {
            // The designer gives the heading labels no size, so a width of 100 and a height of 20
            // are first applied here.
            this.generalLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);
            // The bar ends at x = 16 + 144 = 160, which is where the seconds label begins, so the
            // two sit side by side on one row.
            this.removeInactiveAPTrackBar.Bounds = new System.Drawing.Rectangle(16, 160, 144, 45);
            // Each label starts just after its up-down. The rows up-down ends at 8 + 48 = 56 and
            // its label starts at 60. The columns up-down ends at 128 + 48 = 176 and its label
            // starts at 180.
            this.columnsLabel.Bounds = new System.Drawing.Rectangle(180, 58, 64, 20);
            this.rowsLabel.Bounds = new System.Drawing.Rectangle(60, 58, 66, 20);
            this.numberOfAPDisplay.Bounds = new System.Drawing.Rectangle(8, 32, 216, 20);
            this.secondsLabel.Bounds = new System.Drawing.Rectangle(160, 160, 64, 20);
            // The check boxes step down in 24-pixel rows: auto-resize at 88, system font at 112,
            // this box at 136, and the track bar row at 160.
            this.removeInactiveAPCheckBox.Bounds = new System.Drawing.Rectangle(8, 136, 216, 20);
            this.autoResizeCellsCheckBox.Bounds = new System.Drawing.Rectangle(8, 88, 216, 20);
            this.numberOfRowsNumericUpDown.Bounds = new System.Drawing.Rectangle(8, 56, 48, 19);
            this.numberOfColumnsNumericUpDown.Bounds = new System.Drawing.Rectangle(128, 56, 48, 19);
            this.useSystemFontCheckBox.Bounds = new System.Drawing.Rectangle(8, 112, 216, 20);
            this.displayTabPage.Bounds = new System.Drawing.Rectangle(2, 2, 240, 246);

            // The Advanced page follows the same 24-pixel rhythm, with full-width boxes from y =
            // 32 to y = 104.
            this.advancedLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);
            this.displayAbsoluteMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(8, 32, 216, 20);
            this.displayRelativeMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(8, 56, 216, 20);
            this.displayScanPanelCheckBox.Bounds = new System.Drawing.Rectangle(8, 80, 216, 20);
            this.showChannelAsFrequencyCheckBox.Bounds = new System.Drawing.Rectangle(8, 104, 216, 20);
            this.advancedTabPage.Bounds = new System.Drawing.Rectangle(2, 2, 240, 246);

            // 240 by 269 is the same size the designer gave the tab control.
            this.tabControl.Bounds = new System.Drawing.Rectangle(0, 0, 240, 269);
        }

        /// <summary>
        /// Uses the same coordinates as QVGA portrait. Keep the three QVGA methods in step when
        /// moving a control.
        /// </summary>
        private void LayoutComponentForQvgaLandscape()
        {
            this.generalLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);
            this.removeInactiveAPTrackBar.Bounds = new System.Drawing.Rectangle(16, 160, 144, 45);
            this.columnsLabel.Bounds = new System.Drawing.Rectangle(180, 58, 64, 20);
            this.rowsLabel.Bounds = new System.Drawing.Rectangle(60, 58, 66, 20);
            this.numberOfAPDisplay.Bounds = new System.Drawing.Rectangle(8, 32, 216, 20);
            this.secondsLabel.Bounds = new System.Drawing.Rectangle(160, 160, 64, 20);
            this.removeInactiveAPCheckBox.Bounds = new System.Drawing.Rectangle(8, 136, 216, 20);
            this.autoResizeCellsCheckBox.Bounds = new System.Drawing.Rectangle(8, 88, 216, 20);
            this.numberOfRowsNumericUpDown.Bounds = new System.Drawing.Rectangle(8, 56, 48, 19);
            this.numberOfColumnsNumericUpDown.Bounds = new System.Drawing.Rectangle(128, 56, 48, 19);
            this.useSystemFontCheckBox.Bounds = new System.Drawing.Rectangle(8, 112, 216, 20);
            this.displayTabPage.Bounds = new System.Drawing.Rectangle(2, 2, 240, 246);

            this.advancedLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);
            this.displayAbsoluteMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(8, 32, 216, 20);
            this.displayRelativeMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(8, 56, 216, 20);
            this.displayScanPanelCheckBox.Bounds = new System.Drawing.Rectangle(8, 80, 216, 20);
            this.showChannelAsFrequencyCheckBox.Bounds = new System.Drawing.Rectangle(8, 104, 216, 20);
            this.advancedTabPage.Bounds = new System.Drawing.Rectangle(2, 2, 240, 246);

            this.tabControl.Bounds = new System.Drawing.Rectangle(0, 0, 240, 269);
        }

        /// <summary>
        /// Uses the same coordinates as QVGA portrait.
        /// </summary>
        private void LayoutComponentForQvgaSquare()
        {
            this.generalLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);
            this.removeInactiveAPTrackBar.Bounds = new System.Drawing.Rectangle(16, 160, 144, 45);
            this.columnsLabel.Bounds = new System.Drawing.Rectangle(180, 58, 64, 20);
            this.rowsLabel.Bounds = new System.Drawing.Rectangle(60, 58, 66, 20);
            this.numberOfAPDisplay.Bounds = new System.Drawing.Rectangle(8, 32, 216, 20);
            this.secondsLabel.Bounds = new System.Drawing.Rectangle(160, 160, 64, 20);
            this.removeInactiveAPCheckBox.Bounds = new System.Drawing.Rectangle(8, 136, 216, 20);
            this.autoResizeCellsCheckBox.Bounds = new System.Drawing.Rectangle(8, 88, 216, 20);
            this.numberOfRowsNumericUpDown.Bounds = new System.Drawing.Rectangle(8, 56, 48, 19);
            this.numberOfColumnsNumericUpDown.Bounds = new System.Drawing.Rectangle(128, 56, 48, 19);
            this.useSystemFontCheckBox.Bounds = new System.Drawing.Rectangle(8, 112, 216, 20);
            this.displayTabPage.Bounds = new System.Drawing.Rectangle(2, 2, 240, 246);

            this.advancedLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);
            this.displayAbsoluteMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(8, 32, 216, 20);
            this.displayRelativeMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(8, 56, 216, 20);
            this.displayScanPanelCheckBox.Bounds = new System.Drawing.Rectangle(8, 80, 216, 20);
            this.showChannelAsFrequencyCheckBox.Bounds = new System.Drawing.Rectangle(8, 104, 216, 20);
            this.advancedTabPage.Bounds = new System.Drawing.Rectangle(2, 2, 240, 246);

            this.tabControl.Bounds = new System.Drawing.Rectangle(0, 0, 240, 269);
        }

        /// <summary>
        /// VGA bounds are the QVGA bounds doubled. For example, the full-width check boxes go from
        /// (8, y, 216, 20) to (16, 2y, 432, 40), and the tab control goes from 240x269 to 480x538.
        /// </summary>
        private void LayoutComponentForVgaPortrait()
        {
            // The headings double from (8, 8, 100, 20) to (16, 16, 200, 40).
            this.generalLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);
            // The doubled bar ends at 32 + 288 = 320, which again is where the seconds label
            // starts.
            this.removeInactiveAPTrackBar.Bounds = new System.Drawing.Rectangle(32, 320, 288, 90);
            this.columnsLabel.Bounds = new System.Drawing.Rectangle(360, 116, 128, 40);
            this.rowsLabel.Bounds = new System.Drawing.Rectangle(120, 116, 132, 40);
            this.numberOfAPDisplay.Bounds = new System.Drawing.Rectangle(16, 64, 432, 40);
            this.secondsLabel.Bounds = new System.Drawing.Rectangle(320, 320, 128, 40);
            this.removeInactiveAPCheckBox.Bounds = new System.Drawing.Rectangle(16, 272, 432, 40);
            this.autoResizeCellsCheckBox.Bounds = new System.Drawing.Rectangle(16, 176, 432, 40);
            // The up-down height of 38 is twice the designer's 19, unlike the height of 40 used
            // for labels and check boxes.
            this.numberOfRowsNumericUpDown.Bounds = new System.Drawing.Rectangle(16, 112, 96, 38);
            this.numberOfColumnsNumericUpDown.Bounds = new System.Drawing.Rectangle(256, 112, 96, 38);
            // The check box rows now step by 48: auto-resize at 176, system font at 224, hide
            // inactive at 272.
            this.useSystemFontCheckBox.Bounds = new System.Drawing.Rectangle(16, 224, 432, 40);
            // The page bounds are the QVGA page bounds (2, 2, 240, 246) doubled.
            this.displayTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 480, 492);

            this.advancedLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);
            this.displayAbsoluteMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(16, 64, 432, 40);
            this.displayRelativeMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(16, 112, 432, 40);
            this.displayScanPanelCheckBox.Bounds = new System.Drawing.Rectangle(16, 160, 432, 40);
            this.showChannelAsFrequencyCheckBox.Bounds = new System.Drawing.Rectangle(16, 208, 432, 40);
            this.advancedTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 480, 492);

            this.tabControl.Bounds = new System.Drawing.Rectangle(0, 0, 480, 538);
        }

        /// <summary>
        /// Uses the same doubled coordinates as VGA portrait. Keep the three VGA methods in step.
        /// </summary>
        private void LayoutComponentForVgaLandscape()
        {
            this.generalLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);
            this.removeInactiveAPTrackBar.Bounds = new System.Drawing.Rectangle(32, 320, 288, 90);
            this.columnsLabel.Bounds = new System.Drawing.Rectangle(360, 116, 128, 40);
            this.rowsLabel.Bounds = new System.Drawing.Rectangle(120, 116, 132, 40);
            this.numberOfAPDisplay.Bounds = new System.Drawing.Rectangle(16, 64, 432, 40);
            this.secondsLabel.Bounds = new System.Drawing.Rectangle(320, 320, 128, 40);
            this.removeInactiveAPCheckBox.Bounds = new System.Drawing.Rectangle(16, 272, 432, 40);
            this.autoResizeCellsCheckBox.Bounds = new System.Drawing.Rectangle(16, 176, 432, 40);
            this.numberOfRowsNumericUpDown.Bounds = new System.Drawing.Rectangle(16, 112, 96, 38);
            this.numberOfColumnsNumericUpDown.Bounds = new System.Drawing.Rectangle(256, 112, 96, 38);
            this.useSystemFontCheckBox.Bounds = new System.Drawing.Rectangle(16, 224, 432, 40);
            this.displayTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 480, 492);

            this.advancedLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);
            this.displayAbsoluteMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(16, 64, 432, 40);
            this.displayRelativeMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(16, 112, 432, 40);
            this.displayScanPanelCheckBox.Bounds = new System.Drawing.Rectangle(16, 160, 432, 40);
            this.showChannelAsFrequencyCheckBox.Bounds = new System.Drawing.Rectangle(16, 208, 432, 40);
            this.advancedTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 480, 492);

            this.tabControl.Bounds = new System.Drawing.Rectangle(0, 0, 480, 538);
        }

        /// <summary>
        /// Uses the same doubled coordinates as VGA portrait.
        /// </summary>
        private void LayoutComponentForVgaSquare()
        {
            this.generalLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);
            this.removeInactiveAPTrackBar.Bounds = new System.Drawing.Rectangle(32, 320, 288, 90);
            this.columnsLabel.Bounds = new System.Drawing.Rectangle(360, 116, 128, 40);
            this.rowsLabel.Bounds = new System.Drawing.Rectangle(120, 116, 132, 40);
            this.numberOfAPDisplay.Bounds = new System.Drawing.Rectangle(16, 64, 432, 40);
            this.secondsLabel.Bounds = new System.Drawing.Rectangle(320, 320, 128, 40);
            this.removeInactiveAPCheckBox.Bounds = new System.Drawing.Rectangle(16, 272, 432, 40);
            this.autoResizeCellsCheckBox.Bounds = new System.Drawing.Rectangle(16, 176, 432, 40);
            this.numberOfRowsNumericUpDown.Bounds = new System.Drawing.Rectangle(16, 112, 96, 38);
            this.numberOfColumnsNumericUpDown.Bounds = new System.Drawing.Rectangle(256, 112, 96, 38);
            this.useSystemFontCheckBox.Bounds = new System.Drawing.Rectangle(16, 224, 432, 40);
            this.displayTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 480, 492);

            this.advancedLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);
            this.displayAbsoluteMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(16, 64, 432, 40);
            this.displayRelativeMeasurementsCheckBox.Bounds = new System.Drawing.Rectangle(16, 112, 432, 40);
            this.displayScanPanelCheckBox.Bounds = new System.Drawing.Rectangle(16, 160, 432, 40);
            this.showChannelAsFrequencyCheckBox.Bounds = new System.Drawing.Rectangle(16, 208, 432, 40);
            this.advancedTabPage.Bounds = new System.Drawing.Rectangle(4, 4, 480, 492);

            this.tabControl.Bounds = new System.Drawing.Rectangle(0, 0, 480, 538);
        }

        /// <summary>
        /// Both tab pages draw the same ruler on every repaint.
        /// </summary>
        private void displayTabPage_Paint(object sender, PaintEventArgs e)
        {
            // The ruler is drawn with the Graphics passed in each Paint event, so nothing is kept
            // between repaints.
            Quanonor.PocketPC.TheLibrary.Windows.Forms.FormHelper.DrawRuler(e.Graphics);
        }

        private void advancedTabPage_Paint(object sender, PaintEventArgs e)
        {
            Quanonor.PocketPC.TheLibrary.Windows.Forms.FormHelper.DrawRuler(e.Graphics);
        }

        public bool RequiresLayout
        {
            get { return _requiresLayout; }
            set { _requiresLayout = value; }
        }

        /// <summary>
        /// Leaving the dialog always stores the current choices. There is no separate cancel path
        /// in this form.
        /// </summary>
        private void SettingsForm_Closed(object sender, EventArgs e)
        {
            // SaveSettings reads the controls directly, so what is stored is exactly what they
            // hold when the form closes, including any disabled controls.
            SaveSettings();
        }

        #region Settings Management

        /// <summary>
        /// Every loaded value must fall within its control's range. Rows and columns must be 1 to
        /// 4, and the period must be 2 to 30 seconds, or assigning Value throws.
        /// </summary>
        private void LoadSettings()
        {
            // Columns and rows have no linked handlers, so their order here does not matter. Their
            // enabled state is set by the auto-resize box that follows.
            numberOfColumnsNumericUpDown.Value = Settings.Default.NumberOfColumns;
            numberOfRowsNumericUpDown.Value = Settings.Default.NumberOfRows;
            // If AutoResizeCells is true, the change from unchecked raises CheckStateChanged and
            // greys out both up-downs. If it is false, nothing fires and the up-downs stay enabled
            // as created.
            autoResizeCellsCheckBox.Checked = Settings.Default.AutoResizeCells;
            useSystemFontCheckBox.Checked = Settings.Default.UseSystemFont;
            // Each measurement handler runs only when its box actually changes from the unchecked
            // starting state. It adjusts the other box only if both end up cleared at that moment.
            displayAbsoluteMeasurementsCheckBox.Checked = Settings.Default.DisplayAbsoluteMeasurements;
            displayRelativeMeasurementsCheckBox.Checked = Settings.Default.DisplayRelativeMeasurements;
            // The loaded value is replaced at the end of this method, where this box is cleared
            // again.
            displayScanPanelCheckBox.Checked = Settings.Default.DisplayScanPanel;
            showChannelAsFrequencyCheckBox.Checked = Settings.Default.ShowChannelAsFrequency;
            removeInactiveAPCheckBox.Checked = Settings.Default.RemoveInactiveAP;
            // This handler is called directly because assigning false to a box that is already
            // unchecked raises no CheckStateChanged. Without the call, the track bar would stay
            // enabled while hiding is off.
            removeInactiveAPCheckBox_CheckStateChanged(this, EventArgs.Empty);
            // TotalSeconds is truncated to whole seconds. For example, a period of 12.7 s loads as
            // 12.
            removeInactiveAPTrackBar.Value = (int)Settings.Default.RemoveInactiveAPPeriod.TotalSeconds;
            // Clearing this box last overrides the value loaded above. Because the box has been
            // disabled since InitializeComponent, SaveSettings writes DisplayScanPanel as false.
            displayScanPanelCheckBox.Checked = false;
        }

        /// <summary>
        /// The writes sit between BeginModify and EndModify so Settings sees them as one change.
        /// Save is called only after EndModify.
        /// </summary>
        private void SaveSettings()
        {
            Settings.Default.BeginModify();

            // The up-down Value is a decimal. It holds only whole numbers from 1 to 4, so the cast
            // loses nothing.
            Settings.Default.NumberOfColumns = (int)numberOfColumnsNumericUpDown.Value;
            // This uses the same decimal-to-int cast as the columns, and the 1 to 4 range applies
            // to rows too.
            Settings.Default.NumberOfRows = (int)numberOfRowsNumericUpDown.Value;
            Settings.Default.AutoResizeCells = autoResizeCellsCheckBox.Checked;
            Settings.Default.UseSystemFont = useSystemFontCheckBox.Checked;
            Settings.Default.DisplayAbsoluteMeasurements = displayAbsoluteMeasurementsCheckBox.Checked;
            Settings.Default.DisplayRelativeMeasurements = displayRelativeMeasurementsCheckBox.Checked;
            // Reads the box that LoadSettings cleared and that the user cannot change, so this
            // stores false.
            Settings.Default.DisplayScanPanel = displayScanPanelCheckBox.Checked;
            Settings.Default.ShowChannelAsFrequency = showChannelAsFrequencyCheckBox.Checked;
            Settings.Default.RemoveInactiveAP = removeInactiveAPCheckBox.Checked;
            // The track bar holds whole seconds from 2 to 30, so the stored period is always a
            // whole number of seconds in that range.
            Settings.Default.RemoveInactiveAPPeriod = TimeSpan.FromSeconds(removeInactiveAPTrackBar.Value);

            Settings.Default.EndModify();

            // Save rewrites the whole XML file at the settings path. An IOException raised there
            // is shown as a warning box rather than passed back here.
            Settings.Default.Save();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// When auto-resize is on, the grid size comes from the cells. The manual row and column
        /// counts are greyed out but still saved.
        /// </summary>
        private void autoResizeCellsCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // Both up-downs follow the box directly, so this also corrects their state when
            // LoadSettings sets the box to true.
            numberOfColumnsNumericUpDown.Enabled = !autoResizeCellsCheckBox.Checked;
            numberOfRowsNumericUpDown.Enabled = !autoResizeCellsCheckBox.Checked;
        }

        /// <summary>
        /// Unchecking absolute while relative is also unchecked turns relative back on. This keeps
        /// at least one kind of reading selected.
        /// </summary>
        private void displayAbsoluteMeasurementsCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // For example, with relative cleared, unchecking absolute re-checks relative. The
            // relative handler then runs, finds relative checked and changes nothing.
            if (!displayAbsoluteMeasurementsCheckBox.Checked && !displayRelativeMeasurementsCheckBox.Checked)
                displayRelativeMeasurementsCheckBox.Checked = true;
        }

        /// <summary>
        /// This mirrors the absolute handler. Clearing both boxes turns absolute back on. Setting
        /// the other box does not loop, because its handler then sees one box checked.
        /// </summary>
        private void displayRelativeMeasurementsCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (!displayAbsoluteMeasurementsCheckBox.Checked && !displayRelativeMeasurementsCheckBox.Checked)
                displayAbsoluteMeasurementsCheckBox.Checked = true;
        }
        
        /// <summary>
        /// The period can be changed only while hiding of inactive access points is on. The value
        /// is kept and saved either way.
        /// </summary>
        private void removeInactiveAPCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            removeInactiveAPTrackBar.Enabled = removeInactiveAPCheckBox.Checked;
        }

        /// <summary>
        /// The label shows the chosen number of seconds, for example "12 seconds". It is updated
        /// only when the value actually changes.
        /// </summary>
        private void removeInactiveAPTrackBar_ValueChanged(object sender, EventArgs e)
        {
            // The value is an int from 2 to 30, so the label reads anything from "2 seconds" to
            // "30 seconds".
            secondsLabel.Text = string.Format("{0} seconds", removeInactiveAPTrackBar.Value);
        }
       
        #endregion
    }
}
