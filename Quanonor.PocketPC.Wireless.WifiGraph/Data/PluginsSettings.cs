using System;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph.Data.Tcp;
using Quanonor.PocketPC.Wireless.WifiGraph.Data.AutoStart;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
	/// <summary>
	/// Provides plugin settings. If the constructor doesn't receive any input, all settings will be empty.
	/// </summary>
	public class PluginsSettings	
	{
		#region Variables
		/// <summary>
		/// Auto start plugins.
		/// </summary>
		protected AutoStart.Settings _autoStartSettings;

		protected Tcp.Settings _tcpSettings;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructs a new instance of the <see cref="PluginsSettings"/> class and populates with default values.
		/// </summary>
		public PluginsSettings()
		{
			_autoStartSettings = new AutoStart.Settings();
			_tcpSettings = new Tcp.Settings();
			// Default auto-start list; it is replaced entirely when an AutoStart element is read.
			_autoStartSettings.PluginsQualifiedName.Add("Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data.Feeder, Calsabex, PublicKeyToken=843f2c755e391a80");
		}
		#endregion

		#region PluginSettings
		/// <summary>
		/// Constructs a new instance of the <see cref="PluginsSettings"/> class and populates with values from <see cref="XmlReader"/>.
		/// If a corrupt XML data is specified, a default instance of the <see cref="PluginsSettings"/> class is created instead of throwing an exception.
		/// </summary>
		public PluginsSettings(XmlReader reader) : this()
		{
			// Reading starts from the defaults, so missing elements keep them and only
			// XmlException is absorbed, leaving whatever was read before it.
			try
			{
				if (reader.IsEmptyElement)
				{
					reader.ReadStartElement("Plugins");
				}
				else
				{
					reader.ReadStartElement("Plugins");

					while (true)
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (string.Equals(reader.Name, "AutoStart"))
							{
								// Each settings constructor must consume its own element,
								// otherwise the loop would read it again forever.
								_autoStartSettings = new AutoStart.Settings(reader);
							}
							else if (string.Equals(reader.Name, "Tcp"))
							{
								_tcpSettings = new Tcp.Settings(reader);
							}
							else
							{
								reader.Skip();
							}
						}
						else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
						{
							// Stops at the closing Plugins tag or at end of input.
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
			catch (XmlException)
			{
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the settings for auto starting plugins.
		/// </summary>
		public AutoStart.Settings AutoStartSettings
		{
			get
			{
				return _autoStartSettings;
			}
		}

		public Tcp.Settings TcpSettings
		{
			get
			{
				return _tcpSettings;
			}
		}
		#endregion		

		#region WriteXML
		/// <summary>
		/// Writes program settings to an XML writer.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Plugins");
			this.AutoStartSettings.WriteXml(writer);
			this.TcpSettings.WriteXml(writer);
			writer.WriteEndElement();
		}

		#endregion
	}
}
