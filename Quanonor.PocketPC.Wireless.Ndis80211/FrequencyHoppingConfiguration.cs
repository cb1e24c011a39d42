/*
 * Holds a read-only frequency-hopping configuration parsed from a driver buffer. FromReader is the
 * only way to build one, and Clone copies it field by field.
 */
using System;
using System.IO;


namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	public class FrequencyHoppingConfiguration : ICloneable
	{
		// fields
		private int _hopPattern;
		private int _hopSet;
		private TimeSpan _dwellTime;

		/// <summary>
		/// Consumes 16 bytes: a length that is read but not checked, then the hop pattern, hop set
		/// and dwell time. Unsigned values above int.MaxValue become negative when cast.
		/// </summary>
		internal static FrequencyHoppingConfiguration FromReader(BinaryReader reader)
		{
			FrequencyHoppingConfiguration fhConfig = new FrequencyHoppingConfiguration();

			// skip length
			reader.ReadUInt32();

			// hop pattern
			fhConfig._hopPattern = (int) reader.ReadUInt32();

			// hop set
			fhConfig._hopSet = (int) reader.ReadUInt32();

			// dwell time
			fhConfig._dwellTime = WifiDevice.From1024Microseconds(reader.ReadUInt32());

			return fhConfig;
		}

		private FrequencyHoppingConfiguration()
		{
		}

		private FrequencyHoppingConfiguration(FrequencyHoppingConfiguration fhConfig)
		{
			this._hopPattern = fhConfig._hopPattern;
			this._hopSet = fhConfig._hopSet;
			this._dwellTime = fhConfig._dwellTime;
		}

		public int HopPattern
		{
			get { return _hopPattern; }
		}

		public int HopSet
		{
			get { return _hopSet; }
		}

		public TimeSpan DwellTime
		{
			get { return _dwellTime; }
		}


		public object Clone()
		{
			return new FrequencyHoppingConfiguration(this);
		}

	}
}
