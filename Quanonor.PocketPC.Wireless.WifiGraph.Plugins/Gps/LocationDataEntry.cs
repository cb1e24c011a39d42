/*
 * Base for data entries that report a position: coordinates, altitude, speed and heading as
 * floats, plus a validity flag. Subclasses supply the XML output.
 */
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps
{
    public abstract class LocationDataEntry : Data.IDataEntry
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract float Latitude { get; }
        public abstract float Longitude { get; }
        public abstract float Altitude { get; }

        public abstract float Speed { get; }
        public abstract float Heading { get; }

        public abstract bool IsValid { get; }
    }
}
