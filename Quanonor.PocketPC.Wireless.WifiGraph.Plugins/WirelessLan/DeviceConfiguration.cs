/*
 * Base for a network's configuration: beacon period and ATIM window as TimeSpans, a DsConfig
 * integer and frequency-hopping details.
 */
using System;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public abstract class DeviceConfiguration
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract TimeSpan BeaconPeriod { get; }
        public abstract TimeSpan AtimWindow { get; }
        public abstract int DsConfig { get; }
        public abstract FrequencyHoppingConfiguration FrequencyHoppingConfiguration { get; }
    }
}
