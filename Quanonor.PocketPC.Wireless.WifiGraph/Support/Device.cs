/*
 * Holds one device's name, its slot type and its environments, each environment with its own
 * support flag, and orders devices by name.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Support
{
	public class Device : IComparable
	{
		public Device(string name, DeviceType type, Environ[] environs)
		{
			_environs = environs;
			_name = name;
			_type = type;
		}

		public Environ[] GetEnvirons()
		{
			return _environs;
		}

		public string Name
		{
			get { return _name; }
		}

		public SupportMode SupportMode
		{
			get
			{
				// Counts supported and unsupported environments. With 3 of 3 supported the result
				// is FullySupported, with 2 of 3 it is PartiallySupported, and with none supported
				// it is NotSupported, including a device with no environments.
				int yes = 0;
				int no = 0;

				foreach (Environ env in GetEnvirons())
				{
					if (env.IsSupported == true)
						yes++;
					else
						no++;
				}

				if (yes > 0)
				{
					if (no == 0)
						return SupportMode.FullySupported;

					return SupportMode.PartiallySupported;
				}
				else
				{
					return SupportMode.NotSupported;
				}
			}
		}

		public DeviceType Type
		{
			get { return _type; }
		}

		#region IComparable implementation
		/// <summary>
		/// Compares names with string.CompareTo. Any object that is not a Device sorts after this
		/// one.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			if (obj is Device)
			{
				Device that = (Device)obj;
				return this.Name.CompareTo(that.Name);
			}

			return -1;
		}
		#endregion IComparable implementation

		#region Private fields
		private Environ[] _environs;
		private string _name;
		private DeviceType _type;
		#endregion Private fields
	}
}
