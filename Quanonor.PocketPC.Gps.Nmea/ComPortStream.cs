/*
 * Exposes a serial port, opened through native calls, as a non-seekable Stream. The constructor
 * maps the baud rate and opens the port. It then reads, edits and writes back the port's DCB and
 * timeout settings, so a constructed object holds an open, configured handle. Read returns at once
 * with whatever bytes are buffered, possibly none, because of the timeouts chosen in SetTimeouts.
 * Write loops until every byte is taken. Close releases the handle and marks the object closed by
 * zeroing it.
 */
using System;
using System.IO;

namespace Quanonor.PocketPC.Gps.Nmea
{
	/// <summary>
	/// ComPortStream is a core part of the Quanonor GPS/NMEA library.
	/// This class exposes a Stream interface to a com port.  It has
	/// been written for use on the Pocket PC platform to interface to
	/// systems with GPS hardware.  This class uses PInvoke
	/// to access native functions.
	/// </summary>
	public class ComPortStream : System.IO.Stream
	{
		private string comPort;
		private DCB.DCBBaudRate baudRate;

		/// <summary>
		/// IntPtr.Zero marks a closed stream; Close both checks and restores it.
		/// </summary>
		private IntPtr handle = IntPtr.Zero;


		public ComPortStream(string comPort, int baudRate)
		{
			// Only the rates listed here are accepted. For example, 4800 becomes CBR4800, while
			// 5000 throws ArgumentException before any port is opened.
			switch(baudRate)
			{
				case 110:
					this.baudRate = DCB.DCBBaudRate.CBR110;
					break;

				case 300:
					this.baudRate = DCB.DCBBaudRate.CBR300;
					break;

				case 600:
					this.baudRate = DCB.DCBBaudRate.CBR600;
					break;

				case 1200:
					this.baudRate = DCB.DCBBaudRate.CBR1200;
					break;

				case 2400:
					this.baudRate = DCB.DCBBaudRate.CBR2400;
					break;

				case 4800:
					this.baudRate = DCB.DCBBaudRate.CBR4800;
					break;

				case 9600:
					this.baudRate = DCB.DCBBaudRate.CBR9600;
					break;

				case 14400:
					this.baudRate = DCB.DCBBaudRate.CBR14400;
					break;

				case 19200:
					this.baudRate = DCB.DCBBaudRate.CBR19200;
					break;

				case 38400:
					this.baudRate = DCB.DCBBaudRate.CBR38400;
					break;

				case 56000:
					this.baudRate = DCB.DCBBaudRate.CBR56000;
					break;

				case 57600:
					this.baudRate = DCB.DCBBaudRate.CBR57600;
					break;

				case 115200:
					this.baudRate = DCB.DCBBaudRate.CBR115200;
					break;

				case 128000:
					this.baudRate = DCB.DCBBaudRate.CBR128000;
					break;

				case 256000:
					this.baudRate = DCB.DCBBaudRate.CBR256000;
					break;

				default:
					throw new ArgumentException("invalid baudrate");
			}

			this.comPort = comPort;

			CreateFile();
		}

		/// <summary>
		/// Lists the serial ports of the device, as names such as "COM4:". The device list comes
		/// from EnumDevices as a UTF-16 multi-string, read again into a larger buffer while it
		/// does not fit.
		/// </summary>
		public static unsafe string[] GetAvailableComPorts()
		{
			byte[] buffer = new byte[256];
			int length;
			uint ret;

			do
			{
				// length goes in as the buffer's capacity and comes back set by EnumDevices, so it
				// must be reset on every pass.
				length = buffer.Length;
				fixed (byte * ptr = &buffer[0])
				{
					ret = Window.EnumDevices(ptr, &length);
				}
				if (ret == Window.ERROR_MORE_DATA || ret == Window.ERROR_INSUFFICIENT_BUFFER)
					buffer = new byte[Math.Max(length, buffer.Length * 2)];
			} while (ret == Window.ERROR_MORE_DATA || ret == Window.ERROR_INSUFFICIENT_BUFFER);

			if (ret == Window.ERROR_NO_MORE_DEVICES)
				return new string[0];
			if (ret != Window.ERROR_SUCCESS)
				throw new System.ComponentModel.Win32Exception((int) ret);

			System.Collections.ArrayList ports = new System.Collections.ArrayList();
			// Names are separated by NUL characters. The empty strings left by trailing
			// terminators do not start with "COM" and are dropped, along with every non-COM
			// device.
			foreach (string name in System.Text.Encoding.Unicode.GetString(buffer, 0, length).Split('\0'))
			{
				if (name.StartsWith("COM"))
					ports.Add(name);
			}
			return (string[]) ports.ToArray(typeof(string));
		}

		public string ComPort
		{
			get
			{
				return this.comPort;
			}
		}

		private void CreateFile()
		{
			// Share mode 0 requests exclusive access, and OPEN_EXISTING fails for a port that does
			// not exist. Both failures surface as the native exception below.
			handle = Window.CreateFile(comPort, Window.GENERIC_READ | Window.GENERIC_WRITE, 0, IntPtr.Zero, Window.OPEN_EXISTING, Window.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
			// -1 is the invalid handle value that CreateFile returns on failure.
			if (handle.ToInt32() == -1)
				throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();

			// Baud rate and timeouts are applied after the handle exists; if either throws, the
			// handle opened here is closed so the port is not left locked.
			try
			{
				SetBaudRate();
				SetTimeouts();
			}
			catch
			{
				Window.CloseHandle(handle);
				throw;
			}
		}

		/// <summary>
		/// Reads the current DCB and changes only the baud rate, so every other line setting the
		/// driver holds is written back unchanged. The buffer is sized by serializing an empty DCB,
		/// which is 28 bytes.
		/// </summary>
		private unsafe void SetBaudRate()
		{
			byte[] temp;
			bool ret;

			DCB dcb = new DCB();

			temp = dcb.ToArray();
			fixed (byte * ptr = &temp[0])
			{
				ret = Window.GetCommState(handle, ptr);
				if (ret == false)
					throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();
			}

			dcb = DCB.FromBinary(temp);
			dcb.BaudRate = this.baudRate;
			temp = dcb.ToArray();
			
			fixed(byte *ptr =&temp[0])
			{
				ret = Window.SetCommState(handle, ptr );
				if (ret == false)
					throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();
			}
		}

		/// <summary>
		/// With ReadIntervalTimeout at MAXDWORD and both total read values at zero, ReadFile
		/// returns immediately with the bytes already received, even zero. A write may take 10 ms
		/// per byte plus 1000 ms, so 100 bytes get 2000 ms.
		/// </summary>
		private unsafe void SetTimeouts()
		{
			byte[] temp;
			bool ret;

			CommTimeouts ct = new CommTimeouts();

			temp = ct.ToArray();
			fixed (byte * ptr = &temp[0])
			{
				ret = Window.GetCommTimeouts(handle, ptr);
				if (ret == false)
					throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();
			}

			ct = CommTimeouts.FromBinary(temp);
			ct.ReadIntervalTimeout = Window.MAXDWORD;
			ct.ReadTotalTimeoutMultiplier = 0;
			ct.ReadTotalTimeoutConstant = 0;
			ct.WriteTotalTimeoutMultiplier = 10;
			ct.WriteTotalTimeoutConstant = 1000;
			temp = ct.ToArray();

			fixed (byte * ptr = &temp[0])
			{
				ret = Window.SetCommTimeouts(handle, ptr );
				if (ret == false)
					throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();
			}
		}

		// Stream Interface Implementation
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

        public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			bool ret;
			int read;
			
			// Pinning keeps the array in place while the native call fills it from offset onward.
			fixed (byte * ptr = &buffer[offset])
			{
				ret = Window.ReadFile(handle, ptr, count, out read, IntPtr.Zero);
				if (ret == false)
					throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();
			}

			// Zero means nothing had arrived yet, not end of stream; GpsDevice's loop depends on
			// this.
			return read;
		}

        public override unsafe void Write(byte[] buffer, int offset, int count)
		{
			bool ret;
			int written;
			int n = count;

			while (n > 0)
			{
				// Resumes after the bytes already taken. With count 10 and 6 written on the first
				// pass, n becomes 4 and the next call starts at offset + 6.
				fixed (byte * ptr = &buffer[offset + count - n])
				{
					ret = Window.WriteFile(handle, ptr, n, out written, IntPtr.Zero);
					if (ret == false)
						throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();
					// The write timeout passed with nothing taken, so the loop would never end.
					if (written == 0)
						throw new TimeoutException();
				}

				n -= written;
			}
		}

		/// <summary>
		/// Nothing is buffered in managed code, so there is nothing to flush.
		/// </summary>
		public override void Flush()
		{

		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Close()
		{
			base.Close();

			// A second Close finds the handle zeroed and throws ObjectDisposedException, after
			// base.Close has already run again.
			if (handle == IntPtr.Zero)
				throw new ObjectDisposedException("COMPortStream");

			Window.CloseHandle(handle);
			handle = IntPtr.Zero;
		}
	}
}
