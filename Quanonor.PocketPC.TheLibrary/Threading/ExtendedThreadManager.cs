/*
 * Keeps a process-wide list of ExtendedThread objects. Each thread registers itself when it is
 * constructed and is removed when its Stopped event fires.
 */
using System;
using System.Collections;

namespace Quanonor.PocketPC.TheLibrary.Threading
{
    /// <summary>
    /// Manages <see cref="ExtendedThread">ExtendedThreads</see>.
    /// </summary>
    public sealed class ExtendedThreadManager
    {
        private ExtendedThreadManager()
        {
        }

        /// <summary>
        /// Gets a default <see cref="ExtendedThreadManager"/> instance.
        /// </summary>
        public static ExtendedThreadManager Default
        {
            get
            {
                return _default;
            }
        }

        internal void RegisterThread(ExtendedThread thread)
        {
            // All list access locks the ArrayList's SyncRoot, because registration, removal and
            // snapshots can run on different threads.
            lock (_threads.SyncRoot)
            {
                _threads.Add(thread);
            }
            thread.Stopped += new EventHandler(Thread_Stopped);
        }

        /// <summary>
        /// Gets an array containing all running <see cref="ExtendedThread"/>s.
        /// </summary>
        public ExtendedThread[] GetThreads()
        {
            lock (_threads.SyncRoot)
            {
                // Returns a copy, so callers can iterate it while threads register or stop.
                return (ExtendedThread[]) _threads.ToArray(typeof(ExtendedThread));
            }
        }

        private void Thread_Stopped(object sender, EventArgs e)
        {
            lock (_threads.SyncRoot)
            {
                // Stopped is raised from the thread's own finally block, so this runs on the
                // stopping thread; Remove does nothing if the sender is not in the list.
                _threads.Remove(sender);
            }
        }

        private static readonly ExtendedThreadManager _default = new ExtendedThreadManager();
        private ArrayList _threads = new ArrayList();
    }
}
