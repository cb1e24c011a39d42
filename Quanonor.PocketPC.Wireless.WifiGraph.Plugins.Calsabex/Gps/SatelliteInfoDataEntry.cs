/*
 * Records the satellites in view at one moment as a read-only log entry, serialized as a
 * <SatelliteInfo> element with one <Satellite> child per satellite. From receiver state it wraps
 * each NMEA satellite in a Satellite; from XML it hands each child element to Satellite's XML
 * constructor. GetSatellites returns copies of the array, so callers cannot alter the stored list.
 */
using System;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Nmea = Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.Gps.Nmea;
using W = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps;
using System.Xml;
using System.Collections;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
    [DataEntryAttribute("SatelliteInfo")]
    public class SatelliteInfoDataEntry : W.SatelliteInfoDataEntry
    {
        private W.Satellite[] _satelliteInfos;


        [CreateDataEntryFromXmlAttribute]
        public static IDataEntry CreateDataEntry(XmlReader reader)
        {
            return new SatelliteInfoDataEntry(reader);
        }


        internal SatelliteInfoDataEntry(GpsState state)
        {
            Nmea.Satellite[] sats = state.GetSatellitesInView();

            // The array has the same length and order as the receiver's list, and an empty list
            // gives an empty array.
            _satelliteInfos = new Satellite[sats.Length];
            for (int i = 0; i < _satelliteInfos.Length; i++)
            {
                _satelliteInfos[i] = new Satellite(sats[i]);
            }
        }


        private SatelliteInfoDataEntry(XmlReader reader)
        {
            ArrayList satelliteList = new ArrayList();

            // Read <SatelliteInfo>
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement("SatelliteInfo");
                _satelliteInfos = new W.Satellite[0];
                return;
            }
            reader.ReadStartElement("SatelliteInfo");
            while (true)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Every child element goes to Satellite, whose ReadStartElement throws
                    // XmlException when the name is not Satellite. Foreign elements are therefore
                    // not skipped here.
                    satelliteList.Add(new Satellite(reader));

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

            _satelliteInfos = (W.Satellite[])satelliteList.ToArray(typeof(W.Satellite));
        }


        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("SatelliteInfo");
            foreach (Satellite info in GetSatellites())
            {
                info.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        

        public override W.Satellite[] GetSatellites()
        {
            // Clone makes a shallow copy: the caller gets its own array but shares the Satellite
            // objects, which expose only getters.
            return (W.Satellite[])_satelliteInfos.Clone();
        }


        public override bool Equals(object obj)
        {
            if (obj is SatelliteInfoDataEntry)
            {
                SatelliteInfoDataEntry entry = (SatelliteInfoDataEntry)obj;

                // Two lists are equal only when they have the same length and pairwise equal
                // satellites in the same order.
                if (_satelliteInfos.Length == entry._satelliteInfos.Length)
                {
                    for (int i = 0; i < _satelliteInfos.Length; i++)
                    {
                        if (!_satelliteInfos[i].Equals(entry._satelliteInfos[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }


        public override int GetHashCode()
        {
            // XOR ignores order, which still agrees with Equals because equal lists are also in
            // the same order. An empty list hashes to 0.
            int result = 0;
            foreach (Satellite sat in _satelliteInfos)
            {
                result ^= sat.GetHashCode();
            }
            return result;
        }
	}
}
