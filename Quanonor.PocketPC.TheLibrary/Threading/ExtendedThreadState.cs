namespace Quanonor.PocketPC.TheLibrary.Threading
{
    /// <summary>
    /// Provides states for extended threads.
    /// </summary>
    public enum ExtendedThreadState
    {
        /// <summary>
        /// Thread is in initialized state but is not started.
        /// </summary>
        Initialized,

        /// <summary>
        /// Thread has been started and is running.
        /// </summary>
        Running,

        /// <summary>
        /// A call to <see cref="ExtendedThread.Interrupt"/> as been made, breaking <see cref="ExtendedThread.Sleep(int)"/> calls.
        /// </summary>
        Interrupting,

        /// <summary>
        /// Thread is terminated.
        /// </summary>
        Terminated
    }
}
