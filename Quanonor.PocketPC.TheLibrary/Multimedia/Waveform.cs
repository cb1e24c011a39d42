using System;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.TheLibrary.Multimedia
{
    /// <summary>
    /// Provides methods for playing waveform audio files.
    /// </summary>
    public sealed class Waveform
    {
        /// <summary>
        /// Private constructor; the class is used only through its static members.
        /// </summary>
        private Waveform()
        {
        }

        /// <summary>
        /// Plays a sound file or sound resource.
        /// </summary>
        /// <remarks>
        /// The <paramref name="fdwSound"/> parameter can be a combination of values. But, not all flag can be combined:
        /// <list>
        /// <item>You cannot combine the <see cref="Sound.Memory"/> and <see cref="Sound.Loop"/> flags.</item>
        /// <item>You cannot combine the <see cref="Sound.Memory"/> and <see cref="Sound.NoStop"/> flags.</item>
        /// <item>You cannot combine the <see cref="Sound.Async"/> and <see cref="Sound.NoStop"/> flags.</item>
        /// <item>You cannot combine the <see cref="Sound.Async"/> and <see cref="Sound.Memory"/> flags.</item>
        /// </list>
        /// </remarks>
        /// <param name="pszSound">Sound file or sound resource identifier.</param>
        /// <param name="hmod">Handle of the executable file that contains the resource.</param>
        /// <param name="fdwSound"><see cref="Sound"/> flags.</param>
        [DllImport("coredll.dll", EntryPoint = "PlaySound", SetLastError = true)]
        private static extern bool _playSound(string pszSound, IntPtr hmod, Sound fdwSound);

        /// <summary>
        /// Plays a sound file or sound resource.
        /// </summary>
        /// <remarks>
        /// The <paramref name="fdwSound"/> parameter can be a combination of values. But, not all flag can be combined:
        /// <list>
        /// <item>You cannot combine the <see cref="Sound.Memory"/> and <see cref="Sound.Loop"/> flags.</item>
        /// <item>You cannot combine the <see cref="Sound.Memory"/> and <see cref="Sound.NoStop"/> flags.</item>
        /// <item>You cannot combine the <see cref="Sound.Async"/> and <see cref="Sound.NoStop"/> flags.</item>
        /// <item>You cannot combine the <see cref="Sound.Async"/> and <see cref="Sound.Memory"/> flags.</item>
        /// </list>
        /// </remarks>
        /// <param name="pszSound">Sound file or sound resource identifier.</param>
        /// <param name="hmod">Handle of the executable file that contains the resource.</param>
        /// <param name="fdwSound"><see cref="Sound"/> flags.</param>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown when native error occurred.</exception>
        public static void PlaySound(string pszSound, IntPtr hmod, Sound fdwSound)
        {
            // PlaySound reports failure by returning false. SetLastError = true on the import lets
            // CreateNativeException read the native code through Marshal.GetLastWin32Error. The
            // Resource flag value also contains the Memory bit 0x0004, so a test for Memory
            // matches Resource as well.
            if (!_playSound(pszSound, hmod, fdwSound))
            {
                // CreateNativeException can itself throw a Win32Exception when formatting the
                // message fails. That exception then carries the formatting error instead of the
                // playback error.
                throw Win32Error.CreateNativeException();
            }
        }

        /// <summary>
        /// Provides flags to modify waveform play back.
        /// </summary>
        [Flags]
        public enum Sound : uint
        {
            /// <summary>
            /// The pszSound parameter points to registry entries instead of containing resource identifiers.
            /// </summary>
            Alias = 0x00010000,

            /// <summary>
            /// The parameter pszSound points to a sound file.
            /// </summary>
            Filename = 0x00020000,

            /// <summary>
            /// The parameter hmod is a loaded DLL whose executable file contains the sound.
            /// </summary>
            Resource = 0x00040004,

            /// <summary>
            /// Plays the sound synchronously.
            /// </summary>
            Sync = 0x0,

            /// <summary>
            /// Return immediately, allowing sound to play asynchronously.
            /// </summary>
            Async = 0x0001,

            /// <summary>
            /// Do not use default sound.
            /// </summary>
            NoDefault = 0x0002,

            /// <summary>
            /// The pszSound parameter is a pointer to a sound in memory.
            /// </summary>
            Memory = 0x0004,

            /// <summary>
            /// Sound plays repeatedly until the next call to <see cref="PlaySound"/>.
            /// </summary>
            Loop = 0x0008,

            /// <summary>
            /// Specifies that the currently playing sound is not to be stopped.
            /// </summary>
            NoStop = 0x0010,

            /// <summary>
            /// Specifies to not play the current sound if a sound of higher priority is playing.
            /// </summary>
            /// <remarks>
            /// Reserved for Pocket PC 2003 or later.
            /// </remarks>
            NoWait = 0x00002000
        }
    }
}
