using System;

using System.Collections;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
	/// <summary>
	/// Provides methods to query vendor by Mac Address
	/// </summary>
	/// <remarks>
	/// Vendor information was retrieved from <a href="http://standards.ieee.org/regauth/oui/">http://standards.ieee.org/regauth/oui/</a> on September 9, 2003.
	/// </remarks>
	public class Vendor: IComparer, IDisposable
	{		
		/// <summary>
		/// Stays -1 until LoadIndex reads the index-block length from the first 8 bytes of the
		/// resource.
		/// </summary>
		long _indexLength = -1L;
		int[] _macAddressPrefix = null; // should be in type of Iee48, but .NET Framework 1.0 does not support to save Integer64 value to array list.
		BinaryReader _reader = null;		
		Stream _stream = null;

		Hashtable _cache = null;

		/// <summary>
		/// The default Vendor object.
		/// </summary>
		public readonly static Vendor Default = new Vendor();

		/// <summary>
		/// Private so that the shared Default instance is the only one; its index and cache load
		/// lazily on first lookup.
		/// </summary>
		Vendor()
		{			
		}

		~Vendor()
		{
			Dispose(false);
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) 
		{
			if (_reader != null)
			{
				_reader.Close();
				_reader = null;
			}

			if (_stream != null)
			{
				_stream.Close();
				_stream = null;
			}
			GC.SuppressFinalize(this);
		}

		private long IndexLength 
		{ 
			get { return _indexLength; } 
		}
		
		/// <summary>
		/// Get the sorted MAC address prefixes of the index.
		/// </summary>
		protected int[] MacAddressPrefix
		{
			get
			{
				if (_macAddressPrefix == null)
				{
					LoadIndex();
				}

				return _macAddressPrefix;
			}
		}

		protected BinaryReader Reader
		{
			get 
			{ 
				if (_reader == null)
				{
					_reader = new BinaryReader(this.Stream);				
				}
				return _reader;

			} 
		}
		
		/// <summary>
		/// Get vendors file stream.
		/// </summary>
		protected Stream Stream
		{
			get { 
				if (_stream == null)
				{					
					_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual.vendors.dat");					
				}
				return _stream; 
			}
		}

		public Hashtable Cache
		{
			get 
			{ 
				if (_cache == null)
				{
					_cache = new Hashtable();
				}
				return _cache; 
			} 
		}

		protected void SetCache(string macAddressPrefix, string organization) 
		{
			if (macAddressPrefix == null)
			{
				throw new ArgumentNullException("macAddressPrefix");
			}

			if (organization == null)
			{
				throw new ArgumentNullException("organization");
			}

			// Hashtable.Add throws on a duplicate key, so a prefix must only be stored after
			// TryGetCache has missed.
			Cache.Add(macAddressPrefix, organization);
		}

		protected bool TryGetCache(string macAddressPrefix, out string organization)
		{
			if (Cache.Contains(macAddressPrefix))
			{
				organization = (string)Cache[macAddressPrefix];
				return true;
			}
			else
			{
				organization = string.Empty;
				return false;
			}
		}

		/// <summary>
		/// The resource holds an 8-byte index length, then 11-byte entries (3-byte prefix, 8-byte
		/// offset), then the organization strings. The entries must be sorted ascending for
		/// BinarySearch.
		/// </summary>
		void LoadIndex() 
		{
			ArrayList al = new ArrayList();					
			Stream.Seek(0, SeekOrigin.Begin);

			//Read length of index block.
			_indexLength = Reader.ReadInt64();		

			try
			{

				//Read index entries.
				while(Stream.Position < IndexLength)
				{
					byte[] buffer = Reader.ReadBytes(3); //Read MAC address prefix
					if (buffer.Length != 3)
					{
						//No more data.
						break;
					}
					// Packs the prefix big-endian into 24 bits, e.g. 00 0C 41 becomes 0x000C41 =
					// 3137.
					int value = (buffer[0] << 16) | (buffer[1] << 8) | (buffer[2]);

					al.Add(value);			
					Reader.ReadInt64(); //ignore address
				}
			}
			catch (EndOfStreamException)
			{
			}

			//Convert collection to array.
			_macAddressPrefix = (int[])al.ToArray(typeof (int));
		}

		public string FindByMacAddressPrefix(string macAddressPrefix)
		{
			string organization;

			// Dashes are stripped, so "00-0C-41" and "000C41" share one cache key. At least six
			// hex digits must remain, or Substring throws.
			macAddressPrefix = macAddressPrefix.Replace("-",  string.Empty);

			if(TryGetCache(macAddressPrefix, out organization)) 
			{
				return organization;
			}

			long address;
			const int entryLength = 11;
			int index;		
		
			//Convert first 3 bytes of input to 24-bit address
			byte[] buffer = new byte[3]; //Should be zero initialized.
			buffer[0] = byte.Parse(macAddressPrefix.Substring(0, 2), NumberStyles.HexNumber);
			buffer[1] = byte.Parse(macAddressPrefix.Substring(2, 2), NumberStyles.HexNumber);
			buffer[2] = byte.Parse(macAddressPrefix.Substring(4, 2), NumberStyles.HexNumber);
			
			int v = (buffer[0] << 16) | (buffer[1] << 8) | (buffer[2]);

			index = Array.BinarySearch(MacAddressPrefix, 0, MacAddressPrefix.Length, v,  this);

			if (index < 0)
			{
				// Search failed.
				organization = "UNKNOWN VENDOR";					
			}
			else
			{
				// The entry at index i starts at 8 + 11*i, and its offset follows the 3-byte
				// prefix: index 2 seeks to 8 + 22 + 3 = 33.
				Stream.Seek(8 /*length of index block*/+ (entryLength * index)/*entries */ + 3 /*prefix*/, 
					SeekOrigin.Begin);

				address = Reader.ReadInt64();
			
				// Stored offsets are relative to the string area that follows the index.
				Stream.Seek(8/*length of index block*/ + address + IndexLength, SeekOrigin.Begin);
				organization = Reader.ReadString();
			}

			// Unknown prefixes are cached too, so a repeated miss skips the search.
			SetCache(macAddressPrefix, organization);
			return organization;
		}
			
		public int Compare(object a, object b)
		{
			if (a is int && b is int)
			{
				int left = (int)a;
				int right = (int)b;

				if (left > right)
				{
					return 1; 
				}
				else if (left < right)
				{
					return -1;
				}
				else
				{
					return 0;
				}				
			}
			else
			{
				// Non-int operands compare as equal.
				return 0;
			}
		}
		
	}
}
