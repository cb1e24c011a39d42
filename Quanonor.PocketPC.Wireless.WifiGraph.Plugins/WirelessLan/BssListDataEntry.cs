/*
 * Data entry that carries an array of Bss entries and writes itself as XML.
 */
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
    public abstract class BssListDataEntry : Data.IDataEntry
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract Bss[] GetBsss();
    }
}
