/*
 * Runs WifiGraph's main window, its start-up dialogs and its Options tabs end to end, and checks
 * what each saves to the settings file. The feeder class below is a plug-in from this assembly;
 * the program lists it among its own feeders, and it hands a test's readings on as a device would.
 * Tests start the window with Start, which turns off the two start-up dialogs, and answer other
 * forms through a Dialogs handler. Reload reads the saved file back from disk, and each test
 * undoes its own changes to the shared settings before it ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Wireless.WifiGraph;
using Quanonor.PocketPC.Wireless.WifiGraph.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Visual;
using Xunit;
using ProgramSettings = Quanonor.PocketPC.Wireless.WifiGraph.Settings;

namespace WifiGraph.Tests
{
    /// <summary>
    /// A plug-in feeder of the tests, found by the program among the DLLs beside it: it hands on
    /// whatever reading a test gives it, as a feeder does from its device.
    /// </summary>
    [Feeder("Test Readings")]
    public class TestFeeder : IFeeder
    {
        /// <summary>
        /// Set when the program starts this feeder and cleared on Dispose, so a test can reach the
        /// running instance through it and call Emit.
        /// </summary>
        public static TestFeeder Running;

        public event DataReceivedEventHandler DataReceived;
        public event EventHandler Started;
        public event EventHandler Stopped;

        /// <summary>
        /// Running is set before Started is raised, so code run by a Started handler can already
        /// reach this instance.
        /// </summary>
        public void Start()
        {
            Running = this;
            Started(this, EventArgs.Empty);
        }

        /// <summary>
        /// Wraps the test's entry in event arguments and raises DataReceived at once, on the
        /// caller's thread.
        /// </summary>
        public void Emit(IDataEntry entry)
        {
            DataReceived(this, new DataReceivedEventArgs(entry));
        }

        public void Dispose()
        {
            Running = null;
            Stopped(this, EventArgs.Empty);
        }
    }

    public class ProgramTests
    {
        /// <summary>
        /// Finds the menu item whose text matches exactly, access-key ampersand included; Single
        /// throws on no match and on more than one.
        /// </summary>
        static MenuItem Item(Menu menu, string text)
        {
            return menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text);
        }

        /// <summary>
        /// Both start-up dialogs are turned off first so that Show does not stop on them; DoEvents
        /// then lets the messages queued by Show run before the form is returned.
        /// </summary>
        internal static MainForm Start()
        {
            ProgramSettings.Default.ShowDisclaimer = false;
            ProgramSettings.Default.ShowWelcomeScreen = false;
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Calls the settings' non-public static LoadFrom on the current settings file, so the test
        /// sees what was written to disk and not the in-memory Default.
        /// </summary>
        static ProgramSettings Reload()
        {
            MethodInfo loadFrom = typeof(ProgramSettings).GetMethod("LoadFrom", BindingFlags.NonPublic | BindingFlags.Static);
            return (ProgramSettings) loadFrom.Invoke(null, new object[] { ProgramSettings.Default.FileName });
        }

        /// <summary>
        /// The file is deleted in finally, after Start has built and shown the form or failed, so
        /// it never stays beside the program.
        /// </summary>
        static MainForm StartBeside(string file)
        {
            try
            {
                return Start();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MainWindowOpensWithItsMenusAndExits()
        {
            // A native DLL beside the program is no plug-in, and the others are still found.
            string native = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "native.dll");
            // A few bytes that make no .NET assembly are written under a .dll name next to the
            // program.
            File.WriteAllBytes(native, new byte[] { 0x7F, 0x45, 0x4C, 0x46, 2, 1, 1, 0 });
            // Both Helper types have their static _pluginAssemblies set to null, so the next start
            // does not reuse a value left by an earlier test.
            foreach (Type helper in new[] { typeof(Quanonor.PocketPC.Wireless.WifiGraph.Data.Helper), typeof(Quanonor.PocketPC.Wireless.WifiGraph.Visual.Helper) })
                helper.GetField("_pluginAssemblies", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using (Dialogs dialogs = new Dialogs())
            using (MainForm form = StartBeside(native))
            {
                // The third menu, Plug-ins, is indexed as 2 below.
                Assert.Equal(new[] { "&Tools", "&Logging", "&Plug-ins" }, form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
                // The feeders of the Calsabex plug-in and this assembly's Test Readings, in this
                // order; native.dll adds no entry and stops none.
                Assert.Equal(new[] { "GPS (NMEA-0183)", "iPAQ Wireless LAN Control", "Test Readings", "Wireless LAN (NDIS 5.1)" },
                    form.Menu.MenuItems[2].MenuItems.Cast<MenuItem>().Select(m => m.Text));
                LayoutManager layout = Dialogs.Field<LayoutManager>(form, "_layoutManager");
                // The first drawable in the layout is the message shown when no plug-in is
                // running.
                Assert.IsType<Quanonor.PocketPC.Wireless.WifiGraph.Visual.NoPluginsMessageDrawable>(layout[0]);

                // After Exit, the form is hidden, its Aggregator is gone, and no message was
                // shown.
                Item(form.Menu.MenuItems[0], "E&xit").PerformClick();
                Application.DoEvents();
                Assert.False(form.Visible);
                Assert.Null(form.Aggregator);
                Assert.Empty(dialogs.Messages);
            }
        }

        /// <summary>What a user can't see of a form: controls past its client area, and buttons drawn without their label.</summary>
        static IEnumerable<string> Unseen(Form form)
        {
            // A control counts as unseen when its bounds are not wholly inside the client area;
            // other controls count only if they are buttons.
            return form.Controls.Cast<Control>().Where(control =>
            {
                if (!form.ClientRectangle.Contains(control.Bounds))
                    return true;
                if (!(control is Button))
                    return false;
                using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
                {
                    control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                    // A 4-pixel margin is skipped so that the border is not read as a label; for a
                    // 75 by 23 button, x runs from 4 to 70 and y from 4 to 18. Any pixel with
                    // brightness below 0.4 counts as label. A button 8 pixels or less across in
                    // either direction has no pixels to scan, so it counts as unseen.
                    for (int x = 4; x < control.Width - 4; x++)
                        for (int y = 4; y < control.Height - 4; y++)
                            if (bitmap.GetPixel(x, y).GetBrightness() < 0.4)
                                return false;
                    return true;
                }
            }).Select(control => form.Text + ": " + control.Text);
        }

        [Fact]
        public void DisclaimerAndWelcomeShowAsTheSettingsSay()
        {
            ProgramSettings.Default.ShowDisclaimer = true;
            ProgramSettings.Default.ShowWelcomeScreen = true;
            List<string> shown = new List<string>();
            List<string> unseen = new List<string>();
            // The handler records each form's title and anything unseen on it, then agrees to the
            // disclaimer with its do-not-show box checked and closes any other form with OK.
            using (new Dialogs(form =>
            {
                shown.Add(form.Text);
                unseen.AddRange(Unseen(form));
                if (form is DisclaimerForm)
                {
                    Dialogs.Field<CheckBox>(form, "doNotShowDisclaimerCheckBox").Checked = true;
                    Dialogs.Field<Button>(form, "agreeButton").PerformClick();
                }
                else
                {
                    Dialogs.Field<Button>(form, "okButton").PerformClick();
                }
            }))
            using (MainForm form = new MainForm())
            {
                form.Show();
                // The disclaimer comes before the welcome screen, and the main window is shown
                // after both.
                Assert.Equal(new[] { "Disclaimer", "Welcome" }, shown);
                Assert.Empty(unseen);
                Assert.True(form.Visible);
                form.Close();
            }
            // Both flags read false from disk after this run.
            ProgramSettings saved = Reload();
            Assert.False(saved.ShowDisclaimer);
            Assert.False(saved.ShowWelcomeScreen);

            // Turned to landscape, both still show all they hold.
            foreach (string[] screen in new[] { new[] { "320", "240" }, new[] { "640", "480" } })
            {
                // The screen size is taken from these two variables; they are cleared in finally
                // so that later tests see the default screen again.
                Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_WIDTH", screen[0]);
                Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_HEIGHT", screen[1]);
                try
                {
                    // Each form is shown and checked, then disposed before the next one is built.
                    foreach (Form form in new Form[] { new DisclaimerForm(), new WelcomeForm() })
                        using (form)
                        {
                            form.Show();
                            unseen.AddRange(Unseen(form));
                        }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_WIDTH", null);
                    Environment.SetEnvironmentVariable("WIFIGRAPH_SCREEN_HEIGHT", null);
                }
            }
            Assert.Empty(unseen);

            // Disagreeing on a first start ends the program, whose thread it quits; the disclaimer
            // comes again at the next start.
            ProgramSettings.Default.ShowDisclaimer = true;
            ProgramSettings.Default.ShowWelcomeScreen = true;
            // Main runs on its own thread with its own message loop. The thread is a background
            // thread, so if Main hangs it does not keep the test process alive, and Join fails the
            // test after 10 seconds.
            System.Threading.Thread program = new System.Threading.Thread(() =>
            {
                // This time the disclaimer is refused and any other form is closed with OK.
                using (new Dialogs(form => Dialogs.Field<Button>(form, form is DisclaimerForm ? "disagreeButton" : "okButton").PerformClick()))
                    EntryPoint.Main(new string[0]);
            });
            program.IsBackground = true;
            program.Start();
            Assert.True(program.Join(10000));
            // After the refusal ShowDisclaimer is still true, so the disclaimer shows again at the
            // next start.
            Assert.True(ProgramSettings.Default.ShowDisclaimer);
        }

        internal static int FreePort()
        {
            // Binding to port 0 lets the system pick a port; it is read from the bound endpoint
            // and the listener is stopped so that the test can use that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void Pump(Func<bool> done, int milliseconds = 5000)
        {
            // Loops until done returns true or the time runs out; done is tested before each wait.
            // DoEvents lets events, timers and network callbacks on the UI thread run between
            // tests. The loop returns without error on timeout, and the caller's next assertion
            // shows the failure.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void OptionsOpensEveryTabAndKeepsWhatChanges()
        {
            List<string> dialogs = new List<string>();
            // The qualified name of the iPAQ feeder, in the form the auto-start settings store it.
            string ipaq = Quanonor.PocketPC.Wireless.WifiGraph.Data.Helper.CreateQualifiedName(typeof(Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq.Feeder));
            // Any form opened from the Options tabs is recorded by title and closed.
            using (new Dialogs(form => { dialogs.Add(form.Text); form.Close(); }))
            using (MainForm main = Start())
            {
                OptionsForm options = main.OptionsForm;
                options.Show();
                Application.DoEvents();
                TabControl tabs = Dialogs.Field<TabControl>(options, "tabControl");
                Assert.Equal(new[] { "Display", "Data", "TCP", "Disclaimer", "Support", "About" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

                // Display: the visualizers, and the selected one's settings form.
                ListView visualizers = Dialogs.Field<ListView>(options, "visualizerListView");
                Assert.Equal(new[] { "Wireless LAN Visualizer" }, visualizers.Items.Cast<ListViewItem>().Select(i => i.Text));
                visualizers.Items[0].Selected = true;
                Dialogs.Field<Button>(options, "settingsButton").PerformClick();
                // The selected visualizer's settings form comes up with the title Options.
                Assert.Equal(new[] { "Options" }, dialogs);

                // Data: the feeders by plug-in, and their auto-start box.
                tabs.SelectedIndex = 1;
                TreeView feeders = Dialogs.Field<TreeView>(options, "feederTreeView");
                TreeNode calsabex = feeders.Nodes.Cast<TreeNode>().Single(n => n.Text == "Calsabex");
                Assert.Equal(new[] { "GPS (NMEA-0183)", "iPAQ Wireless LAN Control", "Wireless LAN (NDIS 5.1)" }, calsabex.Nodes.Cast<TreeNode>().Select(n => n.Text));
                CheckBox autoStart = Dialogs.Field<CheckBox>(options, "autoStartCheckBox");
                // Index 1 is the iPAQ feeder in the order asserted above; the auto-start box is
                // enabled only with a feeder selected.
                feeders.SelectedNode = calsabex.Nodes[1];
                Assert.True(autoStart.Enabled);
                autoStart.CheckState = CheckState.Checked;
                // Checking the box adds the feeder to the in-memory settings at once, before the
                // form is closed.
                Assert.Contains(ipaq, ProgramSettings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Cast<string>());

                // Disclaimer: its text and the box that keeps it from showing.
                tabs.SelectedIndex = 3;
                Assert.Equal(DisclaimerForm.Disclaimer, Dialogs.Field<TextBox>(options, "disclaimerTextBox").Text);
                Dialogs.Field<CheckBox>(options, "doNotShowDisclaimerCheckBox").CheckState = CheckState.Checked;

                // Support: the devices of Support.xml, and the environments of the selected one.
                tabs.SelectedIndex = 4;
                ListView devices = Dialogs.Field<ListView>(options, "deviceListView");
                Assert.Equal(new[] { "NETWLAN (Atmel)", "Other drivers", "STARG", "TIACXWLN (Texas Instruments ACX)", "VNETUSBA" }, devices.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Only Other drivers has image index 2; the four named drivers have index 0.
                Assert.Equal(new[] { 0, 2, 0, 0, 0 }, devices.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
                devices.Items[1].Selected = true;
                // Selecting a device fills the environment list, whose first item names the device
                // and its environment.
                Assert.Equal("Other drivers (Unknown)", Dialogs.Field<ListView>(options, "environListView").Items[0].Text);

                // About: the credits, whose bitmap outlives the tab's first showing, and their scroll timer.
                tabs.SelectedIndex = 5;
                Assert.True(Dialogs.Field<Timer>(options, "creditScrollTimer").Enabled);
                // The credits viewport is drawn once into a scratch bitmap; the bitmap behind it
                // must still hold its content afterwards.
                IDrawable credits = Dialogs.Field<ViewportDrawable>(options, "_creditViewportDrawable");
                using (Bitmap bitmap = new Bitmap(credits.Width, credits.Height))
                using (Graphics g = Graphics.FromImage(bitmap))
                    credits.Draw(g, Point.Empty);
                Assert.True(Dialogs.Field<BitmapDrawable>(options, "_creditBitmapDrawable").Bitmap.Height > 20);

                options.Close();
            }
            // Closing Options has saved both changes to disk.
            ProgramSettings saved = Reload();
            Assert.False(saved.ShowDisclaimer);
            Assert.Contains(ipaq, saved.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Cast<string>());
            // The iPAQ entry is removed and saved so that later tests do not auto-start it.
            ProgramSettings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName.Remove(ipaq);
            ProgramSettings.Default.Save();
        }

        [Fact]
        public void TcpTabRunsTheServer()
        {
            int port = FreePort();
            string selfTest = null;
            // The handler sends a connected GPS reading through the running test feeder, then
            // polls the dialog's messages box every 100 ms and closes the dialog once the
            // reading's port name shows there. selfTest keeps the last text read.
            using (Dialogs dialogs = new Dialogs(form =>
            {
                // The self-test shows what a reading sends.
                TestFeeder.Running.Emit(new Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps.ConnectedDataEntry("COM6:"));
                Timer wait = new Timer { Interval = 100 };
                wait.Tick += delegate
                {
                    selfTest = Dialogs.Field<TextBox>(form, "messagesTextBox").Text;
                    if (selfTest.Contains("COM6:"))
                    {
                        wait.Stop();
                        form.Close();
                    }
                };
                wait.Start();
            }))
            using (MainForm main = Start())
            {
                dialogs.Answer = DialogResult.Yes;
                // Starting the test feeder sets TestFeeder.Running, which the self-test handler
                // uses.
                Item(Item(main.Menu.MenuItems[2], "Test Readings"), "Start").PerformClick();
                OptionsForm options = main.OptionsForm;
                options.Show();
                TabControl tabs = Dialogs.Field<TabControl>(options, "tabControl");
                tabs.SelectedIndex = 2;
                Dialogs.Field<NumericUpDown>(options, "tcpPortNumberNumericUpDown").Value = port;
                Dialogs.Field<Button>(options, "tcpServerStartButton").PerformClick();
                Assert.True(main.Aggregator.IsTcpServerStarted);
                // The server listens on the port typed into the box and not on a default.
                Assert.Equal(port, main.Aggregator.TcpServer.PortNumber);

                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    // The connection is accepted asynchronously, so the UI is pumped until the
                    // server lists one client.
                    Pump(() => main.Aggregator.TcpServer.GetClientEndPoints().Length == 1);
                    // Moving to another tab and back refills the active clients list.
                    tabs.SelectedIndex = 1;
                    tabs.SelectedIndex = 2;
                    // The server lists the client by the client socket's local endpoint.
                    Assert.Equal(client.Client.LocalEndPoint.ToString(), Dialogs.Field<ListBox>(options, "activeClientsListBox").Items[0].ToString());

                    Dialogs.Field<Button>(options, "selfTestButton").PerformClick();
                    // The text sent for the connected reading contains <Connected>.
                    Assert.Contains("<Connected>", selfTest);
                }

                Dialogs.Field<Button>(options, "tcpServerStopButton").PerformClick();
                Assert.False(main.Aggregator.IsTcpServerStarted);

                // A port that is taken: the program says so.
                TcpListener other = new TcpListener(IPAddress.Any, port);
                other.Start();
                try
                {
                    Dialogs.Field<Button>(options, "tcpServerStartButton").PerformClick();
                    dialogs.WaitFor("Failed to start TCP server at port " + port);
                    Assert.False(main.Aggregator.IsTcpServerStarted);
                }
                finally
                {
                    // The other listener is stopped whether the start failed or not, freeing the
                    // port for later tests.
                    other.Stop();
                }

                // Auto-start warns first.
                Dialogs.Field<CheckBox>(options, "tcpAutoStartCheckBox").CheckState = CheckState.Checked;
                // Checking auto-start brings up a warning that mentions a security risk; with Yes
                // as the answer, auto-start is still saved as true.
                dialogs.WaitFor("security risk");
                options.Close();
                Item(Item(main.Menu.MenuItems[2], "Test Readings"), "Start").PerformClick();
            }
            // The typed port and the auto-start flag were both saved to disk.
            ProgramSettings saved = Reload();
            Assert.True(saved.PluginsSettings.TcpSettings.AutoStart);
            Assert.Equal(port, saved.PluginsSettings.TcpSettings.PortNumber);
            // Auto-start is turned off again and saved so that later starts do not open the
            // server.
            ProgramSettings.Default.PluginsSettings.TcpSettings.AutoStart = false;
            ProgramSettings.Default.Save();
        }
    }
}
