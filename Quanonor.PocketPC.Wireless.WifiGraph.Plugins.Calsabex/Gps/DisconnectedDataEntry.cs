/*
 * Records a GPS disconnection as a log entry with no data, written as an empty <Disconnected>
 * element. Reading accepts and discards any content inside the element, so the reader ends just
 * past it.
 */
using System;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    [DataEntryAttribute("Disconnected")]
    public class DisconnectedDataEntry : IDataEntry
    {
        [CreateDataEntryFromXmlAttribute]
        public static IDataEntry CreateDataEntry(XmlReader reader)
        {
            return new DisconnectedDataEntry(reader);
        }


        /// <summary>
        /// Throws InvalidOperationException unless the reader is on a &lt;Disconnected&gt; element;
        /// otherwise it consumes the whole element, empty or not.
        /// </summary>
        private DisconnectedDataEntry(XmlReader reader)
        {
            // Read
            if (!reader.Name.Equals("Disconnected"))
            {
                throw new InvalidOperationException("\"Disconnected\" element is expected");
            }
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement("Disconnected");
                return;
            }
            reader.ReadStartElement("Disconnected");
            // Every child node, element or not, is skipped until the closing tag or end of input.
            while (true)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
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


        /// <summary>
        /// The event arguments are ignored because the entry carries no data.
        /// </summary>
        internal DisconnectedDataEntry(EventArgs args)
        {
        }


        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Disconnected");
            writer.WriteEndElement();
        }
    }
}
