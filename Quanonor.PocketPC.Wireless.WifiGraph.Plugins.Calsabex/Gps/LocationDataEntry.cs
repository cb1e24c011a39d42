/*
 * Snapshots a GPS fix (position, altitude, speed, heading and a validity flag) into a read-only
 * log entry and serializes it as a <Location> element. Entries are built either from the live
 * receiver state or from XML through the marked factory. WriteXml and the XML constructor share
 * one fixed child order, and both use invariant-culture numbers, so files read the same on any
 * locale. Equality and hashing are value based over all six fields.
 */
using System;
using Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using W = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps;
using System.Xml;
using System.Globalization;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    /// <summary>
    /// The tag names the element that WriteXml produces and the XML constructor consumes.
    /// </summary>
    [DataEntryAttribute("Location")]
    public class LocationDataEntry : W.LocationDataEntry
    {
        private float _latitude;
        private float _longitude;
        private float _altitude;
        private float _speed;
        private float _heading;
        private bool _isValid;


        [CreateDataEntryFromXmlAttribute()]
        public static IDataEntry CreateDataEntry(XmlReader reader)
        {
            return new LocationDataEntry(reader);
        }
        
        
        /// <summary>
        /// Takes a snapshot of the fix. It counts as valid only when the receiver status is
        /// Valid; any other status is stored as not valid.
        /// </summary>
        internal LocationDataEntry(GpsState state)
        {
            _latitude = state.Latitude.ToFloat();
            _longitude = state.Longitude.ToFloat();
            _altitude = state.Altitude;
            _speed = state.Speed;
            _heading = state.Heading;
            _isValid = state.Status == Status.Valid;
        }


        private LocationDataEntry(XmlReader reader)
        {
            // An empty <Location> has no fields, so it is rejected. The start tag is consumed
            // first, which leaves the reader past the element when the exception propagates.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement("Location");
                throw new InvalidOperationException("Empty <Location> element");
            }
            // Read <Location>
            reader.ReadStartElement("Location");
            // Children must appear exactly in the order WriteXml writes them. ReadElementString
            // throws if the next element has another name, so reordered or missing fields fail
            // instead of being skipped.
            _latitude = float.Parse(reader.ReadElementString("Latitude"), CultureInfo.InvariantCulture);
            _longitude = float.Parse(reader.ReadElementString("Longitude"), CultureInfo.InvariantCulture);
            _altitude = float.Parse(reader.ReadElementString("Altitude"), CultureInfo.InvariantCulture);
            _speed = float.Parse(reader.ReadElementString("Speed"), CultureInfo.InvariantCulture);
            _heading = float.Parse(reader.ReadElementString("Heading"), CultureInfo.InvariantCulture);
            // bool.Parse ignores case, so the "True" or "False" written by WriteXml reads back.
            _isValid = bool.Parse(reader.ReadElementString("IsValid"));
            reader.ReadEndElement();
        }
        

        /// <summary>
        /// The numbers are written in round-trip form, so they read back bit for bit.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Location");
            writer.WriteElementString("Latitude", Latitude.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Longitude", Longitude.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Altitude", Altitude.ToString("R", CultureInfo.InvariantCulture));
            // Speed is written step by step to attach a unit attribute; the reader's
            // ReadElementString still takes it, because it only needs the element's text.
            writer.WriteStartElement("Speed");
            writer.WriteAttributeString("unit", "knot");
            writer.WriteString(Speed.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteElementString("Heading", Heading.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("IsValid", IsValid.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }


        public override float Latitude
        {
            get { return _latitude; }
        }


        public override float Longitude
        {
            get { return _longitude; }
        }


        public override float Altitude
        {
            get { return _altitude; }
        }


        public override float Speed
        {
            get { return _speed; }
        }


        public override float Heading
        {
            get { return _heading; }
        }


        public override bool IsValid
        {
            get { return _isValid; }
        }


        public override bool Equals(object obj)
        {
            if (obj is LocationDataEntry)
            {
                LocationDataEntry data = (LocationDataEntry)obj;

                // Floats are compared exactly, with no tolerance, so two fixes that differ in the
                // last bit of any field are unequal.
                return Latitude == data.Latitude
                    && Longitude == data.Longitude
                    && Altitude == data.Altitude
                    && Speed == data.Speed
                    && Heading == data.Heading
                    && IsValid == data.IsValid;
            }
            return false;
        }


        public override int GetHashCode()
        {
            // XOR of the field hashes gives equal entries equal hashes, as Equals requires.
            return Latitude.GetHashCode()
                ^ Longitude.GetHashCode()
                ^ Altitude.GetHashCode()
                ^ Speed.GetHashCode()
                ^ Heading.GetHashCode()
                ^ IsValid.GetHashCode();
        }
    }
}
