/*
 * Provides the GPS settings screen, where the user picks a COM port (or "Auto") and a scan
 * timeout, and can scan the ports for a GPS device. Each control change is written straight into
 * Settings.Default, and Settings.Default.Save runs when the form closes. The constructor's order
 * matters: it creates the controls, fills the port list from the saved setting, lays them out for
 * the current screen orientation, and then puts the saved timeout onto the track bar. The layout
 * runs again on every resize and picks one of six fixed sets of coordinates by orientation.
 */
using System;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;
using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Quanonor.PocketPC.Gps.Nmea;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    public class SettingsForm : Form
    {
        #region Fields

        /// <summary>
        /// Static caption placed to the left of the port combo box.
        /// </summary>
        private Label comPortLabel;
        /// <summary>
        /// Index 0 is always "Auto", and the ports found on the device follow it.
        /// </summary>
        private ComboBox comPortComboBox;
        /// <summary>
        /// Hidden until a scan finishes, then shows the scan's result.
        /// </summary>
        private Label foundLabel;

        /// <summary>
        /// Fixed explanatory text below the scan result.
        /// </summary>
        private Label noteLabel;

        /// <summary>
        /// Holds the timeout in whole seconds. InitializeComponent sets its range to 1 through 15,
        /// and the ScanTimeout property reads it.
        /// </summary>
        private TrackBar scanTimeoutTrackBar;
        private Label scanTimeoutLabel;
        private Label scanTimeoutValueLabel;
        private Label generalLabel;

        /// <summary>
        /// Starts a synchronous port scan.
        /// </summary>
        private Button scanNowButton;

        #endregion

        public SettingsForm()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it fills the combo box created there.
            InitializeComPortComboBox();
            
            LayoutComponent();
            // The resize handler lays the controls out again, which is how an orientation change
            // is picked up.
            Resize += new EventHandler(SettingsForm_Resize);

            // The ScanTimeout setter clamps the saved value. If the track bar's Value changes, its
            // ValueChanged handler writes the clamped value back to Settings.Default. For example,
            // a saved 20 s becomes 15.
            ScanTimeout = Settings.Default.ScanTimeout;
            // Called explicitly because a saved value equal to the default 3 raises no
            // ValueChanged, and the label would stay blank.
            RefreshScanTimeoutValue();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comPortComboBox = new ComboBox();
            this.comPortLabel = new Label();
            this.generalLabel = new Label();
            this.scanNowButton = new Button();
            this.foundLabel = new Label();

            this.noteLabel = new Label();

            #region Scan Timeout
            this.scanTimeoutTrackBar = new TrackBar();
            this.scanTimeoutLabel = new Label();
            this.scanTimeoutValueLabel = new Label();
            #endregion

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Location = new System.Drawing.Point(96, 40);
            this.comPortComboBox.Size = new System.Drawing.Size(56, 20);
            this.comPortComboBox.SelectedIndexChanged += new EventHandler(comPortComboBox_SelectedIndexChanged);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Location = new System.Drawing.Point(8, 40);
            this.comPortLabel.Size = new System.Drawing.Size(64, 20);
            this.comPortLabel.Text = "&COM Port:";

            // 
            // generalLabel
            // 
            this.generalLabel.Font = new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Bold);
            this.generalLabel.Location = new System.Drawing.Point(8, 8);
            this.generalLabel.Text = "General";

            // 
            // scanNowButton
            // 
            this.scanNowButton.Location = new System.Drawing.Point(160, 40);
            this.scanNowButton.Text = "&Scan now";
            this.scanNowButton.Click += new EventHandler(scanNowButton_Click);

            // 
            // foundLabel
            // 
            this.foundLabel.Font = new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Bold);
            this.foundLabel.Location = new System.Drawing.Point(8, 112);
            this.foundLabel.Size = new System.Drawing.Size(224, 20);
            this.foundLabel.Visible = false;

            // 
            // noteLabel
            // 
            this.noteLabel.Location = new System.Drawing.Point(8, 144);
            this.noteLabel.Size = new System.Drawing.Size(224, 64);
            this.noteLabel.Text = "Note: In this version of WiFi Graph, GPS information will "
                            + "only list in log files. You could use TCP server self-test "
                            + "function to see log files in real-time.";

            // 
            // scanTimeoutTrackBar
            // 
            this.scanTimeoutTrackBar.Location = new System.Drawing.Point(88, 64);
            this.scanTimeoutTrackBar.Minimum = 1;
            this.scanTimeoutTrackBar.Maximum = 15;
            this.scanTimeoutTrackBar.Size = new System.Drawing.Size(96, 45);
            this.scanTimeoutTrackBar.Value = 3;
            this.scanTimeoutTrackBar.ValueChanged += new System.EventHandler(this.scanTimeoutTrackBar_ValueChanged);

            // 
            // scanTimeoutLabel
            // 
            this.scanTimeoutLabel.Location = new System.Drawing.Point(8, 72);
            this.scanTimeoutLabel.Size = new System.Drawing.Size(96, 20);
            this.scanTimeoutLabel.Text = "&Scan Timeout:";

            // 
            // scanTimeoutValueLabel
            // 
            this.scanTimeoutValueLabel.Location = new System.Drawing.Point(184, 72);
            this.scanTimeoutValueLabel.Size = new System.Drawing.Size(48, 20);
            this.scanTimeoutValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // 
            // SettingsForm
            // 
            Controls.Add(this.scanTimeoutTrackBar);
            Controls.Add(this.scanTimeoutValueLabel);
            Controls.Add(this.scanTimeoutLabel);
            Controls.Add(this.noteLabel);
            Controls.Add(this.foundLabel);
            Controls.Add(this.scanNowButton);
            Controls.Add(this.generalLabel);
            Controls.Add(this.comPortLabel);
            Controls.Add(this.comPortComboBox);
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
            Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            Text = "Settings";
            Closed += new EventHandler(SettingsForm_Closed);
            Paint += new PaintEventHandler(SettingsForm_Paint);
        }
        
        #endregion
        
        /// <summary>
        /// Rebuilds the list as "Auto" followed by the ports in the order GetAvailableComPorts
        /// returns them, then selects the item that matches the saved ComPort.
        /// </summary>
        private void InitializeComPortComboBox()
        {
            // If the saved port is empty or not among the available ports, this stays -1 and the
            // box shows no selection.
            int savedIndex = -1;
            comPortComboBox.Items.Clear();
            comPortComboBox.Items.Add("Auto");
            foreach (string portName in ComPortStream.GetAvailableComPorts())
            {
                // Items.Add returns the new item's index, so the first port gets index 1 after
                // "Auto". With duplicate names, the last match wins.
                int newIndex = comPortComboBox.Items.Add(portName);
                if (string.Equals(Settings.Default.ComPort, portName))
                {
                    savedIndex = newIndex;
                }
            }
            comPortComboBox.SelectedIndex = savedIndex;
        }

        /// <summary>
        /// Keeps Settings.Default.ComPort in step with the selection. An empty string is the stored
        /// form of "Auto".
        /// </summary>
        private void comPortComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 ("Auto") and -1 (no selection) both store an empty string.
            if (comPortComboBox.SelectedIndex <= 0)
            {
                // "Auto" !!
                Settings.Default.ComPort = string.Empty;
            }
            else if (!string.Equals(Settings.Default.ComPort, (string)comPortComboBox.SelectedItem))
            {
                // The equality check above skips the write when the selected port is already
                // stored.
                Settings.Default.ComPort = (string)comPortComboBox.SelectedItem;
            }
        }

        /// <summary>
        /// The scan call returns its result directly, so it runs on the UI thread and the form does
        /// not respond until it ends.
        /// </summary>
        private void scanNowButton_Click(object sender, EventArgs e)
        {
            // Invalidate followed by Update repaints at once, so the hidden label and disabled box
            // show before the scan blocks.
            foundLabel.Visible = false;
            foundLabel.Invalidate();
            foundLabel.Update();

            // Selecting "Auto" first stores an empty port through SelectedIndexChanged, so if no
            // device is found, "Auto" stays saved.
            comPortComboBox.SelectedIndex = 0;
            comPortComboBox.Enabled = false;
            comPortComboBox.Invalidate();
            comPortComboBox.Update();

            Cursor.Current = Cursors.WaitCursor;
            string comPort = GpsScanner.ScanAvailablePorts(ScanTimeout);
            Cursor.Current = Cursors.Default;

            comPortComboBox.Enabled = true;
            foundLabel.Visible = true;
            // An empty string from the scanner means no device answered.
            if (comPort.Length == 0)
            {
                foundLabel.Text = "GPS device not found";
            }
            else
            {
                // The setter selects the matching item, and SelectedIndexChanged then stores it in
                // the settings.
                ComPort = comPort;
                foundLabel.Text = string.Format("GPS device found at {0}", ComPort);
            }

            // Gives focus back to the form once the controls are enabled again.
            Focus();
        }

        private void SettingsForm_Closed(object sender, EventArgs e)
        {
            // The handlers change the settings only in memory, and this is the only place they are
            // written out.
            Settings.Default.Save();
        }

        private void SettingsForm_Paint(object sender, PaintEventArgs e)
        {
            FormHelper.DrawRuler(e.Graphics);
        }

        private void scanTimeoutTrackBar_ValueChanged(object sender, EventArgs e)
        {
            // Converts whole seconds into a TimeSpan, for example 5 becomes 00:00:05.
            Settings.Default.ScanTimeout = TimeSpan.FromSeconds(Math.Max(0, scanTimeoutTrackBar.Value));
            RefreshScanTimeoutValue();
        }
        private void RefreshScanTimeoutValue()
        {
            scanTimeoutValueLabel.Text = string.Format("{0} secs", scanTimeoutTrackBar.Value);
        }

        /// <summary>
        /// The getter returns the selected item's text: "Auto" at index 0, or null when nothing is
        /// selected.
        /// </summary>
        private string ComPort
        {
            get { return (string)comPortComboBox.SelectedItem; }
            set
            {
                // An empty value maps to "Auto", matching how SelectedIndexChanged stores it.
                if (value.Length == 0)
                {
                    comPortComboBox.SelectedIndex = 0;
                }
                else
                {
                    for (int index = 0; index < comPortComboBox.Items.Count; index++)
                    {
                        // The match is an exact, case-sensitive string comparison.
                        if (string.Equals(value, (string)comPortComboBox.Items[index]))
                        {
                            comPortComboBox.SelectedIndex = index;
                            return;
                        }
                    }
                    // An unknown port clears the selection, and SelectedIndexChanged then stores
                    // an empty string.
                    comPortComboBox.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Converts between a TimeSpan and the track bar's whole seconds.
        /// </summary>
        private TimeSpan ScanTimeout
        {
            get { return TimeSpan.FromSeconds(scanTimeoutTrackBar.Value); }
            // Rounds to whole seconds, then clamps into the track bar's Minimum..Maximum range so
            // the assignment stays in range. For example, 0.4 s rounds to 0 and is raised to 1,
            // and 40 s drops to 15. Math.Round rounds halves to even, so 2.5 s becomes 2.
            set { scanTimeoutTrackBar.Value = Math.Max(scanTimeoutTrackBar.Minimum,
                Math.Min(scanTimeoutTrackBar.Maximum, (int)Math.Round(value.TotalSeconds))); }
        }

        private void SettingsForm_Resize(object sender, EventArgs args)
        {
            LayoutComponent();
        }

        /// <summary>
        /// Chooses a coordinate set by orientation. Any other orientation value leaves the controls
        /// where InitializeComponent or the last layout put them.
        /// </summary>
        private void LayoutComponent()
        {
            switch (OrientationAware.GetOrientation())
            {
                // The QVGA cases use the coordinates given in InitializeComponent. The VGA cases
                // double every position and size.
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
        /// Same bounds as InitializeComponent. The landscape and square QVGA variants repeat these
        /// values exactly.
        /// </summary>
        private void LayoutComponentForQvgaPortrait()
        {
            // scanTimeout
            this.scanTimeoutTrackBar.Bounds = new System.Drawing.Rectangle(88, 64, 96, 45);
            this.scanTimeoutValueLabel.Bounds = new System.Drawing.Rectangle(184, 72, 48, 20);
            this.scanTimeoutLabel.Bounds = new System.Drawing.Rectangle(8, 72, 96, 20);

            // noteLabel
            this.noteLabel.Bounds = new System.Drawing.Rectangle(8, 144, 224, 64);

            // 
            // foundLabel
            // 
            this.foundLabel.Bounds = new System.Drawing.Rectangle(8, 112, 224, 20);

            // 
            // scanNowButton
            // 
            this.scanNowButton.Bounds = new System.Drawing.Rectangle(160, 40, 72, 20);

            // 
            // generalLabel
            // 
            this.generalLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Bounds = new System.Drawing.Rectangle(8, 40, 64, 20);

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Bounds = new System.Drawing.Rectangle(96, 40, 56, 20);
        }

        /// <summary>
        /// Identical to the QVGA portrait layout.
        /// </summary>
        private void LayoutComponentForQvgaLandscape()
        {
            // scanTimeout
            this.scanTimeoutTrackBar.Bounds = new System.Drawing.Rectangle(88, 64, 96, 45);
            this.scanTimeoutValueLabel.Bounds = new System.Drawing.Rectangle(184, 72, 48, 20);
            this.scanTimeoutLabel.Bounds = new System.Drawing.Rectangle(8, 72, 96, 20);

            // noteLabel
            this.noteLabel.Bounds = new System.Drawing.Rectangle(8, 144, 224, 64);

            // 
            // foundLabel
            // 
            this.foundLabel.Bounds = new System.Drawing.Rectangle(8, 112, 224, 20);

            // 
            // scanNowButton
            // 
            this.scanNowButton.Bounds = new System.Drawing.Rectangle(160, 40, 72, 20);

            // 
            // generalLabel
            // 
            this.generalLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Bounds = new System.Drawing.Rectangle(8, 40, 64, 20);

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Bounds = new System.Drawing.Rectangle(96, 40, 56, 20);
        }

        /// <summary>
        /// Identical to the QVGA portrait layout.
        /// </summary>
        private void LayoutComponentForQvgaSquare()
        {
            // scanTimeout
            this.scanTimeoutTrackBar.Bounds = new System.Drawing.Rectangle(88, 64, 96, 45);
            this.scanTimeoutValueLabel.Bounds = new System.Drawing.Rectangle(184, 72, 48, 20);
            this.scanTimeoutLabel.Bounds = new System.Drawing.Rectangle(8, 72, 96, 20);

            // noteLabel
            this.noteLabel.Bounds = new System.Drawing.Rectangle(8, 144, 224, 64);

            // 
            // foundLabel
            // 
            this.foundLabel.Bounds = new System.Drawing.Rectangle(8, 112, 224, 20);

            // 
            // scanNowButton
            // 
            this.scanNowButton.Bounds = new System.Drawing.Rectangle(160, 40, 72, 20);

            // 
            // generalLabel
            // 
            this.generalLabel.Bounds = new System.Drawing.Rectangle(8, 8, 100, 20);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Bounds = new System.Drawing.Rectangle(8, 40, 64, 20);

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Bounds = new System.Drawing.Rectangle(96, 40, 56, 20);
        }

        /// <summary>
        /// Every value is the QVGA value doubled, for example the track bar's (88, 64, 96, 45)
        /// becomes (176, 128, 192, 90).
        /// </summary>
        private void LayoutComponentForVgaPortrait()
        {
            // scanTimeout
            this.scanTimeoutTrackBar.Bounds = new System.Drawing.Rectangle(176, 128, 192, 90);
            this.scanTimeoutValueLabel.Bounds = new System.Drawing.Rectangle(368, 144, 96, 40);
            this.scanTimeoutLabel.Bounds = new System.Drawing.Rectangle(16, 144, 192, 40);

            // noteLabel
            this.noteLabel.Bounds = new System.Drawing.Rectangle(16, 288, 448, 128);

            // 
            // foundLabel
            // 
            this.foundLabel.Bounds = new System.Drawing.Rectangle(16, 224, 448, 40);

            // 
            // scanNowButton
            // 
            this.scanNowButton.Bounds = new System.Drawing.Rectangle(320, 80, 144, 40);

            // 
            // generalLabel
            // 
            this.generalLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Bounds = new System.Drawing.Rectangle(16, 80, 128, 40);

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Bounds = new System.Drawing.Rectangle(192, 80, 112, 40);
        }

        /// <summary>
        /// Identical to the VGA portrait layout.
        /// </summary>
        private void LayoutComponentForVgaLandscape()
        {
            // scanTimeout
            this.scanTimeoutTrackBar.Bounds = new System.Drawing.Rectangle(176, 128, 192, 90);
            this.scanTimeoutValueLabel.Bounds = new System.Drawing.Rectangle(368, 144, 96, 40);
            this.scanTimeoutLabel.Bounds = new System.Drawing.Rectangle(16, 144, 192, 40);

            // noteLabel
            this.noteLabel.Bounds = new System.Drawing.Rectangle(16, 288, 448, 128);

            // 
            // foundLabel
            // 
            this.foundLabel.Bounds = new System.Drawing.Rectangle(16, 224, 448, 40);

            // 
            // scanNowButton
            // 
            this.scanNowButton.Bounds = new System.Drawing.Rectangle(320, 80, 144, 40);

            // 
            // generalLabel
            // 
            this.generalLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Bounds = new System.Drawing.Rectangle(16, 80, 128, 40);

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Bounds = new System.Drawing.Rectangle(192, 80, 112, 40);
        }

        /// <summary>
        /// Identical to the VGA portrait layout.
        /// </summary>
        private void LayoutComponentForVgaSquare()
        {
            // scanTimeout
            this.scanTimeoutTrackBar.Bounds = new System.Drawing.Rectangle(176, 128, 192, 90);
            this.scanTimeoutValueLabel.Bounds = new System.Drawing.Rectangle(368, 144, 96, 40);
            this.scanTimeoutLabel.Bounds = new System.Drawing.Rectangle(16, 144, 192, 40);

            // noteLabel
            this.noteLabel.Bounds = new System.Drawing.Rectangle(16, 288, 448, 128);

            // 
            // foundLabel
            // 
            this.foundLabel.Bounds = new System.Drawing.Rectangle(16, 224, 448, 40);

            // 
            // scanNowButton
            // 
            this.scanNowButton.Bounds = new System.Drawing.Rectangle(320, 80, 144, 40);

            // 
            // generalLabel
            // 
            this.generalLabel.Bounds = new System.Drawing.Rectangle(16, 16, 200, 40);

            // 
            // comPortLabel
            // 
            this.comPortLabel.Bounds = new System.Drawing.Rectangle(16, 80, 128, 40);

            // 
            // comPortComboBox
            // 
            this.comPortComboBox.Bounds = new System.Drawing.Rectangle(192, 80, 112, 40);
        }
    }
}
