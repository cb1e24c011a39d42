/*
 * Records a GPS connection event as a log entry holding the COM port of the connected device, and
 * moves it to and from a <Connected> XML element with one <ComPort> child. An entry is built from
 * a port string, from connection event arguments, or by the XML factory, and WriteXml writes the
 * port back out. The port cannot change once the entry is built.
 */
using System;
using Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using System.Xml;


namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    [DataEntryAttribute("Connected")]
    public class ConnectedDataEntry : IDataEntry
    {
        private string _comPort;


        /// <summary>
        /// XML factory; the reader must sit on the &lt;Connected&gt; start tag, and it is left just
        /// past the matching end tag.
        /// </summary>
        [CreateDataEntryFromXmlAttribute]
        public static IDataEntry CreateDataEntry(XmlReader reader)
        {
            return new ConnectedDataEntry(reader);
        }


        private ConnectedDataEntry(XmlReader reader)
        {
            // Read
            if (!reader.Name.Equals("Connected"))
            {
                throw new InvalidOperationException("\"Connected\" element is expected");
            }
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement("Connected");
                return;
            }
            reader.ReadStartElement("Connected");
            // Unknown child elements and non-element nodes are skipped, and the loop stops at the
            // closing tag or at end of input. So _comPort stays null when no <ComPort> appears,
            // and a repeated <ComPort> keeps the last value.
            while (true)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("ComPort"))
                    {
                        _comPort = reader.ReadElementString("ComPort");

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


        internal ConnectedDataEntry(string comPort)
        {
            _comPort = comPort;
        }


        internal ConnectedDataEntry(ConnectedEventArgs args)
        {
            _comPort = args.Device.ComPort;
        }


        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Connected");
            writer.WriteElementString("ComPort", ComPort);
            writer.WriteEndElement();
        }

        public string ComPort
        {
            get { return _comPort; }
        }
	
	
	}
}
