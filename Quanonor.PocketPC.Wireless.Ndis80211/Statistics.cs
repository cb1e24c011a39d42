/*
 * Holds a snapshot of twelve counters read from a driver buffer. Only FromReader creates
 * instances, and the getters return the values unchanged.
 */
using System.IO;


namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	public class Statistics
	{
		// fields
		private long _transmittedFragmentCount;
		private long _multicastTransmittedFrameCount;
		private long _failedCount;
		private long _retryCount;
		private long _multipleRetryCount;
		private long _rtsSuccessCount;
		private long _rtsFailureCount;
		private long _ackFailureCount;
		private long _frameDuplicateCount;
		private long _receivedFragmentCount;
		private long _multicastReceivedFrameCount;
		private long _fcsErrorCount;

		/// <summary>
		/// Reads a 4-byte length, which is skipped without checking, then twelve signed 64-bit
		/// counters in a fixed order, 100 bytes in total. The reader must sit at the start of the
		/// structure, and the read order must match its layout, because each value is taken purely
		/// by position. A stream that ends before 100 bytes makes BinaryReader throw
		/// EndOfStreamException.
		/// </summary>
		internal static Statistics FromReader(BinaryReader reader)
		{
			Statistics statistics = new Statistics();

			// skip length
			reader.ReadUInt32();

			// read statistics
			statistics._transmittedFragmentCount = reader.ReadInt64();
			statistics._multicastTransmittedFrameCount = reader.ReadInt64();
			statistics._failedCount = reader.ReadInt64();
			statistics._retryCount = reader.ReadInt64();
			statistics._multipleRetryCount = reader.ReadInt64();
			statistics._rtsSuccessCount = reader.ReadInt64();
			statistics._rtsFailureCount = reader.ReadInt64();
			statistics._ackFailureCount = reader.ReadInt64();
			statistics._frameDuplicateCount = reader.ReadInt64();
			statistics._receivedFragmentCount = reader.ReadInt64();
			statistics._multicastReceivedFrameCount = reader.ReadInt64();
			statistics._fcsErrorCount = reader.ReadInt64();

			return statistics;
		}

		/// <summary>
		/// Private so that every instance comes from FromReader with all twelve counters filled.
		/// </summary>
		private Statistics()
		{
		}

		public long TransmittedFragmentCount
		{
			get { return _transmittedFragmentCount; }
		}

		public long MulticastTransmittedFrameCount
		{
			get { return _multicastTransmittedFrameCount; }
		}

		public long FailedCount
		{
			get { return _failedCount; }
		}

		public long RetryCount
		{
			get { return _retryCount; }
		}

		public long MultipleRetryCount
		{
			get { return _multipleRetryCount; }
		}

		public long RtsSuccessCount
		{
			get { return _rtsSuccessCount; }
		}

		public long RtsFailureCount
		{
			get { return _rtsFailureCount; }
		}

		public long AckFailureCount
		{
			get { return _ackFailureCount; }
		}

		public long FrameDuplicateCount
		{
			get { return _frameDuplicateCount; }
		}

		public long ReceivedFragmentCount
		{
			get { return _receivedFragmentCount; }
		}

		public long MulticastReceivedFrameCount
		{
			get { return _multicastReceivedFrameCount; }
		}

		public long FcsErrorCount
		{
			get { return _fcsErrorCount; }
		}
	}
}
