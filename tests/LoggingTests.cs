/*
 * Drives the program's logging end to end: recording readings from the test feeder into an XML
 * log, playing logs back through the aggregator and the wireless visualizer, streaming readings to
 * TCP clients, and starting plug-ins from the Plugins menu. The tests run the real MainForm from
 * ProgramTests.Start and act through its menus by item text. A Dialogs object answers message
 * boxes and dialogs and records each message shown. Logs live in the program's WiFi Graph folder.
 * Most tests delete the logs, history files and settings they touched in finally blocks, so a
 * failed assert does not leave them behind for later runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Quanonor.PocketPC.Wireless.WifiGraph;
using Quanonor.PocketPC.Wireless.WifiGraph.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual;
using Quanonor.PocketPC.Wireless.WifiGraph.Visual;
using Xunit;
using GpsSettings = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.Settings;
using IpaqWindow = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq.Window;
using ProgramSettings = Quanonor.PocketPC.Wireless.WifiGraph.Settings;

namespace WifiGraph.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Logs are recorded into this folder, and the Logging menu lists the ones found here.
        /// </summary>
        const string Folder = @"\My Documents\WiFi Graph\";

        static MenuItem Item(Menu menu, string text)
        {
            // Matches the whole text, ampersand included. Single throws when no item or several
            // items carry that text, so a renamed menu item fails here.
            return menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text);
        }

        /// <summary>Opens the Logging menu, which lists the recorded logs anew.</summary>
        static MenuItem Logging(MainForm form)
        {
            // The main menu's second entry. OnPopup is protected, so reflection raises it as
            // opening the menu would, and the list is read only after that.
            MenuItem logging = form.Menu.MenuItems[1];
            typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(logging, new object[] { EventArgs.Empty });
            return logging;
        }

        /// <summary>Records a log of the stand-in adapter's access points, one reading every interval.</summary>
        static void WriteLog(string path, int readings, int interval, params string[] accessPoints)
        {
            // Created first in case no earlier run has made it, so the recorder can create its
            // file.
            Directory.CreateDirectory(Folder);
            using (Scratch scratch = new Scratch())
            {
                scratch.Adapter(accessPoints);
                LogRecorder recorder = new LogRecorder(path);
                // Each reading comes after one interval. With 4 readings 150 ms apart, the first
                // and last entries lie about 450 ms apart; an interval of 0 writes the readings
                // back to back.
                for (int i = 0; i < readings; i++)
                {
                    Thread.Sleep(interval);
                    recorder.Write(PluginTests.Scan());
                }
                // Closed inside the using block, before the Scratch adapter setup is undone.
                recorder.Close();
            }
        }

        [Fact]
        public void RecordingWritesEachReadingAndPlaysBack()
        {
            string log = Folder + "Recorded.wfg";
            File.Delete(log);
            using (Dialogs dialogs = new Dialogs(form =>
            {
                // The save dialog: once its file list has loaded, nothing picked in it, a file name
                // typed, then Save.
                ListView files = form.Controls.OfType<ListView>().Single();
                DateTime shown = DateTime.Now;
                System.Windows.Forms.Timer wait = new System.Windows.Forms.Timer { Interval = 100 };
                wait.Tick += delegate
                {
                    // Polls every 100 ms until the file list has loaded. It stops waiting after 3
                    // seconds, so an empty folder still lets the test go on.
                    if (files.Items.Count == 0 && DateTime.Now - shown < TimeSpan.FromSeconds(3))
                        return;
                    wait.Stop();
                    files.SelectedItems.Clear();
                    // Finds the name box by its default text Log.wfg and overwrites it. The
                    // button's & accelerator marker is stripped before its text is compared.
                    form.Controls.OfType<ComboBox>().First(c => c.Text == "Log.wfg").Text = "Recorded.wfg";
                    form.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick();
                };
                wait.Start();
            }))
            using (MainForm main = ProgramTests.Start())
            {
                // Yes answers the confirmations, such as the one shown when recording is stopped.
                dialogs.Answer = DialogResult.Yes;
                // Starting Test Readings gives TestFeeder.Running an emitter. Record then opens
                // the save dialog handled above.
                Item(Item(main.Menu.MenuItems[2], "Test Readings"), "Start").PerformClick();
                Item(Logging(main), "&Record").PerformClick();
                Assert.True(main.Aggregator.LoggingEnabled);

                TestFeeder.Running.Emit(new ConnectedDataEntry("COM6:"));
                // This 200 ms gap appears as the difference between the two entries' at times,
                // which must lie between 150 and 1000.
                Thread.Sleep(200);
                TestFeeder.Running.Emit(new DisconnectedDataEntry(EventArgs.Empty));
                Item(Logging(main), "&Record").PerformClick();
                Assert.Contains("Confirm: Do you want to stop recording log file?", dialogs.Messages);
                Assert.False(main.Aggregator.LoggingEnabled);
                // Emitted after recording stopped, so the log must still hold only the Connected
                // and Disconnected entries.
                TestFeeder.Running.Emit(new ConnectedDataEntry("not recorded"));

                XmlDocument document = new XmlDocument();
                document.Load(log);
                XmlNodeList entries = document.SelectNodes("/Log/Entry");
                // Each Entry element holds a single child named after the kind of entry.
                Assert.Equal(new[] { "Connected", "Disconnected" }, entries.Cast<XmlElement>().Select(e => e.FirstChild.Name));
                float[] times = entries.Cast<XmlElement>().Select(e => float.Parse(e.GetAttribute("at"))).ToArray();
                Assert.InRange(times[1] - times[0], 150, 1000);

                List<string> played = new List<string>();
                main.Aggregator.DataReceived += (s, e) => played.Add(e.Value.GetType().Name);
                // Playback raises each logged entry again through DataReceived, in order. WaitFor
                // blocks until the finished message appears.
                main.Aggregator.Playback(log);
                dialogs.WaitFor("\"Recorded.wfg\" is finished");
                Assert.Equal(new[] { "ConnectedDataEntry", "DisconnectedDataEntry" }, played);
                // A second click on Start stops the Test Readings feeder again.
                Item(Item(main.Menu.MenuItems[2], "Test Readings"), "Start").PerformClick();

                // Quitting while recording leaves a whole log.
                string quit = Folder + "Quit.wfg";
                // Set on the aggregator directly, bypassing the save dialog.
                main.Aggregator.LogFileName = quit;
                main.Aggregator.LoggingEnabled = true;
                Item(Item(main.Menu.MenuItems[2], "Test Readings"), "Start").PerformClick();
                TestFeeder.Running.Emit(new ConnectedDataEntry("COM6:"));
                // Closing the form while recording must still finish the file, so that it loads as
                // XML with its single entry.
                main.Close();
                XmlDocument whole = new XmlDocument();
                whole.Load(quit);
                Assert.Equal(1, whole.SelectNodes("/Log/Entry").Count);
                File.Delete(quit);
            }
        }

        [Fact]
        public void PlaybackChartsTheLogsAccessPoints()
        {
            string a = PluginTests.NewBssid("00-0C-41"), b = PluginTests.NewBssid("00-40-96");
            string older = Folder + "Older.wfg", newer = Folder + "Newer.wfg";
            // The older log holds one reading of a; the newer one holds four readings of a and b
            // taken 150 ms apart.
            WriteLog(older, 1, 0, "ap " + a + " -60 6 1 infrastructure 1,2,5.5,11 first");
            // Moving the older log five minutes back fixes the order of the two logs in the menu,
            // whatever the timing of the writes.
            File.SetLastWriteTime(older, DateTime.Now.AddMinutes(-5));
            WriteLog(newer, 4, 150, "ap " + a + " -60 6 1 infrastructure 1,2,5.5,11 first", "ap " + b + " -70 11 0 infrastructure 1,2 second");
            try
            {
                using (Dialogs dialogs = new Dialogs())
                using (MainForm main = ProgramTests.Start())
                {
                    // Recorded logs, newest first; a click plays one.
                    string[] logs = Logging(main).MenuItems.Cast<MenuItem>().SkipWhile(m => m.Text != "-").Skip(1).Select(m => m.Text.Substring(m.Text.IndexOf(' ') + 1)).ToArray();
                    // Each item after the "-" separator reads as a number, a space and the log
                    // name. logs keeps the part after the first space, and Newer must come before
                    // Older.
                    Assert.True(Array.IndexOf(logs, "Newer") < Array.IndexOf(logs, "Older"));
                    // Index 3, the first log in the list, is numbered 0 and holds the newest log.
                    Assert.Equal("0 Newer", Logging(main).MenuItems[3].Text);
                    Logging(main).MenuItems[3].PerformClick();

                    // Dialogs.Field reads a private field by name. The layout holds one drawable
                    // per charted access point.
                    LayoutManager layout = Dialogs.Field<LayoutManager>(main, "_layoutManager");
                    Func<BssDrawable[]> cells = () => Enumerable.Range(0, layout.Count).Select(i => layout[i]).OfType<BssDrawable>().ToArray();
                    // Waits, through Pump, until both access points of the played log have a cell.
                    ProgramTests.Pump(() => cells().Length == 2);
                    Assert.True(main.Aggregator.IsPlayback);
                    Assert.Equal(new[] { a, b }, cells().Select(c => c.BssInfo.Bssid));
                    // The second cell holds b's reading, marked as playback data with the -70
                    // written in its line.
                    Assert.Equal(RssiData.RssiDataType.Playback, cells()[1].ChartHistory.CurrentRssiData.Type);
                    Assert.Equal(-70, cells()[1].ChartHistory.CurrentRssiData.Value);

                    // The box is shown on the program's main thread, not on the playback thread.
                    Assert.Same(Thread.CurrentThread, dialogs.ShownOn[dialogs.WaitFor("\"Newer.wfg\" is finished")]);
                    // WaitFor returns the key under which ShownOn recorded the thread that showed
                    // the finished box. After the playback ends, its cells are removed and
                    // IsPlayback turns false.
                    ProgramTests.Pump(() => cells().Length == 0);
                    Assert.Empty(cells());
                    Assert.False(main.Aggregator.IsPlayback);
                }
            }
            finally
            {
                // The history files kept for a and b are deleted along with the two logs.
                foreach (string path in new[] { older, newer, PluginTests.HistoryFile(a), PluginTests.HistoryFile(b) })
                    File.Delete(path);
            }
        }

        [Fact]
        public void PlaybackStopsWhenAskedAndReportsACorruptedLog()
        {
            string log = Folder + "Long.wfg", bad = Folder + "Bad.wfg";
            // With an interval of 0, both readings are written at almost the same moment; the text
            // edit below then moves the second one.
            WriteLog(log, 2, 0, "ap 02-00-00-00-00-09 -60 6 0 infrastructure 1 long");
            // The second reading comes a minute after the first.
            string text = File.ReadAllText(log);
            // LastIndexOf finds the second Entry tag. The new text keeps everything before it,
            // writes a fresh opening with at="60000", and resumes at that tag's first '>', which
            // drops its old attributes.
            int second = text.LastIndexOf("<Entry at=\"");
            File.WriteAllText(log, text.Substring(0, second) + "<Entry at=\"60000\"" + text.Substring(text.IndexOf('>', second)));
            // A well-formed log whose single entry holds an element that playback reports as
            // corrupted.
            File.WriteAllText(bad, "<Log><Entry at=\"0\"><Nothing /></Entry></Log>");
            try
            {
                using (Dialogs dialogs = new Dialogs())
                using (MainForm main = ProgramTests.Start())
                {
                    main.Aggregator.Playback(log);
                    ProgramTests.Pump(() => main.Aggregator.IsPlayback);
                    // Clicking Playback while a log plays stops it. The finished message must
                    // arrive within 3000 ms, far short of the 60 s gap.
                    Item(Logging(main), "&Playback").PerformClick();
                    dialogs.WaitFor("\"Long.wfg\" is finished", 3000);
                    Assert.False(main.Aggregator.IsPlayback);

                    // The corrupted log is reported, and answered, before the playback ends.
                    main.Aggregator.Playback(bad);
                    dialogs.WaitFor("\"Bad.wfg\" is finished");
                    // Skip(1) drops the finished message of Long.wfg. The error must come before
                    // the finished message of Bad.wfg.
                    Assert.Equal(new[] { "Error: Log file is corrupted", "Playback: \"Bad.wfg\" is finished" }, dialogs.Messages.Skip(1));
                }
            }
            finally
            {
                File.Delete(log);
                File.Delete(bad);
                File.Delete(PluginTests.HistoryFile("02-00-00-00-00-09"));
            }
        }

        /// <summary>
        /// Reads one message byte by byte up to its zero terminator. ReadByte returns -1 at the end
        /// of the stream, which also ends the loop but fails the check for 0. The 5 s receive
        /// timeout keeps a missing message from hanging the test.
        /// </summary>
        static string ReadMessage(TcpClient client)
        {
            List<byte> bytes = new List<byte>();
            client.ReceiveTimeout = 5000;
            int value;
            while ((value = client.GetStream().ReadByte()) > 0)
                bytes.Add((byte) value);
            Assert.Equal(0, value);
            return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
        }

        [Fact]
        public void TcpServerStreamsEachReadingToEveryClient()
        {
            // The server's port comes from the settings, and AutoStart makes aggregator.Start open
            // the server.
            int port = ProgramTests.FreePort();
            ProgramSettings.Default.PluginsSettings.TcpSettings.PortNumber = port;
            ProgramSettings.Default.PluginsSettings.TcpSettings.AutoStart = true;
            try
            {
                using (Aggregator aggregator = new Aggregator())
                using (TcpClient first = new TcpClient(), second = new TcpClient())
                {
                    aggregator.Start();
                    Assert.True(aggregator.IsTcpServerStarted);
                    first.Connect(IPAddress.Loopback, port);
                    second.Connect(IPAddress.Loopback, port);
                    // Waits until the server lists both connected clients.
                    ProgramTests.Pump(() => aggregator.TcpServer.GetClientEndPoints().Length == 2);
                    // OrderBy on a bool puts false first, so the first client's end point leads
                    // whatever order the server lists them in.
                    Assert.Equal(new[] { first.Client.LocalEndPoint.ToString(), second.Client.LocalEndPoint.ToString() },
                        aggregator.TcpServer.GetClientEndPoints().Select(e => e.ToString()).OrderBy(e => e != first.Client.LocalEndPoint.ToString()));

                    // Starts the test feeder through its feeder menu item, so TestFeeder.Running
                    // can emit entries.
                    aggregator.GetFeederMenuItems().Cast<FeederMenuItem>().Single(i => i.FeederType == typeof(TestFeeder)).StartFeeder();
                    TestFeeder.Running.Emit(new ConnectedDataEntry("COM6:"));
                    foreach (TcpClient client in new[] { first, second })
                    {
                        XmlDocument message = new XmlDocument();
                        // Each message is one XML document: a WiFiGraph root in the program's
                        // namespace, a non-negative at attribute, and the entry as a child
                        // element.
                        message.LoadXml(ReadMessage(client));
                        Assert.Equal("WiFiGraph", message.DocumentElement.LocalName);
                        Assert.Equal("http://www.quanonor.com/wifigraph", message.DocumentElement.NamespaceURI);
                        Assert.True(int.Parse(message.DocumentElement.GetAttribute("at")) >= 0);
                        Assert.Equal("COM6:", message.DocumentElement["Connected"]["ComPort"].InnerText);
                    }

                    // A client that has gone is dropped; the other one goes on.
                    first.Close();
                    // Three readings are sent after the first client closed. Each must still reach
                    // the second client, and by the end the server lists only one client.
                    for (int i = 0; i < 3; i++)
                    {
                        TestFeeder.Running.Emit(new DisconnectedDataEntry(EventArgs.Empty));
                        Assert.Contains("<Disconnected />", ReadMessage(second));
                        Thread.Sleep(50);
                    }
                    Assert.Single(aggregator.TcpServer.GetClientEndPoints());
                }
                // Disposing the aggregator also stopped the feeder it had started.
                Assert.Null(TestFeeder.Running);
            }
            finally
            {
                ProgramSettings.Default.PluginsSettings.TcpSettings.AutoStart = false;
                ProgramSettings.Default.Save();
            }
        }

        [Fact]
        public void PluginsMenuStartsAndStopsEachFeeder()
        {
            // The iPAQ feeder's qualified name goes into the auto-start list, so the program
            // starts it on launch. The finally block removes it again.
            string ipaq = Quanonor.PocketPC.Wireless.WifiGraph.Data.Helper.CreateQualifiedName(typeof(Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq.Feeder));
            ProgramSettings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Add(ipaq);
            Directory.CreateDirectory(@"\Windows");
            // The iPAQ feeder switches the radio only when this file exists.
            File.WriteAllText(@"\Windows\ipaqutil.dll", "stand-in");
            List<string> forms = new List<string>();
            try
            {
                // Each form a plug-in opens is recorded by its type name and closed at once.
                using (Scratch scratch = new Scratch())
                using (Dialogs dialogs = new Dialogs(form => { forms.Add(form.GetType().Name); form.Close(); }))
                using (MainForm main = ProgramTests.Start())
                {
                    dialogs.Answer = DialogResult.Yes;
                    Menu plugins = main.Menu.MenuItems[2];

                    // The iPAQ feeder started with the program; Start again stops it.
                    MenuItem start = Item(Item(plugins, "iPAQ Wireless LAN Control"), "Start");
                    Assert.True(start.Checked);
                    // The radio status reads 1 while the auto-started feeder runs and 0 once it is
                    // stopped.
                    Assert.Equal(1u, IpaqWindow.iPAQGetWLANRadioStatus());
                    start.PerformClick();
                    Assert.False(start.Checked);
                    Assert.Equal(0u, IpaqWindow.iPAQGetWLANRadioStatus());

                    // GPS: its actions, a scan when no port is set, then the key check.
                    MenuItem gps = Item(plugins, "GPS (NMEA-0183)");
                    Assert.Equal(new[] { "Start", "-", "Settings...", "View Satellites..." }, gps.MenuItems.Cast<MenuItem>().Select(m => m.Text));
                    // Disabled while the GPS feeder is not running.
                    Assert.False(Item(gps, "View Satellites...").Enabled);
                    Item(gps, "Settings...").PerformClick();
                    Assert.Equal(new[] { "SettingsForm" }, forms);

                    // Only COM6 answers with an NMEA sentence, so the scan must find it. The empty
                    // ComPort makes Start ask about scanning first.
                    scratch.Port(6, scratch.File("gps", "\r\n$GPGLL,4916.45,N,12311.12,W,225444,A*31\r\n"));
                    GpsSettings.Default.ComPort = string.Empty;
                    Item(gps, "Start").PerformClick();
                    // The messages come in order: the scan question answered Yes, the note naming
                    // the found port, then the key check refusing the feeder.
                    Assert.Equal(new[]
                    {
                        "Question: No COM port is set.\r\nDo you want to scan GPS?",
                        "Notes: GPS device found at COM6:",
                        "GPS (NMEA-0183): Error while starting plug-in.\r\n(You are not allowed to call this DLL directly)"
                    }, dialogs.Messages);
                    Assert.False(Item(gps, "Start").Checked);
                    // The refused feeder is released, so Start tries it again.
                    Item(gps, "Start").PerformClick();
                    Assert.Equal("GPS (NMEA-0183): Error while starting plug-in.\r\n(You are not allowed to call this DLL directly)", dialogs.Messages.Last());

                    Item(Item(plugins, "Wireless LAN (NDIS 5.1)"), "Start").PerformClick();
                    Assert.Equal("Wireless LAN (NDIS 5.1): Error while starting plug-in.\r\n(You are not allowed to call this DLL directly)", dialogs.Messages.Last());
                    // Each of the three plug-ins was refused or stopped, so no feeder is active.
                    Assert.Empty(main.Aggregator.GetActiveFeeders());

                    // Taken from its layout manager, the visualizer still follows feeders that
                    // start and stop.
                    Dialogs.Field<Quanonor.PocketPC.Wireless.WifiGraph.Visual.Visualizer>(main, "_visualizer").LayoutManager = null;
                    // With the layout manager removed, starting and stopping Test Readings must
                    // still work and toggle the item's check.
                    MenuItem test = Item(Item(plugins, "Test Readings"), "Start");
                    test.PerformClick();
                    Assert.True(test.Checked);
                    test.PerformClick();
                    Assert.False(test.Checked);
                }
            }
            finally
            {
                ProgramSettings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Remove(ipaq);
                ProgramSettings.Default.Save();
                // The port set during the scan is cleared so later GPS tests start from the scan
                // question.
                GpsSettings.Default.ComPort = string.Empty;
                File.Delete(@"\Windows\ipaqutil.dll");
            }
        }
    }
}
