using System;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data
{
  /// <summary>
  /// Snapshot of one access point from a scan, copied from the Ndis80211 form into plugin types so
  /// it can be written to XML and read back with the same values.
  /// </summary>
  public class Bss : Plugins.WirelessLan.Bss
  {
    private static string Namespace =
      "http://www.vendor.example/wifigraph/calsabex/wirelesslan/bss";

    private string _bssid;
    private DeviceConfiguration _configuration;
    private InfrastructureMode _infrastructureMode;
    private NetworkType _networkType;
    private Boolean _privacy;
    private int _rssi;
    private string _ssid;
    private DataRate _supportedRates;
    private byte[] _rawData;

    public Bss(Ndis80211.Bss baseBss)
    {
      _bssid = baseBss.Bssid;
      _configuration = new DeviceConfiguration(baseBss.Configuration);
      _privacy = baseBss.Privacy;
      _rssi = baseBss.Rssi;
      _ssid = baseBss.Ssid;

      // The flag checks run in a fixed order, so if several mode bits are set only the first match
      // is kept: Adhoc, then Automatic, then Infrastructure. If none match, the field keeps its
      // default.
      if ((baseBss.InfrastructureMode & Ndis80211.InfrastructureMode.Adhoc) != 0)
        _infrastructureMode = InfrastructureMode.Adhoc;
      else if ((baseBss.InfrastructureMode & Ndis80211.InfrastructureMode.Automatic) != 0)
        _infrastructureMode = InfrastructureMode.Automatic;
      else if ((baseBss.InfrastructureMode & Ndis80211.InfrastructureMode.Infrastructure) != 0)
        _infrastructureMode = InfrastructureMode.Infrastructure;

      // As with the mode, only the first matching network type is kept: Fhss, then Dsss, Ofdm5,
      // Ofdm24. If none match, the default stays.
      if ((baseBss.NetworkType & Ndis80211.NetworkType.Fhss) != 0)
        _networkType = NetworkType.Fhss;
      else if ((baseBss.NetworkType & Ndis80211.NetworkType.Dsss) != 0)
        _networkType = NetworkType.Dsss;
      else if ((baseBss.NetworkType & Ndis80211.NetworkType.Ofdm5) != 0)
        _networkType = NetworkType.Ofdm5;
      else if ((baseBss.NetworkType & Ndis80211.NetworkType.Ofdm24) != 0)
        _networkType = NetworkType.Ofdm24;

      DataRate supportedRates = 0;
      // Because of the else-if chain, only one rate flag is copied, the first set one in this
      // order. Example: if the source has 1, 2, 5.5 and 11 Mbps set, the result holds only 11
      // Mbps. Reading XML back can give more flags, since every DataRate element is ORed in.
      if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate24Mbps) != 0)
        supportedRates |= DataRate.Rate24Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate11Mbps) != 0)
        supportedRates |= DataRate.Rate11Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate9Mbps) != 0)
        supportedRates |= DataRate.Rate9Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate54Mbps) != 0)
        supportedRates |= DataRate.Rate54Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate6Mbps) != 0)
        supportedRates |= DataRate.Rate6Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate48Mbps) != 0)
        supportedRates |= DataRate.Rate48Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate5_5Mbps) != 0)
        supportedRates |= DataRate.Rate5_5Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate2Mbps) != 0)
        supportedRates |= DataRate.Rate2Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate1Mbps) != 0)
        supportedRates |= DataRate.Rate1Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate36Mbps) != 0)
        supportedRates |= DataRate.Rate36Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate18Mbps) != 0)
        supportedRates |= DataRate.Rate18Mbps;
      else if ((baseBss.SupportedRates & Ndis80211.DataRate.Rate12Mbps) != 0)
        supportedRates |= DataRate.Rate12Mbps;
      _supportedRates = supportedRates;

      // The array reference is shared, not copied, so later changes to the source array show
      // through RawData.
      _rawData = baseBss.RawData;
    }

    public override string Bssid
    {
      get
      {
        return _bssid;
      }
    }

    public override Plugins.WirelessLan.DeviceConfiguration Configuration
    {
      get
      {
        return _configuration;
      }
    }

    public override InfrastructureMode InfrastructureMode
    {
      get
      {
        return _infrastructureMode;
      }
    }

    public override NetworkType NetworkType
    {
      get
      {
        return _networkType;
      }
    }

    public override bool Privacy
    {
      get
      {
        return _privacy;
      }
    }

    public override int Rssi
    {
      get
      {
        return _rssi;
      }
    }

    public override string Ssid
    {
      get
      {
        return _ssid;
      }
    }

    public override DataRate SupportedRates
    {
      get
      {
        return _supportedRates;
      }
    }

    public override byte[] RawData
    {
      get
      {
        return _rawData;
      }
    }

    /// <summary>
    /// Reads one Bss element and leaves the reader after its end tag. Child elements may come in
    /// any order, unknown ones are skipped, and a missing child leaves its field at the default.
    /// </summary>
    internal Bss(XmlReader reader)
    {
      if (!reader.Name.Equals("Bss"))
        throw new InvalidOperationException("Missing \"Bss\" element");

      string version = reader.GetAttribute("version");
      if (version == null)
        throw new InvalidOperationException("Version number not found");
      if (version.Length == 0)
        throw new InvalidOperationException("Empty version number");

      float versionNumber;
      try
      {
        versionNumber = float.Parse(version, System.Globalization.CultureInfo.InvariantCulture);
      }
      catch (FormatException)
      {
        throw new InvalidOperationException("Invalid version number");
      }
      // Only version 1 is accepted. Any other value, such as "1.1", throws, so a format change
      // needs both this check and WriteXml updated.
      if (versionNumber != 1f)
        throw new InvalidOperationException("Incompatible version");

      if (reader.IsEmptyElement)
        reader.ReadStartElement("Bss");
      else
      {
        reader.ReadStartElement("Bss");

        while (true)
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name.Equals("BssId"))
              _bssid = reader.ReadElementString("BssId");
            else if (reader.Name.Equals("Configuration"))
              _configuration = new DeviceConfiguration(reader);
            else if (reader.Name.Equals("InfrastructureMode"))
            {
              string mode = reader.ReadElementString("InfrastructureMode");
              // Text that names no known mode leaves the field at its default and raises no error.
              // The same holds for NetworkType and DataRate.
              if (mode.Equals(InfrastructureMode.Adhoc.ToString()))
                _infrastructureMode = InfrastructureMode.Adhoc;
              else if (mode.Equals(InfrastructureMode.Automatic.ToString()))
                _infrastructureMode = InfrastructureMode.Automatic;
              else if (mode.Equals(InfrastructureMode.Infrastructure.ToString()))
                _infrastructureMode = InfrastructureMode.Infrastructure;
            }
            else if (reader.Name.Equals("NetworkType"))
            {
              string type = reader.ReadElementString("NetworkType");
              if (type.Equals(NetworkType.Fhss.ToString()))
                _networkType = NetworkType.Fhss;
              else if (type.Equals(NetworkType.Dsss.ToString()))
                _networkType = NetworkType.Dsss;
              else if (type.Equals(NetworkType.Ofdm5.ToString()))
                _networkType = NetworkType.Ofdm5;
              else if (type.Equals(NetworkType.Ofdm24.ToString()))
                _networkType = NetworkType.Ofdm24;
            }
            else if (reader.Name.Equals("Privacy"))
              _privacy = !reader.ReadElementString("Privacy").Equals("0");
            else if (reader.Name.Equals("Rssi"))
              _rssi = Int32.Parse(reader.ReadElementString("Rssi"));
            else if (reader.Name.Equals("Ssid"))
              _ssid = reader.ReadElementString("Ssid");
            else if (reader.Name.Equals("SupportedRates"))
            {
              // Reset first so the flags are only what this element lists, not what an earlier
              // SupportedRates element set.
              _supportedRates = 0;
              if (reader.IsEmptyElement)
                reader.ReadStartElement("SupportedRates");
              else
              {
                reader.ReadStartElement("SupportedRates");

                while (true)
                {
                  if (reader.NodeType == XmlNodeType.Element)
                  {
                    if (reader.Name.Equals("DataRate"))
                    {
                      string rate = reader.ReadElementString("DataRate");
                      if (rate.Equals(DataRate.Rate24Mbps.ToString()))
                        _supportedRates |= DataRate.Rate24Mbps;
                      else if (rate.Equals(DataRate.Rate11Mbps.ToString()))
                        _supportedRates |= DataRate.Rate11Mbps;
                      else if (rate.Equals(DataRate.Rate9Mbps.ToString()))
                        _supportedRates |= DataRate.Rate9Mbps;
                      else if (rate.Equals(DataRate.Rate54Mbps.ToString()))
                        _supportedRates |= DataRate.Rate54Mbps;
                      else if (rate.Equals(DataRate.Rate6Mbps.ToString()))
                        _supportedRates |= DataRate.Rate6Mbps;
                      else if (rate.Equals(DataRate.Rate48Mbps.ToString()))
                        _supportedRates |= DataRate.Rate48Mbps;
                      else if (rate.Equals(DataRate.Rate5_5Mbps.ToString()))
                        _supportedRates |= DataRate.Rate5_5Mbps;
                      else if (rate.Equals(DataRate.Rate2Mbps.ToString()))
                        _supportedRates |= DataRate.Rate2Mbps;
                      else if (rate.Equals(DataRate.Rate1Mbps.ToString()))
                        _supportedRates |= DataRate.Rate1Mbps;
                      else if (rate.Equals(DataRate.Rate36Mbps.ToString()))
                        _supportedRates |= DataRate.Rate36Mbps;
                      else if (rate.Equals(DataRate.Rate18Mbps.ToString()))
                        _supportedRates |= DataRate.Rate18Mbps;
                      else if (rate.Equals(DataRate.Rate12Mbps.ToString()))
                        _supportedRates |= DataRate.Rate12Mbps;
                    }
                    else
                      reader.Skip();
                  }
                  else
                  {
                    // A None node means the input is used up. Stopping here keeps the loop from
                    // spinning forever on truncated XML.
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
            else if (reader.Name.Equals("RawData"))
            {
              // Needs a length attribute; if it is absent the parse throws. The buffer is capped
              // at 4096 bytes, so large payloads are read in chunks.
              int length = Int32.Parse(reader.GetAttribute("length"));
              // The cast throws unless the reader is an XmlTextReader, because ReadBinHex is taken
              // from that type.
              XmlTextReader textReader = (XmlTextReader)reader;
              byte[] buffer = new byte[Math.Min(length, 4096)];
              System.IO.MemoryStream data = new System.IO.MemoryStream();
              int remaining = length;
              while (remaining > 0)
              {
                int read = textReader.ReadBinHex(buffer, 0, Math.Min(buffer.Length, remaining));
                // A zero read means the hex ran out before length bytes. Whatever was read so far
                // is kept, so RawData may be shorter than the length attribute.
                if (read == 0)
                  break;
                data.Write(buffer, 0, read);
                remaining -= read;
              }
              _rawData = data.ToArray();
              // Moves past the RawData end tag, which ReadBinHex leaves as the current node.
              reader.Read();
            }
            else
              reader.Skip();
          }
          else
          {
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
      // Child elements are written without a namespace, while the reader matches names only.
      // Version "1.0" must stay parseable as 1 for the reader's check.
      writer.WriteStartElement(String.Empty, "Bss", Namespace);
      writer.WriteAttributeString("version", "1.0");
      writer.WriteElementString("BssId", this.Bssid);
      this.Configuration.WriteXml(writer);
      writer.WriteElementString("InfrastructureMode", this.InfrastructureMode.ToString());
      writer.WriteElementString("NetworkType", this.NetworkType.ToString());
      writer.WriteElementString("Privacy", this.Privacy ? "1" : "0");
      writer.WriteElementString("Rssi", this.Rssi.ToString());
      writer.WriteElementString("Ssid", this.Ssid);

      writer.WriteStartElement("SupportedRates");
      // Same order as the constructor's chain. Each set flag becomes its own DataRate element, and
      // the order has no meaning to the reader.
      DataRate[] rates = new DataRate[] {
        DataRate.Rate24Mbps, DataRate.Rate11Mbps, DataRate.Rate9Mbps,
        DataRate.Rate54Mbps, DataRate.Rate6Mbps, DataRate.Rate48Mbps,
        DataRate.Rate5_5Mbps, DataRate.Rate2Mbps, DataRate.Rate1Mbps,
        DataRate.Rate36Mbps, DataRate.Rate18Mbps, DataRate.Rate12Mbps };
      foreach (DataRate rate in rates)
      {
        if ((this.SupportedRates & rate) != 0)
          writer.WriteElementString("DataRate", rate.ToString());
      }
      writer.WriteEndElement();

      // RawData is left out when null. A reader then leaves the field null as well, which keeps
      // the round trip equal.
      if (_rawData != null)
      {
        writer.WriteStartElement("RawData");
        writer.WriteAttributeString("length", this.RawData.Length.ToString());
        writer.WriteBinHex(this.RawData, 0, this.RawData.Length);
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }
  }
}
