/*
 * Switches a control's window to full screen through shell and core P/Invoke calls. FullScreen
 * first gets the window handle through mouse capture, then passes the combined flags to
 * SHFullScreen.
 */
using System;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// Provides a simple wrapper for window related APIs. Easier to read compared to the direct P/Invoke calls.
	/// </summary>
	public sealed class Window
	{
		[DllImport("aygshell.dll")]
		internal static extern bool SHFullScreen(IntPtr hwndRequester, uint dwState);

		[DllImport("coredll.dll")]
		internal static extern IntPtr GetCapture();

		[DllImport("coredll.dll")]
		internal static extern IntPtr SetCapture(IntPtr hWnd);

		private Window()
		{
		}

		/// <summary>
		/// Saves the current capture owner and gives capture to the control. Restoring the saved
		/// owner makes SetCapture return the previous owner, which is the control's window handle.
		/// </summary>
		private static IntPtr GetHWnd(Control control)
		{
			IntPtr h;

			h = GetCapture();
			control.Capture = true;
			return SetCapture(h);
		}

		[FlagsAttribute]
		public enum FullScreenState
		{
			ShowTaskBar = 0x1,
			HideTaskBar = 0x2,
			ShowSipButton = 0x4,
			HideSipButton = 0x8,
			ShowStartIcon = 0x10,
			HideStartIcon = 0x20,
		}

		public static bool FullScreen(Control control, FullScreenState state)
		{
			IntPtr hwnd;

			hwnd = GetHWnd(control);
			return SHFullScreen(hwnd, (uint)state);
		}
	}
}
