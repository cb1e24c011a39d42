/*
 * Tests the wireless device wrapper against an adapter described by a text file, which
 * Scratch.Adapter writes and points WIFIGRAPH_ADAPTER at, one line per access point. The tests
 * list and open that adapter, set and read back its settings, scan and decode access points, pick
 * estimation settings by driver name and step through their timed actions. Because the adapter and
 * ports are chosen through process-wide environment variables, the assembly turns off parallel
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using Quanonor.PocketPC.Wireless.Ndis80211;
using Quanonor.PocketPC.Wireless.Ndis80211.Estimation;
using Xunit;

namespace WifiGraph.Tests
{
    public class WirelessTests
    {
        /// <summary>
        /// Fields per the assertions: BSSID, RSSI, channel, privacy flag, mode, supported rates,
        /// then SSID as the rest of the line, spaces included.
        /// </summary>
        internal const string Home = "ap 00-0C-41-12-34-56 -55 6 1 infrastructure 1,2,5.5,11,6,9,12,18,24,36,48,54 Home Net";
        internal const string Cafe = "ap 00-40-96-AA-BB-CC -71 11 0 infrastructure 1,2,5.5,11 cafe";
        internal const string Party = "ap 02-11-22-33-44-55 -80 40 0 adhoc 6,9,12,18,24,36,48,54 party";

        /// <summary>
        /// Callers write the adapter file first, so the first binding is that adapter; the device
        /// must be opened before its properties are used.
        /// </summary>
        static WifiDevice OpenFirstAdapter()
        {
            WifiDevice device = new WifiDevice(WifiDevice.QueryBindings()[0]);
            device.Open();
            return device;
        }

        [Fact]
        public void AdapterIsListedOpenedAndKeepsWhatIsSet()
        {
            using (Scratch scratch = new Scratch())
            {
                scratch.Adapter(Home, Cafe);
                // Single also asserts that exactly one adapter is listed; name and description
                // come from the file's first two lines.
                DeviceBinding binding = WifiDevice.QueryBindings().Single();
                Assert.Equal("TIACXWLN1", binding.DeviceName);
                Assert.Equal("TI ACX111 Wireless LAN", binding.DeviceDescription);

                using (WifiDevice device = OpenFirstAdapter())
                {
                    // Choosing the SSID "cafe" selects the Cafe line, so Bssid and Rssi then read
                    // that entry's values.
                    device.Ssid = "cafe";
                    device.InfrastructureMode = InfrastructureMode.Ibss;
                    device.PowerMode = PowerMode.FastPowerSaving;
                    Assert.Equal("cafe", device.Ssid);
                    Assert.Equal("00-40-96-AA-BB-CC", device.Bssid);
                    Assert.Equal(-71, device.Rssi);
                    Assert.Equal(InfrastructureMode.Ibss, device.InfrastructureMode);
                    Assert.Equal(PowerMode.FastPowerSaving, device.PowerMode);
                    device.InfrastructureMode = InfrastructureMode.Infrastructure;
                    device.PowerMode = PowerMode.ContinuousAccessMode;

                    // Off any network there is no access point to read from.
                    device.Ssid = "nowhere";
                    // With no line matching the SSID, reading Bssid throws, carrying native code
                    // 31.
                    var error = Assert.Throws<System.ComponentModel.Win32Exception>(() => device.Bssid);
                    Assert.Equal(31, error.NativeErrorCode);
                }
            }
        }

        [Fact]
        public void ScanListsEveryAccessPointWithItsFields()
        {
            using (Scratch scratch = new Scratch())
            {
                string file = scratch.Adapter(Home, Cafe);
                using (WifiDevice device = OpenFirstAdapter())
                {
                    // The list holds entries in file order, as of the last scan.
                    device.ScanBssidList();
                    Bss[] list = device.BssidList;
                    Assert.Equal(new[] { "00-0C-41-12-34-56", "00-40-96-AA-BB-CC" }, list.Select(b => b.Bssid));

                    Bss home = list[0];
                    Assert.Equal("Home Net", home.Ssid);
                    Assert.Equal(-55, home.Rssi);
                    Assert.True(home.Privacy);
                    // Channel 6 maps to its centre frequency in kHz, 2437000; 1024000 ticks is a
                    // 102.4 ms beacon period.
                    Assert.Equal(2437000, home.Configuration.DsConfig);
                    Assert.Equal(TimeSpan.FromTicks(1024000), home.Configuration.BeaconPeriod);
                    Assert.Equal(InfrastructureMode.Infrastructure, home.InfrastructureMode);
                    Assert.Equal(NetworkType.Ofdm24Ghz, home.NetworkType);
                    // Home's twelve listed rates set the twelve low flag bits, 0xfff; Cafe's four
                    // rates alone give the direct-sequence network type.
                    Assert.Equal((DataRate) 0xfff, home.SupportedRates);
                    Assert.Equal(116, home.RawData.Length);
                    Assert.Equal(DataRate.DataRate1Mbps | DataRate.DataRate2Mbps | DataRate.DataRate5dot5Mbps | DataRate.DataRate11Mbps, list[1].SupportedRates);
                    Assert.Equal(NetworkType.DirectSequencing, list[1].NetworkType);

                    // The new line shows up only after the next scan, so the count stays 2 until
                    // ScanBssidList runs again.
                    File.AppendAllText(file, Party + "\n");
                    Assert.Equal(2, device.BssidList.Length);
                    device.ScanBssidList();
                    Bss party = device.BssidList[2];
                    Assert.Equal(InfrastructureMode.Ibss, party.InfrastructureMode);
                    Assert.Equal(NetworkType.Ofdm5Ghz, party.NetworkType);
                    // Channel 40 lies in the 5 GHz band, giving 5200000 kHz and Ofdm5Ghz.
                    Assert.Equal(5200000, party.Configuration.DsConfig);
                }
            }
        }

        [Fact]
        public void SettingsFollowTheDriverNameAndStepInTimeOrder()
        {
            // Driver names match regardless of case and trailing digits; an unknown name gets the
            // shared Default.
            Assert.Same(EstimationSettings.GetSettings("NETWLAN"), EstimationSettings.GetSettings("netwlan0"));
            Assert.Same(EstimationSettings.GetSettings("TIACXWLN"), EstimationSettings.GetSettings("TIACXWLN11"));
            Assert.Same(EstimationSettings.Default, EstimationSettings.GetSettings("SOMEOTHER1"));

            // TIACXWLN lists List at 1000 ms, Scan at 200 ms and Reset at 1000 ms: it runs
            // Scan, then List and Reset, sleeping until each is due.
            EstimationSettings settings = EstimationSettings.GetSettings("TIACXWLN1");
            // Steps to the start of the pattern so the timed run below begins with its first
            // entry.
            while (settings.NextPatternIndex != 0)
                settings.DoNextEvent();
            DateTime start = DateTime.Now;
            Assert.Equal(EstimationSettings.Action.Scan, settings.DoNextEvent());
            Assert.Equal(EstimationSettings.Action.List, settings.DoNextEvent());
            Assert.Equal(EstimationSettings.Action.Reset, settings.DoNextEvent());
            // Reset is due at 1000 ms after the start, so the run takes about a second.
            Assert.InRange((DateTime.Now - start).TotalMilliseconds, 950, 2000);
            // Right after Reset runs, its time since last action reads zero.
            Assert.Equal(TimeSpan.Zero, settings.GetTimeSinceAction(EstimationSettings.Action.Reset));
        }

        [Fact]
        public void EstimationModeStaysBehindTheKeyCheck()
        {
            // Constructing EstimationMode without passing the key check throws SecurityException.
            Assert.Throws<SecurityException>(() => new EstimationMode());
        }
    }
}
