using System;
using System.IO;
using System.Text;

namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	/// <summary>
	/// One network of a BSSID list (an NDIS_WLAN_BSSID or NDIS_WLAN_BSSID_EX record).
	/// </summary>
	public class Bss
	{
		// fields
		private string _bssid;
		private string _ssid;
		private bool _privacy;
		private int _rssi;
		private NetworkType _networkType;
		private DeviceConfiguration _configuration;
		private InfrastructureMode _infrastructureMode;
		private DataRate _supportedRates;
		private byte[] _rawData;

		/// <summary>
		/// Reads one record and leaves the reader after it, whatever its Length says. The 104-byte
		/// NDIS_WLAN_BSSID has 8 rate bytes; NDIS_WLAN_BSSID_EX has 16, then its IEs.
		/// </summary>
		internal static Bss FromReader(BinaryReader reader)
		{
			Bss bss = new Bss();
			long start = reader.BaseStream.Position;

			int length = reader.ReadInt32();
			bss._bssid = BitConverter.ToString(reader.ReadBytes(6));
			// reserved
			reader.ReadBytes(2);
			int ssidLength = Math.Min(reader.ReadInt32(), 32);
			bss._ssid = Encoding.UTF8.GetString(reader.ReadBytes(32), 0, ssidLength);
			bss._privacy = reader.ReadUInt32() != 0;
			bss._rssi = reader.ReadInt32();
			bss._networkType = (NetworkType) reader.ReadInt32();
			bss._configuration = DeviceConfiguration.FromReader(reader);
			bss._infrastructureMode = (InfrastructureMode) reader.ReadInt32();
			foreach (byte rate in reader.ReadBytes(length > 104 ? 16 : 8))
				bss._supportedRates |= ToDataRate(rate);

			reader.BaseStream.Position = start;
			bss._rawData = reader.ReadBytes(length);

			return bss;
		}

		/// <summary>
		/// Rates count 500 kbps and carry the basic-rate flag in their high bit: 0x82 is 1 Mbps.
		/// </summary>
		private static DataRate ToDataRate(byte rate)
		{
			switch (rate & 0x7f)
			{
				case 2: return DataRate.DataRate1Mbps;
				case 4: return DataRate.DataRate2Mbps;
				case 11: return DataRate.DataRate5dot5Mbps;
				case 22: return DataRate.DataRate11Mbps;
				case 12: return DataRate.DataRate6Mbps;
				case 18: return DataRate.DataRate9Mbps;
				case 24: return DataRate.DataRate12Mbps;
				case 36: return DataRate.DataRate18Mbps;
				case 48: return DataRate.DataRate24Mbps;
				case 72: return DataRate.DataRate36Mbps;
				case 96: return DataRate.DataRate48Mbps;
				case 108: return DataRate.DataRate54Mbps;
				default: return 0;
			}
		}

		private Bss()
		{
		}

		/// <summary>
		/// The MAC address as six hyphen-separated hex pairs, e.g. "00-0C-41-12-34-56".
		/// </summary>
		public string Bssid
		{
			get { return _bssid; }
		}

		public string Ssid
		{
			get { return _ssid; }
		}

		public bool Privacy
		{
			get { return _privacy; }
		}

		/// <summary>
		/// Signal strength in dBm.
		/// </summary>
		public int Rssi
		{
			get { return _rssi; }
		}

		/// <summary>
		/// Replaces the scanned RSSI, e.g. with the live one of the network the adapter is on.
		/// </summary>
		public void SetRssi(int rssi)
		{
			_rssi = rssi;
		}

		public NetworkType NetworkType
		{
			get { return _networkType; }
		}

		public DeviceConfiguration Configuration
		{
			get { return _configuration; }
		}

		public InfrastructureMode InfrastructureMode
		{
			get { return _infrastructureMode; }
		}

		public DataRate SupportedRates
		{
			get { return _supportedRates; }
		}

		/// <summary>
		/// The record as the driver returned it.
		/// </summary>
		public byte[] RawData
		{
			get { return _rawData; }
		}
	}
}
