/*
 * Wraps native ipaqutil.dll calls for the WLAN radio state and the device model ID. Each wrapper
 * throws the exception built by TheLibrary.Win32Error when the native call returns false.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq
{
	/// <summary>
	/// Contains methods for manipulating wifi driver
	/// </summary>
	public sealed class Window
	{
		[DllImport("ipaqutil.dll", SetLastError=true)]
		private static extern bool iPAQSetWLANRadio(ref uint lpdwWLANRadio);

		[DllImport("ipaqutil.dll", SetLastError=true)]
		private static extern bool iPAQGetWLANRadioStatus(ref uint value);

		[DllImport("ipaqutil.dll", SetLastError=true)]
		private static extern bool iPAQGetModelID(IntPtr value);

		/// <summary>
		/// The private constructor means the class is used only through its static methods.
		/// </summary>
		private Window() {}

		internal static void iPAQSetWLANRadio(uint lpdwWLANRadio)
		{
			if(!Window.iPAQSetWLANRadio(ref lpdwWLANRadio))
				throw TheLibrary.Win32Error.CreateNativeException();
		}

		internal static uint iPAQGetWLANRadioStatus()
		{
			uint value = 0;
			if(!Window.iPAQGetWLANRadioStatus(ref value))
				throw TheLibrary.Win32Error.CreateNativeException();
			return value;
		}

		internal static string iPAQGetModelID()
		{
			// Allocates a 40-byte fixed local buffer for the native call to fill, then reads it as
			// a Unicode string starting at offset 0.
			using(TheLibrary.Memory.LocalHandle handle = new TheLibrary.Memory.LocalHandle(
				TheLibrary.Memory.AllocFlags.Fixed, 
				40))
			{
				if(!Window.iPAQGetModelID(handle.Pointer))
					throw TheLibrary.Win32Error.CreateNativeException();
				return handle.GetString(0, Encoding.Unicode);
			}
		}
	}
}
