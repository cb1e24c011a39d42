/*
 * Base for one basic service set: its identifiers, privacy flag, signal strength, network type,
 * configuration, mode and supported rates as DataRate flags. It also exposes raw bytes and leaves
 * XML output to subclasses.
 */
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public abstract class Bss
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract string Bssid { get; }
        public abstract string Ssid { get; }
        public abstract bool Privacy { get; }
        public abstract int Rssi { get; }
        public abstract NetworkType NetworkType { get; }
        public abstract DeviceConfiguration Configuration { get; }
        public abstract InfrastructureMode InfrastructureMode { get; }
        public abstract DataRate SupportedRates { get; }

        public abstract byte[] RawData { get; }
    }
}
