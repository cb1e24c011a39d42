/*
 * Probes the serial ports for a GPS receiver that is sending NMEA text. ScanAvailablePorts starts
 * a manager thread and blocks until it ends. The manager opens each available port at 4800 baud
 * and starts one scanner thread per port. It then waits until one scanner reports Found or the
 * time limit passes, and disposes every scanner. Each scanner reads chunks into a rolling buffer
 * and raises Found when "\r\n$GP" appears, NotFound on timeout or interrupt, and Error when a read
 * fails. The first scanner to report is stored in the manager's _activeScanner, guarded by
 * _syncRoot.
 */
using System;
using System.Text;
using System.ComponentModel;
using Quanonor.PocketPC.TheLibrary.Threading;

namespace Quanonor.PocketPC.Gps.Nmea
{
    /// <summary>
    /// One probe per port, run on its own thread. It owns its stream and closes it when ThreadStart
    /// leaves, whether by return or by exception.
    /// </summary>
    public class GpsScanner : ExtendedThread
    {
        public ComPortStream Stream { get { return stream; } }
        private ComPortStream stream;
        private TimeSpan maxScanTime;

        /// <summary>
        /// Private, so only the nested manager creates scanners. The port name goes into the thread
        /// name so the scanners can be told apart.
        /// </summary>
        private GpsScanner(ComPortStream stream, TimeSpan maxScanTime) : base("GPS Scanner (" + stream.ComPort + ")")
        {
            this.stream = stream;
            this.maxScanTime = maxScanTime;
        }

        /// <summary>
        /// All three events are raised from ThreadStart, not on the thread that subscribed.
        /// </summary>
        public event EventHandler Error;
        public event EventHandler Found;
        public event EventHandler NotFound;

        protected virtual void OnError(EventArgs args)
        {
            if (Error != null)
                Error(this, args);
        }
        
        protected virtual void OnFound(EventArgs args)
        {
            if (Found != null)
                Found(this, args);
        }

        protected virtual void OnNotFound(EventArgs args)
        {
            if (NotFound != null)
                NotFound(this, args);
        }

        /// <summary>
        /// Reads until the sentence marker is seen, the time limit is reached or the thread is
        /// interrupted, and raises exactly one of the three events unless some other exception
        /// escapes.
        /// </summary>
        protected override void ThreadStart()
        {
            byte[] buffer, newBytes;
            int readLength, offset;
            DateTime beginTime;

            try
            {
                beginTime = DateTime.Now;
                // Holds up to four chunks, and the last three are kept when it rolls over. A
                // marker split across two reads can therefore still be matched once the rest
                // arrives.
                buffer = new byte[Settings.Default.BufferSize * 4];
                offset = 0;

                while ((DateTime.Now - beginTime) < maxScanTime)
                {
                    // Checked once per loop only, so a Read that is waiting for data delays the
                    // stop.
                    if (IsInterrupted)
                        break;

                    newBytes = new byte[Settings.Default.BufferSize];
                    try
                    {
                        // A Win32Exception ends the probe with Error. The finally block still
                        // closes the stream.
                        readLength = stream.Read(newBytes, 0, newBytes.Length);
                    }
                    catch (Win32Exception)
                    {
                        OnError(EventArgs.Empty);
                        return;
                    }
                    // With BufferSize 1024 and offset 3100, bytes 28..3099 move to the front and
                    // the new read goes after them. The offset becomes 3072 + readLength, which
                    // stays at or below 4096. The else branch starts from at most 3072, so it also
                    // fits.
                    if (offset > (Settings.Default.BufferSize * 3))
                    {
                        // Built as a fresh array so the kept tail can be copied out of the old
                        // buffer without overlap.
                        byte[] newBuffer = new byte[buffer.Length];
                        Array.Copy(buffer, offset - (Settings.Default.BufferSize * 3), newBuffer, 0, (Settings.Default.BufferSize * 3));
                        Array.Copy(newBytes, 0, newBuffer, (Settings.Default.BufferSize * 3), readLength);
                        offset = (Settings.Default.BufferSize * 3) + readLength;
                        buffer = newBuffer;
                    }
                    else
                    {
                        Array.Copy(newBytes, 0, buffer, offset, readLength);
                        offset += readLength;
                    }
                    // The whole filled region is decoded again on every pass. The marker needs a
                    // line break before "$GP", so the very first sentence on the line matches only
                    // once a later one follows it.
                    if (Encoding.ASCII.GetString(buffer, 0, offset).IndexOf("\r\n$GP") >= 0)
                    {
                        OnFound(EventArgs.Empty);
                        return;
                    }
                }
                // Reached both when the time runs out and when the loop breaks on interrupt.
                OnNotFound(EventArgs.Empty);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Blocks the caller for at most about maxScanTime plus port setup. It returns the port
        /// name of the first scanner that found NMEA data, or string.Empty if none did.
        /// </summary>
        public static string ScanAvailablePorts(TimeSpan maxScanTime)
        {
            GpsScannerManager manager;

            manager = new GpsScannerManager(maxScanTime);
            manager.Start();
            manager.Join();
            return manager.ActiveComPort;
        }

        private static object scanningSyncRoot = new object();

        /// <summary>
        /// Coordinates the per-port scanners and keeps the first one that reports Found.
        /// </summary>
        private class GpsScannerManager : ExtendedThread
        {
            /// <summary>
            /// Written only by Scanner_Found, under _syncRoot. Once set, it is never replaced.
            /// </summary>
            private GpsScanner _activeScanner;
            private System.Collections.ArrayList _activeScanners;
            private TimeSpan _maxScanTime;
            private readonly object _syncRoot;

            public GpsScannerManager(TimeSpan maxScanTime) : base("GPS Scanner Manager")
            {
                _activeScanner = null;
                _activeScanners = null;
                _maxScanTime = maxScanTime;
                _syncRoot = new object();
            }

            public string ActiveComPort
            {
                get
                {
                    if (ActiveScanner == null)
                        return string.Empty;
                    return ActiveScanner.Stream.ComPort;
                }
            }

            protected GpsScanner ActiveScanner { get { return _activeScanner; } }
                
            public TimeSpan MaxScanTime { get { return _maxScanTime; } }

            /// <summary>
            /// A port whose open throws Win32Exception is skipped, and any other exception leaves
            /// this method. Only Found is subscribed, so a scanner that errors or times out just
            /// stops.
            /// </summary>
            private void SetupScanners()
            {
                ComPortStream stream;
                GpsScanner scanner;

                _activeScanners = new System.Collections.ArrayList();
                foreach (string comPort in ComPortStream.GetAvailableComPorts())
                {
                    try
                    {
                        stream = new ComPortStream(comPort, 4800);
                    }
                    catch (Win32Exception)
                    {
                        continue;                        
                    }
                    scanner = new GpsScanner(stream, MaxScanTime);
                    scanner.Found += new EventHandler(Scanner_Found);
                    _activeScanners.Add(scanner);
                    scanner.Start();
                }
            }

            private void DestroyScanners()
            {
                if (_activeScanners != null)
                {
                    foreach (GpsScanner scanner in _activeScanners)
                    {
                        // A new delegate instance removes the earlier subscription, because
                        // delegate equality compares target and method.
                        scanner.Found -= new EventHandler(Scanner_Found);
                        scanner.Dispose();
                    }
                    _activeScanners = null;
                }
            }

            /// <summary>
            /// The time limit is counted from before the ports are opened. The loop re-checks
            /// _activeScanner under the lock with no pause between checks.
            /// </summary>
            protected override void ThreadStart()
            {
                DateTime start;

                start = DateTime.Now;
                SetupScanners();
                do
                {
                    lock (_syncRoot)
                    {
                        if (_activeScanner != null)
                            break;
                    }
                } while ((DateTime.Now - start) < MaxScanTime);
                DestroyScanners();
            }

            /// <summary>
            /// Runs on the reporting scanner's thread. The null check under the lock makes the
            /// first reporter win when several find data at once.
            /// </summary>
            private void Scanner_Found(object sender, EventArgs e)
            {
                lock (_syncRoot)
                {
                    if (_activeScanner == null)
                        _activeScanner = (GpsScanner)sender;        
                }
            }
        }
    }
}
