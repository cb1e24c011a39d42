using System;
using System.Globalization;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.Gps.Nmea;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    /// <summary>
    /// Registered under "Time". It is read back through the CreateDataEntryFromXml factory.
    /// </summary>
    [DataEntry("Time")]
    public class TimeDataEntry : Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps.TimeDataEntry
    {
        DateTime _currentUtcTime;

        /// <summary>
        /// The time is captured once from the GPS state and never changes afterwards.
        /// </summary>
        internal TimeDataEntry(GpsState state)
        {
            _currentUtcTime = state.UtcTime;
        }

        [CreateDataEntryFromXml]
        public static IDataEntry CreateDataEntry(XmlReader reader)
        {
            return new TimeDataEntry(reader);
        }

        /// <summary>
        /// Expects exactly &lt;Time&gt;&lt;CurrentUtcTime&gt;…&lt;/CurrentUtcTime&gt;&lt;/Time&gt;,
        /// where the text is written by WriteXml with the invariant culture. Any other layout, or
        /// text that cannot be parsed, throws.
        /// </summary>
        TimeDataEntry(XmlReader reader)
        {
            reader.ReadStartElement("Time");
            // Parsing with the invariant culture matches WriteXml, so logs read the same on any
            // device locale. The invariant general format has no fraction of a second, so a round
            // trip drops milliseconds.
            _currentUtcTime = DateTime.Parse(reader.ReadElementString("CurrentUtcTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            reader.ReadEndElement();
        }

        /// <summary>
        /// When overridden in a derived class, writes the entry's XML representation to
        /// a target node.
        /// </summary>
        /// <param name="writer">contain the XML representation of the target node.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Time");
            // This is the format read back by the XmlReader constructor. If it is changed, both
            // sides must be changed together.
            writer.WriteElementString("CurrentUtcTime", this.CurrentUtcTime.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// When implemented by a derived class, returns the current station's time in UTC.
        /// </summary>
        /// <returns>the time of the current station in UTC. The time is obtained from
        /// the GPS source.</returns>
        public override DateTime CurrentUtcTime
        {
            get { return _currentUtcTime; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="TimeDataEntry"/>
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="TimeDataEntry"/></param>
        /// <returns>true if the specified <see cref="Object"/> is equal to the current <see cref="TimeDataEntry"/>; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on the time, so two entries with the same time are equal.
            // DateTime comparison ignores Kind.
            if (obj is TimeDataEntry)
            {
                TimeDataEntry dataEntry = (TimeDataEntry)obj;
                return this.CurrentUtcTime == dataEntry.CurrentUtcTime;
            }
            else
                return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="TimeDataEntry"/>.</returns>
        public override int GetHashCode()
        {
            return this.CurrentUtcTime.GetHashCode();
        }
    }
}
