/*
 * Gathers the Windows CE native calls and flag values needed to open, configure, read, write and
 * close a serial device through Coredll.dll, and to list devices. Callers open a handle with
 * CreateFile and adjust it with Get/SetCommState and Get/SetCommTimeouts. They move bytes with
 * ReadFile and WriteFile and release the handle with CloseHandle. All members are static.
 */
using System;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.Gps.Nmea
{
    public sealed class Window
    {
        internal static uint MAXDWORD = 0xffffffff;

        /// <summary>
        /// These access and share flags are OR-ed into CreateFile's second and third arguments.
        /// FILE_FLAG_OVERLAPPED has the same bits as GENERIC_WRITE but belongs in the separate
        /// flags argument.
        /// </summary>
        internal static uint GENERIC_READ = 0x80000000;
        internal static uint GENERIC_WRITE = 0x40000000;
        internal static uint FILE_SHARE_READ = 0x00000001;
        internal static uint FILE_SHARE_WRITE = 0x00000002;
        internal static uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        internal static uint FILE_FLAG_OVERLAPPED = 0x40000000;

        internal static uint OPEN_EXISTING = 3;

        /// <summary>
        /// Compare these codes with Marshal.GetLastWin32Error after a failed call, or with the
        /// value EnumDevices returns.
        /// </summary>
        internal static uint ERROR_SUCCESS = 0;
        internal static uint ERROR_INSUFFICIENT_BUFFER = 122;
        internal static uint ERROR_INVALID_PARAMETER = 87;
        internal static uint ERROR_MORE_DATA = 234;
        internal static uint ERROR_NO_MORE_DEVICES = 1248;

        [DllImport("Coredll.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern bool ReadFile(IntPtr hFile, byte* lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern bool WriteFile(IntPtr hFile, byte* lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// The comm state and timeout structures are passed as raw byte pointers. The caller must
        /// supply a fixed buffer laid out exactly like the native structure.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern bool GetCommState(IntPtr hFile, byte* lpDCB);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern bool SetCommState(IntPtr hFile, byte* lpDCB);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern uint EnumDevices(byte* lpszDevList, int* lpBuflen);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern bool GetCommTimeouts(IntPtr hFile, byte* lpCommTimeouts);

        [DllImport("Coredll.dll", SetLastError = true)]
        internal unsafe static extern bool SetCommTimeouts(IntPtr hFile, byte* lpCommTimeouts);

        /// <summary>
        /// The constructor is private, so the class can't be instantiated.
        /// </summary>
        private Window()
        {
        }
    }
}
