/*
 * Contract for any data item that can write itself as XML.
 */
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    public interface IDataEntry
    {
        void WriteXml(XmlWriter writer);
    }
}
