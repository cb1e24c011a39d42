namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	/// <summary>
	/// One adapter bound to the NDISUIO driver, as IOCTL_NDISUIO_QUERY_BINDING reports it.
	/// </summary>
	public class DeviceBinding
	{
		private string _deviceName;
		private string _deviceDescription;

		internal DeviceBinding(string deviceName, string deviceDescription)
		{
			_deviceName = deviceName;
			_deviceDescription = deviceDescription;
		}

		public string DeviceName
		{
			get { return _deviceName; }
		}

		public string DeviceDescription
		{
			get { return _deviceDescription; }
		}
	}
}
