/*
 * Tests the Calsabex plug-ins: the Wi-Fi feeder's scan entries, the GPS, iPAQ and Wi-Fi feeders,
 * the wireless visualizer with its cells, information panel and settings, and the GPS settings and
 * satellite forms. Data entries are checked by writing them as XML and reading them back through
 * DataEntryFactory. Scans come from WifiDevice after Scratch.Adapter has set the access points,
 * each given as a line of BSSID, RSSI, channel, a flag, mode, rates and SSID. Drawing is checked
 * by reading pixels from bitmaps. NewBssid, HistoryFile and Scan are shared with the logging
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.Wireless.Ndis80211;
using Quanonor.PocketPC.Wireless.WifiGraph.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;
using Xunit;
using Bss = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan.Bss;
using DataRate = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan.DataRate;
using InfrastructureMode = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan.InfrastructureMode;
using NetworkType = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan.NetworkType;
using BssListDataEntry = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data.BssListDataEntry;
using LocationDataEntry = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.LocationDataEntry;
using SatelliteInfoDataEntry = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.SatelliteInfoDataEntry;
using TimeDataEntry = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.TimeDataEntry;
using GpsFeeder = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.Feeder;
using GpsSettings = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.Settings;
using GpsSettingsForm = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.SettingsForm;
using IpaqFeeder = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq.Feeder;
using IpaqWindow = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq.Window;
using VisualSettings = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual.Settings;
using WifiFeeder = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data.Feeder;
using TextDrawable = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.TextDrawable;
using WirelessVisualizer = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual.Visualizer;

namespace WifiGraph.Tests
{
    /// <summary>Exposes what the information panel shows.</summary>
    public class PanelProbe : InformationPanelDrawable
    {
        /// <summary>
        /// The panel's six texts in a fixed order: vendor, channel, RSSI, maximum data rate, SSID
        /// and BSSID. A new array is built on each read.
        /// </summary>
        public string[] Texts
        {
            get { return new[] { VendorNameDrawable.Text, ChannelDrawable.Text, RssiDrawable.Text, MaxDataRateDrawable.Text, SsidDrawable.Text, BssidDrawable.Text }; }
        }

        /// <summary>
        /// These two report whether the lock icon and the ad hoc icon are visible.
        /// </summary>
        public bool Locked { get { return LockDrawable.IsVisible; } }
        public bool AdHoc { get { return AdHocDrawable.IsVisible; } }
    }

    /// <summary>Hands on the entries that the GPS feeder makes from its device's state once started.</summary>
    public class GpsFeederProbe : GpsFeeder
    {
        /// <summary>
        /// Raises the same three entries from one GpsState, so a test can feed a form without a
        /// serial port.
        /// </summary>
        public void Update(GpsState state)
        {
            OnDataReceived(new DataReceivedEventArgs(new LocationDataEntry(state)));
            OnDataReceived(new DataReceivedEventArgs(new SatelliteInfoDataEntry(state)));
            OnDataReceived(new DataReceivedEventArgs(new TimeDataEntry(state)));
        }
    }

    public class PluginTests
    {
        /// <summary>
        /// A single shared generator, so NewBssid calls made close together don't repeat a
        /// time-based seed.
        /// </summary>
        static readonly Random Random = new Random();

        /// <summary>A BSSID no earlier run has a saved history for.</summary>
        internal static string NewBssid(string prefix)
        {
            // Three random bytes, in BitConverter's dashed hex, follow the prefix; for example
            // "00-0C-41" becomes "00-0C-41-1A-2B-3C".
            return prefix + "-" + BitConverter.ToString(Enumerable.Range(0, 3).Select(i => (byte) Random.Next(256)).ToArray());
        }

        internal static string HistoryFile(string bssid)
        {
            // Where a BSSID's saved history lies; tests that chart an access point delete this
            // file afterwards.
            return @"\My Documents\WiFi Graph\Data\" + bssid + ".xml";
        }

        /// <summary>What the adapter reports now, as the Wi-Fi feeder turns it into a data entry.</summary>
        internal static BssListDataEntry Scan()
        {
            // Uses the first bound adapter. The entry is built before the using block disposes the
            // device.
            using (WifiDevice device = new WifiDevice(WifiDevice.QueryBindings()[0]))
            {
                device.Open();
                device.ScanBssidList();
                return new BssListDataEntry(device.BssidList);
            }
        }

        static string Write(IDataEntry entry)
        {
            StringWriter text = new StringWriter();
            // Wraps the entry's own XML in an Entry element, as in a log. Close flushes the writer
            // before the text is read.
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Entry");
            entry.WriteXml(writer);
            writer.WriteEndElement();
            writer.Close();
            return text.ToString();
        }

        static IDataEntry ReadBack(IDataEntry entry)
        {
            string written = Write(entry);
            XmlTextReader reader = new XmlTextReader(new StringReader(written));
            // MoveToContent puts the reader on the Entry element, where the factory starts
            // reading.
            reader.MoveToContent();
            IDataEntry read = DataEntryFactory.Instance.CreateDataEntry(reader);
            Assert.Equal(entry.GetType(), read.GetType());
            // Writing the read entry again must give identical text, so every written field
            // survives the round trip.
            Assert.Equal(written, Write(read));
            return read;
        }

        [Fact]
        public void EveryDataEntryReadsBackEqual()
        {
            using (Scratch scratch = new Scratch())
            {
                scratch.Adapter(WirelessTests.Home, WirelessTests.Cafe, WirelessTests.Party);
                IDataEntry scan = Scan();
                // The SSIDs and raw data below are checked on what was read back, not on the scan
                // itself.
                Bss[] read = ((BssListDataEntry) ReadBack(scan)).GetBsss();
                // A log is written and read the same under a culture with a decimal comma.
                string written = Write(scan);
                // de-DE uses a decimal comma. Identical text under it shows numbers are written
                // independent of the culture, and ReadBack shows they are read the same way.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Assert.Equal(written, Write(scan));
                    ReadBack(scan);
                }
                finally
                {
                    // Restored in finally, so a failed assert doesn't leave the test thread in
                    // de-DE.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.Equal(new[] { "Home Net", "cafe", "party" }, read.Select(b => b.Ssid));
                // The party access point's raw data keeps its full length through the round trip.
                Assert.Equal(116, read[2].RawData.Length);
            }

            GpsState state = new GpsState();
            state.ProcessSentence("$GPRMC,123519,A,4807.038,N,01131.000,W,022.4,084.4,230394,003.1,W*6A");
            state.ProcessSentence("$GPGGA,123519,4807.038,N,01131.000,W,1,08,0.9,545.4,M,46.9,M,,*47");
            state.ProcessSentence("$GPGSV,1,1,02,01,40,083,46,02,17,308,*75");
            // The GPS entries must also compare equal after reading back, not only serialize to
            // the same text.
            foreach (IDataEntry entry in new IDataEntry[] { new LocationDataEntry(state), new SatelliteInfoDataEntry(state), new TimeDataEntry(state) })
                Assert.Equal(entry, ReadBack(entry));
            Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19), ((TimeDataEntry) ReadBack(new TimeDataEntry(state))).CurrentUtcTime);

            Assert.Equal("COM6:", ((ConnectedDataEntry) ReadBack(new ConnectedDataEntry("COM6:"))).ComPort);
            ReadBack(new DisconnectedDataEntry(EventArgs.Empty));
            // ErrorDataEntry's details text survives the round trip.
            Assert.Equal("The request is not supported.", ((ErrorDataEntry) ReadBack(new ErrorDataEntry("TIACXWLN1", "TI ACX111", "The request is not supported."))).Details);
        }

        [Fact]
        public void BssListEntryKeepsWhatTheAdapterReports()
        {
            using (Scratch scratch = new Scratch())
            {
                // The three access points come from the lines in WirelessTests; each assert reads
                // one field as the adapter reported it.
                scratch.Adapter(WirelessTests.Home, WirelessTests.Cafe, WirelessTests.Party);
                Bss[] list = Scan().GetBsss();

                Assert.Equal(InfrastructureMode.Infrastructure, list[0].InfrastructureMode);
                Assert.Equal(NetworkType.Ofdm24Ghz, list[0].NetworkType);
                Assert.Equal((DataRate) 0xfff, list[0].SupportedRates);
                Assert.True(list[0].Privacy);
                Assert.Equal(2437000, list[0].Configuration.DsConfig);
                Assert.Equal(TimeSpan.FromTicks(1024000), list[0].Configuration.BeaconPeriod);

                Assert.Equal(NetworkType.DirectSequencing, list[1].NetworkType);
                Assert.Equal(DataRate.DataRate1Mbps | DataRate.DataRate2Mbps | DataRate.DataRate5dot5Mbps | DataRate.DataRate11Mbps, list[1].SupportedRates);
                Assert.False(list[1].Privacy);

                Assert.Equal(InfrastructureMode.Ibss, list[2].InfrastructureMode);
                Assert.Equal(NetworkType.Ofdm5Ghz, list[2].NetworkType);
            }
        }

        [Fact]
        public void VisualizerChartsEachAccessPointAndDropsTheOneThatStops()
        {
            // Fresh BSSIDs mean no saved history affects the charts. c is ad hoc and is left out
            // of the second scan.
            string a = NewBssid("00-0C-41"), b = NewBssid("00-40-96"), c = NewBssid("00-09-5B");
            string lineA = "ap " + a + " -55 6 0 infrastructure 1,2,5.5,11 alpha";
            string lineB = "ap " + b + " -60 11 0 infrastructure 1,2,5.5,11 beta";
            // BeginModify and EndModify group the changes. The settings give one column of two
            // fixed-size cells, show absolute values, and drop an access point after 1 s without a
            // reading.
            VisualSettings.Default.BeginModify();
            VisualSettings.Default.AutoResizeCells = false;
            VisualSettings.Default.NumberOfColumns = 1;
            VisualSettings.Default.NumberOfRows = 2;
            VisualSettings.Default.DisplayAbsoluteMeasurements = true;
            VisualSettings.Default.RemoveInactiveAP = true;
            VisualSettings.Default.RemoveInactiveAPPeriod = TimeSpan.FromSeconds(1);
            VisualSettings.Default.UseSystemFont = true;
            VisualSettings.Default.EndModify();

            try
            {
                using (Scratch scratch = new Scratch())
                using (WirelessVisualizer visualizer = new WirelessVisualizer())
                {
                    WifiFeeder feeder = new WifiFeeder();
                    List<IDrawable> added = new List<IDrawable>(), removed = new List<IDrawable>();
                    visualizer.DrawableAdded += (s, e) => added.Add(e.Drawable);
                    visualizer.DrawableRemoved += (s, e) => removed.Add(e.Drawable);
                    // Tells the visualizer the feeder has started, so that feeder's entries are
                    // charted.
                    visualizer.ProcessFeederStarted(feeder);

                    scratch.Adapter(lineA, lineB, "ap " + c + " -70 1 0 adhoc 1,2 gamma");
                    visualizer.ProcessDataReceived(feeder, Scan());
                    // One cell is added per access point, in scan order.
                    Assert.Equal(new[] { a, b, c }, added.Cast<BssDrawable>().Select(d => d.BssInfo.Bssid));

                    // The cell shows the live RSSI bar in green and the panel text in white on black.
                    IDrawable cell = added[0];
                    // 224 by 122 pixels, the same size the panel test gives its probes.
                    Assert.Equal(new Size(224, 122), cell.Size);
                    using (Bitmap bitmap = new Bitmap(cell.Width, cell.Height))
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        cell.Draw(g, Point.Empty);
                        // Collects every pixel row by row: index i maps to x = i % width and y = i
                        // / width.
                        Color[] pixels = Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width)).ToArray();
                        Assert.Contains(pixels, p => p.ToArgb() == Color.Lime.ToArgb());
                        Assert.Contains(pixels, p => p.ToArgb() == Color.White.ToArgb());
                    }

                    // 1200 ms passes the 1 s inactive period, so c, missing from the next scan, is
                    // removed while a and b stay.
                    Thread.Sleep(1200);
                    scratch.Adapter(lineA.Replace("-55", "-45"), lineB);
                    visualizer.ProcessDataReceived(feeder, Scan());
                    Assert.Equal(new[] { added[2] }, removed);
                    // The rise of 10 stands as a bar of 10 pixels over the centre line.
                    Bitmap relative = (Bitmap) typeof(BssDrawable).GetField("_relativeChartBitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell);
                    // The relative chart is a private bitmap read by reflection. Rows 55 to 69 lie
                    // just above row 70, and some column must have exactly 10 of them in row 70's
                    // colour, matching a's rise from -55 to -45.
                    Assert.Contains(Enumerable.Range(0, relative.Width), x => Enumerable.Range(55, 15).Count(y => relative.GetPixel(x, y) == relative.GetPixel(x, 70)) == 10);
                    // Removing c saved its history file.
                    Assert.True(File.Exists(HistoryFile(c)));

                    // Stopping the feeder removes a and b as well, giving three removals in all.
                    visualizer.ProcessFeederStopped(feeder);
                    Assert.Equal(3, removed.Count);
                    Assert.Empty(visualizer.GetDrawables());
                    foreach (string bssid in new[] { a, b, c })
                        File.Delete(HistoryFile(bssid));
                }
            }
            finally
            {
                // The period goes back to 10 seconds for later tests.
                VisualSettings.Default.RemoveInactiveAPPeriod = TimeSpan.FromSeconds(10);
            }
        }

        [Fact]
        public void InformationPanelShowsTheAccessPoint()
        {
            using (Scratch scratch = new Scratch())
            {
                string stranger = "ap 02-00-00-00-00-01 -80 40 0 adhoc 6,12,24 party";
                scratch.Adapter(WirelessTests.Home, stranger);
                Bss[] list = Scan().GetBsss();

                PanelProbe home = new PanelProbe();
                home.Size = new Size(224, 122);
                // A single Update fills every text and icon from one Bss.
                home.Update(list[0]);
                Assert.Equal(new[] { "CISCO-LINKSYS LLC", "Ch 6", "-55 dBm", "11Mbps", "Home Net", "00-0C-41-12-34-56" }, home.Texts);
                Assert.True(home.Locked);
                Assert.False(home.AdHoc);

                // No vendor for a local address, no 2.4 GHz channel at 5.2 GHz, no 802.11b rate.
                PanelProbe party = new PanelProbe();
                party.Size = new Size(224, 122);
                party.Update(list[1]);
                Assert.Equal(new[] { "UNKNOWN VENDOR", "Ch N/A", "-80 dBm", "0Mbps", "party", "02-00-00-00-00-01" }, party.Texts);
                Assert.False(party.Locked);
                Assert.True(party.AdHoc);
            }
        }

        [Fact]
        public void EmptyTextCanBeSetAgainAfterItsBitmapIsDisposed()
        {
            TextDrawable text = new TextDrawable();
            text.AutoResize = true;
            // An empty AutoResize text is 1 pixel wide rather than 0.
            Assert.Equal(1, text.Width);
            text.Text = "x";
            // Set back to empty after holding text, the width returns to 1.
            text.Text = string.Empty;
            Assert.Equal(1, text.Width);
            text.Dispose();
            // A new instance made after another was disposed still measures its empty text, here 1
            // pixel high.
            Assert.Equal(1, new TextDrawable { AutoResize = true }.Height);
        }

        [Fact]
        public void VisualizerSettingsFormSavesWhatItChanges()
        {
            bool useSystemFont = VisualSettings.Default.UseSystemFont;
            using (Dialogs dialogs = new Dialogs(form =>
            {
                // Flips the checkbox away from the saved value and sets 3 rows; closing the form
                // is what saves them.
                Dialogs.Field<CheckBox>(form, "useSystemFontCheckBox").CheckState = useSystemFont ? CheckState.Unchecked : CheckState.Checked;
                Dialogs.Field<NumericUpDown>(form, "numberOfRowsNumericUpDown").Value = 3;
                form.Close();
            }))
            using (WirelessVisualizer visualizer = new WirelessVisualizer())
            {
                // Shows the settings form. The Dialogs callback edits and closes it before the
                // call returns.
                visualizer.ShowSettingsForm();
            }
            Assert.Equal(!useSystemFont, VisualSettings.Default.UseSystemFont);
            Assert.Equal(3, VisualSettings.Default.NumberOfRows);

            // LoadFrom is private and static. Reading the file anew shows the values were written
            // to disk, not just kept in Default.
            MethodInfo loadFrom = typeof(VisualSettings).GetMethod("LoadFrom", BindingFlags.NonPublic | BindingFlags.Static);
            VisualSettings loaded = (VisualSettings) loadFrom.Invoke(null, new object[] { VisualSettings.Default.FileName });
            Assert.Equal(!useSystemFont, loaded.UseSystemFont);
            Assert.Equal(3, loaded.NumberOfRows);
        }

        [Fact]
        public void IpaqFeederSwitchesTheRadioOnAndOff()
        {
            // The feeder switches the radio only where the device's ipaqutil.dll is.
            Directory.CreateDirectory(@"\Windows");
            File.WriteAllText(@"\Windows\ipaqutil.dll", "stand-in");
            try
            {
                IpaqFeeder feeder = new IpaqFeeder();
                int started = 0, stopped = 0;
                feeder.Started += delegate { started++; };
                feeder.Stopped += delegate { stopped++; };

                // Start switches the radio on, so the status reads 1, and raises Started once.
                feeder.Start();
                Assert.Equal(1u, IpaqWindow.iPAQGetWLANRadioStatus());
                Assert.Equal(1, started);
                // Dispose switches the radio off and raises Stopped once.
                feeder.Dispose();
                Assert.Equal(0u, IpaqWindow.iPAQGetWLANRadioStatus());
                Assert.Equal(1, stopped);
            }
            finally
            {
                File.Delete(@"\Windows\ipaqutil.dll");
            }
        }

        [Fact]
        public void GpsSettingsFormScansForTheReceiverAndSavesIt()
        {
            using (Scratch scratch = new Scratch())
            {
                // COM3 answers like a modem and COM6 with an NMEA line, so only COM6 should count
                // as a GPS.
                scratch.Port(3, scratch.File("modem", "ATZ\r\nOK\r\n"));
                scratch.Port(6, scratch.File("gps", "\r\n$GPGLL,4916.45,N,12311.12,W,225444,A*31\r\n"));
                // The program's own settings make its folder at start.
                Directory.CreateDirectory(@"\My Documents\WiFi Graph");
                GpsSettings.Default.ComPort = string.Empty;
                GpsSettings.Default.ScanTimeout = TimeSpan.FromSeconds(2);
                using (GpsSettingsForm form = new GpsSettingsForm())
                {
                    form.Show();
                    ComboBox ports = Dialogs.Field<ComboBox>(form, "comPortComboBox");
                    // Auto comes first, then the ports alphabetically, whatever order the form
                    // lists them in.
                    Assert.Equal(new[] { "Auto", "COM3:", "COM6:" }, ports.Items.Cast<string>().OrderBy(p => p != "Auto").ThenBy(p => p));

                    // The scan selects the port that answered and names it in foundLabel.
                    Dialogs.Field<Button>(form, "scanNowButton").PerformClick();
                    Assert.Equal("COM6:", ports.SelectedItem);
                    Assert.Equal("GPS device found at COM6:", Dialogs.Field<Label>(form, "foundLabel").Text);
                    // The track bar counts seconds: 5 becomes a 5 s ScanTimeout when closing the
                    // form saves.
                    Dialogs.Field<TrackBar>(form, "scanTimeoutTrackBar").Value = 5;
                    form.Close();
                }
                // Reading the file again shows both values were written.
                GpsSettings saved = GpsSettings.FromFile(GpsSettings.Default.Filename);
                Assert.Equal("COM6:", saved.ComPort);
                Assert.Equal(TimeSpan.FromSeconds(5), saved.ScanTimeout);

                // A time-out too large for the reader keeps the default.
                string large = scratch.File("GPS.xml", "<Gps><ComPort>COM6:</ComPort><ScanTimeout>9999999999</ScanTimeout></Gps>");
                Assert.Equal(TimeSpan.FromSeconds(3), GpsSettings.FromFile(large).ScanTimeout);
            }
        }

        [Fact]
        public void ViewSatellitesDrawsABarPerSatelliteBySignal()
        {
            GpsState state = new GpsState();
            // Eight satellites spread over two GSV sentences fill eight of the twelve slots.
            state.ProcessSentence("$GPGSV,2,1,08,01,40,083,30,02,17,308,35,12,07,344,40,14,22,228,45*00");
            state.ProcessSentence("$GPGSV,2,2,08,15,10,120,50,18,10,120,55,22,10,120,60,24,10,120,38*00");
            using (GpsFeederProbe feeder = new GpsFeederProbe())
            using (ViewSatellitesForm form = new ViewSatellitesForm(feeder))
            {
                form.Show();
                // The form takes the probe as its feeder; Update then raises the entries a running
                // feeder would.
                feeder.Update(state);
                // Refresh paints the panel now, so the bitmap holds the update before it is read.
                Dialogs.Field<Panel>(form, "_satellitePanel").Refresh();

                // Each slot's bar, read up from the baseline: SNR 30..60 gives 3..64 pixels, an
                // empty slot a 3-pixel stub; grey inside a black outline.
                Bitmap bitmap = Dialogs.Field<Bitmap>(form, "_satelliteBitmap");
                // For each slot, the loop starts at baseline row 75 in column slot * 16 + 23 and
                // climbs while the pixel above isn't light gray. 76 - y is the height, so a bar
                // whose top row is 73 counts 3.
                int[] heights = Enumerable.Range(0, 12).Select(slot =>
                {
                    int y = 75;
                    while (bitmap.GetPixel(slot * 16 + 23, y - 1).ToArgb() != Color.LightGray.ToArgb())
                        y--;
                    return 76 - y;
                }).ToArray();
                // Slots 8 to 11 have no satellite and show the 3-pixel stub. Slot 7's 17 lies
                // between the heights of slots 1 and 2.
                Assert.Equal(new[] { 3, 10, 21, 32, 42, 53, 64, 17, 3, 3, 3, 3 }, heights);
                // At x = 23, inside slot 1's bar, row 75 is the black outline and row 74 the grey
                // fill.
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(16 + 7, 75).ToArgb());
                Assert.Equal(Color.FromArgb(0x66, 0x66, 0x66).ToArgb(), bitmap.GetPixel(16 + 7, 74).ToArgb());
            }

            // On a VGA screen the picture fills the panel of twice the size.
            Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_WIDTH", "480");
            // These variables set the screen size the form lays itself out for; they are cleared
            // in finally.
            Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_HEIGHT", "640");
            try
            {
                using (GpsFeederProbe feeder = new GpsFeederProbe())
                using (ViewSatellitesForm form = new ViewSatellitesForm(feeder))
                using (Bitmap shown = new Bitmap(448, 192))
                {
                    form.Show();
                    Panel panel = Dialogs.Field<Panel>(form, "_satellitePanel");
                    // The panel is 448 by 192 pixels. Drawing it and finding light gray at (440,
                    // 180), near its bottom-right corner, shows the picture reaches that far.
                    Assert.Equal(new Size(448, 192), panel.Size);
                    panel.DrawToBitmap(shown, new Rectangle(0, 0, 448, 192));
                    Assert.Equal(Color.LightGray.ToArgb(), shown.GetPixel(440, 180).ToArgb());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_WIDTH", null);
                Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_HEIGHT", null);
            }
        }

        /// <summary>
        /// Runs on its own thread, so no local on the test thread's stack keeps the feeder
        /// reachable once the collector runs.
        /// </summary>
        static void DisposeAndDrop(EventHandler stopped)
        {
            WifiFeeder feeder = new WifiFeeder();
            feeder.Stopped += stopped;
            // The key check refuses Start with a SecurityException.
            Assert.Throws<SecurityException>(() => feeder.Start());
            feeder.Dispose();
        }

        [Fact]
        public void WifiAndGpsFeedersAreRefusedByTheKeyCheck()
        {
            // A refused feeder is disposed once and reports one stop, even when collected.
            int stopped = 0;
            // After Dispose, the collector and pending finalizers run; a second stop raised during
            // finalization would make the count 2.
            Thread dropping = new Thread(() => DisposeAndDrop(delegate { stopped++; }));
            dropping.Start();
            dropping.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(1, stopped);
            // With a port already set, Start is refused by the same key check.
            GpsSettings.Default.ComPort = "COM6:";
            Assert.Throws<SecurityException>(() => new GpsFeeder().Start());
        }
    }
}
