/*
 * Mirrors the native serial device control block as a struct that converts to and from 28
 * little-endian bytes in native field order. The options packed into Flag are exposed as boolean
 * and two-bit properties built on GetBoolean and SetBoolean. ComPortStream parses the device's
 * block here, sets BaudRate and serializes it back, so every field must survive the round trip
 * unchanged.
 */
using System;
using System.IO;

namespace Quanonor.PocketPC.Gps.Nmea
{
	internal struct DCB
	{
		// Fields
		public uint DCBLength; 
		/// <summary>
		/// Kept as an enum but stored as four bytes. An undefined rate read from the device, such
		/// as 9000, still yields an enum holding 9000 rather than an error.
		/// </summary>
		public DCB.DCBBaudRate BaudRate;
		public uint Flag;
		public ushort Reserved;
		public ushort XonLim; 
		public ushort XoffLim;
		public byte ByteSize; 
		public DCB.DCBParity Parity; 
		public DCB.DCBStopBits StopBits; 
		public byte XonChar; 
		public byte XoffChar;
		public byte ErrorChar;
		public byte EofChar; 
		public byte EvtChar; 
		public ushort Reserved1;

		public enum DCBBaudRate: int
		{
			CBR110 = 110,
			CBR300 = 300,
			CBR600 = 600,
			CBR1200 =1200,
			CBR2400 = 2400,
			CBR4800 = 4800,
			CBR9600 = 9600,
			CBR14400 = 14400,
			CBR19200 = 19200,
			CBR38400 = 38400,
			CBR56000 = 56000,
			CBR57600 = 57600,
			CBR115200 = 115200,
			CBR128000 = 128000,
			CBR256000 = 256000,
		}

		// Parity Mode Settings
		public enum DCBParity: int
		{
			EvenParity = 0,
			MarkParity = 1,
			NoParity = 2,
			OddParity = 3,
			SpaceParity = 4
		}

		// Stop Bit Settings
		public enum DCBStopBits: int
		{
			OneStopBit = 0,
			One5StopBits = 1,
			TwoStopBits = 2
		}

		// DTR Control Options
		public enum DTRControl: int
		{
			Disable = 0,
			Enable = 1,
			Handshake = 2
		}

		/// <summary>
		/// Widens Flag to long before masking it with the int mask. With Flag 0x8000 and mask
		/// 0x8000 the result is true.
		/// </summary>
		public bool GetBoolean(uint flag, int bitMask)
		{
			return (((long) flag & bitMask) != 0);
		}

		public uint SetBoolean(uint flag, uint bitMask, bool value)
		{
			// Clears the bit by masking with 0xffff XOR bitMask, then ORs it back in when value is
			// true. Flag 0x0011, mask 0x10 and false give 0x0001. The mask keeps only the low 16
			// bits, so every setter also clears any bit above bit 15.
			return (uint) ((flag & (0xffff ^ bitMask)) | (value ? bitMask : 0));
		}

		public bool Binary
		{
			get 
			{
				return GetBoolean(Flag, 0x8000);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x8000, value);
			}

		}

		public bool ParityChecking
		{
			get 
			{
				return GetBoolean(Flag, 0x4000);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x4000, value);
			}

		}

		public bool OutxCtsFlow
		{
			get 
			{
				return GetBoolean(Flag, 0x2000);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x2000, value);
			}
		}

		public bool OutxDsrFlow
		{
			get 
			{
				return GetBoolean(Flag, 0x1000);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x1000, value);
			}
		}

		public DCB.DTRControl DtrControl
		{
			get 
			{
				// A two-bit field at bits 10 and 11. Flag 0x800 gives (0x800 & 0xc00) >> 10 = 2,
				// which is Handshake.
				return (DCB.DTRControl) Enum.ToObject(typeof(DCB.DTRControl), (uint) ((Flag & 0xc00) >> 10));
			}
			set 
			{
				// 0xf3ff clears bits 10 and 11, and, as in SetBoolean, every bit above 15, before
				// the new value is shifted into place.
				Flag = (uint) ((Flag & 0xf3ff) | (int) value << 10);
			}
		}
		
		public bool DsrSensitivity
		{
			get 
			{
				return GetBoolean(Flag, 0x200);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x200, value);
			}
		}

		public bool TXContinueOnXoff
		{
			get 
			{
				return GetBoolean(Flag, 0x100);
			}	
			set
			{
				Flag = SetBoolean(Flag, 0x100, value);
			}
		}

		public bool OutX  
		{
			get 
			{
				return GetBoolean(Flag, 0x80);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x80, value);
			}
		}

		public bool InX  
		{
			get 
			{
				return GetBoolean(Flag, 0x40);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x40, value);
			}
		}

		public bool ReplaceErrorChar  
		{
			get 
			{
				return GetBoolean(Flag, 0x20);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x20, value);
			}
		}

		public bool Null  
		{
			get 
			{
				return GetBoolean(Flag, 0x10);
			}
			set
			{
				Flag = SetBoolean(Flag, 0x10, value);
			}
		}

		// RTS Control Flow Options
		public enum RTSControl: int
		{
			Disable = 0,
			Enable = 1,
			Handshake = 2,
			Toggle = 3
		}

		public DCB.RTSControl RtsControl
		{
			get 
			{
				// A two-bit field at bits 2 and 3. Flag 0xc gives 3, which is Toggle.
				return (RTSControl) Enum.ToObject(typeof(DCB.RTSControl), (uint) ((Flag & 0xc) >> 2));
			}
			set 
			{
				Flag = (uint) ((Flag & 0xfff3) | (int) value << 2);
			}
		}

		public bool AbortOnError
		{
			get 
			{
				return GetBoolean(Flag, 0x2);
			}
			set 
			{
				Flag = SetBoolean(Flag, 0x2, value);
			}
		}


		public static DCB FromBinary(byte[] data)
		{
			return FromBinary(data, 0, data.Length);
		}

		public static DCB FromBinary(byte[] data, int index, int count)
		{
			return new DCB(data, index, count);
		}

		/// <summary>
		/// The read order and widths fix the 28-byte layout: three uints, three ushorts, eight
		/// single bytes, then one ushort.
		/// </summary>
		private DCB(byte[] data, int index, int count)
		{
			MemoryStream stream = null;
			BinaryReader reader = null;

			try
			{
				stream = new MemoryStream(data, index, count, false);
				reader = new BinaryReader(stream);

				DCBLength = reader.ReadUInt32();
				BaudRate = (DCB.DCBBaudRate) Enum.ToObject(typeof(DCB.DCBBaudRate), reader.ReadUInt32());
				Flag = reader.ReadUInt32();

				Reserved = reader.ReadUInt16();
				XonLim = reader.ReadUInt16();
				XoffLim = reader.ReadUInt16();

				ByteSize = reader.ReadByte();
				// Parity and stop bits take one byte each despite their int enums. ToArray narrows
				// them back to one byte so both directions agree on size.
				Parity = (DCB.DCBParity) Enum.ToObject(typeof(DCB.DCBParity), reader.ReadByte());
				StopBits = (DCB.DCBStopBits) Enum.ToObject(typeof(DCB.DCBStopBits), reader.ReadByte());
				
				XonChar = reader.ReadByte();
				XoffChar = reader.ReadByte();
				ErrorChar = reader.ReadByte();
				EofChar = reader.ReadByte();
				EvtChar = reader.ReadByte();

				Reserved1 = reader.ReadUInt16();
			}
			finally
			{
				if (stream != null)
					stream.Close();
				if (reader != null)
					reader.Close();
			}
		}

		public byte[] ToArray()
		{
			MemoryStream stream = null;
			BinaryWriter writer = null;

			try
			{
				stream = new MemoryStream();
				writer = new BinaryWriter(stream);

				writer.Write(DCBLength);
				// BaudRate goes out as a four-byte uint, matching the constructor's read. This
				// keeps the serialized size at 28 bytes, the size ComPortStream uses for the
				// GetCommState buffer.
				writer.Write((uint) BaudRate);
				writer.Write(Flag);
				writer.Write(Reserved);
				writer.Write(XonLim);
				writer.Write(XoffLim);
				writer.Write(ByteSize);
				writer.Write((byte) Parity);
				writer.Write((byte) StopBits);
				writer.Write(XonChar);
				writer.Write(XoffChar);
				writer.Write(ErrorChar);
				writer.Write(EofChar);
				writer.Write(EvtChar);
				writer.Write(Reserved1);
				
				return stream.ToArray();
			}
			finally
			{
				if (stream != null)
					stream.Close();
				if (writer != null)
					writer.Close();
			}

		}
	}
}
