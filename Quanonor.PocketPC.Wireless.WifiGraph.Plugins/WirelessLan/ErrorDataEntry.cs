/*
 * Records a device error as a data entry and round-trips it through XML. WriteXml emits an Error
 * element with DeviceName, DeviceDescription and Details children in that order. The reader
 * constructor, reached through the static factory tagged with CreateDataEntryFromXml, expects
 * exactly that order. Otherwise entries are built from the three strings and are read-only
 * afterwards.
 */
using System;
using System.Xml;

using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    [DataEntry("Error")]
    public class ErrorDataEntry : IDataEntry
    {
        private string _details;
        private string _deviceDescription;
        private string _deviceName;

        [CreateDataEntryFromXml]
        public static IDataEntry CreateDataEntry(XmlReader reader)
        {
            return new ErrorDataEntry(reader);
        }

        private ErrorDataEntry(XmlReader reader)
        {
            // The reader must already be on the Error start tag; any other node throws before
            // anything is consumed.
            if (!reader.Name.Equals("Error"))
            {
                throw new InvalidOperationException("\"Error\" element is expected");
            }

            // An empty <Error/> leaves all three fields null.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement("Error");
            }
            else
            {
                reader.ReadStartElement("Error");
                // Each named read throws XmlException when the next element is missing, renamed or
                // out of order.
                this._deviceName = reader.ReadElementString("DeviceName");
                this._deviceDescription = reader.ReadElementString("DeviceDescription");
                this._details = reader.ReadElementString("Details");
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Error");
            // A null value is written as an empty element, so it reads back as an empty string
            // rather than null.
            writer.WriteElementString("DeviceName", this.DeviceName);
            writer.WriteElementString("DeviceDescription", this.DeviceDescription);
            writer.WriteElementString("Details", this.Details);
            writer.WriteEndElement();
        }

        public ErrorDataEntry(string deviceName, string deviceDescription, string details)
        {
            this._details = details;
            this._deviceDescription = deviceDescription;
            this._deviceName = deviceName;
        }

        public string Details
        {
            get
            {
                return this._details;
            }
        }

        public string DeviceDescription
        {
            get
            {
                return this._deviceDescription;
            }
        }

        public string DeviceName
        {
            get
            {
                return this._deviceName;
            }
        }
    }
}
