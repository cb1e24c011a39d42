/*
 * Describes one environment a device was tried in: a description, whether it worked, the credits,
 * and whether the environment itself is unknown. Instances sort by description.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Support
{
	public class Environ : IComparable
	{
		/// <summary>
		/// Builds an environment that is not flagged as unknown.
		/// </summary>
		public Environ(string description, bool isSupported, Credit[] credits) : this(description, isSupported, credits, false)
		{
		}

		public Environ(string description, bool isSupported, Credit[] credits, bool unknownEnvironment)
		{
			_credits = credits;
			_description = description;
			_isSupported = isSupported;
			_unknownEnvironment = unknownEnvironment;
		}

		public Credit[] GetCredits()
		{
			return _credits;
		}

		public string Description
		{
			get { return _description; }
		}

		public bool IsSupported
		{
			get { return _isSupported; }
		}

		public bool UnknownEnvironment
		{
			get { return _unknownEnvironment; }
		}

		#region Package methods
		/// <summary>
		/// Internal, so that only this assembly can change the description after construction.
		/// Bulkload uses it to give an unknown environment a description built from the device
		/// name. Changing the description also changes where the instance sorts.
		/// </summary>
		internal void SetDescription(string value)
		{
			_description = value;
		}
		#endregion Package methods

		#region IComparable implementation
		int IComparable.CompareTo(object obj)
		{
			if (obj is Environ)
			{
				Environ that = (Environ)obj;
				return this.Description.CompareTo(that.Description);
			}

			return -1;
		}
		#endregion IComparable implementation

		#region Private fields
		private Credit[] _credits;
		private string _description;
		private bool _isSupported;
		private bool _unknownEnvironment;
		#endregion Private fields
	}
}
