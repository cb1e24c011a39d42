using System;
using System.Text;
using System.IO;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    /// <summary>
    /// Setting for GPS calsabex
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Loaded once at type initialisation from a fixed device path. If the file is missing or
        /// unreadable, the defaults are used, and Save writes back to that same path.
        /// </summary>
        public static readonly Settings Default = FromFile(@"\My Documents\WiFi Graph\GPS.xml");

        // Settings file
        private string _filename;
        // Fields
        private string _comPort;
        private TimeSpan _scanTimeout;


        /// <summary>
        /// Create a Settings object with default values
        /// </summary>
        public Settings()
        {
            // An empty port means the default device is used; a scan time-out of 3 seconds applies
            // unless the file sets one.
            _comPort = string.Empty;
            _scanTimeout = TimeSpan.FromSeconds(3);
        }


        /// <summary>
        /// Load settings from given XML file
        /// </summary>
        /// <param name="filename">XML filename to be served as a settings file</param>
        public static Settings FromFile(string filename)
        {
            Settings result = null;
            if (File.Exists(filename))
            {
                // Load from file
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(filename);
                    // No resolver is set, so external DTDs and entities are never fetched while
                    // loading.
                    reader.XmlResolver = null;
                    result = new Settings(reader);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            // Reached only when the file is missing; a file that exists but is malformed still
            // yields a Settings from the reader constructor.
            if (result == null)
            {
                // Create default settings
                result = new Settings();
            }
            // Store the name of file
            result._filename = filename;
            return result;
        }


        /// <summary>
        /// Load settings from XmlReader
        /// </summary>
        /// <param name="reader">XmlReader object which contains XML definition of a Settings object.
        ///     <p>
        /// Empty settings will be returned if an error is encountered.
        /// </param>
        public Settings(XmlReader reader)
            : this()
        {
            try
            {
                // Children may come in any order, and unknown ones are skipped. Any XmlException
                // keeps the values read so far plus defaults for the rest; the constructor never
                // fails on bad XML.
                if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement("Gps");
                }
                else
                {
                    reader.ReadStartElement("Gps");
                    while (true)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "ComPort")
                            {
                                _comPort = reader.ReadElementString("ComPort");
                            }
                            else if (reader.Name == "ScanTimeout")
                            {
                                try
                                {
                                    // Negative values are clamped to 0 seconds, and a non-numeric
                                    // or overflowing value keeps the 3-second default.
                                    _scanTimeout = TimeSpan.FromSeconds(Math.Max(0, int.Parse(reader.ReadElementString("ScanTimeout"))));
                                }
                                catch(FormatException)
                                { }
                                catch(OverflowException)
                                { }
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
                        {
                            break;
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    reader.ReadEndElement();
                }
            }
            catch(XmlException)
            {}
        }
        

        /// <summary>
        /// Get or set the Com Port of GPS.
        /// </summary>
        /// <remarks>
        /// Settings as empty string means to use the default device
        /// </remarks>
        public string ComPort
        {
            get { return _comPort; }
            set
            {
                // Input is case-insensitive and stored in upper case. For example, "com3:" becomes
                // "COM3:". The text between "COM" and ":" must parse as an int. An empty string is
                // accepted and means the default device.
                if (value.Length != 0)
                {
                    // Toupper
                    value = value.ToUpper();
                    // Check for valid value
                    if (!value.StartsWith("COM") || !value.EndsWith(":"))
                    {
                        throw new InvalidOperationException(@"value must be in ""COMx:"" format");
                    }
                    try
                    {
                        // Length - 4 removes the three letters of "COM" and the trailing ":". For
                        // "COM12:", that leaves "12".
                        int.Parse(value.Substring(3, value.Length - 4));
                    }
                    catch (FormatException)
                    {
                        throw new InvalidOperationException(@"value must be in ""COMx:"" format");
                    }
                }
                _comPort = value;
            }
        }


        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string Filename
        {
            get { return _filename; }
        }
        

        /// <summary>
        /// Gets and sets the time-out of device scanning (such as find default device)
        /// </summary>
        public TimeSpan ScanTimeout
        {
            get { return _scanTimeout; }
            set { _scanTimeout = value; }
        }



        /// <summary>
        /// Save current settings
        /// </summary>
        public void Save()
        {
            XmlTextWriter writer = null;
            try
            {
                // Overwrites the whole file. A missing folder throws, and the exception is not
                // caught here.
                writer = new XmlTextWriter(Filename, Encoding.UTF8);
                WriteXml(writer);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }


        /// <summary>
        /// Write XML definition of current Settings
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Gps");
            writer.WriteElementString("ComPort", ComPort);
            // Written as whole seconds with "F0", so the value rounds to the nearest second. For
            // example, 2.6 s is saved as "3", matching the int.Parse done on load.
            writer.WriteElementString("ScanTimeout", ScanTimeout.TotalSeconds.ToString("F0"));
            writer.WriteEndElement();
        }
    }
}
