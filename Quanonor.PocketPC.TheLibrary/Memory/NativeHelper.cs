using System;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.TheLibrary.Memory
{
    /// <summary>
    /// Provides methods to allocate memory.
    /// </summary>
    internal class NativeHelper
    {
        /// <summary>
        /// Allocates memory from the heap.
        /// </summary>
        /// <param name="uFlags"><see cref="AllocFlags"/> to allocate memory.</param>
        /// <param name="uBytes">Number of bytes to allocate.</param>
        /// <returns>Pointer to memory block.</returns>
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(AllocFlags uFlags, uint uBytes);

        /// <summary>
        /// Free allocated memory.
        /// </summary>
        /// <param name="hMem">Pointer to allocated memory.</param>
        /// <returns>Pointer to freed memory.</returns>
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Reallocates memory.
        /// </summary>
        /// <param name="hMem">Pointer to allocated memory.</param>
        /// <param name="uBytes">Number of bytes to reallocate.</param>
        /// <param name="fuFlags"><see cref="AllocFlags"/> to allocate memory.</param>
        /// <returns>Pointer to newly allocated memory.</returns>
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalReAlloc(IntPtr hMem, uint uBytes, AllocFlags fuFlags);
    }
}
