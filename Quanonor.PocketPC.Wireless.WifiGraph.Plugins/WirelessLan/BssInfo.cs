/*
 * Keeps a snapshot of one BSS entry: its BSSID, SSID, privacy flag, ad hoc mode, supported rates
 * and configuration. It also derives a display colour from the BSSID bytes. Equality, hashing,
 * ordering and the comparison operators all depend only on the BSSID string. This lets instances
 * act as keys in hashed or sorted collections.
 */
using System;
using System.Globalization;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan
{
	public class BssInfo : IComparable
	{
		private String _bssid;
		private String _ssid;
		private bool _isPrivacy;
		private bool _isAdHoc;
		private DataRate _supportedRates;
		private DeviceConfiguration _config;

		public BssInfo(Bss baseBss)
		{
			this._bssid = baseBss.Bssid;
			this._ssid = baseBss.Ssid;
			this._isPrivacy = baseBss.Privacy;
			// Only the Ibss infrastructure mode counts as ad hoc, and every other mode gives
			// false.
			this._isAdHoc = (baseBss.InfrastructureMode == InfrastructureMode.Ibss);
			this._supportedRates = baseBss.SupportedRates;
			this._config = baseBss.Configuration;
		}

		public string Bssid
		{
			get { return _bssid; }
		}

		public string Ssid
		{
			get { return _ssid; }
		}

		public bool IsPrivacy
		{
			get { return _isPrivacy; }
		}

		public bool IsAdHoc
		{
			get { return _isAdHoc; }
		}

		public DataRate SupportedRates
		{
			get { return _supportedRates; }
		}

		public DeviceConfiguration Configuration
		{
			get { return _config; }
		}

		/// <summary>
		/// 表示用の色を BSSID を元に生成
		/// </summary>
		public System.Drawing.Color Color
		{
			get
			{
				byte[] bs = new byte[6];
				// The BSSID must hold at least six '-'-separated hex blocks, each fitting in a
				// byte. Fewer blocks throw IndexOutOfRangeException, and a bad block throws
				// FormatException.
				string[] blocks = this.Bssid.Split('-');
				for(int i = 0; i < bs.Length; i++)
				{
					bs[i] = byte.Parse(blocks[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				}

				// The last byte is folded into all three channels, so BSSIDs that differ only in
				// their last byte still get different colours.
				int r = bs[0] ^ bs[2] ^ bs[5];
				int g = bs[1] ^ bs[3] ^ bs[5];
				int b = bs[4] ^ bs[5];

				// 薄くしないと線が見えない
				r = 255 - r / 51 * 51;
				// Integer division drops r to a multiple of 51, giving one of six levels that are
				// then inverted. For example, r = 122 becomes 122/51*51 = 102, and 255 - 102 =
				// 153. Each channel always stays between 0 and 255.
				g = 255 - g / 51 * 51;
				b = 255 - b / 51 * 51;

				return System.Drawing.Color.FromArgb(r, g, b);
			}
		}

		#region オーバーライド

		public override bool Equals(object obj)
		{
			if (obj is BssInfo)
			{
				BssInfo info = (BssInfo)obj;

				// The SSID and all other fields are ignored, so two snapshots of the same BSSID
				// are equal even if their SSIDs differ.
				if (info.Bssid.Equals(this.Bssid))
				{
					return true;
				}
			}

			return false;
		}

		public override int GetHashCode()
		{
			return this.Bssid.GetHashCode();
		}

		#endregion

		#region IComparable メンバ

		public int CompareTo(object obj)
		{
			if (obj is BssInfo)
			{
				BssInfo info = (BssInfo)obj;
				return this.Bssid.CompareTo(info.Bssid);
			}

			// A null or non-BssInfo argument sorts as greater than this instance instead of
			// throwing.
			return -1;
		}

		public static bool operator ==(BssInfo a, BssInfo b)
		{
			// The casts to object skip this overloaded operator, which would otherwise call itself
			// again. With them, two nulls are equal and a single null is unequal.
			if ((object)a == null)
			{
				return (object)b == null;
			}
			return a.Equals(b);
		}

		public static bool operator !=(BssInfo a, BssInfo b)
		{
			return !(a == b);
		}

		public static bool operator <(BssInfo a, BssInfo b)
		{
			return a.CompareTo(b) < 0;
		}

		public static bool operator >(BssInfo a, BssInfo b)
		{
			return a.CompareTo(b) > 0;
		}

		#endregion
	}
}
