using System;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Excpetion thrown on thread interruption.
    /// </summary>
    public class ThreadInterruptedException : Exception
    {
        /// <summary>
        /// Creates a new ThreadInterruptedException.
        /// </summary>
        public ThreadInterruptedException()
        {
        }
    }
}
