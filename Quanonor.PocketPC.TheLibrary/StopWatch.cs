using System;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Provides a way to measure time quite precisely.
    /// </summary>
    public sealed class StopWatch
    {
        private int _startTick;

        /// <summary>
        /// Gets the default StopWatch.
        /// </summary>
        public static StopWatch Default
        {
            get
            {
                return _default;
            }
        }

        /// <summary>
        /// Constructs the StopWatch.
        /// </summary>
        public StopWatch()
        {
            Reset();
        }

        /// <summary>
        /// Resets the StopWatch.
        /// </summary>
        public void Reset()
        {
            _startTick = Environment.TickCount;
        }

        /// <summary>
        /// Gets time passed since last reset or construction.
        /// </summary>
        public TimeSpan Current
        {
            get
            {
                // Environment.TickCount wraps, but the unchecked int subtraction still gives the
                // right span across one wrap. Example: a start of int.MaxValue - 100 and a current
                // tick of int.MinValue + 99 give 200 ms.
                return TimeSpan.FromMilliseconds(Environment.TickCount - _startTick);
            }
        }

        /// <summary>
        /// Shared instance; a Reset through Default affects every user.
        /// </summary>
        private static readonly StopWatch _default = new StopWatch();
    }
}
