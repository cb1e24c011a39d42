/*
 * Gathers data samples from pluggable feeders and from log playback, and sends each sample to
 * connected TCP clients, to an optional log recorder and to its own DataReceived subscribers.
 * Feeder types are found by reflection over the plugin assemblies and wrapped in menu items. A
 * menu item hooks its feeder just before starting it, after which the feeder's Started and Stopped
 * events add it to and remove it from the shared active list. Playback runs through a separately
 * tracked LogFeeder that switches sample handling into playback mode until it stops. Callers
 * construct the object, call Start once, and Dispose it to tear everything down.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Multimedia;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Quanonor.PocketPC.Wireless.WifiGraph.Data.Tcp;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
    /// <summary>
    /// Owns the active feeder list, the open log recorder, the TCP server and the stopwatch whose
    /// elapsed time stamps every sample sent over TCP.
    /// </summary>
    public class Aggregator : IDisposable
    {
        public Aggregator()
        {
            _activeFeeders = new ArrayList();
            _activePlaybackFeeder = null;
            _autoStop = false;
            _isDisposed = false;
            // Default target of StartLogging; a new LogFileName only takes effect the next time
            // logging is switched on.
            _logFileName = @"\My Documents\WiFi Graph\Logs\Default.xml";
            // Null means the plugin scan has not run yet; the RegisteredFeederTypes getter runs it
            // on first use.
            _registeredFeederTypes = null;
            // Start resets this stopwatch, so the "at" times sent over TCP count milliseconds
            // since Start.
            _stopWatch = new StopWatch();
            _tcpServer = null;
        }

        /// <summary>
        /// SetupTcpServer throws InvalidOperationException when a server already exists, so a
        /// second Start with TCP auto-start enabled throws before any feeder is started.
        /// </summary>
        public void Start()
        {
            StopWatch.Reset();

            if (Settings.Default.PluginsSettings.TcpSettings.AutoStart)
            {
                StartTcpServer();
            }

            foreach (string qualifiedName in Settings.Default.PluginsSettings.AutoStartSettings.PluginsQualifiedName)
            {
                // StartFeeder builds the feeder menu items on first use, which also runs the
                // plugin scan; a name matching no registered type starts nothing.
                StartFeeder(qualifiedName);
            }
        }

        /// <summary>
        /// The finalizer passes false, so only playback and the TCP server are stopped there.
        /// </summary>
        ~Aggregator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Each teardown step has its own empty catch, so one failing step does not keep the later
        /// ones from running.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Set first, so feeders stopping during the teardown show no playback message.
            _isDisposed = true;

            // Feeders and the open log are managed objects and are only torn down on an explicit
            // Dispose, never from the finalizer.
            if (disposing)
            {
                try
                {
                    DestroyActiveFeeders();
                }
                catch
                {
                }

                try
                {
                    // A no-op when no recorder is open; otherwise the recorder is closed and the
                    // stop sound played.
                    this.LoggingEnabled = false;
                }
                catch
                {
                }
            }

            try
            {
                // This only interrupts playback; PlaybackFeeder_Stopped clears the playback state
                // later, and because _isDisposed is already true it shows no message box.
                StopPlayback();
            }
            catch
            {
            }

            try
            {
                DestroyTcpServer();
            }
            catch
            {
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The exception carries the runtime type name, so a subclass reports its own name.
        /// </summary>
        protected void CheckDispose()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        /// Only one server may exist. If construction or Start fails, the field is reset to null
        /// before the exception is rethrown, so IsTcpServerStarted stays false and a later call can
        /// try again.
        /// </summary>
        private void SetupTcpServer()
        {
            if (_tcpServer != null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                _tcpServer = new Server();
                _tcpServer.Start();
            }
            catch
            {
                _tcpServer = null;
                throw;
            }
        }

        /// <summary>
        /// Does nothing when no server runs; the finally block clears the field even if Dispose
        /// throws, so IsTcpServerStarted reports false afterwards.
        /// </summary>
        private void DestroyTcpServer()
        {
            if (_tcpServer == null)
            {
                return;
            }

            try
            {
                _tcpServer.Dispose();
            }
            finally
            {
                _tcpServer = null;
            }
        }

        private ArrayList ActiveFeeders
        {
            get
            {
                return _activeFeeders;
            }
        }

        /// <summary>
        /// Returns a copy, so feeders that start or stop later do not change the array a caller
        /// already holds.
        /// </summary>
        public IFeeder[] GetActiveFeeders()
        {
            return (IFeeder[])this.ActiveFeeders.ToArray(typeof(IFeeder));
        }

        public bool IsActive(IFeeder feeder)
        {
            return this.ActiveFeeders.Contains(feeder);
        }

        public bool AutoStop
        {
            get
            {
                return _autoStop;
            }
            set
            {
                _autoStop = value;
            }
        }

        protected bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public bool IsPlayback
        {
            get
            {
                return (_activePlaybackFeeder != null);
            }
        }

        public bool IsTcpServerStarted
        {
            get
            {
                return (_tcpServer != null);
            }
        }

        public string LogFileName
        {
            get
            {
                return _logFileName;
            }
            set
            {
                _logFileName = value;
            }
        }

        /// <summary>
        /// Logging is on exactly while a recorder exists. Setting the current value returns early,
        /// so StartLogging never replaces an open recorder and StopLogging is never reached with no
        /// recorder.
        /// </summary>
        public bool LoggingEnabled
        {
            get
            {
                return (this.Recorder != null);
            }
            set
            {
                if (this.LoggingEnabled == value)
                {
                    return;
                }

                if (value)
                {
                    StartLogging();
                }
                else
                {
                    StopLogging();
                }
            }
        }

        /// <summary>
        /// Counts samples written since StartLogging reset it to zero; Feeder_DataReceived compares
        /// it with 13 for the auto-stop.
        /// </summary>
        protected int NumOfDataTaken
        {
            get
            {
                return _numOfDataTaken;
            }
            set
            {
                _numOfDataTaken = value;
            }
        }

        protected LogFeeder ActivePlaybackFeeder
        {
            get
            {
                return _activePlaybackFeeder;
            }
        }

        private LogRecorder Recorder
        {
            get
            {
                return _recorder;
            }
        }

        private ArrayList RegisteredFeederTypes
        {
            get
            {
                if (_registeredFeederTypes == null)
                {
                    LoadRegisteredFeederTypes();
                }

                return _registeredFeederTypes;
            }
        }

        protected StopWatch StopWatch
        {
            get
            {
                return _stopWatch;
            }
        }

        /// <summary>
        /// Gets or sets the control on whose thread the playback's message boxes are shown.
        /// </summary>
        public Control SyncControl
        {
            get
            {
                return _syncControl;
            }
            set
            {
                _syncControl = value;
            }
        }

        public Server TcpServer
        {
            get
            {
                return _tcpServer;
            }
        }

        /// <summary>
        /// Synchronized accessors lock on the instance, so handlers added or removed from different
        /// threads are not lost.
        /// </summary>
        public event DataReceivedEventHandler DataReceived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._dataReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._dataReceived -= value;
            }
        }

        public event EventHandler FeederStarted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._feederStarted = (EventHandler)System.Delegate.Combine(this._feederStarted, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._feederStarted = (EventHandler)System.Delegate.Remove(this._feederStarted, value);
            }
        }

        public event EventHandler FeederStopped
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._feederStopped = (EventHandler)System.Delegate.Combine(this._feederStopped, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._feederStopped = (EventHandler)System.Delegate.Remove(this._feederStopped, value);
            }
        }

        protected virtual void OnDataReceived(DataReceivedEventArgs e)
        {
            OnDataReceived(this, e);
        }

        /// <summary>
        /// When called from Feeder_DataReceived, the sender passed on is the feeder that produced
        /// the sample, not the aggregator.
        /// </summary>
        protected virtual void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (_dataReceived != null)
            {
                _dataReceived(sender, e);
            }
        }

        protected virtual void OnFeederStarted(IFeeder feeder, EventArgs e)
        {
            if (_feederStarted != null)
            {
                _feederStarted(feeder, e);
            }
        }

        protected virtual void OnFeederStopped(IFeeder feeder, EventArgs e)
        {
            if (_feederStopped != null)
            {
                _feederStopped(feeder, e);
            }
        }

        /// <summary>
        /// The list is assigned before the scan, so the RegisteredFeederTypes calls inside the loop
        /// see a non-null field and do not start the scan again. A type is accepted when it is not
        /// an interface, implements IFeeder and carries FeederAttribute.
        /// </summary>
        private void LoadRegisteredFeederTypes()
        {
            _registeredFeederTypes = new ArrayList();

            foreach (Assembly assembly in Helper.GetPluginAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (!type.IsInterface)
                    {
                        // LogFeeder is left out so it never gets a menu item; it is created only
                        // by Playback.
                        if (type.FullName == "Quanonor.PocketPC.Wireless.WifiGraph.Data.LogFeeder")
                        {
                            continue;
                        }

                        if (typeof(IFeeder).IsAssignableFrom(type))
                        {
                            if (FeederAttribute.GetAttribute(type) != null)
                            {
                                this.RegisteredFeederTypes.Add(type);
                            }
                        }
                    }
                }
            }
        }

        public Type[] GetRegisteredFeederTypes()
        {
            return (Type[])this.RegisteredFeederTypes.ToArray(typeof(Type));
        }

        /// <summary>
        /// Calling this twice for one feeder adds each handler twice, so every sample and state
        /// change would be handled twice.
        /// </summary>
        private void HookFeeder(IFeeder feeder)
        {
            feeder.DataReceived += new DataReceivedEventHandler(this.Feeder_DataReceived);
            feeder.Started += new EventHandler(this.Feeder_Started);
            feeder.Stopped += new EventHandler(this.Feeder_Stopped);
        }

        private void UnhookFeeder(IFeeder feeder)
        {
            feeder.DataReceived -= new DataReceivedEventHandler(this.Feeder_DataReceived);
            feeder.Started -= new EventHandler(this.Feeder_Started);
            feeder.Stopped -= new EventHandler(this.Feeder_Stopped);
        }

        /// <summary>
        /// Disposes the first active feeder repeatedly and relies on its Stopped event
        /// (Feeder_Stopped) to take it out of the list. The counter limits the passes: with 3
        /// feeders it starts at 3 and the post-decrement test allows passes at 3, 2, 1 and 0, so 4
        /// in all. Feeders that stop asynchronously are then given up to 2 seconds, polled every
        /// 100 ms.
        /// </summary>
        private void DestroyActiveFeeders()
        {
            int retryCount = this.ActiveFeeders.Count;

            while (this.ActiveFeeders.Count > 0 && retryCount-- >= 0)
            {
                IFeeder feeder = (IFeeder)this.ActiveFeeders[0];
                // DataReceived is dropped first so a feeder that is shutting down sends nothing
                // more to TCP, the log or subscribers. Stopped stays hooked so Feeder_Stopped can
                // still remove it from the list.
                feeder.DataReceived -= new DataReceivedEventHandler(this.Feeder_DataReceived);

                try
                {
                    ((IDisposable)feeder).Dispose();
                }
                catch
                {
                }
            }

            StopWatch watcher = new StopWatch();
            while (this.ActiveFeeders.Count > 0 && watcher.Current < TimeSpan.FromSeconds(2))
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The sound plays asynchronously. The recorder opens on the LogFileName current at this
        /// moment.
        /// </summary>
        private void StartLogging()
        {
            Waveform.PlaySound(@"\Windows\infbeg.wav", IntPtr.Zero, Waveform.Sound.Async | Waveform.Sound.NoWait | Waveform.Sound.Filename);
            NumOfDataTaken = 0;
            _recorder = new LogRecorder(this.LogFileName);
        }

        /// <summary>
        /// Needs an open recorder. Both callers check first: the LoggingEnabled setter compares
        /// with the current state, and the auto-stop path runs only while logging is enabled.
        /// </summary>
        private void StopLogging()
        {
            _recorder.Close();
            _recorder = null;
            Waveform.PlaySound(@"\Windows\infend.wav", IntPtr.Zero, Waveform.Sound.Async | Waveform.Sound.NoWait | Waveform.Sound.Filename);
        }

        /// <summary>
        /// Each sample goes to up to three places: the TCP clients, the log recorder unless
        /// playback is running, and this object's subscribers.
        /// </summary>
        private void Feeder_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // The server is read once, as the UI thread may stop it meanwhile.
            Server server = this.TcpServer;
            if (server != null)
            {
                MemoryStream buffer = null;
                XmlTextWriter xtw = null;
                Encoding encoding = new UTF8Encoding(false, true);

                try
                {
                    buffer = new MemoryStream();
                    xtw = new XmlTextWriter(buffer, encoding);
                    xtw.Formatting = Formatting.Indented;
                    xtw.WriteStartElement(string.Empty, "WiFiGraph", "http://www.quanonor.com/wifigraph");
                    // Elapsed time is written as a whole number of milliseconds; for example,
                    // 1234.6 ms becomes "1235".
                    xtw.WriteAttributeString("at", this.StopWatch.Current.TotalMilliseconds.ToString("F0"));
                    e.Value.WriteXml(xtw);
                    xtw.WriteEndElement();
                    xtw.Flush();
                    // A zero byte after the flushed XML marks where one message ends in the TCP
                    // stream.
                    buffer.WriteByte(0);

                    server.WriteBytes(buffer.ToArray());
                }
                finally
                {
                    if (xtw != null)
                    {
                        xtw.Close();
                    }

                    if (buffer != null)
                    {
                        buffer.Close();
                    }
                }
            }

            // The TCP send above runs before this check, so samples from live feeders still reach
            // TCP clients during playback. Only the playback feeder's samples go on to
            // subscribers, and nothing is recorded.
            if (!this.IsPlayback)
            {
                if (this.LoggingEnabled)
                {
                    this.Recorder.Write(e.Value);
                    this.NumOfDataTaken++;
                    // With AutoStop set, the 13th recorded sample closes the log (13 >= 13). That
                    // sample is still passed on to subscribers.
                    if (this.NumOfDataTaken >= 13 && this.AutoStop)
                    {
                        StopLogging();
                    }
                }
            }
            else
            {
                if (sender != this.ActivePlaybackFeeder)
                {
                    return;
                }
            }
            OnDataReceived(sender, e);
        }

        private void Feeder_Started(object sender, EventArgs e)
        {
            IFeeder feeder = (IFeeder)sender;
            this.ActiveFeeders.Add(feeder);
            OnFeederStarted(feeder, e);
        }

        /// <summary>
        /// Unhooks first so the stopped feeder delivers nothing more. Removing it from the list is
        /// what DestroyActiveFeeders waits for.
        /// </summary>
        private void Feeder_Stopped(object sender, EventArgs e)
        {
            IFeeder feeder = (IFeeder)sender;
            UnhookFeeder(feeder);
            this.ActiveFeeders.Remove(feeder);
            OnFeederStopped(feeder, e);
        }

        /// <summary>
        /// Logging is switched off first so played-back data is not recorded. IsPlayback stays
        /// false until the feeder raises Started and PlaybackFeeder_Started stores it.
        /// </summary>
        public void Playback(string fileName)
        {
            this.LoggingEnabled = false;

            LogFeeder playbackFeeder = new LogFeeder(fileName, this.SyncControl);
            playbackFeeder.Started += new EventHandler(this.PlaybackFeeder_Started);
            playbackFeeder.Stopped += new EventHandler(this.PlaybackFeeder_Stopped);
            playbackFeeder.DataReceived += new DataReceivedEventHandler(this.Feeder_DataReceived);
            playbackFeeder.Start();
        }

        public void StopPlayback()
        {
            if (this.IsPlayback)
            {
                _activePlaybackFeeder.Interrupt();
            }
        }

        /// <summary>
        /// Storing the feeder switches Feeder_DataReceived into playback mode.
        /// </summary>
        private void PlaybackFeeder_Started(object sender, EventArgs e)
        {
            _activePlaybackFeeder = (LogFeeder)sender;
            this.ActiveFeeders.Add(sender);
            OnFeederStarted((IFeeder)sender, e);
        }

        private void PlaybackFeeder_Stopped(object sender, EventArgs e)
        {
            _activePlaybackFeeder = null;
            this.ActiveFeeders.Remove(sender);
            OnFeederStopped((IFeeder)sender, e);

            // No message box once the aggregator is disposed. The box is shown on the thread of
            // SyncControl, the main window, as no other thread may run a window loop.
            if (!this.IsDisposed)
            {
                EventDispatcher.Invoke(this.SyncControl, new EventHandler(ShowPlaybackFinished), sender, e);
            }
        }

        /// <summary>
        /// Shows only the file name of the played log, without its directory.
        /// </summary>
        private void ShowPlaybackFinished(object sender, EventArgs e)
        {
            FileInfo fi = new FileInfo(((LogFeeder)sender).FileName);
            MessageBox.Show(string.Format("\"{0}\" is finished", fi.Name), "Playback", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Built once and cached, so every caller gets the same array and the same item objects.
        /// Each item wraps one registered type and is wired to hook its feeder before it starts.
        /// The items are sorted with MenuItemComparer.Default.
        /// </summary>
        public MenuItem[] GetFeederMenuItems()
        {
            if (_feederMenuItems == null)
            {
                Type[] types = this.GetRegisteredFeederTypes();
                ArrayList feederMenuItems = new ArrayList();

                FeederMenuItem item;

                foreach (Type feederType in types)
                {
                    item = new FeederMenuItem(this, feederType);
                    item.Starting += FeederMenuItem_Starting;
                    item.Started += FeederMenuItem_Started;
                    item.Stopping += FeederMenuItem_Stopping;
                    item.Stopped += FeederMenuItem_Stopped;
                    feederMenuItems.Add(item);
                }

                feederMenuItems.Sort(MenuItemComparer.Default);
                _feederMenuItems = (MenuItem[])feederMenuItems.ToArray(typeof(MenuItem));
            }

            return _feederMenuItems;
        }

        private MenuItem[] _feederMenuItems;

        /// <summary>
        /// Compares each item's qualified type name with the setting string using string equality;
        /// every item that matches is started.
        /// </summary>
        private void StartFeeder(string qualifiedName)
        {
            FeederMenuItem item;
            foreach (MenuItem miBase in this.GetFeederMenuItems())
            {
                item = (FeederMenuItem)miBase;

                if (Helper.CreateQualifiedName(item.FeederType).Equals(qualifiedName))
                {
                    item.StartFeeder();
                }
            }
        }

        public void StartTcpServer()
        {
            this.SetupTcpServer();
        }

        public void StopTcpServer()
        {
            this.DestroyTcpServer();
        }

        private string _logFileName;
        private ArrayList _activeFeeders;
        private bool _autoStop;
        private bool _isDisposed;
        private LogFeeder _activePlaybackFeeder;
        private int _numOfDataTaken = 0;
        private LogRecorder _recorder;
        private ArrayList _registeredFeederTypes;
        private StopWatch _stopWatch;
        private Control _syncControl;
        private Server _tcpServer;

        private DataReceivedEventHandler _dataReceived;
        private EventHandler _feederStarted;
        private EventHandler _feederStopped;

        /// <summary>
        /// Hooking before the feeder starts lets its Started event reach Feeder_Started, which adds
        /// it to the active list.
        /// </summary>
        private void FeederMenuItem_Starting(object sender, EventArgs e)
        {
            this.HookFeeder(((FeederMenuItem)sender).Feeder);
        }

        private void FeederMenuItem_Started(object sender, EventArgs e)
        {
        }

        private void FeederMenuItem_Stopping(object sender, EventArgs e)
        {
        }

        private void FeederMenuItem_Stopped(object sender, EventArgs e)
        {
        }
    }
}
