/*
 * Base for frequency-hopping settings: hop pattern and hop set as integers and dwell time as a
 * TimeSpan, with XML output left to subclasses.
 */
using System;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public abstract class FrequencyHoppingConfiguration
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract int HopPattern { get; }
        public abstract int HopSet { get; }
        public abstract TimeSpan DwellTime { get; }
    }
}
