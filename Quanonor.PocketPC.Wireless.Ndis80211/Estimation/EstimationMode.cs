/*
 * Runs a background loop that drives a wireless device through a repeating schedule of scan, list,
 * reset and configure steps, and publishes each list of visible access points through
 * DataCaptured. ThreadStart asks the per-device EstimationSettings for the next action; that call
 * blocks until the action is due, and the loop then calls the matching helper. CreateDevice opens
 * the device, records its original settings once and switches it to infrastructure mode.
 * DestroyDevice restores the mode and SSID and then disposes the device. Any exception stops the
 * loop, is reported through Error, and the device is destroyed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.TheLibrary.Threading;

namespace Quanonor.PocketPC.Wireless.Ndis80211.Estimation
{
	public class EstimationMode : ExtendedThread
	{
		static TimeSpan HeartbeatInterval = TimeSpan.FromMilliseconds(100);
		static int[] GetBssListIntervals = { 15 };
		static int[] ScanBssidListInterval = { 15 };
		static int[] ResetInterval = { 15 };
		static int MaxNumberOfSignal = 200;
		static string EstimatingSsid = "_$A550C14710N$_";
		static int[] EmptySignals = CreateEmptySignals();

		object _quitSignalSyncRoot = new Object();
		string _originalBssid = string.Empty;
		string _originalSsid = string.Empty;
		InfrastructureMode _originalInfrastructureMode = InfrastructureMode.Infrastructure;
		PowerMode _originalPowerMode = PowerMode.ContinuousAccessMode;
		/// <summary>
		/// Stays true until CreateDevice first records the device's original settings. Devices
		/// recreated after a Reset skip that step, so the originals are never replaced by values
		/// this loop set itself.
		/// </summary>
		bool _firstTimeSetup = true;
		/// <summary>
		/// The binding and settings are both chosen on the first CreateDevice call and kept for the
		/// thread's life. The settings object is a shared static instance, so its schedule position
		/// is shared by every user of the same device name.
		/// </summary>
		DeviceBinding _selectedDeviceBinding = null;
		EstimationSettings _estimationSettings = null;

		private static int[] CreateEmptySignals()
		{
			// create -200 array
			int[] empty = new int[MaxNumberOfSignal];
			for (int i=0; i<empty.Length; i++)
				empty[i] = -200;

			return empty;
		}
	
		/// <summary>
		/// Hands the calling assembly's public key to CodeAccessSecurity.ValidatePublicKey; any
		/// exception it throws escapes this constructor.
		/// </summary>
		public EstimationMode() : base("Estimation Mode")
		{
			// make sure calling assembly has the right publickey
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			Byte[] callingPublicKey = callingAssembly.GetName().GetPublicKey();
			CodeAccessSecurity.ValidatePublicKey(callingPublicKey);
		}
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Events

		DataCapturedEventHandler dataCaptured;
		public event DataCapturedEventHandler DataCaptured
		{
			// Add and remove are synchronized on the instance, so subscribers can change while the
			// worker thread runs.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { dataCaptured += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dataCaptured -= value; }
		}
        
		ErrorEventHandler error;
		public event ErrorEventHandler Error
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { error += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { error -= value; }
		}
        
		protected virtual void OnDataCaptured(DataCapturedEventArgs args)
		{
			// Copying the delegate first means a handler removed on another thread after the null
			// check cannot cause a null-reference call.
			DataCapturedEventHandler handler = dataCaptured;
			if (handler != null)
				handler(this, args);
		}
        
		protected virtual void OnError(ErrorEventArgs args)
		{
			ErrorEventHandler handler = error;
			if (handler != null)
				handler(this, args);
		}

		#endregion
		#region Properties

		public string OriginalBssid
		{
			get
			{
				string bssid;
				lock (_originalBssid)
				{
					bssid = _originalBssid;
				}
				return bssid;
			}
		}

		public string OriginalSsid
		{
			get
			{
				string ssid;
				lock (_originalSsid)
				{
					ssid = _originalSsid;
				}
				return ssid;
			}
		}

		public string DeviceName
		{
			get
			{
				// These report "N/A" before CreateDevice has picked a binding, or when no binding
				// was found.
				if (_selectedDeviceBinding == null)
					return "N/A";

				return _selectedDeviceBinding.DeviceName;
			}
		}

		public string DeviceDescription
		{
			get
			{
				if (_selectedDeviceBinding == null)
					return "N/A";

				return _selectedDeviceBinding.DeviceDescription;
			}
		}

		public EstimationSettings EstimationSettings
		{
			get
			{
				return _estimationSettings;
			}
		}

		#endregion

		#region ThreadStart

		WifiDevice CreateDevice()
		{
			if (_estimationSettings == null)
			{
				DeviceBinding[] deviceBindings = null;

				// A failed binding query is treated as an empty list. No binding is then selected,
				// and the default settings are used.
				try
				{
					deviceBindings = WifiDevice.QueryBindings();
				}
				catch (Win32Exception) {}

				// use the first device that isn't an RTPAN binding
				if (deviceBindings != null)
				{
					// Bindings whose name starts with RTPAN are skipped; the first remaining
					// binding is used.
					foreach (DeviceBinding binding in deviceBindings)
					{
						if (binding.DeviceName.StartsWith("RTPAN"))
							continue;

						_selectedDeviceBinding = binding;
						break;
					}
				}

				// GetSettings drops one trailing digit, upper-cases the name and matches by
				// prefix, so TIACXWLN1 maps to the TIACXWLN schedule; names that match no prefix
				// get the default schedule.
				if (_selectedDeviceBinding != null)
					_estimationSettings = EstimationSettings.GetSettings(_selectedDeviceBinding.DeviceName);
				else
					_estimationSettings = EstimationSettings.Default;
			}

			WifiDevice device = new WifiDevice(_selectedDeviceBinding);
			device.Open();

			// Only the first opened device supplies the originals. A device recreated after a
			// Reset already carries the estimating SSID and mode, and those must not replace what
			// DestroyDevice later restores.
			if (_firstTimeSetup)
			{
				_firstTimeSetup = false;

				// Each original is first reset to its fallback value. Each read below falls back
				// to that same value if the driver raises a Win32Exception.
				_originalBssid = string.Empty;
				_originalSsid = string.Empty;
				_originalInfrastructureMode = InfrastructureMode.Infrastructure;
				_originalPowerMode = PowerMode.ContinuousAccessMode;


				// get original Original BSSID, SSID, Infrastructure Mode and PowerMode
				try { _originalBssid = device.Bssid; }
				catch (Win32Exception) { _originalBssid = string.Empty; }

				try { _originalSsid = device.Ssid; } 
				catch (Win32Exception) { _originalSsid = string.Empty; }

				try { _originalInfrastructureMode = device.InfrastructureMode; } 
				catch (Win32Exception) { _originalInfrastructureMode = InfrastructureMode.Infrastructure; }

				try { _originalPowerMode = device.PowerMode; }
				catch (Win32Exception) { _originalPowerMode = PowerMode.ContinuousAccessMode; }
			}

			// connect to network
			try { device.InfrastructureMode = InfrastructureMode.Infrastructure; } 
			catch (Win32Exception) {}

			try { device.PowerMode = PowerMode.ContinuousAccessMode; } 
			catch (Win32Exception) {}

			// The estimating SSID is set here only when an original SSID was read. With an empty
			// original, the SSID stays unchanged until ScanBssidList or ConfigureDevice sets it.
			if (OriginalSsid.Length != 0)
			{
				try { device.Ssid = EstimatingSsid; }
				catch (Win32Exception) {}
			}

			// initial scanning seems to help detect false ap
			try { device.ScanBssidList(); }
			catch (Win32Exception) {}

			return device;
		}

		/// <summary>
		/// Puts back the infrastructure mode and SSID recorded in CreateDevice, ignoring driver
		/// errors, then disposes the device; the caller must drop its reference afterwards.
		/// </summary>
		void DestroyDevice(WifiDevice device)
		{
			// restore their original ssid
			try { device.InfrastructureMode = _originalInfrastructureMode; } 
			catch (Win32Exception) {}

			try { device.Ssid = _originalSsid; } 
			catch (Win32Exception) {}

			// close the device
			device.Dispose();
		}

		/// <summary>
		/// Each setting is attempted separately, so one rejected setting does not stop the others.
		/// </summary>
		void ConfigureDevice(WifiDevice device)
		{
			try { device.InfrastructureMode = InfrastructureMode.Ibss; } 
			catch (Win32Exception) {}

			try { device.PowerMode = PowerMode.ContinuousAccessMode; } 
			catch (Win32Exception) {}

			try { device.Ssid = EstimatingSsid; } 
			catch (Win32Exception) {}
		}

		/// <summary>
		/// Unlike the other steps, this method catches no failures, so a Win32Exception ends the
		/// ThreadStart loop and is reported through Error.
		/// </summary>
		void ScanBssidList(WifiDevice device)
		{
			if (device == null)	return;

			// make sure ssid is EstimatingSsid
			device.Ssid = EstimatingSsid;

			// TIACXWLN devices get an explicit scan request; every other device is switched to
			// infrastructure mode instead.
			if (device.DeviceName.StartsWith("TIACXWLN"))
			{
				device.ScanBssidList();
				return;
			}

			device.InfrastructureMode = InfrastructureMode.Infrastructure;
		}

		/// <summary>
		/// Drops entries carrying the estimating SSID and raises DataCaptured even when the list is
		/// empty. Reading BssidList is not guarded, so a failure there ends the loop.
		/// </summary>
		void GetBssidList(WifiDevice device)
		{
			if (device == null)
				return;

			// get all visible BSSs except estimating device
			ArrayList bssVisible = new ArrayList();
			foreach (Bss bss in device.BssidList)
			{
				if (bss.Ssid == EstimatingSsid)
					continue;

				bssVisible.Add(bss);
			}

			// get the current ap
			try
			{
				// The entry for the BSS the device is associated with gets the device's own RSSI
				// reading. If either query fails, the list is published unchanged.
				string currentBssid = device.Bssid;
				int currentRssi = device.Rssi;
				
				foreach (Bss bss in bssVisible)
				{
					if (bss.Bssid.Equals(currentBssid))
						bss.SetRssi(currentRssi);
				}
			}
			catch (Win32Exception) {}
			
			// invoke event
			OnDataCaptured(new DataCapturedEventArgs(
						  (Bss[]) bssVisible.ToArray(typeof(Bss))));
		}

		/// <summary>
		/// Each pass checks for interruption, reopens the device if a Reset dropped it, and lets
		/// DoNextEvent sleep until the next action. With the DEFAULT schedule, Scan runs at once
		/// and List runs 2000 ms later. Scan then runs again without delay, because the wrap-around
		/// sleeps only the first pattern's start time of 0 ms.
		/// </summary>
		protected override void ThreadStart()
		{
			WifiDevice device = null;
			Exception exception = null;
			try
			{
				while (true)
				{
					if (IsInterrupted)
						break;

					if (device == null)
						device = CreateDevice();

					if (EstimationSettings == null)
					{
						System.Windows.Forms.MessageBox.Show("EstimationSettings is nulled");
						throw new NullReferenceException("EstimationSettings is nulled");
					}

					switch (EstimationSettings.DoNextEvent())
					{
					case EstimationSettings.Action.List:
						GetBssidList(device);
						break;
					case EstimationSettings.Action.Scan:
						ScanBssidList(device);
						break;
					case EstimationSettings.Action.Reset:
						// Nulling the device makes the next pass reopen it through CreateDevice,
						// which by then skips recording the originals.
						DestroyDevice(device);
						device = null;
						break;
					case EstimationSettings.Action.Configure:
						ConfigureDevice(device);
						break;
					}
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			finally
			{
				// Error is raised before the device is restored, and a throwing handler is
				// swallowed so that cleanup still runs.
				if (exception != null)
				{
					try
					{
						OnError(new ErrorEventArgs(exception));
					}
					catch {}
				}

				// The device that is still open when the loop ends, normally or by an exception,
				// is restored and disposed here; cleanup errors are swallowed.
				if (device != null)
				{
					try
					{
						DestroyDevice(device);
					}
					catch {}
				}
			}
		}

		#endregion
	}
}
