/*
 * Holds the five serial timeout values in native order and converts them to and from the 20-byte
 * little-endian form that the native timeout calls read and fill. ComPortStream uses it
 * read-modify-write: it serializes an empty instance to size a buffer and lets GetCommTimeouts
 * fill it. It then parses that buffer, changes fields and serializes again.
 */
using System.IO;

namespace Quanonor.PocketPC.Gps.Nmea
{
	internal struct CommTimeouts
	{
		public uint ReadIntervalTimeout;
		public uint ReadTotalTimeoutMultiplier;
		public uint ReadTotalTimeoutConstant;
		public uint WriteTotalTimeoutMultiplier;
		public uint WriteTotalTimeoutConstant;

		public static CommTimeouts FromBinary(byte[] data)
		{
			return FromBinary(data, 0, data.Length);
		}

		public static CommTimeouts FromBinary(byte[] data, int index, int count)
		{
			return new CommTimeouts(data, index, count);
		}

		/// <summary>
		/// Reads the first 20 bytes of the slice. Extra bytes are ignored, and a shorter slice
		/// throws EndOfStreamException.
		/// </summary>
		private CommTimeouts(byte [] data, int index, int count)
		{
			MemoryStream stream = null;
			BinaryReader reader = null;

			try
			{
				stream = new MemoryStream(data, index, count, false);
				reader = new BinaryReader(stream);

				ReadIntervalTimeout = reader.ReadUInt32();
				ReadTotalTimeoutMultiplier = reader.ReadUInt32();
				ReadTotalTimeoutConstant = reader.ReadUInt32();
				WriteTotalTimeoutMultiplier = reader.ReadUInt32();
				WriteTotalTimeoutConstant = reader.ReadUInt32();
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (stream != null)
					stream.Close();

			}
		}

		/// <summary>
		/// The write order here must match the constructor's read order, or a round trip would swap
		/// values between fields.
		/// </summary>
		public byte[] ToArray()
		{
			MemoryStream stream = null;
			BinaryWriter writer = null;

			try
			{
				stream = new MemoryStream();
				writer = new BinaryWriter(stream);

				writer.Write(ReadIntervalTimeout);
				writer.Write(ReadTotalTimeoutMultiplier);
				writer.Write(ReadTotalTimeoutConstant);
				writer.Write(WriteTotalTimeoutMultiplier);
				writer.Write(WriteTotalTimeoutConstant);

				return stream.ToArray();
			}
			finally
			{
				if (writer != null)
					writer.Close();
				if (stream != null)
					stream.Close();
			}
		}
	}
}
