using System.Collections.Specialized;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data.AutoStart
{
	/// <summary>
	/// The plug-ins started with the program, by qualified type name.
	/// </summary>
	public class Settings
	{
		private StringCollection _pluginsQualifiedName;

		/// <summary>
		/// Constructs an empty list.
		/// </summary>
		public Settings()
		{
			_pluginsQualifiedName = new StringCollection();
		}

		/// <summary>
		/// Reads an AutoStart element whole: one PluginQualifiedName child per plug-in. Other
		/// children are skipped.
		/// </summary>
		public Settings(XmlReader reader) : this()
		{
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement("AutoStart");
			}
			else
			{
				reader.ReadStartElement("AutoStart");

				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "PluginQualifiedName")
							_pluginsQualifiedName.Add(reader.ReadElementString());
						else
							reader.Skip();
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
		/// Gets the qualified type names of the feeders to start.
		/// </summary>
		public StringCollection PluginsQualifiedName
		{
			get { return _pluginsQualifiedName; }
		}

		/// <summary>
		/// Writes the AutoStart element that the reader constructor reads.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("AutoStart");
			foreach (string qualifiedName in PluginsQualifiedName)
			{
				writer.WriteElementString("PluginQualifiedName", qualifiedName);
			}
			writer.WriteEndElement();
		}
	}
}
