using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;

using Quanonor.PocketPC.Drawing.GraphicsUI;

using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;
using System.Drawing.Imaging;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
  /// <summary>
  /// Represents a drawable object that displays detailed Bss information.
  /// </summary>
  public class InformationPanelDrawable : Drawable2
  {
    #region Fields
    // The font size that is used in this panel.
    private static readonly float FontSize = 6;
    // Whether to use the short BSSID instead of the normal one.
    private bool _useShortBssid;
    // Holds all the drawables in the graph.
    private DrawableCollection2 _rootDrawable;
    // Backing store for the AdHocDrawalbe of the graph.
    private TextDrawable _adHocDrawable;
    // Backing store for the BssidDrawable of the graph.
    private TextDrawable _bssidDrawable;
    // Backing store for the ChannelDrawable of the graph.
    private TextDrawable _channelDrawable;
    // Backing store for the FrequencyDrawable of the graph
    private TextDrawable _frequencyDrawable;
    // Backing store for the LockDrawable of the graph.
    private BitmapDrawable _lockDrawable;
    // Backing store for the MaxDataRateDrawable.
    private TextDrawable _maxDataRateDrawable;
    // Backing store for the RssiDrawable of the graph.
    private TextDrawable _rssiDrawable;
    // Backing store for the ShortBssidDrawable of the graph.
    private TextDrawable _shortBssidDrawable;
    // Backing store for the SsidDrawable.
    private TextDrawable _ssidDrawable;
    // Backing store for the VendorNameDrawable of the graph.
    private TextDrawable _vendorNameDrawable;
    #endregion
    #region Constructors
    /// <summary>
    /// Constructor for InformationPanelDrawable.
    /// </summary>
    public InformationPanelDrawable()
    {
      // Draws the panel for one BSS; child text and icon drawables are created on first use and
      // all live under _rootDrawable.
      _useShortBssid = false;

      _rootDrawable = new DrawableCollection2();
      // Hidden until Update receives a non-null BSS, so an empty panel draws nothing.
      _rootDrawable.IsVisible = false;
      _rootDrawable.Invalidated += new InvalidatedEventHandler(ProcessRootDrawableInvalidated);

      // Initialize all backing stores
      _adHocDrawable = null;
      _bssidDrawable = null;
      _channelDrawable = null;
      _frequencyDrawable = null;
      _lockDrawable = null;
      _maxDataRateDrawable = null;
      _rssiDrawable = null;
      _shortBssidDrawable = null;
      _ssidDrawable = null;
      _vendorNameDrawable = null;

      // The panel is relaid out whenever settings change, since visibility and font choices come
      // from Settings.
      Settings.Default.Modified += new EventHandler(ProcessSettingsModified);
    }
    /// <summary>
    /// Disposes all managed resources associated with InformationPanelDrawable.
    /// </summary>
    /// <param name="disposing">
    /// true if managed resources are to be disposed as well as unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      // Each child is detached from and disposed with the root before the root itself is disposed.
      Helper.DisposeDrawable(ref _adHocDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _bssidDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _channelDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _frequencyDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _lockDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _maxDataRateDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _rssiDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _shortBssidDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _ssidDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _vendorNameDrawable, _rootDrawable);
      Helper.DisposeDrawable(ref _rootDrawable);

      // Removing a freshly created delegate works because delegate equality compares target and
      // method, so the subscription from the constructor is dropped.
      Settings.Default.Modified -= new EventHandler(ProcessSettingsModified);
      base.Dispose(disposing);
    }
    #endregion
    #region Methods
    /// <summary>
    /// Updates the drawable based on the specified BSS.
    /// </summary>
    /// <param name="bss">
    /// The current BSS instance being targeted.
    /// </param>
    public void Update(Bss bss)
    {
      if (this.IsDisposed) return;
      if (bss == null) return; // Can't do anything with it.

      _rootDrawable.IsVisible = true;

      BssidDrawable.Text = bss.Bssid;
      // The short form is the BSSID with its dashes removed; LayoutDrawables chooses which form is
      // shown.
      ShortBssidDrawable.Text = BssidDrawable.Text.Replace("-", string.Empty);

      // The vendor lookup runs only once per panel, keyed on the first six hex digits (the OUI) of
      // the hardware address.
      if (VendorNameDrawable.Text.Trim().Length == 0)
      {
        VendorNameDrawable.Text = Vendor.Default.FindByMacAddressPrefix(bss.Bssid.Replace("-", string.Empty).Substring(0, 6));
      }

      // Converts kHz to a 2.4 GHz channel number; e.g. 2437000 kHz gives (2437 - 2407) / 5 = 6,
      // and 2484 MHz is channel 14. Other bands fall outside 1..14 and show "Ch N/A".
      int chan = (bss.Configuration.DsConfig / 1000 == 2484) ? 14 : (((bss.Configuration.DsConfig / 1000) - 2407) / 5);
      if (chan >= 1 && chan <= 14)
        ChannelDrawable.Text = string.Format(CultureInfo.InvariantCulture, "Ch {0}", chan);
      else
        ChannelDrawable.Text = "Ch N/A";

      // The ds_config member of the NDIS_802_11_CONFIGURATION structure specifies a frequency value in kHz.
      FrequencyDrawable.Text = string.Format(CultureInfo.InvariantCulture, "{0:F3} GHz", bss.Configuration.DsConfig / 1000000.0f);

      AdHocDrawable.IsVisible = (bss.InfrastructureMode == InfrastructureMode.Ibss);
      LockDrawable.IsVisible = bss.Privacy;

      // The Rssi member of the NDIS_WLAN_BSSID structure contains the relative measurement in dBm, a value of zero indicates the best
      // signal strength and a value of 0x7fffffff indicates not available.
      RssiDrawable.Text = string.Format("{0} dBm", bss.Rssi);
      // Only the 802.11b rates are tested, from highest to lowest, so the first match is the
      // reported top rate.
      if ((DataRate.DataRate11Mbps & bss.SupportedRates) != 0)
        MaxDataRateDrawable.Text = "11Mbps";
      else if ((DataRate.DataRate5dot5Mbps & bss.SupportedRates) != 0)
        MaxDataRateDrawable.Text = "5.5Mbps";
      else if ((DataRate.DataRate2Mbps & bss.SupportedRates) != 0)
        MaxDataRateDrawable.Text = "2Mbps";
      else if ((DataRate.DataRate1Mbps & bss.SupportedRates) != 0)
        MaxDataRateDrawable.Text = "1Mbps";
      else
        MaxDataRateDrawable.Text = "0Mbps";

      SsidDrawable.Text = bss.Ssid;
      // Text sizes have just changed and AutoResize alters widths, so positions are recomputed.
      this.LayoutDrawables();
    }
    #endregion
    #region Properties
    protected bool UseShortBssid
    {
      get { return _useShortBssid; }
      set { _useShortBssid = value; }
    }
    /// <summary>
    /// Gets a reference to the drawable showing (ad-hoc) wireless network.
    /// </summary>
    protected TextDrawable AdHocDrawable
    {
      get
      {
        if (_adHocDrawable == null)
        {
          this.CheckDispose();
          _adHocDrawable = new TextDrawable();
          _adHocDrawable.AutoResize = true;
          _adHocDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Bold);
          _adHocDrawable.Text = "(Ad-hoc)";
          _rootDrawable.Add(_adHocDrawable);
        }

        return _adHocDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless network's Basic Service Set ID (BSSID).
    /// </summary>
    protected TextDrawable BssidDrawable
    {
      get
      {
        if (_bssidDrawable == null)
        {
          this.CheckDispose();
          _bssidDrawable = new TextDrawable();
          _bssidDrawable.AutoResize = true;
          _bssidDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          _rootDrawable.Add(_bssidDrawable);
        }

        return _bssidDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless network's frequency channel.
    /// </summary>
    protected TextDrawable ChannelDrawable
    {
      get
      {
        if (_channelDrawable == null)
        {
          this.CheckDispose();
          _channelDrawable = new TextDrawable();
          _channelDrawable.AutoResize = true;
          _channelDrawable.Color = Color.White;
          _channelDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          _rootDrawable.Add(_channelDrawable);
        }

        return _channelDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless network's frequency.
    /// </summary>
    protected TextDrawable FrequencyDrawable
    {
      get
      {
        if (this._frequencyDrawable == null)
        {
          this.CheckDispose();
          this._frequencyDrawable = new TextDrawable();
          this._frequencyDrawable.AutoResize = true;
          this._frequencyDrawable.Color = Color.White;
          this._frequencyDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          this._rootDrawable.Add(this._frequencyDrawable);
        }
        return this._frequencyDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing the locked status icon.
    /// </summary>
    protected BitmapDrawable LockDrawable
    {
      get
      {
        if (_lockDrawable == null)
        {
          this.CheckDispose();
          _lockDrawable = new LockDrawable();
          _rootDrawable.Add(_lockDrawable);
        }

        return _lockDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless network's max data rate.
    /// </summary>
    protected TextDrawable MaxDataRateDrawable
    {
      get
      {
        if (_maxDataRateDrawable == null)
        {
          this.CheckDispose();
          _maxDataRateDrawable = new TextDrawable();
          _maxDataRateDrawable.AutoResize = true;
          _maxDataRateDrawable.Color = Color.White;
          _maxDataRateDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          _rootDrawable.Add(_maxDataRateDrawable);
        }

        return _maxDataRateDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless network's Basic Service Set ID (BSSID), without the (-), in short format.
    /// </summary>
    protected TextDrawable ShortBssidDrawable
    {
      get
      {
        if (_shortBssidDrawable == null)
        {
          this.CheckDispose();
          _shortBssidDrawable = new TextDrawable();
          _shortBssidDrawable.AutoResize = true;
          _shortBssidDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          _shortBssidDrawable.BackColor = Color.Cyan;
          _rootDrawable.Add(_shortBssidDrawable);
        }

        return _shortBssidDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing received signal strength indicator (RSSI).
    /// </summary>
    protected TextDrawable RssiDrawable
    {
      get
      {
        if (_rssiDrawable == null)
        {
          this.CheckDispose();
          _rssiDrawable = new TextDrawable();
          _rssiDrawable.AutoResize = true;
          _rssiDrawable.BackColor = Color.Black;
          _rssiDrawable.Color = Color.White;
          _rssiDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          _rootDrawable.Add(_rssiDrawable);
        }

        return _rssiDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless network's Service Set ID (SSID).
    /// </summary>
    protected TextDrawable SsidDrawable
    {
      get
      {
        if (_ssidDrawable == null)
        {
          this.CheckDispose();
          _ssidDrawable = new TextDrawable();
          _ssidDrawable.AutoResize = true;
          _ssidDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Bold);
          _rootDrawable.Add(_ssidDrawable);
        }

        return _ssidDrawable;
      }
    }
    /// <summary>
    /// Gets a reference to the drawable showing wireless device's vendor name.
    /// </summary>
    protected TextDrawable VendorNameDrawable
    {
      get
      {
        if (_vendorNameDrawable == null)
        {
          this.CheckDispose();
          _vendorNameDrawable = new TextDrawable();
          _vendorNameDrawable.AutoResize = true;
          _vendorNameDrawable.Color = Color.White;
          _vendorNameDrawable.Font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Regular);
          // Inserted at the front of the child list rather than appended, so it is drawn before
          // the others and they paint over it.
          _rootDrawable.Insert(0, _vendorNameDrawable); // should help us render it first.
        }

        return _vendorNameDrawable;
      }
    }
    #endregion
    #region Overrides
    protected override void OnBoundsChanged(BoundsChangedEventArgs e)
    {
      base.OnBoundsChanged(e);
      this.LayoutDrawables();
    }
    #endregion
    #region Helpers
    /// <summary>
    /// Layout drawable objects in this collection.
    /// </summary>
    private void LayoutDrawables()
    {
      if (this.IsDisposed) return;

      // Layout the drawabbles
      int y = Size.Height - BssidDrawable.Height + 2;
      // The dashed form is hidden whenever it is wider than the panel, showing the short form in
      // its place.
      this.UseShortBssid = BssidDrawable.Width > this.Width;

      this.ShortBssidDrawable.Location = new Point(0, y);
      this.ShortBssidDrawable.IsVisible = this.UseShortBssid;

      this.BssidDrawable.Location = new Point(0, y);
      this.BssidDrawable.IsVisible = !this.UseShortBssid;

      y -= SsidDrawable.Height;
      this.SsidDrawable.Location = new Point(0, y);
      // Ad-hoc marker sits 4 pixels to the right of the SSID on the same line.
      this.AdHocDrawable.Location = new Point(SsidDrawable.Width + 4, y);
      // Places the lock icon one SSID line above the SSID text, with small margins, on the left
      // edge.
      this.LockDrawable.Location = new Point(1, Size.Height - BssidDrawable.Height - 2 - SsidDrawable.Height - 2 - LockDrawable.Height + 4);

      this.RssiDrawable.Location = new Point(Width - RssiDrawable.Width - 1, 2);
      this.ChannelDrawable.Location = new Point(Width - ChannelDrawable.Width - 1, RssiDrawable.Height + 2);
      // Channel and frequency share a position; only one is visible, chosen by the setting.
      this.ChannelDrawable.IsVisible = !Settings.Default.ShowChannelAsFrequency;
      this.FrequencyDrawable.Location = new Point(Width - FrequencyDrawable.Width - 1, RssiDrawable.Height + 2);
      this.FrequencyDrawable.IsVisible = Settings.Default.ShowChannelAsFrequency;
      this.VendorNameDrawable.Location = new Point(2, 2);
      this.MaxDataRateDrawable.Location = new Point(2, VendorNameDrawable.Height + 2);

      // Settings updates
      this.AdHocDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.BssidDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.ChannelDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.FrequencyDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.MaxDataRateDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.RssiDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.ShortBssidDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.SsidDrawable.UseSystemFont = Settings.Default.UseSystemFont;
      this.VendorNameDrawable.UseSystemFont = Settings.Default.UseSystemFont;
    }
    protected override void InternalDraw(Graphics g, Point offset)
    {
      // Layout is recomputed on every draw, so size changes of children are always reflected
      // before painting.
      this.LayoutDrawables();
      _rootDrawable.Draw(g, offset);
    }
    private void ProcessRootDrawableInvalidated(object sender, Drawing.GraphicsUI.InvalidatedEventArgs e)
    {
      if (this.IsDisposed) return;

      Rectangle rect = e.Rectangle;

      // Child invalidation rectangles are in root coordinates and are shifted into this drawable's
      // coordinates before passing up.
      rect.Offset(_rootDrawable.Left, _rootDrawable.Top);
      base.Invalidate(rect);
    }
    private void ProcessSettingsModified(object sender, EventArgs e)
    {
      LayoutDrawables();
    }
    #endregion
  }
}
