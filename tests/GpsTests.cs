/*
 * xUnit tests for GpsState parsing NMEA sentences, for ComPortStream reading ports that Scratch
 * sets up, for GpsScanner picking a port, and for the exceptions of ComPortStream, GpsDevice and
 * GpsManager. Nmea holds RMC, GGA, a two-message GSV group and GLL, in that order, so a later
 * sentence overwrites the fields it shares with an earlier one.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using Quanonor.PocketPC.Gps.Nmea;
using Xunit;

namespace WifiGraph.Tests
{
    public class GpsTests
    {
        const string Nmea =
            "$GPRMC,123519.25,A,4807.038,N,01131.000,W,022.4,084.4,230394,003.1,W*6A\r\n" +
            "$GPGGA,123520,4807.038,S,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +
            "$GPGSV,2,1,05,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75\r\n" +
            "$GPGSV,2,2,05,31,10,120,*7A\r\n" +
            "$GPGLL,4916.45,N,12311.12,W,225444,A*31\r\n";

        /// <summary>
        /// Runs the sentences through a fresh state in order and returns it.
        /// </summary>
        static GpsState Feed(params string[] sentences)
        {
            GpsState state = new GpsState();
            foreach (string sentence in sentences)
                state.ProcessSentence(sentence);
            return state;
        }

        [Fact]
        public void NmeaReadThroughTheSerialPortGivesTheFix()
        {
            using (Scratch scratch = new Scratch())
            {
                // COM7 is set up to read the Nmea text, which the loop below collects through
                // ComPortStream 64 bytes at a time.
                scratch.Port(7, scratch.File("gps.nmea", Nmea));
                string text = string.Empty;
                using (ComPortStream port = new ComPortStream("COM7:", 4800))
                {
                    byte[] buffer = new byte[64];
                    int read;
                    while ((read = port.Read(buffer, 0, buffer.Length)) > 0)
                        text += Encoding.ASCII.GetString(buffer, 0, read);
                }
                GpsState state = new GpsState();
                foreach (string line in text.Split('\n'))
                    state.ProcessSentence(line.TrimEnd('\r'));

                // GLL came last: its position and time, on the date RMC gave.
                Assert.Equal(Status.Valid, state.Status);
                // GLL's 4916.45 N is 49 degrees plus 16.45 / 60 minutes, which is 49.274166.
                Assert.Equal(49.274166f, state.Latitude.ToFloat(), 4);
                // GLL's 12311.12 W gives -(123 + 11.12 / 60) = -123.185333, since west is
                // negative.
                Assert.Equal(-123.185333f, state.Longitude.ToFloat(), 4);
                // GLL's time 22:54:44 is taken on the 23 March 1994 date from RMC's 230394.
                Assert.Equal(new DateTime(1994, 3, 23, 22, 54, 44), state.UtcTime);
                // Altitude comes from GGA, and speed and heading from RMC, because the later
                // sentences do not set them.
                Assert.Equal(545.4f, state.Altitude);
                Assert.Equal(22.4f, state.Speed);
                Assert.Equal(84.4f, state.Heading);
                Satellite[] satellites = state.GetSatellitesInView();
                // The satellites of both GSV messages come out in the order they were sent.
                Assert.Equal(new[] { 1, 2, 12, 14, 31 }, Array.ConvertAll(satellites, s => s.Id));
                Assert.Equal(40, satellites[0].Elevation);
                Assert.Equal(83, satellites[0].Azimuth);
                Assert.Equal(46, satellites[0].SignalToNoiseRatio);
            }
        }

        [Fact]
        public void EachSentenceKindSetsItsFields()
        {
            GpsState rmc = Feed("$GPRMC,123519.25,A,4807.038,N,01131.000,W,022.4,084.4,230394,003.1,W*6A");
            // 123519.25 becomes 12:35:19 and 250 milliseconds.
            Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19, 250), rmc.UtcTime);
            Assert.Equal(Indicator.North, rmc.Latitude.Indicator);
            // 01131.000 W is -(11 + 31 / 60) = -11.516666.
            Assert.Equal(-11.516666f, rmc.Longitude.ToFloat(), 4);

            // GGA has no date: it keeps the date of the previous sentence, not the local day.
            GpsState gga = Feed("$GPRMC,235959,V,,,,,,,311299,,*00", "$GPGGA,000001,4807.038,S,01131.000,E,0,00,,12.5,M,,,,*00");
            // The time 000001 lands on 31 December 1999, the date from the RMC before it.
            Assert.Equal(new DateTime(1999, 12, 31, 0, 0, 1), gga.UtcTime);
            // The GGA fix quality of 0 reads as Invalid.
            Assert.Equal(Status.Invalid, gga.Status);
            Assert.Equal(Indicator.South, gga.Latitude.Indicator);
            Assert.Equal(12.5f, gga.Altitude);

            GpsState gll = Feed("$GPGLL,4916.45,S,12311.12,E,225444,V*31");
            Assert.Equal(Status.Invalid, gll.Status);
            // South makes the latitude negative: -(49 + 16.45 / 60).
            Assert.Equal(-49.274166f, gll.Latitude.ToFloat(), 4);
            Assert.Equal(new TimeSpan(22, 54, 44), gll.UtcTime.TimeOfDay);
        }

        [Fact]
        public void GsvGroupIsTakenOnlyWhenComplete()
        {
            GpsState state = Feed("$GPGSV,2,1,05,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75");
            // The first message of a two-message group alone adds nothing yet.
            Assert.Empty(state.GetSatellitesInView());

            // A group that skips a message is dropped; the satellites stay as they were.
            state.ProcessSentence("$GPGSV,3,1,05,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75");
            state.ProcessSentence("$GPGSV,3,3,05,31,10,120,20*7A");
            // Messages 1 and 3 of 3 arrive without 2, so the group is not taken.
            Assert.Empty(state.GetSatellitesInView());

            // An empty SNR means the satellite is not tracked: 0.
            state.ProcessSentence("$GPGSV,2,1,05,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75");
            state.ProcessSentence("$GPGSV,2,2,05,31,10,120,*7A");
            Satellite[] satellites = state.GetSatellitesInView();
            Assert.Equal(5, satellites.Length);
            // Satellite 31, the fifth one, has an empty SNR field and reads as 0.
            Assert.Equal(0, satellites[4].SignalToNoiseRatio);
        }

        [Fact]
        public void BadFieldsAreSkippedButAnUnknownStatusIsReported()
        {
            GpsState state = Feed("$GPRMC,123519,A,4807.038,N,01131.000,W,022.4,084.4,230394,003.1,W*6A");
            int modified = 0;
            state.Modified += delegate { modified++; };

            // A bad number stops the sentence; the state keeps what it had.
            state.ProcessSentence("$GPGGA,12x520,4807.038,S,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47");
            // A truncated sentence changes nothing either.
            state.ProcessSentence("$GPRMC,1235");
            Assert.Equal(Indicator.North, state.Latitude.Indicator);
            // Neither bad sentence raises Modified.
            Assert.Equal(0, modified);

            // The status letter X is neither A nor V, and it throws instead of being skipped.
            Assert.Throws<InvalidOperationException>(() => state.ProcessSentence("$GPGLL,4916.45,N,12311.12,W,225444,X*31"));
        }

        [Fact]
        public void ScannerFindsThePortThatSpeaksNmea()
        {
            using (Scratch scratch = new Scratch())
            {
                scratch.Port(3, scratch.File("modem", "ATZ\r\nOK\r\nRING\r\n"));
                // COM5 is set to a path that does not exist, yet the port is still listed.
                scratch.Port(5, Path.Combine(scratch.Folder, "no-such-device"));
                scratch.Port(6, scratch.File("gps", "garbage\r\n" + Nmea));
                CollectionAssertEquivalent(new[] { "COM3:", "COM5:", "COM6:" }, ComPortStream.GetAvailableComPorts());

                // Only COM6 yields NMEA within the two seconds, even after a garbage line; the
                // modem text on COM3 does not count.
                Assert.Equal("COM6:", GpsScanner.ScanAvailablePorts(TimeSpan.FromSeconds(2)));

                scratch.Port(6, null);
                // Once COM6 is cleared, no port yields NMEA and the scan returns an empty string.
                Assert.Equal(string.Empty, GpsScanner.ScanAvailablePorts(TimeSpan.FromSeconds(1)));
            }
        }

        [Fact]
        public void PortWithoutSettingFailsWithItsWin32Error()
        {
            var error = Assert.Throws<System.ComponentModel.Win32Exception>(() => new ComPortStream("COM9:", 4800));
            // Error 2 is the Win32 "file not found" code, raised because COM9 has no setting.
            Assert.Equal(2, error.NativeErrorCode);
            Assert.Equal("The system cannot find the file specified.", error.Message);
            Assert.Empty(ComPortStream.GetAvailableComPorts());
        }

        [Fact]
        public void DeviceAndManagerStayBehindTheKeyCheck()
        {
            Assert.Throws<SecurityException>(() => new GpsDevice("COM1:"));
            // The check runs in GpsManager's type initializer, so the SecurityException arrives
            // wrapped.
            var error = Assert.Throws<TypeInitializationException>(() => GpsManager.Default);
            Assert.IsType<SecurityException>(error.InnerException);
        }

        static void CollectionAssertEquivalent(string[] expected, string[] actual)
        {
            // Sorts the actual array in place, so the order GetAvailableComPorts returns does not
            // matter.
            Array.Sort(actual);
            Assert.Equal(expected, actual);
        }
    }
}
