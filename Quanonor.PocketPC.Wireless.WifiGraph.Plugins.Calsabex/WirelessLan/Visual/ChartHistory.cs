using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
  /// <summary>
  /// Rolling history of RSSI samples for one access point, kept in a fixed ring buffer of MaxItems
  /// slots and persisted as XML beside other access points' files, one file per BSSID.
  /// </summary>
  public class ChartHistory
  {
    #region Fields
    // Pool of ChartHistory information.
    private static Hashtable _bssInfoChartHistoryPool;

    // The max number of history items to have.
    private static int MaxItems;

    /// <summary>
    /// Gets the BssInfo associated with this instance.
    /// </summary>
    private BssInfo _bssInfo;
    /// <summary>
    /// Gets the current number of history items the history has.
    /// </summary>
    private int _count;
    /// <summary>
    /// Gets the current RSSI of BssInfo.
    /// </summary>
    private RssiData _currentRssiData;
    /// <summary>
    /// The history container
    /// </summary>
    private RssiData[] _items;
    /// <summary>
    /// Gets the last RSSI of BssInfo.
    /// </summary>
    private RssiData _lastRssiData;
    /// <summary>
    /// Gets the last updated time.
    /// </summary>
    private DateTime _lastUpdate;
    /// <summary>
    /// Gets or set the Start Index of the history
    /// </summary>
    private int _startIndex;
    #endregion
    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    static ChartHistory()
    {
      _bssInfoChartHistoryPool = new Hashtable();
      MaxItems = 1000;
    }
    /// <summary>
    /// Gets the pooled history for the specified BssInfo, creating it if needed.
    /// </summary>
    /// <param name="bssInfo"></param>
    public static ChartHistory Load(BssInfo bssInfo)
    {
      lock (_bssInfoChartHistoryPool.SyncRoot)
      {
        // The pool holds weak references, so a history nobody else references can be collected;
        // the next Load then builds a fresh instance and rereads the file.
        WeakReference wr = (WeakReference)_bssInfoChartHistoryPool[bssInfo];
        ChartHistory ch;
        // Target is read once, so a collection after the read cannot leave ch null.
        ch = (wr != null) ? (ChartHistory)wr.Target : null;
        if (ch == null)
        {
          ch = new ChartHistory(bssInfo);
          wr = new WeakReference(ch);
          _bssInfoChartHistoryPool[bssInfo] = wr;
        }
        return ch;
      }
    }
    private ChartHistory(BssInfo bssInfo)
    {
      _bssInfo = bssInfo;
      _count = 0;
      _items = new RssiData[MaxItems];
      // -200 is the value this class treats as "no signal": IsEmpty and Add both test against it.
      _currentRssiData = new RssiData(-200, DateTime.MinValue);
      _lastRssiData = new RssiData(-200, DateTime.MinValue);
      _lastUpdate = DateTime.MinValue;
      // Starts 100 slots before the end so the first 100 samples sit at the top of the array and
      // later ones wrap to slot 0, exercising the ring arithmetic early.
      _startIndex = MaxItems - 100;

      if (File.Exists(this.FileName))
      {
        this.Load();
      }
    }
    #endregion
    #region Properties
    /// <summary>
    /// Gets the BssInfo associated with this instance.
    /// </summary>
    public BssInfo BssInfo
    {
      get { return _bssInfo; }
    }
    /// <summary>
    /// Gets the current number of history items the history has.
    /// </summary>
    public int Count
    {
      get { return _count; }
    }

    public RssiData CurrentRssiData
    {
      get { return _currentRssiData; }
    }
    /// <summary>
    /// Gets the RSSI item for the specified index.
    /// </summary>
    /// <param name="index">
    /// The index of the RSSI to get.
    /// </param>
    public RssiData this[int index]
    {
      get
      {
        // The check allows index == Count, which wraps to the next free slot rather than throwing;
        // negative indexes are not rejected here.
        if (index > Count)
        {
          throw new ArgumentOutOfRangeException();
        }

        // Logical index 0 is the oldest sample; e.g. with _startIndex 900 and 1000 slots, index
        // 150 maps to physical slot 50.
        index = Helper.WrapValue(index + _startIndex, 0, _items.Length);
        return _items[index];
      }
    }
    protected bool IsEmpty
    {
      get
      {
        // Scans every stored sample, so cost grows with Count up to MaxItems.
        for (int i = 0; i < Count; ++i)
        {
          if (this[i].Value != -200)
          {
            return false;
          }
        }
        return true; // All the item's value equal -200
      }
    }

    protected int StartIndex
    {
      get { return _startIndex; }
      set { _startIndex = Helper.WrapValue(value, 0, _items.Length); }
    }

    protected int LastIndex
    {
      // The slot just past the newest sample, i.e. where Add writes next; once full it equals
      // StartIndex, the oldest slot.
      get { return Helper.WrapValue(this.Count + this.StartIndex, 0, _items.Length); }
    }

    public RssiData LastRssiData
    {
      get { return _lastRssiData; }
    }
    /// <summary>
    /// Gets the last updated time.
    /// </summary>
    public DateTime LastUpdate
    {
      get { return _lastUpdate; }
    }
    #endregion
    #region Events
    private UpdatedEventHandler _updated;
    /// <summary>
    /// Occurs when the chart is updated with RSSI information.
    /// </summary>
    public event UpdatedEventHandler Updated
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { _updated += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { _updated -= value; }
    }

    protected virtual void OnUpdated(UpdatedEventArgs args)
    {
      UpdatedEventHandler updated = _updated;
      if (updated != null) // shortcut -- save method calls if we can
      {
        updated(this, args);
      }
    }
    #endregion
    #region Methods
    /// <summary>
    /// Updates the history instance with RSSI information and update the rendering.
    /// </summary>
    /// <param name="bss">
    /// The latest snapshot of Bss information.
    /// </param>
    public void Update(Bss bss, bool isPlayback)
    {
      // Process the Bss object.
      RssiData rd;
      if (bss == null) // we have no RSSI data
      {
        rd = new RssiData(-200);
      }
      else
      {
        _bssInfo = new BssInfo(bss); // updates or assignment of BssInfo object
        rd = new RssiData(bss.Rssi);
      }
      rd.Type = isPlayback ? RssiData.RssiDataType.Playback : RssiData.RssiDataType.Realtime;
      this.Add(rd);

      // Notify listeners of the update.
      OnUpdated(new UpdatedEventArgs(bss));
    }

    private void Add(RssiData value)
    {
      _lastRssiData = _currentRssiData;
      _currentRssiData = value;
      _items[this.LastIndex] = value;
      // When full, the oldest sample has just been overwritten, so the start moves forward instead
      // of the count growing.
      if (this.Count == _items.Length)
      {
        this.StartIndex++;
      }
      else
      {
        _count++;
      }

      // Placeholder samples with no signal do not count as an update.
      if (value.Value != -200)
      {
        _lastUpdate = DateTime.Now;
      }
    }
    /// <summary>
    /// Gets the strength points in the history.
    /// </summary>
    /// <returns>
    /// Proper list of RSSI as RssiData[].
    /// </returns>
    public RssiData[] GetDatum()
    {
      RssiData[] data = new RssiData[Count];
      // Copies in two pieces when the live range wraps past the array end; e.g. start 950, count
      // 100 gives 50 items from the top then 50 from slot 0.
      int size = Math.Min(this.Count, _items.Length - _startIndex);
      Array.Copy(_items, _startIndex, data, 0, size);
      if (size < this.Count)
      {
        Array.Copy(_items, 0, data, size, this.Count - size);
      }
      return data;
    }
    public string FileName
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture, @"\My Documents\WiFi Graph\Data\{0}.xml", BssInfo.Bssid);
      }
    }

    private void Load()
    {
      XmlTextReader reader = null;
      try
      {
        reader = new XmlTextReader(FileName);
        // No resolver, so the reader never fetches external entities or DTDs named in the file.
        reader.XmlResolver = null;
        if (reader.IsEmptyElement)
        {
          reader.ReadStartElement("WiFiGraph"); // eat empty element and done
        }
        else
        {
          reader.ReadStartElement("WiFiGraph");
          while (true) // started with a WiFiGraph element, keep reading until we're done
          {
            if (reader.NodeType == XmlNodeType.Element)
            {
              if (reader.Name == "Signals")
              {
                string type = reader.GetAttribute("type").ToLower();
                if (type == "binhex")
                {
                  // allocate a buffer big enough for the max number of items, since we know we have a 4-byte (dword) count
                  // followed by 64-bit ticks and 16-bit values.
                  byte[] buffer = new byte[4 + (MaxItems * 10)];
                  reader.ReadBinHex(buffer, 0, buffer.Length);
                  // The stored count is clamped so a larger or damaged value cannot index past the
                  // buffer; a negative count leaves the loop empty.
                  int count = Math.Min(MaxItems, BitConverter.ToInt32(buffer, 0)); // because we need to bring this down to a min/max...
                  for (int i = 0; i < count; ++i)
                  {
                    DateTime dt = new DateTime(BitConverter.ToInt64(buffer, 4 + (i * 10)));
                    short value = BitConverter.ToInt16(buffer, 12 + (i * 10));

                    _items[i] = new RssiData(value, dt);
                    _items[i].Type = RssiData.RssiDataType.Persisted;
                  }
                  _count = count;
                  _lastUpdate = System.DateTime.Now;
                  // Loaded samples fill slots 0..count-1, so the ring restarts at 0 and discards
                  // the constructor's start offset.
                  _startIndex = 0;
                  // The current sample needs one loaded sample and the last sample two.
                  _currentRssiData = (count > 0) ? _items[_count - 1] : null;
                  _lastRssiData = (count > 1) ? _items[_count - 2] : null;
                }
                else
                {
                  reader.Skip();
                }
              }
              else
              {
                reader.Skip();
              }
            }
            else
            {
              // End of the root element or of the input stops the loop; any other node type is
              // skipped.
              if ((reader.NodeType == XmlNodeType.EndElement) || (reader.NodeType == XmlNodeType.None)) break;
              reader.Skip();
            }
          }
          reader.ReadEndElement();
        }
      }
      catch
      {
        MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Error while reading \"{0}\"", FileName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
        // Runs after the success path too, so a freshly loaded history always reports no update
        // until a real sample arrives.
        _lastUpdate = System.DateTime.MinValue;
      }

    }
    public void Save()
    {
      // Ensure directory structure is created
      Helper.CreateDirectoryRecursive(new FileInfo(this.FileName).Directory);

      // If the history is empty, then simply delete the file
      if (this.IsEmpty)
      {
        // An all-placeholder history leaves no file, so a later Load starts empty rather than
        // restoring -200 samples.
        File.Delete(this.FileName);
        return;
      }
      XmlTextWriter writer = null;
      try
      {
        writer = new XmlTextWriter(FileName, Encoding.UTF8);
        writer.WriteStartElement("WiFiGraph");
        writer.WriteStartElement("Information");
        writer.WriteElementString("BSSID", BssInfo.Bssid);
        writer.WriteElementString("SSID", BssInfo.Ssid);
        writer.WriteElementString("IsAdHoc", BssInfo.IsAdHoc.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("IsPrivacy", BssInfo.IsPrivacy.ToString(CultureInfo.InvariantCulture));
        // DsConfig is in kHz; dividing by 1,000,000 gives GHz, e.g. 2437000 becomes "2.437".
        writer.WriteElementString("Band", ((float)BssInfo.Configuration.DsConfig / 1000000).ToString("F3", CultureInfo.InvariantCulture));
        writer.WriteEndElement();
        writer.WriteStartElement("Signals");
        writer.WriteAttributeString("type", "binhex");
        using (MemoryStream ms = new MemoryStream(4 + (Count * 10))) // Dword (4 bytes) + Count(Dword) * (long(8 bytes) + short(2bytes))
        {
          using (BinaryWriter bw = new BinaryWriter(ms))
          {
            bw.Write(this.Count);
            for (int i = 0; i < this.Count; ++i)
            {
              RssiData rssiData = this[i];
              bw.Write(rssiData.CaptureTime.Ticks);
              // Values are narrowed to 16 bits to fit the fixed 10-byte record Load expects.
              bw.Write((short)rssiData.Value);
              // Marks the in-memory sample as persisted once it has been serialised.
              rssiData.Type = RssiData.RssiDataType.Persisted;
            }
            // write out the rest
            byte[] bytes = ms.ToArray();
            writer.WriteBinHex(bytes, 0, bytes.Length);
          }
        }
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
      catch (Exception ex)
      {
        MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Failed to write log file \"{0}\"\n{1}", BssInfo.Ssid, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
      finally
      {
        if (writer != null)
        {
          // Runs even after an error, so a partly written file can be left on disk.
          writer.Flush();
          writer.Close();
        }
      }
    }
    #endregion
  }
  public class UpdatedEventArgs : EventArgs
  {
    private Bss _bss;

    public UpdatedEventArgs(Bss bss)
    {
      _bss = bss;
    }

    public Bss Bss
    {
      get { return _bss; }
    } 
  }
}
