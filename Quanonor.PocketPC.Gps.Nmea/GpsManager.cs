 //-------------------------------------------------------------------------------
 // GpsManager.cs
 //
 // This library get data from a GPS device using NMEA 0183 protocol.
 //-------------------------------------------------------------------------------
#region Using

using System;
using System.Reflection;
using System.Security.Permissions;

#endregion

namespace Quanonor.PocketPC.Gps.Nmea {
	/// <summary>
	/// Represents a static handle to GPS device.
	/// </summary>
	public class GpsManager : IDisposable {
		#region Constructors

		/// <summary>
		/// Private, so the instance in the static field below, reached through Default, is the only
		/// one; it first passes the public key of the calling assembly to
		/// CodeAccessSecurity.ValidatePublicKey, before any state is set.
		/// </summary>
		GpsManager() {
			byte[] key = Assembly.GetCallingAssembly().GetName().GetPublicKey();
			CodeAccessSecurity.ValidatePublicKey(key);

			device = null;
			comPort = string.Empty;
        }

		#endregion

		#region Destructor

		~GpsManager() {
			Dispose(false);
		}

        #endregion

        #region IDisposable Interface
        /// <summary>
        /// Explicit implementation, so callers must cast to IDisposable or call the public
        /// Dispose(bool) directly.
        /// </summary>
        void IDisposable.Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// The disposing flag is not consulted; both paths tear down the current device only when
		/// one exists.
		/// </summary>
		public void Dispose(bool disposing) {
			if (device != null)
			{
				DestroyDevice();
			}
		}
		
		#endregion

		#region Fields

        /// <summary>
        /// Built during type initialization, so the key check above runs once, the first time
        /// GpsManager is used.
        /// </summary>
        private static readonly GpsManager _default = new GpsManager();  //Singleton
		private GpsDevice device;
		private string comPort;

		#endregion

		#region Properties

		public static GpsManager Default {
			get { return _default; }
		}

		public string ComPort 
		{
			get { return comPort; }
			// Setting "COM2" while "COM1" is open destroys the old device (raising Disconnected),
			// stores "COM2" and starts a new device. Setting an empty string only destroys.
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// Tests comPort rather than device: every path that clears device also clears
				// comPort, so a non-empty port implies a live device.
				if (comPort.Length > 0)
				{
					DestroyDevice();
				}

				comPort = value;

				if (comPort.Length > 0)
				{
					SetupDevice();
				}
			}
		}
		#endregion

		#region Events

		ConnectedEventHandler connectedHandler;

        /// <summary>
        /// Occurs when connection is established with GPS device.
        /// </summary>
        public event ConnectedEventHandler Connected {
			// Synchronized locks on this instance, so concurrent subscribers cannot lose each
			// other's Combine or Remove.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add  { connectedHandler = (ConnectedEventHandler)Delegate.Combine(connectedHandler, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { connectedHandler = (ConnectedEventHandler)Delegate.Remove(connectedHandler, value); }
        }

		EventHandler disconnectedHandler;

        /// <summary>
        /// Occurs when connection is lost with GPS device.
        /// </summary>
        public event EventHandler Disconnected {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add  { disconnectedHandler = (EventHandler)Delegate.Combine(disconnectedHandler, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { disconnectedHandler = (EventHandler)Delegate.Remove(disconnectedHandler, value); }
        }

		UpdatedEventHandler updatedHandler;

        /// <summary>
        /// Occurs when GPS device updates properties.
        /// </summary>
        public event UpdatedEventHandler Updated {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add  { updatedHandler = (UpdatedEventHandler)Delegate.Combine(updatedHandler, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { updatedHandler = (UpdatedEventHandler)Delegate.Remove(updatedHandler, value); }
        }

        #endregion

        #region Methods

		protected virtual void OnConnected(ConnectedEventArgs args) { 
			if (connectedHandler != null) {
				connectedHandler(this, args);
			}
		}

		protected virtual void OnDisconnected(EventArgs args) { 
			if (disconnectedHandler != null) {
				disconnectedHandler(this, args);
			}
		}

		protected virtual void OnUpdated(UpdatedEventArgs args) { 
			if (updatedHandler != null) {
				updatedHandler(this, args);
			}
		}
		
		private void SetupDevice()
		{
			// Handlers are attached before Start so a Started or Error raised as the device starts
			// still reaches this manager.
			device = new GpsDevice(comPort);
			RegisterDevice();
			device.Start();
		}
		
		private void DestroyDevice()
		{
			// The old device's events no longer reach this manager.
			UnregisterDevice();
			// Interrupt runs after unregistering, and Disconnected is raised only once the
			// manager's state shows no port.
			device.Interrupt();
			device = null;
			comPort = string.Empty;
			OnDisconnected(EventArgs.Empty);
		}

		private void RegisterDevice()
		{
			device.Started += new EventHandler(GPSDevice_Started);
			device.Error += new EventHandler(GPSDevice_Error);
			device.Updated += new UpdatedEventHandler(GPSDevice_Updated);
		}

		private void UnregisterDevice()
		{
			device.Started -= new EventHandler(GPSDevice_Started);
			device.Error -= new EventHandler(GPSDevice_Error);
			device.Updated -= new UpdatedEventHandler(GPSDevice_Updated);	
		}

		private void GPSDevice_Started(object sender, EventArgs args)
		{
			// The sender is cast, so Connected hands subscribers the device that raised Started.
			OnConnected(new ConnectedEventArgs((GpsDevice)sender));
		}

		private void GPSDevice_Error(object sender, EventArgs args) 
		{
			// Errors from a device that is no longer current are ignored.
			if (sender != device)
				return;
			// The same state DestroyDevice clears, so a later ComPort assignment sees an empty
			// port and skips DestroyDevice on the null device.
			device = null;
			comPort = string.Empty;
			OnDisconnected(EventArgs.Empty);
		}

		private void GPSDevice_Updated(object sender, UpdatedEventArgs e)
		{
			OnUpdated(e);
		}

		/// <summary>
		/// Allocate a COM port from available ports.
		/// (This method search in order. The first connected GPS device will be opened.)
		/// </summary>
		/// <param name="maxScanTime"></param>
		public void ScanAvailablePorts(TimeSpan maxScanTime) {
			// Closes any open device first, raising Disconnected, so a failed or empty scan leaves
			// the manager with no port.
			ComPort = string.Empty;
			string port = GpsScanner.ScanAvailablePorts(maxScanTime);
			// Only a non-empty result is assigned, which starts a device on that port.
			if (port != null && port.Length > 0) {
				ComPort = port;
			}
		}

		#endregion
	}
}
