/*
 * Holds one satellite-in-view record (id, elevation, azimuth, signal-to-noise ratio) as a
 * read-only value. It is built either from an NMEA satellite or from a <Satellite> XML element,
 * and WriteXml writes it back. The XML path fills fields in any order, then Validate requires all
 * four to be present, so no partial record is ever constructed. Equality and hashing compare all
 * four values.
 */
using System;
using W = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps;
using Nmea = Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.Gps.Nmea;
using System.Xml;
using System.Globalization;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    public class Satellite : W.Satellite
    {
        private int _azimuth;
        private int _elevation;
        private int _id;
        private int _signalToNoiseRatio;


        /// <summary>
        /// The four values are plain ints, so this record keeps no link to the NMEA object.
        /// </summary>
        public Satellite(Nmea.Satellite baseSatellite)
        {
            _azimuth = baseSatellite.Azimuth;
            _elevation = baseSatellite.Elevation;
            _id = baseSatellite.Id;
            _signalToNoiseRatio = baseSatellite.SignalToNoiseRatio;
        }
        

        public override int Azimuth
        {
            get { return _azimuth; }
        }


        public override int Elevation
        {
            get { return _elevation; }
        }


        public override int Id
        {
            get { return _id; }
        }


        public override int SignalToNoiseRatio
        {
            get { return _signalToNoiseRatio; }
        }


        internal Satellite(XmlReader reader)
        {
            // int.MinValue marks a field as not yet read, and Validate treats any field still
            // holding it as missing. An element whose text is exactly that value is therefore
            // rejected as well.
            _id = int.MinValue;
            _elevation = int.MinValue;
            _azimuth = int.MinValue;
            _signalToNoiseRatio = int.MinValue;
            // An empty element cannot carry the four required fields. It is consumed before
            // throwing, so the reader has moved past it.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement("Satellite");
                throw new InvalidOperationException("Empty <Satellite> element");
            }
            reader.ReadStartElement("Satellite");
            // Children may come in any order. An unrecognised element is skipped whole, a repeated
            // one overwrites the earlier value, and the loop stops at the closing tag or end of
            // input.
            while (true)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (string.Equals(reader.Name, "Id"))
                    {
                        // int.Parse throws FormatException or OverflowException on bad text, and
                        // the exception propagates out of the constructor.
                        _id = int.Parse(reader.ReadElementString("Id"));
                    }
                    else if (string.Equals(reader.Name, "Elevation"))
                    {
                        _elevation = int.Parse(reader.ReadElementString("Elevation"));
                    }
                    else if (string.Equals(reader.Name, "Azimuth"))
                    {
                        _azimuth = int.Parse(reader.ReadElementString("Azimuth"));
                    }
                    else if (string.Equals(reader.Name, "SignalToNoiseRatio"))
                    {
                        _signalToNoiseRatio = int.Parse(reader.ReadElementString("SignalToNoiseRatio"));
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
            // The check runs after ReadEndElement, so even a rejected record leaves the reader
            // past its end tag.
            Validate();
        }


        /// <summary>
        /// Throws for the first missing field in the order Id, Elevation, Azimuth,
        /// SignalToNoiseRatio. With Azimuth and SignalToNoiseRatio both absent, the message names
        /// only Azimuth.
        /// </summary>
        private void Validate()
        {
            if (_id == int.MinValue)
            {
                throw new InvalidOperationException("\"Id\" is not assigned");
            }
            if (_elevation == int.MinValue)
            {
                throw new InvalidOperationException("\"Elevation\" is not assigned");
            }
            if (_azimuth == int.MinValue)
            {
                throw new InvalidOperationException("\"Azimuth\" is not assigned");
            }
            if (_signalToNoiseRatio == int.MinValue)
            {
                throw new InvalidOperationException("\"SignalToNoiseRatio\" is not assigned");
            }

        }


        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Satellite");
            writer.WriteElementString("Id", Id.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Elevation", Elevation.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Azimuth", Azimuth.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("SignalToNoiseRatio", SignalToNoiseRatio.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }


        public override bool Equals(object obj)
        {
            // Only this Satellite type can compare equal; another W.Satellite subclass with the
            // same four values does not.
            if (obj is Satellite)
            {
                Satellite s = (Satellite)obj;
                return Id == s.Id
                    && Elevation == s.Elevation
                    && Azimuth == s.Azimuth
                    && SignalToNoiseRatio == s.SignalToNoiseRatio;
            }
            return false;
        }


        public override int GetHashCode()
        {
            return Id.GetHashCode()
                ^ Elevation.GetHashCode()
                ^ Azimuth.GetHashCode()
                ^ SignalToNoiseRatio.GetHashCode();
        }
    }
}
