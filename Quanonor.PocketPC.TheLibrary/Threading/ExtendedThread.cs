using System;
using System.Threading;

namespace Quanonor.PocketPC.TheLibrary.Threading
{
    /// <summary>
    /// Provides a specialized <see cref="Thread"/> implementation that allows interruptions.
    /// </summary>
    public abstract class ExtendedThread : IDisposable
    {
        #region IDisposable Members

        /// <summary>
        /// Explicitly disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        /// <param name="disposing"><b>true</b> if disposing explicitly. <b>false</b> if disposing from destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes the cleanup run once. The event is set before it is closed so callers
            // blocked in Join are released. The field is then nulled, which OnStopped tolerates by
            // catching NullReferenceException.
            if (!_disposed)
            {
                _disposed = true;
                // Only raises the flag. The worker stops at its next Sleep call or IsInterrupted
                // check, and Dispose does not wait for it.
                Interrupt();

                // The lock keeps OnStopped from setting the event between Close and the nulling.
                lock (_threadJoinEventSyncRoot)
                {
                    _threadJoinEvent.Set();
                    _threadJoinEvent.Close();
                    _threadJoinEvent = null;
                }
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The event is raised when the thread stopps.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Raises the Stopped event.
        /// </summary>
        /// <param name="args">Contains information about the event to raise.</param>
        protected virtual void OnStopped(EventArgs args)
        {
            lock (_threadJoinEventSyncRoot)
            {
                try
                {
                    _threadJoinEvent.Set();
                }
                catch (NullReferenceException)
                {
                    // dispose () method may have been called already.
                }
            }
            // Raised on the worker thread, after State has become Terminated.
            if (Stopped != null)
            {
                Stopped(this, args);
            }
        }

        private bool _disposed;
        private bool _isInterrupted;
        private string _name;
        private ExtendedThreadState _state = ExtendedThreadState.Initialized;
        private readonly object _stateSyncRoot = new object();
        private Thread _thread;
        private ThreadPriority _threadPriority;
        private readonly object _threadSyncRoot = new object();
        private ManualResetEvent _threadJoinEvent;
        private readonly object _threadJoinEventSyncRoot;

        /// <summary>
        /// Constructor must be specified in deriving classes.
        /// </summary>
        /// <param name="name">Name of the extended thread.</param>
        protected ExtendedThread(string name)
        {
            _disposed = false;
            _isInterrupted = false;
            _name = name;
            _thread = null;
            _threadPriority = ThreadPriority.Normal;
            _threadJoinEvent = new ManualResetEvent(false);
            _threadJoinEventSyncRoot = new object();
            _threadSyncRoot = new object();
            // Every instance registers here. The manager drops it only when Stopped fires, so an
            // instance that never starts stays in the list.
            ExtendedThreadManager.Default.RegisterThread(this);
        }

        ~ExtendedThread()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the name of the extended thread.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the current state of the thread.
        /// </summary>
        public ExtendedThreadState State
        {
            get
            {
                lock (_stateSyncRoot)
                {
                    return _state;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="System.Threading.Thread"/> object that this extended thread uses.
        /// </summary>
        protected Thread Thread
        {
            get
            {
                lock (_threadSyncRoot)
                {
                    return _thread;
                }
            }
        }

        /// <summary>
        /// Gets or sets the scheduling priority of a thread.
        /// </summary>
        public ThreadPriority ThreadPriority
        {
            get
            {
                return _threadPriority;
            }
            // Applied at once if the thread exists; otherwise Start applies the stored value.
            set
            {
                lock (_threadSyncRoot)
                {
                    _threadPriority = value;
                    if (_thread != null)
                    {
                        _thread.Priority = _threadPriority;
                    }
                }
            }
        }

        private void SetState(ExtendedThreadState value)
        {
            lock (_stateSyncRoot)
            {
                _state = value;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the thread terminates.
        /// </summary>
        public void Join()
        {
            // The event is manual-reset and stays signaled, so calls after the thread stopped
            // return at once. Must not be called after Dispose, which sets the event field to
            // null.
            _threadJoinEvent.WaitOne();
        }

        /// <summary>
        /// Interrupts a thread that is in the <see cref="ExtendedThreadState.Running "/>.
        /// </summary>
        public void Interrupt()
        {
            lock (_threadSyncRoot)
            {
                _isInterrupted = true;
            }
            // Sets Interrupting even before Start or after termination. If Interrupt comes before
            // Start, BaseThreadStart overwrites the state with Running, but the flag stays set and
            // the first Sleep throws.
            SetState(ExtendedThreadState.Interrupting);
        }

        /// <summary>
        /// Gets a value indicating whether the thread has been interrupted.
        /// </summary>
        protected virtual bool IsInterrupted
        {
            get
            {
                lock (_threadSyncRoot)
                {
                    return _isInterrupted;
                }
            }
        }

        /// <summary>
        /// Contains the code executed by the thread.
        /// </summary>
        protected abstract void ThreadStart();

        private void BaseThreadStart()
        {
            SetState(ExtendedThreadState.Running);
            try
            {
                ThreadStart();
            }
            finally
            {
                // In finally, so State becomes Terminated and Stopped is raised even when
                // ThreadStart throws, including the ThreadInterruptedException thrown by Sleep.
                SetState(ExtendedThreadState.Terminated);
                OnStopped(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Schedules a extended thread for execution.
        /// </summary>
        public void Start()
        {
            lock (_threadSyncRoot)
            {
                // A thread is created only on the first call. Later calls, even after termination,
                // do nothing, so an instance cannot be restarted.
                if (_thread == null)
                {
                    _thread = new Thread(BaseThreadStart);
                    _thread.Priority = _threadPriority;
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Provides a wake up interval for <see cref="Sleep(TimeSpan)"/>.
        /// </summary>
        private static TimeSpan WakeInterval = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Suspends the current thread for a specified time.
        /// Provides a possibility to break by interruption.
        /// </summary>
        /// <param name="timeout"><see cref="TimeSpan"/> value specifying how long to sleep.</param>
        public void Sleep(TimeSpan timeout)
        {
            Sleep((int) timeout.TotalMilliseconds);
        }

        /// <summary>
        /// Suspends the current thread for a specified time.
        /// Provides a possibility to break by interruption.
        /// </summary>
        /// <param name="millisecondsTimeout">Integer value specifying how long to sleep in milliseconds.</param>
        public void Sleep(int millisecondsTimeout)
        {
            // Zero only yields the time slice and does not check for interruption.
            if (millisecondsTimeout == 0)
            {
                Thread.Sleep(0);
                return;
            }

            // Sleeps in slices of at most 200 ms and checks the flag before each one, so an
            // interrupt is noticed within about 200 ms. Example: 500 ms sleeps 200, 200, then 100.
            var stopWatch = new StopWatch();
            while (true)
            {
                if (IsInterrupted)
                {
                    // This resolves to the library's own ThreadInterruptedException, because its
                    // namespace encloses this one and takes precedence over the using directive.
                    throw new ThreadInterruptedException();
                }

                int delta = millisecondsTimeout - (int) stopWatch.Current.TotalMilliseconds;
                if (delta <= 0)
                {
                    return;
                }
                Thread.Sleep(System.Math.Min((int) WakeInterval.TotalMilliseconds, delta));
            }
        }
    }
}
