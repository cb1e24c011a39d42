/*
 * Holds the wireless LAN visual's display and scanning preferences and keeps them in an XML file.
 * A single shared instance is built when the type initializes. LoadFrom parses the file if it
 * exists, or falls back to the constructor defaults, and then writes the result straight back
 * through Save. Each property setter calls the inherited OnModified only when the value really
 * changes. CellSize turns the screen metrics and the row and column counts into a pixel size for
 * one cell.
 */
using System;
using System.Text;

using System.Globalization;
using System.Xml;

using System.Drawing;


namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
    /// <summary>
    /// Settings class
    /// </summary>
    internal class Settings : BaseSettings
    {
        /// <summary>
        /// Built once, on first use of the type; because LoadFrom also saves, that first use both
        /// reads and rewrites the file on disk.
        /// </summary>
        public static readonly Settings Default = LoadFrom("\\My Documents\\WiFi Graph\\WirelessLan.xml");

        #region Constructor
        /// <summary>
        /// Defaults are one column by two rows, absolute measurements on, relative off, and
        /// inactive APs removed after 10 seconds. The parsing constructor chains here, so any
        /// element missing from the file keeps these values. Fields are set directly, so no
        /// OnModified is raised.
        /// </summary>
        private Settings()
        {
            this._autoResizeCells                = false;
            this._numberOfColumns                = 1;
            this._numberOfRows                   = 2;
            this._displayAbsoluteMeasurements    = true;
            this._displayRelativeMeasurements    = false;
            this._displayScanPanel               = true;
            this._removeInactiveAP               = true;
            this._removeInactiveAPPeriod         = TimeSpan.FromSeconds(10);
            this._showChannelAsFrequency         = false;
            this._useSystemFont                  = false;
            this._version                        = "0.1";
        }
        #endregion

        /// <summary>
        /// A null settings at the check below means the file was absent. An exception from the
        /// parsing constructor other than XmlException is not caught here, so it leaves this method
        /// once the finally block has closed the reader.
        /// </summary>
        protected static Settings LoadFrom(string fileName)
        {
            Settings settings = null;

            if (System.IO.File.Exists(fileName))
            {
                XmlTextReader reader = null;

                try
                {
                    reader = new XmlTextReader(fileName);
                    settings = new Settings(reader);
                }
                finally
                {
                    if (reader != null) reader.Close();
                }
            }

            if (settings == null) settings = new Settings();

            // Neither constructor takes the path, so it is assigned here, before Save needs it.
            // Saving right after loading rewrites the file with all ten elements and the current
            // assembly version, whatever the file held before.
            settings._fileName = fileName;
            settings.Save();

            return settings;
        }

        /// <summary>
        /// Expects a root element named Settings. An XmlException, such as malformed XML or a
        /// different root name, is swallowed. The object then keeps the values read up to that
        /// point, with defaults for the rest.
        /// </summary>
        protected Settings(XmlReader reader) : this()
        {
            try
            {
                reader.MoveToContent();
                // A self-closing <Settings/> is consumed and every default is kept; no version
                // attribute is read in this case.
                if (reader.IsEmptyElement == true)
                {
                    // Empty element, treated as normal element, but no content
                    reader.ReadStartElement("Settings");

                    return;
                }
                else
                {
                    // try to get the version attribute
                    try { Version = reader.GetAttribute("version"); }
                    catch (XmlException) { }

                    reader.ReadStartElement("Settings");
                }

                // Each known element is read with ReadElementString, which moves the reader past
                // the element before parsing. A FormatException therefore just continues to the
                // next node, and that setting keeps its default. The loop ends at the root's end
                // tag or at None, the end of input.
                while (true)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("AutoResizeCells"))
                        {
                            // Boolean.Parse accepts True or False in any letter case; any other
                            // text throws FormatException and the default stays.
                            try { this.AutoResizeCells = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("DisplayAbsoluteMeasurements"))
                        {
                            try { this.DisplayAbsoluteMeasurements = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("DisplayRelativeMeasurements"))
                        {
                            try { this.DisplayRelativeMeasurements = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("DisplayScanPanel"))
                        {
                            try { this.DisplayScanPanel = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("NumberOfColumns"))
                        {
                            // Zero or negative values are accepted, and CellSize divides by this
                            // count. A number outside int range throws OverflowException, which no
                            // catch here handles, so it propagates out of LoadFrom.
                            try { this.NumberOfColumns = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("NumberOfRows"))
                        {
                            try { this.NumberOfRows = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("RemoveInactiveAP"))
                        {
                            try { this.RemoveInactiveAP = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("RemoveInactiveAPPeriod"))
                        {
                            // The file holds whole seconds; for example, 30 becomes a 30-second
                            // TimeSpan. Save writes the truncated TotalSeconds, so a period of
                            // 10.7 s is stored as 10.
                            try { this.RemoveInactiveAPPeriod = TimeSpan.FromSeconds(int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture)); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("ShowChannelAsFrequency"))
                        {
                            try { ShowChannelAsFrequency = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else if (reader.Name.Equals("UseSystemFont"))
                        {
                            try { this.UseSystemFont = Boolean.Parse(reader.ReadElementString()); }
                            catch (FormatException) { continue; }
                        }
                        else
                        {
                            // Skip steps over the whole unknown element, including its children,
                            // so later known elements are still found.
                            reader.Skip();
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement ||
                             reader.NodeType == XmlNodeType.None)
                    {
                        break;
                    }
                    else
                    {
                        // Whitespace, comments and other non-element nodes between settings are
                        // stepped over here.
                        reader.Skip();
                    }
                }

                // Consumes the root end tag. If the loop stopped at None instead, this throws
                // XmlException, which the catch below absorbs.
                reader.ReadEndElement();
            }
            catch (XmlException) { }
        }

        /// <summary>
        /// Writes every setting on each call, whether or not it changed. The target directory is
        /// created first so that opening the writer does not fail on a fresh device. Only
        /// IOException is reported, in a message box; other exceptions propagate. The finally block
        /// closes the writer, which flushes the output and releases the file.
        /// </summary>
        public void Save()
        {
            Helper.CreateDirectoryRecursive(new System.IO.FileInfo(this.FileName).Directory);

            XmlTextWriter xwriter = null;
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            try
            {
                xwriter = new XmlTextWriter(this.FileName, Encoding.UTF8);
                xwriter.WriteStartElement("Settings");

                xwriter.WriteAttributeString("version", string.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor));

                xwriter.WriteElementString("AutoResizeCells",                   this.AutoResizeCells.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("DisplayAbsoluteMeasurements",       this.DisplayAbsoluteMeasurements.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("DisplayRelativeMeasurements",       this.DisplayRelativeMeasurements.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("DisplayScanPanel",                  this.DisplayScanPanel.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("NumberOfColumns",                   this.NumberOfColumns.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("NumberOfRows",                      this.NumberOfRows.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("RemoveInactiveAP",                  this.RemoveInactiveAP.ToString(CultureInfo.InvariantCulture));
                // Stored as whole seconds to match the int.Parse reading path in the parsing
                // constructor.
                xwriter.WriteElementString("RemoveInactiveAPPeriod",            ((int) this.RemoveInactiveAPPeriod.TotalSeconds).ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("ShowChannelAsFrequency",            this.ShowChannelAsFrequency.ToString(CultureInfo.InvariantCulture));
                xwriter.WriteElementString("UseSystemFont",                     this.UseSystemFont.ToString(CultureInfo.InvariantCulture));

                xwriter.WriteEndElement();
            }
            catch (System.IO.IOException)
            {
                System.Windows.Forms.MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Error writing settings to \"{0}\"", this.FileName), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            finally
            {
                if (xwriter != null) xwriter.Close();
            }
        }

        #region Properties
        /// <summary>
        /// Read-only; assigned only by LoadFrom.
        /// </summary>
        public string FileName
        {
            get { return this._fileName; }
        }

        /// <summary>
        /// The Number of Rows returns or sets the number of rows of cell in
        /// the Wireless LAN Visual.
        /// </summary>
        public int NumberOfRows
        {
            get { return this._numberOfRows; }
            // Same pattern as every setter below: it does no range check, and it raises OnModified
            // only when the new value differs from the stored one, so assigning the same value
            // raises nothing.
            set
            {
                if (this._numberOfRows != value)
                {
                    this._numberOfRows = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The Number of Columns returns or sets the number of columns of
        /// cell in the Wireless LAN Visual.
        /// </summary>
        public int NumberOfColumns
        {
            get { return this._numberOfColumns; }
            set
            {
                if (this._numberOfColumns != value)
                {
                    this._numberOfColumns = value;
                    
                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The AutoResizeCells property is used to enable or disable the Auto Resize
        /// mode.
        /// In Auto Resize mode the cells will be resized to fit the maximum
        /// output on screen. The underlying structure will be adapted
        /// accordingly.
        /// </summary>
        public bool AutoResizeCells
        {
            get { return this._autoResizeCells; }
            set
            {
                if (this._autoResizeCells != value)
                {
                    this._autoResizeCells = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The DisplayAbsoluteMeasurements property is used to enable or disable the
        /// Absolute mode measurements.
        /// In Absolute mode the graph is visualized by displaying absolute values.
        /// </summary>
        public bool DisplayAbsoluteMeasurements
        {
            get { return this._displayAbsoluteMeasurements; }
            set
            {
                if (this._displayAbsoluteMeasurements != value)
                {
                    this._displayAbsoluteMeasurements = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The DisplayRelativeMeasurements property is used to enable or disable the
        /// Relative mode measurements.
        /// In Relative mode the graph is visualized by displaying relative values.
        /// </summary>
        public bool DisplayRelativeMeasurements
        {
            get { return this._displayRelativeMeasurements; }
            set
            {
                if (this._displayRelativeMeasurements != value)
                {
                    this._displayRelativeMeasurements = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The DisplayScanPanel property is used to show or hide the scanner panel.
        /// </summary>
        public bool DisplayScanPanel
        {
            get { return this._displayScanPanel; }
            set
            {
                if (this._displayScanPanel != value)
                {
                    this._displayScanPanel = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        public bool ShowChannelAsFrequency
        {
            get { return this._showChannelAsFrequency; }
            set
            {
                if (this._showChannelAsFrequency != value)
                {
                    this._showChannelAsFrequency = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        public bool UseSystemFont
        {
            get { return this._useSystemFont; }
            set
            {
                if (this._useSystemFont != value)
                {
                    this._useSystemFont = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        public bool RemoveInactiveAP
        {
            get { return this._removeInactiveAP; }
            set
            {
                if (this._removeInactiveAP != value)
                {
                    this._removeInactiveAP = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        public TimeSpan RemoveInactiveAPPeriod
        {
            get { return this._removeInactiveAPPeriod; }
            set
            {
                // TimeSpan compares by ticks, so a change of less than a second still raises
                // OnModified, even though Save drops the fraction.
                if (this._removeInactiveAPPeriod != value)
                {
                    this._removeInactiveAPPeriod = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Holds the version attribute read from the file. If that attribute is absent,
        /// GetAttribute returns null, which replaces the default "0.1". Save does not write this
        /// value back.
        /// </summary>
        public string Version
        {
            get { return this._version; }
            set
            {
                if (this._version != value)
                {
                    this._version = value;

                    this.OnModified(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Computed fresh from the current screen metrics on each read, not cached. Integer
        /// division truncates the results. A NumberOfColumns or NumberOfRows of zero makes this
        /// getter throw DivideByZeroException.
        /// </summary>
        public Size CellSize
        {
            get
            {
                int width, height;

                int screenWidth = Window.GetSystemMetrics(Window.SystemMetric.ScreenWidth);
                int screenHeight = Window.GetSystemMetrics(Window.SystemMetric.ScreenHeight);
                // Screens at least 480 pixels tall lose 104 pixels, others lose 52. For example, a
                // 320-pixel-high screen keeps 268 and a 640-pixel one keeps 536.
                screenHeight -= (screenHeight >= 480) ? 104 : 52;

                // 8 pixels are taken off the whole width before dividing, then 8 more from each
                // cell. For example, 240 wide with one column gives (240 - 8) / 1 - 8 = 224. With
                // a 268 usable height and two rows, (268 - 8) / 2 - 8 = 122, so the result is 224
                // by 122.
                width = (screenWidth - 8) / this.NumberOfColumns - 8;
                height = (screenHeight - 8) / this.NumberOfRows - 8;

                return new Size(width, height);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Apart from _fileName, which LoadFrom sets, each field is written only by the default
        /// constructor or by its own property setter.
        /// </summary>
        private string          _fileName;
        private bool            _autoResizeCells;
        private bool            _displayAbsoluteMeasurements;
        private bool            _displayRelativeMeasurements;
        private bool            _displayScanPanel;
        private int             _numberOfRows;
        private int             _numberOfColumns;
        private bool            _removeInactiveAP;
        private TimeSpan        _removeInactiveAPPeriod;
        private bool            _showChannelAsFrequency;
        private bool            _useSystemFont;
        private string          _version;
        #endregion
    }
}
