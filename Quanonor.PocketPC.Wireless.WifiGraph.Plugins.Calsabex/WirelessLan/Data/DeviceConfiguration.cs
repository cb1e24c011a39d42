/*
 * Converts an access point's timing and channel settings from the Ndis80211 form into plugin types
 * and carries them through XML. One constructor copies the values from the driver object, another
 * parses a Configuration element, and WriteXml writes the element names that parser matches, so
 * the two stay in step. The frequency hopping part is handed to this plugin's
 * FrequencyHoppingConfiguration, which reads and writes its own nested element.
 */
using System;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data
{
  /// <summary>
  /// Timing and channel settings of an access point. Times are stored as TimeSpan and written to
  /// XML as milliseconds.
  /// </summary>
  public class DeviceConfiguration : Plugins.WirelessLan.DeviceConfiguration
  {
    private TimeSpan _atimWindow;
    private TimeSpan _beaconPeriod;
    private int _dsConfig;
    private FrequencyHoppingConfiguration _frequencyHoppingConfiguration;

    /// <summary>
    /// The nested settings are wrapped in a new plugin object rather than referenced, so this
    /// object exposes only plugin types; the TimeSpan and int values are copied as they stand.
    /// </summary>
    public DeviceConfiguration(Ndis80211.DeviceConfiguration baseDeviceConfiguration)
    {
      _atimWindow = baseDeviceConfiguration.AtimWindow;
      _beaconPeriod = baseDeviceConfiguration.BeaconPeriod;
      _dsConfig = baseDeviceConfiguration.DsConfig;
      _frequencyHoppingConfiguration = new FrequencyHoppingConfiguration(baseDeviceConfiguration.FrequencyHoppingConfiguration);
    }

    public override TimeSpan AtimWindow
    {
      get
      {
        return _atimWindow;
      }
    }

    public override TimeSpan BeaconPeriod
    {
      get
      {
        return _beaconPeriod;
      }
    }

    public override int DsConfig
    {
      get
      {
        return _dsConfig;
      }
    }

    public override Plugins.WirelessLan.FrequencyHoppingConfiguration FrequencyHoppingConfiguration
    {
      get
      {
        return _frequencyHoppingConfiguration;
      }
    }

    /// <summary>
    /// The reader must sit on the Configuration start tag and is left on the node after its end
    /// tag. Children may come in any order, and a missing one leaves its field at the default:
    /// TimeSpan.Zero, 0, or null for the frequency hopping part.
    /// </summary>
    internal DeviceConfiguration(XmlReader reader)
    {
      if (!reader.Name.Equals("Configuration"))
        throw new InvalidOperationException("Missing \"Configuration\" element");

      // A self-closing element is consumed in one step and sets no field.
      if (reader.IsEmptyElement)
        reader.ReadStartElement("Configuration");
      else
      {
        reader.ReadStartElement("Configuration");

        while (true)
        {
          // Example: "102.4" parses to 102.4, and 102.4 times 10000 ticks per millisecond rounds
          // to 1024000 ticks.
          if (reader.NodeType == XmlNodeType.Element)
          {
            // Read as ticks: TimeSpan.FromMilliseconds rounds to whole milliseconds, which would
            // turn 102.4 ms into 102 ms.
            if (reader.Name.Equals("AtimWindow"))
              _atimWindow = TimeSpan.FromTicks((long)Math.Round(float.Parse(reader.ReadElementString("AtimWindow"), System.Globalization.CultureInfo.InvariantCulture) * (double)TimeSpan.TicksPerMillisecond));
            else if (reader.Name.Equals("BeaconPeriod"))
              _beaconPeriod = TimeSpan.FromTicks((long)Math.Round(float.Parse(reader.ReadElementString("BeaconPeriod"), System.Globalization.CultureInfo.InvariantCulture) * (double)TimeSpan.TicksPerMillisecond));
            else if (reader.Name.Equals("DsConfig"))
              _dsConfig = Int32.Parse(reader.ReadElementString("DsConfig"));
            else if (reader.Name.Equals("FrequencyHoppingConfiguration"))
              _frequencyHoppingConfiguration = new FrequencyHoppingConfiguration(reader);
            else
              reader.Skip();
          }
          else
          {
            // A None node means the input ran out, so the loop stops and ReadEndElement then
            // throws instead of Skip spinning forever.
            if (reader.NodeType == XmlNodeType.EndElement ||
                reader.NodeType == XmlNodeType.None)
              break;
            else
              reader.Skip();
          }
        }

        reader.ReadEndElement();
      }
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
      // Written with no namespace, and the reader compares the element name only.
      writer.WriteStartElement("Configuration");
      writer.WriteStartElement("AtimWindow");
      writer.WriteAttributeString("unit", "ms");
      // "F1" keeps one decimal, so times below 0.05 ms are lost. Example: 102.4 ms is written as
      // "102.4".
      writer.WriteString(this.AtimWindow.TotalMilliseconds.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteEndElement();
      writer.WriteStartElement("BeaconPeriod");
      writer.WriteAttributeString("unit", "ms");
      writer.WriteString(this.BeaconPeriod.TotalMilliseconds.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteEndElement();
      // Written with the invariant culture and read back by the constructor above as a plain
      // integer.
      writer.WriteElementString("DsConfig", this.DsConfig.ToString(System.Globalization.CultureInfo.InvariantCulture));

      // The nested element must be named FrequencyHoppingConfiguration so the reader above picks
      // it up.
      this.FrequencyHoppingConfiguration.WriteXml(writer);
      writer.WriteEndElement();
    }
  }
}
