/*
 * Static-only wrapper (private constructor) over two coredll.dll calls: PlaySound, which throws an
 * exception built from the last Win32 error when the call returns false, and GetSystemMetrics for
 * the screen size.
 */
using System;
using System.Runtime.InteropServices;
using Quanonor.PocketPC.TheLibrary;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex
{
    public sealed class Window
    {
        private Window()
        {
        }

        internal static void PlaySound(string pszSound, IntPtr hmod, Sound fdwSound)
        {
            if (!_playSound(pszSound, hmod, fdwSound))
            {
                throw Win32Error.CreateNativeException();
            }
        }


        /// <summary>
        /// SetLastError lets Win32Error read the failing call's error code.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "PlaySound", SetLastError = true)]
        private static extern bool _playSound(string pszSound, IntPtr hmod, Sound fdwSound);

        /// <summary>
        /// Values combine bitwise; for example, Filename | Async is 0x00020001. Sync is zero, so it
        /// applies whenever Async is absent.
        /// </summary>
        [Flags]
        public enum Sound : uint
        {
            Alias = 0x00010000,
            Filename = 0x00020000,
            Resource = 0x00040004,
            Sync = 0x00000000,
            Async = 0x00000001,
            NoDefault = 0x00000002,
            Memory = 0x00000004,
            Loop = 0x00000008,
            NoStop = 0x00000010,
            NoWait = 0x00002000
        }

        #region GetSystemMetrics

        internal enum SystemMetric : int
        {
            ScreenWidth = 0,
            ScreenHeight = 1
        }

        [DllImport("coredll.dll")]
        internal static extern int GetSystemMetrics(SystemMetric nIndex);

        #endregion
    }
}
