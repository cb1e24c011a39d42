/*
 * Collects the distinct credits from every environ of every bulk-loaded device and returns them
 * sorted by name. Two credits count as equal when their names match, whatever their emphasis flag.
 */
using System;
using Quanonor.PocketPC.Wireless.WifiGraph.Support;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	public class Credit : IComparable
	{
		private bool _emphasize;
		private string _name;

		public static Credit[] GetCredits()
		{
			System.Collections.ArrayList credits = new System.Collections.ArrayList();
			foreach (Device device in Bulkload.Load())
			{
				foreach (Environ environ in device.GetEnvirons())
				{
					foreach (Credit credit in environ.GetCredits())
					{
						// Contains uses Equals, which compares names only. The first credit seen
						// with a name is kept, with its emphasis value, and later duplicates are
						// dropped.
						if (credits.Contains(credit) == false)
							credits.Add(credit);
					}
				}
			}
			credits.Sort();
			return (Credit[])credits.ToArray(typeof(Credit));
		}

		public Credit(string name) : this(name, false)
		{
		}

		public Credit(string name, bool emphasize)
		{
			_emphasize = emphasize;
			_name = name;
		}

		public bool Emphasize
		{
			get{return _emphasize;}
		}

		public string Name
		{
			get{return _name;}
		}

		int IComparable.CompareTo(object obj)
		{
			if (obj is Credit)
				return Name.CompareTo(((Credit)obj).Name);
			return -1;
		}

		public override bool Equals(object obj)
		{
			return (obj is Credit && Name == ((Credit)obj).Name);
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}
	}
}
