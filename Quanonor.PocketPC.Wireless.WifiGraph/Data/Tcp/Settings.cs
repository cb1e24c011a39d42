using System;
using System.Globalization;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data.Tcp
{
	/// <summary>
	/// Settings of the TCP server that streams the readings.
	/// </summary>
	public class Settings
	{
		private bool _autoStart;
		private int _portNumber;

		/// <summary>
		/// The server does not start with the program, and listens on port 23, where a telnet
		/// client finds it.
		/// </summary>
		public Settings()
		{
			_autoStart = false;
			_portNumber = 23;
		}

		/// <summary>
		/// Reads a Tcp element whole. Unknown children are skipped, and a value that does not
		/// parse keeps its default.
		/// </summary>
		public Settings(XmlReader reader) : this()
		{
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement("Tcp");
			}
			else
			{
				reader.ReadStartElement("Tcp");

				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "AutoStart")
						{
							try { AutoStart = Boolean.Parse(reader.ReadElementString()); }
							catch (FormatException) { }
						}
						else if (reader.Name == "PortNumber")
						{
							try { PortNumber = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture); }
							catch (FormatException) { }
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

		/// <summary>
		/// Gets or sets whether the server starts with the program.
		/// </summary>
		public bool AutoStart
		{
			get { return _autoStart; }
			set { _autoStart = value; }
		}

		public int PortNumber
		{
			get { return _portNumber; }
			set { _portNumber = value; }
		}

		/// <summary>
		/// Writes the Tcp element that the reader constructor reads.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Tcp");
			writer.WriteElementString("AutoStart", AutoStart.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("PortNumber", PortNumber.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}
