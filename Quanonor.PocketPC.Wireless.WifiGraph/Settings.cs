using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Quanonor.PocketPC.Wireless.WifiGraph.Data;

using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.IO;
using Quanonor.PocketPC.TheLibrary.Screen;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// The settings manager, just hold on and don't ever let go. Enjoy!
	/// </summary>
	internal class Settings
	{
		/// <summary>
		/// The default settings buddy to play around with.
		/// </summary>
		public static readonly Settings Default = Settings.LoadFrom("\\My Documents\\WiFi Graph\\Settings.xml");

		/// <summary>
		/// Set only by LoadFrom; Save writes to this path, so it must be set before the first Save
		/// call.
		/// </summary>
		private string _fileName;
		private PluginsSettings _pluginsSettings;
		private bool _showDisclaimer;
		private bool _showWelcomeScreen;
		private string _version;

		/// <summary>
		/// Initializes a new instance of the <see cref="Settings"/> class.
		/// </summary>
		private Settings()
		{
			// Defaults used when the file is missing or unreadable: disclaimer and welcome screen
			// both shown, so a fresh install always prompts.
			_pluginsSettings = new PluginsSettings();
			_showDisclaimer = true;
			_showWelcomeScreen = true;

			// Placeholder only; a successful load replaces it with the version attribute from the
			// file, or null if that attribute is absent.
			_version = "0.1";
		}

		/// <summary>
		/// Loads the setting from the specified file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		protected static Settings LoadFrom(string fileName)
		{
			// Stays null when the file does not exist, which selects the default constructor
			// below.
			Settings settings = null;

			if (File.Exists(fileName) == true)
			{
				XmlTextReader reader = null;
				try
				{
					reader = new XmlTextReader(fileName);
					// Turning off the resolver keeps DTDs and external entities in the file from
					// being fetched while reading.
					reader.XmlResolver = null;
					settings = new Settings(reader);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}

			// A file that exists but fails to parse still yields a Settings object, because the
			// reader constructor swallows XmlException and keeps its defaults.
			if (settings == null)
				settings = new Settings();

			settings._fileName = fileName;
			// Saving right after loading rewrites the file at once, so a missing or partly read
			// file is replaced with a complete one holding the current values.
			settings.Save();

			return settings;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Settings"/> class.
		/// </summary>
		/// <param name="reader">The reader.</param>
		protected Settings(XmlReader reader) : this()
		{
			// Any XmlException ends parsing early; values read up to that point are kept and the
			// rest stay at their defaults.
			try
			{
				// get the whole and everything of the element
				reader.MoveToContent();
				if (reader.IsEmptyElement == true)
				{
					reader.ReadStartElement("Settings");
				}
				else
				{
					// get any attributes
					try
					{
						// The reader stands on the root start tag, whose attribute this reads.
						this.Version = reader.GetAttribute("version");
					}
					catch (XmlException) { /* ignoring unavailable attributes */}

					// read the root element
					reader.ReadStartElement("Settings");

					// looping
					while (true)
					{
						// Each branch must consume or skip its node; a branch that neither reads
						// nor advances would loop forever.
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name == "Plugins")
								_pluginsSettings = new PluginsSettings(reader);

							else if (reader.Name == "ShowDisclaimer")
							{
								try
								{
									// A value that is not "True" or "False" (case-insensitive)
									// leaves the default in place instead of failing the whole
									// load.
									this.ShowDisclaimer = Boolean.Parse(reader.ReadElementString());
								}
								catch (FormatException) { /* ignoring parisng error */ }
							}
							else if (reader.Name == "ShowWelcomeScreen")
							{
								try
								{
									this.ShowWelcomeScreen = Boolean.Parse(reader.ReadElementString());
								}
								catch (FormatException) { /* ignoring parisng error */ }
							}
							else
							{
								// moving to another section that we're not interest in
								reader.Skip();
							}
						}
						else if (reader.NodeType == XmlNodeType.EndElement ||
							reader.NodeType == XmlNodeType.None)
						{
							// None means the end of input was reached, which ends the loop on a
							// truncated file.
							break;
						}
						else
						{
							reader.Skip();
						}
					}

					// end of the root element
					reader.ReadEndElement();
				}
			}
			catch (XmlException) { /* ignoring reader problem */ }
		}

		/// <summary>
		/// Saves the settings.
		/// </summary>
		public void Save()
		{
			// The directory is created first because XmlTextWriter fails when the folder does not
			// exist.
			TheLibrary.IO.Helper.CreateDirectoryRecursive(new FileInfo(this.FileName).Directory);

			XmlTextWriter writer = null;
			Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

			try
			{
				// Opening the file truncates any previous content, so a write error partway
				// through leaves an incomplete file.
				writer = new XmlTextWriter(this.FileName, Encoding.UTF8);

				writer.WriteStartElement("Settings");
				writer.WriteAttributeString(
					"version",
					String.Format(
						CultureInfo.InvariantCulture,
						"{0}.{1}",
						version.Major,
						version.Minor)
				);

				// Plugin settings are written before the flags; the reader matches elements by
				// name, so their order does not matter when loading.
				PluginsSettings.WriteXml(writer);
				writer.WriteElementString("ShowDisclaimer", this.ShowDisclaimer.ToString(CultureInfo.InvariantCulture));
				writer.WriteElementString("ShowWelcomeScreen", this.ShowWelcomeScreen.ToString(CultureInfo.InvariantCulture));

				writer.WriteEndElement();
			}
			catch (IOException)
			{
				// Only IOException is handled; other exceptions from the writer reach the caller.
				MessageBox.Show(
					String.Format(CultureInfo.InvariantCulture, "Error writing settings to \"{0}\"", this.FileName),
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button1
				);
			}

			finally
			{
				// close the writer
				if (writer != null)
					writer.Close();
			}
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName
		{
			get { return _fileName; }
		}

		/// <summary>
		/// Plugins settings.
		/// </summary>
		/// <value></value>
		public PluginsSettings PluginsSettings
		{
			get { return _pluginsSettings; }
			set { _pluginsSettings = value; }
		}

		/// <summary>
		/// Shown when starting-up the program. If the settings were missing will force the program to show this page.<br></br>
		/// Users were required to agree with the term and condition before using the application.
		/// </summary>
		public bool ShowDisclaimer
		{
			get { return _showDisclaimer; }
			set { _showDisclaimer = value; }
		}

		/// <summary>
		/// Shows the welcome screen for each run.<br></br>
		/// It also contains several important configuration requirements.
		/// </summary>
		public bool ShowWelcomeScreen
		{
			get { return _showWelcomeScreen; }
			set { _showWelcomeScreen = value; }
		}

		/// <summary>
		/// Version.
		/// </summary>
		/// <value></value>
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}
	}
}
