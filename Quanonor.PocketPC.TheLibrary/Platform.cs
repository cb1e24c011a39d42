/*
 * Reports the running .NET Compact Framework version as a label and reads the device identifier
 * through a kernel I/O control call. GetNetCFVersion compares the build number of version 1.0
 * against fixed boundaries to choose a service-pack label; any other version is labelled unknown.
 * GetDeviceID calls KernelIoControl twice: first with a 20-byte buffer to learn the size it needs,
 * then with a buffer of that size. It then splits the result into two byte arrays held by a
 * DeviceID. KernelIoControl turns a false return from the native call into a Win32Exception built
 * by Win32Error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Provides operations to directly manage the Pocket PC platform.
    /// </summary>
    public sealed class Platform
    {
        /// <summary>
        /// Groups the control codes passed to KernelIoControl; only the device ID code is used
        /// here.
        /// </summary>
        private class Ioctl
        {
            public enum Hal : uint
            {
                GetDeviceID = 0x01010054
            }
        }

        /// <summary>
        /// Private constructor, since every member is static.
        /// </summary>
        private Platform()
        {
        }

        /// <summary>
        /// Gets the version of the .NET Compact Framework.
        /// </summary>
        /// <returns>Version string (like "v1.0 SP2", "v1.0 SP3").</returns>
        /// <remarks>This method might not work when a service pack other than. Service packs are only covered with the final version.
        /// </remarks>
        public static string GetNetCFVersion()
        {
            // Only 1.0 builds are classified, and the checks run in ascending build order, so each
            // "Pre-" label covers the builds between two named ones. For example, build 3200 is
            // past 3111 and below 3226, so it yields "1.0 Pre-SP2 Recall".
            if (Environment.Version.Major == 1 &&
                Environment.Version.Minor == 0)
            {
                if (Environment.Version.Build < 2268)
                {
                    return "1.0 Pre-RTM";
                }
                else if (Environment.Version.Build == 2268)
                {
                    return "1.0 RTM";
                }
                else if (Environment.Version.Build < 3111)
                {
                    return "1.0 Pre-SP1";
                }
                else if (Environment.Version.Build == 3111)
                {
                    return "1.0 SP1";
                }
                else if (Environment.Version.Build < 3226)
                {
                    return "1.0 Pre-SP2 Recall";
                }
                else if (Environment.Version.Build == 3226)
                {
                    return "1.0 SP2 Recall";
                }
                else if (Environment.Version.Build == 3227)
                {
                    // Matches build 3227 only; builds from 3228 to 3315 fall through to the next
                    // check and are labelled "1.0 Pre-SP2 Final".
                    return "1.0 SP2 Beta";
                }
                else if (Environment.Version.Build < 3316)
                {
                    return "1.0 Pre-SP2 Final";
                }
                else if (Environment.Version.Build == 3316)
                {
                    return "1.0 SP2 Final";
                }
                else if (Environment.Version.Build < 4177)
                {
                    return "1.0 Pre-SP3 Beta";
                }
                else if (Environment.Version.Build == 4177)
                {
                    return "1.0 SP3 Beta";
                }
                else if (Environment.Version.Build < 4292)
                {
                    return "1.0 Pre-SP3";
                }
                else if (Environment.Version.Build == 4292)
                {
                    return "1.0 SP3";
                }
                else
                {
                    return "1.0 Post-SP3";
                }
            }
            // Any other major or minor version, such as 2.0, gives "2.0 (Unknown)" without looking
            // at the build.
            return string.Format("{0}.{1} (Unknown)", Environment.Version.Major, Environment.Version.Minor);
        }

        /// <summary>
        /// Gets unique identifier values.
        /// </summary>
        /// <returns><see cref="DeviceID"/> object.</returns>
        public static DeviceID GetDeviceID()
        {
            // The first pass uses 20 bytes, which is room for the five 4-byte header fields read
            // later; the first field is set to zero here.
            var buffer = new byte[20];
            BitConverter.GetBytes(0).CopyTo(buffer, 0);
            int returnedByteCount = 0;
            // Stays 20 unless the first call fails with error 122, in which case the code takes
            // the first four bytes as the needed size.
            uint requiredBufferSize = 20;

            try
            {
                // A Win32Exception with any other code is caught too and leaves the size at 20;
                // other exception types propagate.
                KernelIoControl((uint) Ioctl.Hal.GetDeviceID, IntPtr.Zero, 0, buffer, buffer.Length, ref returnedByteCount
                    );
            }
            catch (Win32Exception exception)
            {
                if (exception.NativeErrorCode == 122) // 122 = ERROR_INSUFFICIENT_BUFFER
                {
                    requiredBufferSize = BitConverter.ToUInt32(buffer, 0);
                }
            }

            // The second pass uses a buffer of the needed size with its own length stored in the
            // first field. This call is not wrapped, so a failure here throws to the caller.
            buffer = new byte[requiredBufferSize];
            BitConverter.GetBytes(buffer.Length).CopyTo(buffer, 0);

            returnedByteCount = 0;
            KernelIoControl((uint) Ioctl.Hal.GetDeviceID, IntPtr.Zero, 0, buffer, buffer.Length, ref returnedByteCount);

            // Header fields of the filled buffer: the offset and byte count of the preset ID at
            // bytes 4 and 8, then those of the platform ID at bytes 12 and 16. Each offset is
            // counted from the buffer start.
            int presetIDOffset = BitConverter.ToInt32(buffer, 4);
            int presetIDSize = BitConverter.ToInt32(buffer, 8);

            int platformIDOffset = BitConverter.ToInt32(buffer, 12);
            int platformIDSize = BitConverter.ToInt32(buffer, 16);

            var presetIDBuffer = new byte[presetIDSize];
            // Copies each ID out of the shared buffer; an offset plus size past the buffer end
            // makes Array.Copy throw.
            Array.Copy(buffer, presetIDOffset, presetIDBuffer, 0, presetIDSize);

            var platformIDBuffer = new byte[platformIDSize];
            Array.Copy(buffer, platformIDOffset, platformIDBuffer, 0, platformIDSize);

            return new DeviceID(presetIDBuffer, platformIDBuffer);
        }

        /// <summary>
        /// SetLastError lets Win32Error.CreateNativeException read the native error code after a
        /// false return.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true)]
        private static extern bool _kernelIoControl(uint dwIoControlCode, IntPtr lpInBuf, int nInBufSize, byte[] lpOutBuf,
                                                    int nOutBufSize, ref int lpBytesReturned);

        /// <summary>
        /// Provides methods to communicate with the device driver code used to manage the Pocket PC platform.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception">Thrown when native error occurred.</exception>
        internal static void KernelIoControl(uint dwIoControlCode, IntPtr lpInBuf, int nInBufSize, byte[] lpOutBuf,
                                             int nOutBufSize, ref int lpBytesReturned)
        {
            // Passes every argument through unchanged, including lpBytesReturned by reference, so
            // the caller sees the count the native call reports.
            if (!_kernelIoControl(dwIoControlCode, lpInBuf, nInBufSize, lpOutBuf, nOutBufSize, ref lpBytesReturned))
            {
                throw Win32Error.CreateNativeException();
            }
        }

        /// <summary>
        /// Provides methods to get various device specific information (DeviceID, ...).
        /// </summary>
        public class DeviceID
        {
            /// <summary>
            /// Stores the given arrays as they are, without copying them.
            /// </summary>
            public DeviceID(byte[] preset, byte[] platform)
            {
                _preset = preset;
                _platform = platform;
            }

            public byte[] GetPlatform()
            {
                // Returns a clone, so callers cannot change the stored bytes; each call allocates
                // a new array.
                return (byte[]) _platform.Clone();
            }

            public byte[] GetPreset()
            {
                return (byte[]) _preset.Clone();
            }

            private byte[] _platform;
            private byte[] _preset;
        }
    }
}
