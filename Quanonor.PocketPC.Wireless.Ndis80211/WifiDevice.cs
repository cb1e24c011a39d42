using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Quanonor.PocketPC.TheLibrary;

namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	/// <summary>
	/// A wireless LAN adapter, reached through the NDISUIO driver ("UIO1:"): its 802.11 OIDs are
	/// queried and set with DeviceIoControl. Every failure throws a Win32Exception.
	/// </summary>
	public class WifiDevice : IDisposable
	{
		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint OPEN_EXISTING = 3;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

		private const uint IOCTL_NDISUIO_OPEN_DEVICE = 0x0012C800;
		private const uint IOCTL_NDISUIO_QUERY_OID_VALUE = 0x0012C804;
		private const uint IOCTL_NDISUIO_QUERY_BINDING = 0x0012C80C;
		private const uint IOCTL_NDISUIO_SET_OID_VALUE = 0x0012C814;

		private const uint OID_802_11_BSSID = 0x0D010101;
		private const uint OID_802_11_SSID = 0x0D010102;
		private const uint OID_802_11_INFRASTRUCTURE_MODE = 0x0D010108;
		private const uint OID_802_11_BSSID_LIST_SCAN = 0x0D01011A;
		private const uint OID_802_11_RSSI = 0x0D010206;
		private const uint OID_802_11_POWER_MODE = 0x0D010216;
		private const uint OID_802_11_BSSID_LIST = 0x0D010217;

		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		private const int ERROR_NO_MORE_ITEMS = 259;

		/// <summary>
		/// NDISUIO_QUERY_OID and NDISUIO_SET_OID start with the OID and a device name pointer, which
		/// stays null because the handle is opened on the device; the data follows.
		/// </summary>
		private static readonly int OidHeaderSize = 2 * IntPtr.Size;

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize, byte[] lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		private DeviceBinding _binding;
		private IntPtr _handle;

		public WifiDevice(DeviceBinding binding)
		{
			_binding = binding;
			_handle = IntPtr.Zero;
		}

		/// <summary>
		/// NDIS times count 1024 microseconds, so a beacon period of 100 is 102.4 ms.
		/// </summary>
		public static TimeSpan From1024Microseconds(uint value)
		{
			return TimeSpan.FromTicks(value * 10240L);
		}

		/// <summary>
		/// Lists the adapters bound to NDISUIO.
		/// </summary>
		public static DeviceBinding[] QueryBindings()
		{
			DeviceBindingCollection bindings = new DeviceBindingCollection();
			IntPtr handle = OpenDriver();
			try
			{
				// NDISUIO_QUERY_BINDING: the binding index, then the offset and byte length of the
				// device name and of the description, which follow as UTF-16 text.
				byte[] buffer = new byte[1024];
				for (int index = 0; ; index++)
				{
					int returned = 0;
					Array.Clear(buffer, 0, buffer.Length);
					BitConverter.GetBytes(index).CopyTo(buffer, 0);
					if (!DeviceIoControl(handle, IOCTL_NDISUIO_QUERY_BINDING, buffer, buffer.Length, buffer, buffer.Length, ref returned, IntPtr.Zero))
					{
						if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
							break;
						throw Win32Error.CreateNativeException();
					}
					bindings.Add(new DeviceBinding(ReadBindingString(buffer, 4), ReadBindingString(buffer, 12)));
				}
			}
			finally
			{
				CloseHandle(handle);
			}

			DeviceBinding[] result = new DeviceBinding[bindings.Count];
			bindings.CopyTo(result, 0);
			return result;
		}

		private static string ReadBindingString(byte[] buffer, int field)
		{
			return Encoding.Unicode.GetString(buffer, BitConverter.ToInt32(buffer, field), BitConverter.ToInt32(buffer, field + 4)).TrimEnd('\0');
		}

		private static IntPtr OpenDriver()
		{
			IntPtr handle = CreateFile("UIO1:", GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
			if (handle == new IntPtr(-1))
				throw Win32Error.CreateNativeException();
			return handle;
		}

		/// <summary>
		/// Opens the driver on this adapter; the queries and sets below need it.
		/// </summary>
		public void Open()
		{
			_handle = OpenDriver();

			byte[] name = Encoding.Unicode.GetBytes(DeviceName + "\0");
			int returned = 0;
			if (!DeviceIoControl(_handle, IOCTL_NDISUIO_OPEN_DEVICE, name, name.Length, null, 0, ref returned, IntPtr.Zero))
			{
				Exception exception = Win32Error.CreateNativeException();
				Dispose();
				throw exception;
			}
		}

		public void Dispose()
		{
			if (_handle != IntPtr.Zero)
			{
				CloseHandle(_handle);
				_handle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Queries an OID, asking again with the size the driver wants if the data does not fit.
		/// </summary>
		private byte[] QueryOid(uint oid, int size)
		{
			for (;;)
			{
				byte[] buffer = new byte[OidHeaderSize + size];
				BitConverter.GetBytes(oid).CopyTo(buffer, 0);
				int returned = 0;
				if (DeviceIoControl(_handle, IOCTL_NDISUIO_QUERY_OID_VALUE, buffer, buffer.Length, buffer, buffer.Length, ref returned, IntPtr.Zero))
				{
					byte[] data = new byte[Math.Max(0, returned - OidHeaderSize)];
					Array.Copy(buffer, OidHeaderSize, data, 0, data.Length);
					return data;
				}
				if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER || returned <= buffer.Length)
					throw Win32Error.CreateNativeException();
				size = returned - OidHeaderSize;
			}
		}

		private void SetOid(uint oid, byte[] data)
		{
			byte[] buffer = new byte[OidHeaderSize + data.Length];
			BitConverter.GetBytes(oid).CopyTo(buffer, 0);
			data.CopyTo(buffer, OidHeaderSize);
			int returned = 0;
			if (!DeviceIoControl(_handle, IOCTL_NDISUIO_SET_OID_VALUE, buffer, buffer.Length, null, 0, ref returned, IntPtr.Zero))
				throw Win32Error.CreateNativeException();
		}

		public string DeviceName
		{
			get { return _binding.DeviceName; }
		}

		/// <summary>
		/// The MAC address of the access point the adapter is on, e.g. "00-0C-41-12-34-56".
		/// </summary>
		public string Bssid
		{
			get { return BitConverter.ToString(QueryOid(OID_802_11_BSSID, 6), 0, 6); }
		}

		/// <summary>
		/// The network name, up to 32 bytes (NDIS_802_11_SSID: a length, then the bytes).
		/// </summary>
		public string Ssid
		{
			get
			{
				byte[] data = QueryOid(OID_802_11_SSID, 36);
				return Encoding.UTF8.GetString(data, 4, Math.Min(BitConverter.ToInt32(data, 0), 32));
			}
			set
			{
				byte[] ssid = Encoding.UTF8.GetBytes(value);
				byte[] data = new byte[36];
				BitConverter.GetBytes(Math.Min(ssid.Length, 32)).CopyTo(data, 0);
				Array.Copy(ssid, 0, data, 4, Math.Min(ssid.Length, 32));
				SetOid(OID_802_11_SSID, data);
			}
		}

		public InfrastructureMode InfrastructureMode
		{
			get { return (InfrastructureMode) BitConverter.ToInt32(QueryOid(OID_802_11_INFRASTRUCTURE_MODE, 4), 0); }
			set { SetOid(OID_802_11_INFRASTRUCTURE_MODE, BitConverter.GetBytes((int) value)); }
		}

		public PowerMode PowerMode
		{
			get { return (PowerMode) BitConverter.ToInt32(QueryOid(OID_802_11_POWER_MODE, 4), 0); }
			set { SetOid(OID_802_11_POWER_MODE, BitConverter.GetBytes((int) value)); }
		}

		/// <summary>
		/// Signal strength of the access point the adapter is on, in dBm.
		/// </summary>
		public int Rssi
		{
			get { return BitConverter.ToInt32(QueryOid(OID_802_11_RSSI, 4), 0); }
		}

		/// <summary>
		/// Asks the adapter to scan; BssidList then reports what it found.
		/// </summary>
		public void ScanBssidList()
		{
			SetOid(OID_802_11_BSSID_LIST_SCAN, new byte[0]);
		}

		/// <summary>
		/// The networks of the last scan (NDIS_802_11_BSSID_LIST: a count, then the records).
		/// </summary>
		public Bss[] BssidList
		{
			get
			{
				using (BinaryReader reader = new BinaryReader(new MemoryStream(QueryOid(OID_802_11_BSSID_LIST, 4096))))
				{
					Bss[] list = new Bss[reader.ReadInt32()];
					for (int i = 0; i < list.Length; i++)
						list[i] = Bss.FromReader(reader);
					return list;
				}
			}
		}
	}
}
