using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Provides methods for native error handling.
    /// </summary>
    public sealed class Win32Error
    {
        private Win32Error()
        {
        }

        /// <summary>
        /// Provides values for the dwFlags parameter.
        /// </summary>
        [Flags]
        public enum FormatMessageFlags : uint
        {
            /// <summary>
            /// The function allocates a buffer large enough to hold the formatted message, and places a pointer to the allocated buffer at the address specified by lpBuffer.
            /// </summary>
            AllocateBuffer = 0x00000100,

            /// <summary>
            /// Insert sequences in the message definition are to be ignored and passed through to the output buffer unchanged.
            /// </summary>
            IgnoreInserts = 0x00000200,

            /// <summary>
            /// The recommended lpSource value is NULL (not supported in Windows CE).
            /// </summary>
            FromString = 0x00000400,

            /// <summary>
            /// The recommended lpSource value is a module handle containing the message-table resource(s) to search (not supported in Windows CE).
            /// </summary>
            FromHModule = 0x00000800,

            /// <summary>
            /// The recommended lpSource value is NULL (always default to using the system message-table resource).
            /// </summary>
            FromSystem = 0x00001000,

            /// <summary>
            /// Insert sequences in the message definition such as %1 are to be treated as insert sequences and not ignored.
            /// </summary>
            ArgumentArray = 0x00002000,

            /// <summary>
            /// The low order byte of dwFlags specifies the maximum width of a formatted output line (not supported in Windows CE).
            /// </summary>
            MaxWidthMask = 0x000000ff
        }

        /// <summary>
        /// Formats the message for the specified message ID (MessageId/HRESULT).
        /// </summary>
        /// <param name="dwFlags">Indicates aspects of the formatting process.</param>
        /// <param name="lpSource">Location and/or handle of message definition.</param>
        /// <param name="dwMessageId">Message identifier for the above source</param>
        /// <param name="dwLanguageId">Language identifier for the source data</param>
        /// <param name="lpMsgBuf">Formatted message buffer</param>
        /// <param name="nSize">Size of output buffer in characters (minimum size if <see cref="FormatMessageFlags.AllocateBuffer"/> is not specified).</param>
        /// <param name="Arguments">Array of values to be inserted into the formatted message.</param>
        /// <returns>If the function succeeds, the return value is the number of TCHARs stored in the output buffer, excluding the terminating null character.</returns>
        [DllImport("coredll.dll", EntryPoint = "FormatMessage", SetLastError = true)]
        private static extern uint _formatMessage(FormatMessageFlags dwFlags, IntPtr lpSource, uint dwMessageId,
                                                  uint dwLanguageId, out IntPtr lpMsgBuf, uint nSize, IntPtr Arguments);

        /// <summary>
        /// Formats the message for the specified message ID (MessageId/HRESULT).
        /// </summary>
        /// <param name="messageId">Message identifier for the above source</param>
        /// <returns>If the function succeeds, the return value is a formatted message string.</returns>
        public static string FormatMessage(long messageId)
        {
            IntPtr ptr;

            // AllocateBuffer makes the system allocate the text, which is why it is released with
            // LocalFree below. IgnoreInserts matches passing no arguments, and language 0 lets the
            // system pick.
            uint readBytes = _formatMessage(FormatMessageFlags.AllocateBuffer | FormatMessageFlags.IgnoreInserts |
                                            FormatMessageFlags.FromSystem,
                                            IntPtr.Zero, (uint) messageId, 0, out ptr, 0, IntPtr.Zero);

            // The return value is the character count without the terminating null; 0 means
            // failure.
            if (readBytes == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }


            // Windows CE characters are 2-byte UTF-16, so the byte count is twice the character
            // count. Example: 40 characters give 80 bytes, with the terminating null left out.
            var buffer = new byte[readBytes << 1];

            Marshal.Copy(ptr, buffer, 0, buffer.Length);

            string result = Encoding.Unicode.GetString(buffer, 0, buffer.Length);

            // Freed only after the text has been copied into managed memory.
            NativeHelper.LocalFree(ptr);

            return result;
        }

        /// <summary>
        /// Creates a Win32Exception out of a native error.
        /// </summary>
        /// <returns>New Win32Exception object.</returns>
        public static Win32Exception CreateNativeException()
        {
            // Must run right after the failing call that was declared with SetLastError = true,
            // because later native calls can overwrite the value.
            long nativeError = Marshal.GetLastWin32Error();
            // If FormatMessage fails, the exception carries the original error without its text.
            try
            {
                return new Win32Exception((int) nativeError, FormatMessage(nativeError));
            }
            catch (Win32Exception)
            {
                return new Win32Exception((int) nativeError);
            }
        }
    }
}
