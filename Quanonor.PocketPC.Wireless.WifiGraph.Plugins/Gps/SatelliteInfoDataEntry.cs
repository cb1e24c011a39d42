/*
 * Data entry that exposes an array of Satellite readings and writes itself as XML.
 */
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps
{
    public abstract class SatelliteInfoDataEntry : Data.IDataEntry
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract Satellite[] GetSatellites();
    }
}
