/*
 * Holds the diagnostics log file path and persists it as a small XML file. LoadFrom reads the file
 * if it exists and falls back to defaults otherwise. It then records the path and writes the file
 * straight back, so the file exists after the first load and keeps only the known element.
 * LogFileName raises Modified through BaseSettings only when the value actually changes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Quanonor.PocketPC.TheLibrary.IO;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Diagnostics
{
    internal class Settings : BaseSettings
    {
        /// <summary>
        /// Built when the class is first initialized; an exception thrown while loading surfaces as
        /// a TypeInitializationException.
        /// </summary>
        public static readonly Settings Default = LoadFrom(@"\My Documents\WiFi Graph\Debug.xml");

        private string _fileName;

        private string _logFileName;

        private Settings()
        {
            // Default path, kept when the XML lacks a LogFileName element or fails before reaching
            // it.
            this._logFileName = "\\My Documents\\WiFi Graph\\DebugLog.txt";
        }

        protected static Settings LoadFrom(string fileName)
        {
            Settings result = null;

            if (File.Exists(fileName))
            {
                XmlTextReader reader = null;

                try
                {
                    reader = new XmlTextReader(fileName);
                    // With no resolver, external DTDs or entities named in the file are not
                    // fetched.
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

            // Only a missing file lands here; a malformed one still yields an object, because the
            // reader constructor swallows XmlException.
            if (result == null)
            {
                result = new Settings();
            }

            // Set after construction so Save writes back to the file that was read.
            result._fileName = fileName;
            result.Save();

            return result;
        }

        protected Settings(XmlReader reader)
            : this()
        {
            try
            {
                // A self-closing <Settings/> has no end tag, so only the start element is consumed
                // and the defaults stay.
                if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement("Settings");
                }
                else
                {
                    reader.ReadStartElement("Settings");

                    // LogFileName is read and every other node is skipped; the loop stops at the
                    // closing tag or at end of input.
                    while (true)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "LogFileName")
                            {
                                this.LogFileName = reader.ReadElementString();
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }
                        else if ((reader.NodeType == XmlNodeType.EndElement) || (reader.NodeType == XmlNodeType.None))
                        {
                            break;
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }

                    // At end of input this throws XmlException, which the catch absorbs, keeping
                    // any values already read.
                    reader.ReadEndElement();
                }
            }
            catch (XmlException)
            {
            }
        }

        public void Save()
        {
            Helper.CreateDirectoryRecursive(new FileInfo(this.FileName).Directory);

            XmlTextWriter writer = null;

            try
            {
                writer = new XmlTextWriter(this.FileName, Encoding.UTF8);

                writer.WriteStartElement("Settings");

                writer.WriteElementString("LogFileName", this.LogFileName);

                writer.WriteEndElement();
            }
            catch (IOException)
            {
                // IOException is shown to the user instead of propagating; other exceptions still
                // leave Save.
                MessageBox.Show(
                    string.Format(CultureInfo.InvariantCulture,
                        "Error writing settings to \"{0}\"", this.FileName),
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        public string FileName
        {
            get
            {
                return this._fileName;
            }
        }

        public string LogFileName
        {
            get
            {
                return this._logFileName;
            }
            set
            {
                // An equal value is ignored; a different one calls OnModified, which raises
                // Modified at once or defers it until EndModify.
                if (this._logFileName != value)
                {
                    this._logFileName = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
    }
}
