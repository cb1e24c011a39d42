/*
 * Wraps an array of Bss entries as a data entry that can be built from scanned Ndis80211 entries
 * or read from a BssList element, and written back as a BssList element holding one Bss element
 * per entry. CreateDataEntry hands the reader to the private constructor, which collects each Bss
 * child in document order, and GetBsss hands out a copy of the array.
 */
using System;
using System.Collections;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data
{
  [DataEntry("BssList")]
  public class BssListDataEntry : Plugins.WirelessLan.BssListDataEntry
  {
    private static string Namespace =
      "http://www.vendor.example/wifigraph/calsabex/wirelesslan/bsslist";

    private Bss[] _bsss;

    [CreateDataEntryFromXml]
    public static IDataEntry CreateDataEntry(XmlReader reader)
    {
      return new BssListDataEntry(reader);
    }

    ///<summary>
    ///Initializer
    ///</summary>
    public BssListDataEntry(Ndis80211.Bss[] bsss)
    {
      // Each source entry is converted in order, so the list keeps the source's order and length.
      _bsss = new Bss[bsss.Length];
      for (int i = 0; i < bsss.Length; i++)
        _bsss[i] = new Bss(bsss[i]);
    }

    ///<summary>
    ///Called by CreateDataEntry()
    ///</summary>
    private BssListDataEntry(XmlReader reader)
    {
      if (!reader.Name.Equals("BssList"))
        throw new InvalidOperationException("\"BssList\" element is expected");

      if (reader.IsEmptyElement)
      {
        reader.ReadStartElement("BssList");
        // An empty BssList gives an empty array, not null, so GetBsss and WriteXml still work.
        _bsss = new Bss[] { };
      }
      else
      {
        reader.ReadStartElement("BssList");

        ArrayList bsss = new ArrayList();
        // Elements other than Bss are skipped whole, and the loop ends on the BssList end tag or
        // at the end of input.
        while (true)
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name.Equals("Bss"))
            {
              // Bss(reader) stops after its end tag, on the next node.
              bsss.Add(new Bss(reader));
            }
            else
              reader.Skip();
          } // (reader.NodeType == XmlNodeType.Element)
          else
          {
            if (reader.NodeType == XmlNodeType.EndElement ||
                reader.NodeType == XmlNodeType.None)
              break;
            else
              reader.Skip();
          }
        } // while(true)

        reader.ReadEndElement();
        _bsss = (Bss[])bsss.ToArray(typeof(Bss));
      }
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
      writer.WriteStartElement(String.Empty, "BssList", Namespace);

      // The cast to this plugin's Bss holds because _bsss is only ever filled with it.
      foreach (Bss bss in this.GetBsss())
      {
        bss.WriteXml(writer);
      }

      writer.WriteEndElement();
    }

    public override Plugins.WirelessLan.Bss[] GetBsss()
    {
      // Clone copies the array but not its entries, so callers can reorder or replace items
      // without changing this list while still sharing the same Bss objects.
      return (Bss[])_bsss.Clone();
    }
  }
}
