/*
 * Holds one scanned BSS entry as a set of read-only fields, filled either from an Ndis80211.Bss by
 * converting its enum values to the plugin's own enums, or from XML by the internal reader
 * constructor. WriteXml emits the same element names and member-name text that the XML constructor
 * matches, so a written entry can be read back. The XML constructor expects the reader to sit on a
 * Bss start tag and leaves it on the node after the matching end tag, which lets a list reader
 * call it once per child. No member changes a field after construction.
 */
using System;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data
{
  public class Bss : Plugins.WirelessLan.Bss
  {
    /// <summary>
    /// XML namespace put on the Bss element by WriteXml; the reader constructor matches only the
    /// element name, not this namespace.
    /// </summary>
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
    /// <summary>
    /// Either the source entry's array or a new array decoded from the RawData element; it may be
    /// null, in which case WriteXml leaves out RawData.
    /// </summary>
    private byte[] _rawData;

    /// <summary>
    /// Takes each scalar field straight from the source and wraps the source configuration in this
    /// plugin's DeviceConfiguration.
    /// </summary>
    public Bss(Ndis80211.Bss baseBss)
    {
      _bssid = baseBss.Bssid;
      _configuration = new DeviceConfiguration(baseBss.Configuration);
      _privacy = baseBss.Privacy;
      _rssi = baseBss.Rssi;
      _ssid = baseBss.Ssid;

      // The mode and the network type are single values, each matched to the plugin's member of
      // the same meaning. If none match, the field keeps its default.
      if (baseBss.InfrastructureMode == Ndis80211.InfrastructureMode.Ibss)
        _infrastructureMode = InfrastructureMode.Ibss;
      else if (baseBss.InfrastructureMode == Ndis80211.InfrastructureMode.AutoUnknown)
        _infrastructureMode = InfrastructureMode.AutoUnknown;
      else if (baseBss.InfrastructureMode == Ndis80211.InfrastructureMode.Infrastructure)
        _infrastructureMode = InfrastructureMode.Infrastructure;

      if (baseBss.NetworkType == Ndis80211.NetworkType.FrequencyHopping)
        _networkType = NetworkType.FrequencyHopping;
      else if (baseBss.NetworkType == Ndis80211.NetworkType.DirectSequencing)
        _networkType = NetworkType.DirectSequencing;
      else if (baseBss.NetworkType == Ndis80211.NetworkType.Ofdm5Ghz)
        _networkType = NetworkType.Ofdm5Ghz;
      else if (baseBss.NetworkType == Ndis80211.NetworkType.Ofdm24Ghz)
        _networkType = NetworkType.Ofdm24Ghz;

      // Starts empty and ORs in one plugin flag for each listed source flag that is set, so a
      // source with the 1 and 2 Mbps bits gives DataRate1Mbps | DataRate2Mbps; source bits outside
      // these twelve are dropped.
      DataRate supportedRates = 0;
      // Every rate flag of the source is copied, as reading the XML back ORs in every DataRate
      // element.
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate24Mbps) != 0)
        supportedRates |= DataRate.DataRate24Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate11Mbps) != 0)
        supportedRates |= DataRate.DataRate11Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate9Mbps) != 0)
        supportedRates |= DataRate.DataRate9Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate54Mbps) != 0)
        supportedRates |= DataRate.DataRate54Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate6Mbps) != 0)
        supportedRates |= DataRate.DataRate6Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate48Mbps) != 0)
        supportedRates |= DataRate.DataRate48Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate5dot5Mbps) != 0)
        supportedRates |= DataRate.DataRate5dot5Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate2Mbps) != 0)
        supportedRates |= DataRate.DataRate2Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate1Mbps) != 0)
        supportedRates |= DataRate.DataRate1Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate36Mbps) != 0)
        supportedRates |= DataRate.DataRate36Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate18Mbps) != 0)
        supportedRates |= DataRate.DataRate18Mbps;
      if ((baseBss.SupportedRates & Ndis80211.DataRate.DataRate12Mbps) != 0)
        supportedRates |= DataRate.DataRate12Mbps;
      _supportedRates = supportedRates;

      // The array is stored by reference, so RawData returns the same array object as the source's
      // RawData.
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
    /// Reads a Bss element; the reader must be on the Bss start tag, and a wrong name, a missing,
    /// empty or unparsable version, or any version other than 1 throws InvalidOperationException.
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
      // The version is compared as a float, so both "1" and "1.0" pass while "1.1" is rejected.
      if (versionNumber != 1f)
        throw new InvalidOperationException("Incompatible version");

      // A self-closing Bss is consumed with nothing read, leaving every field at its default.
      if (reader.IsEmptyElement)
        reader.ReadStartElement("Bss");
      else
      {
        reader.ReadStartElement("Bss");

        // Each child element is dispatched by name, unknown elements are skipped whole, and other
        // non-element nodes such as whitespace are skipped; the loop stops on the Bss end tag or
        // at the end of input.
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
              // The text is compared with each member's ToString(), the same text WriteXml writes;
              // text matching no member leaves the field unchanged.
              string mode = reader.ReadElementString("InfrastructureMode");
              if (mode.Equals(InfrastructureMode.Ibss.ToString()))
                _infrastructureMode = InfrastructureMode.Ibss;
              else if (mode.Equals(InfrastructureMode.AutoUnknown.ToString()))
                _infrastructureMode = InfrastructureMode.AutoUnknown;
              else if (mode.Equals(InfrastructureMode.Infrastructure.ToString()))
                _infrastructureMode = InfrastructureMode.Infrastructure;
            }
            else if (reader.Name.Equals("NetworkType"))
            {
              string type = reader.ReadElementString("NetworkType");
              if (type.Equals(NetworkType.FrequencyHopping.ToString()))
                _networkType = NetworkType.FrequencyHopping;
              else if (type.Equals(NetworkType.DirectSequencing.ToString()))
                _networkType = NetworkType.DirectSequencing;
              else if (type.Equals(NetworkType.Ofdm5Ghz.ToString()))
                _networkType = NetworkType.Ofdm5Ghz;
              else if (type.Equals(NetworkType.Ofdm24Ghz.ToString()))
                _networkType = NetworkType.Ofdm24Ghz;
            }
            else if (reader.Name.Equals("Privacy"))
              _privacy = !reader.ReadElementString("Privacy").Equals("0");
            else if (reader.Name.Equals("Rssi"))
              _rssi = Int32.Parse(reader.ReadElementString("Rssi"));
            else if (reader.Name.Equals("Ssid"))
              _ssid = reader.ReadElementString("Ssid");
            else if (reader.Name.Equals("SupportedRates"))
            {
              // Rates start cleared and each DataRate child ORs in its flag, so children
              // DataRate24Mbps and DataRate11Mbps set both flags, a repeated child changes
              // nothing, and an empty SupportedRates leaves no flag set.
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
                      if (rate.Equals(DataRate.DataRate24Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate24Mbps;
                      else if (rate.Equals(DataRate.DataRate11Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate11Mbps;
                      else if (rate.Equals(DataRate.DataRate9Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate9Mbps;
                      else if (rate.Equals(DataRate.DataRate54Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate54Mbps;
                      else if (rate.Equals(DataRate.DataRate6Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate6Mbps;
                      else if (rate.Equals(DataRate.DataRate48Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate48Mbps;
                      else if (rate.Equals(DataRate.DataRate5dot5Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate5dot5Mbps;
                      else if (rate.Equals(DataRate.DataRate2Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate2Mbps;
                      else if (rate.Equals(DataRate.DataRate1Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate1Mbps;
                      else if (rate.Equals(DataRate.DataRate36Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate36Mbps;
                      else if (rate.Equals(DataRate.DataRate18Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate18Mbps;
                      else if (rate.Equals(DataRate.DataRate12Mbps.ToString()))
                        _supportedRates |= DataRate.DataRate12Mbps;
                    }
                    else
                      reader.Skip();
                  }
                  else
                  {
                    // Stops at the SupportedRates end tag, which ReadEndElement below consumes
                    // before the outer loop resumes.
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
              // The length attribute gives the byte count written by WriteXml; a missing or
              // non-numeric value makes Int32.Parse throw.
              int length = Int32.Parse(reader.GetAttribute("length"));
              // ReadBinHex is called on XmlTextReader, so this element can be read only when the
              // reader passed in is one; any other reader type makes the cast throw
              // InvalidCastException.
              XmlTextReader textReader = (XmlTextReader)reader;
              // The buffer is capped at 4096 bytes, so length 10000 is decoded in chunks of 4096,
              // 4096 and 1808, while length 0 makes no call and yields an empty array.
              byte[] buffer = new byte[Math.Min(length, 4096)];
              System.IO.MemoryStream data = new System.IO.MemoryStream();
              int remaining = length;
              while (remaining > 0)
              {
                int read = textReader.ReadBinHex(buffer, 0, Math.Min(buffer.Length, remaining));
                // A zero return means no more BinHex content, which ends the loop early, so a body
                // shorter than length yields a shorter array.
                if (read == 0)
                  break;
                data.Write(buffer, 0, read);
                remaining -= read;
              }
              _rawData = data.ToArray();
              // Advances the reader one node before the loop checks the node type again.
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

        // Consumes the Bss end tag, leaving the reader on the following node for the caller.
        reader.ReadEndElement();
      }
    }

    /// <summary>
    /// Writes the fields in a fixed order under a Bss element marked version 1.0; the reader
    /// constructor accepts the children in any order.
    /// </summary>
    public override void WriteXml(System.Xml.XmlWriter writer)
    {
      writer.WriteStartElement(String.Empty, "Bss", Namespace);
      writer.WriteAttributeString("version", "1.0");
      writer.WriteElementString("BssId", this.Bssid);
      // The configuration writes itself here, and the reader constructor rebuilds it through
      // DeviceConfiguration(reader) when it meets a Configuration element.
      this.Configuration.WriteXml(writer);
      writer.WriteElementString("InfrastructureMode", this.InfrastructureMode.ToString());
      writer.WriteElementString("NetworkType", this.NetworkType.ToString());
      // Privacy is written as 1 or 0, and reading treats any text other than 0 as true.
      writer.WriteElementString("Privacy", this.Privacy ? "1" : "0");
      writer.WriteElementString("Rssi", this.Rssi.ToString());
      writer.WriteElementString("Ssid", this.Ssid);

      // One DataRate child is written per set flag, using the member name the reader compares
      // against; no set flags gives an empty SupportedRates element.
      writer.WriteStartElement("SupportedRates");
      DataRate[] rates = new DataRate[] {
        DataRate.DataRate24Mbps, DataRate.DataRate11Mbps, DataRate.DataRate9Mbps,
        DataRate.DataRate54Mbps, DataRate.DataRate6Mbps, DataRate.DataRate48Mbps,
        DataRate.DataRate5dot5Mbps, DataRate.DataRate2Mbps, DataRate.DataRate1Mbps,
        DataRate.DataRate36Mbps, DataRate.DataRate18Mbps, DataRate.DataRate12Mbps };
      foreach (DataRate rate in rates)
      {
        if ((this.SupportedRates & rate) != 0)
          writer.WriteElementString("DataRate", rate.ToString());
      }
      writer.WriteEndElement();

      // RawData is left out when null, and reading such XML then leaves _rawData null as well.
      if (_rawData != null)
      {
        writer.WriteStartElement("RawData");
        // The byte count the reader uses to size and bound its decode loop.
        writer.WriteAttributeString("length", this.RawData.Length.ToString());
        writer.WriteBinHex(this.RawData, 0, this.RawData.Length);
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }
  }
}
