using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quanonor.PocketPC.Wireless.WifiGraph;
using Xunit;

namespace WifiGraph.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainWindowOpensWithItsMenusAndExits()
        {
            Settings.Default.ShowDisclaimer = false;
            Settings.Default.ShowWelcomeScreen = false;
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(new[] { "&Tools", "&Logging", "&Plug-ins" }, form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
                Assert.Equal(new[] { "GPS (NMEA-0183)", "iPAQ Wireless LAN Control", "Wireless LAN (NDIS 5.1)" },
                    form.Menu.MenuItems[2].MenuItems.Cast<MenuItem>().Select(m => m.Text));

                form.Menu.MenuItems[0].MenuItems[2].PerformClick();
                Application.DoEvents();
                Assert.False(form.Visible);
                Assert.Null(form.Aggregator);
            }
        }
    }
}
