using System;
using System.IO;

namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	/// <summary>
	/// Radio configuration of a network (NDIS_802_11_CONFIGURATION); immutable once read.
	/// </summary>
	public class DeviceConfiguration
	{
		// fields
		private TimeSpan _beaconPeriod;
		private TimeSpan _atimWindow;
		private int _dsConfig;
		private FrequencyHoppingConfiguration _frequencyHoppingConfiguration;

		/// <summary>
		/// Reads a length (ignored), the beacon period and ATIM window in 1024 microsecond units,
		/// the DS frequency in kHz, then the frequency hopping configuration.
		/// </summary>
		internal static DeviceConfiguration FromReader(BinaryReader reader)
		{
			DeviceConfiguration configuration = new DeviceConfiguration();

			// skip length
			reader.ReadUInt32();

			configuration._beaconPeriod = WifiDevice.From1024Microseconds(reader.ReadUInt32());
			configuration._atimWindow = WifiDevice.From1024Microseconds(reader.ReadUInt32());
			configuration._dsConfig = (int) reader.ReadUInt32();
			configuration._frequencyHoppingConfiguration = FrequencyHoppingConfiguration.FromReader(reader);

			return configuration;
		}

		private DeviceConfiguration()
		{
		}

		public TimeSpan BeaconPeriod
		{
			get { return _beaconPeriod; }
		}

		public TimeSpan AtimWindow
		{
			get { return _atimWindow; }
		}

		/// <summary>
		/// Frequency in kHz, e.g. 2437000 for channel 6.
		/// </summary>
		public int DsConfig
		{
			get { return _dsConfig; }
		}

		public FrequencyHoppingConfiguration FrequencyHoppingConfiguration
		{
			get { return _frequencyHoppingConfiguration; }
		}
	}
}
