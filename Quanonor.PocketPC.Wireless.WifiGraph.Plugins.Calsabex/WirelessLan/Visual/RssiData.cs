/*
 * Holds one signal sample: an integer value, its capture time and a type tag marking it as
 * persisted, playback or realtime. FromXml rebuilds a sample from an element whose RSSI and At
 * children give the value and time. Equality and hashing compare only time and value.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
  public sealed class RssiData
  {
    private DateTime _captureTime;
    private RssiDataType _type;
    private int _value;

    public enum RssiDataType
    {
      /// <summary>
      /// Member of a list containing RSSI data loaded from persistence storage.
      /// </summary>
      Persisted = 0,
      /// <summary>
      /// Lastest RSSI data from a completed scan using a scanning callback broker.
      /// </summary>
      Playback = 1,
      /// <summary>
      /// Lastest RSSI data from scan.
      /// </summary>
      Realtime = 2
    };

    /// <summary>
    /// Stamps the sample with the current local time, and the other constructor tags it Realtime.
    /// </summary>
    public RssiData(int value)
      : this(value, DateTime.Now)
    {
    }
    public RssiData(int value, DateTime captureTime)
    {
      _captureTime = captureTime;
      _type = RssiDataType.Realtime;
      _value = value;
    }

    public DateTime CaptureTime
    {
      get { return _captureTime; }
      set { _captureTime = value; }
    }
    public RssiDataType Type
    {
      get { return _type; }
      set { _type = value; }
    } 
    public int Value
    {
      get { return _value; }
      set { _value = value; }
    }

    public static RssiData FromXml(XmlReader reader)
    {
      // These sentinels stay when a child element is missing or fails to parse, because
      // FormatException is swallowed below.
      RssiData rd = new RssiData(int.MinValue, DateTime.MinValue);
      rd.Type = RssiDataType.Persisted; // if we're reading it back, then it's definitely not realtime
      if (!reader.IsEmptyElement)
      {
        reader.Read(); // eat the Data element proper...
        // Reads child elements until the closing tag. Any name other than RSSI or At is skipped.
        do
        {
          if (reader.Name.Equals("RSSI"))
          {
            try
            {
              rd.Value = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
          }
          else if (reader.Name.Equals("At"))
          {
            try
            {
              rd.CaptureTime = DateTime.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
          }
          else
          {
            reader.Skip();
          }
        }
        while (reader.NodeType != XmlNodeType.EndElement);
      }

      // Consumes the end tag, or the empty element itself, so the reader is left just past this
      // sample.
      reader.Read();
      return rd;
    }

    #region Overrides
    public override bool Equals(object obj)
    {
      if (obj is RssiData)
      {
        RssiData rd = (RssiData)obj;
        // Type is ignored, so a persisted and a realtime sample with equal time and value compare
        // equal, matching GetHashCode.
        return (this._captureTime == rd._captureTime && this._value == rd._value);
      }
      return false;
    }

    public override int GetHashCode()
    {
      return _captureTime.GetHashCode() ^ _value.GetHashCode();
    }
    #endregion
  }
}
