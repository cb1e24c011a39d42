/*
 * Base for one satellite's reading, with id, elevation, azimuth and signal-to-noise ratio as
 * integers and XML output left to subclasses.
 */
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps
{
    public abstract class Satellite
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract int Id { get; }
        public abstract int Elevation { get; }
        public abstract int Azimuth { get; }
        public abstract int SignalToNoiseRatio { get; }
    }
}
