using System;

namespace Quanonor.PocketPC.TheLibrary.Memory
{
    /// <summary>
    /// Provides flags to allocate memory.
    /// </summary>
    [Flags]
    public enum AllocFlags : uint
    {
        /// <summary>
        /// Fixed memory taken from the heap (for LocalAlloc).
        /// </summary>
        Fixed = 0,

        /// <summary>
        /// Memory is zero initialized.
        /// </summary>
        ZeroInit = 64,

        /// <summary>
        /// Movable memory taken from the heap (for LocalAlloc).
        /// </summary>
        Moveable = 2,

        /// <summary>
        /// Allow modification of the allocation function options when used to reallocate an existing fixed block of memory (for ReAlloc).
        /// </summary>
        Modify = 128
    }
}
