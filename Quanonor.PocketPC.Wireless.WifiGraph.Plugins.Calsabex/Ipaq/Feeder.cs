/*
 * Turns the iPAQ wireless LAN radio on when the feeder starts, and off when it is disposed or
 * finalized, raising Started or Stopped after each change. Start and Dispose both go through
 * SetWirelessLan. That method reads the model id once and inverts the requested state on listed
 * models. It returns early if the radio already matches, and otherwise polls for up to ten
 * seconds, throwing if the status never matches. GetDrawables returns null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using DataReceivedEventArgs = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data.DataReceivedEventArgs;
using DataReceivedEventHandler = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data.DataReceivedEventHandler;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq
{
	[FeederAttribute("iPAQ Wireless LAN Control")]
	public class Feeder : IFeeder, IDisposable
	{
		#region Events
		public event DataReceivedEventHandler DataReceived;
		public event EventHandler DrawableChanged;
		public event EventHandler Started;
		public event EventHandler Stopped;
		#endregion

		#region Construction
		public Feeder()
		{
		}

		~Feeder()
		{
			Dispose(false);
		}
		#endregion

		#region Cleanup
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// When disposing, exceptions from SetWirelessLan propagate, so a timeout skips OnStopped
		/// and SuppressFinalize; the finalizer path swallows them instead.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				SetWirelessLan(false);
			}
			else
			{
				try
				{
					SetWirelessLan(false);
				}
				catch
				{
					// This is called by the garbage collector we must not allow exceptions to be thrown
				}
			}
			OnStopped(EventArgs.Empty);

			GC.SuppressFinalize(this);
		}
		#endregion

		#region IFeeder Interface
		public IDrawable[] GetDrawables()
		{
			return null;
		}

		public void Start()
		{
			SetWirelessLan(true);
			OnStarted(EventArgs.Empty);
		}
		#endregion

		#region Private Utility Methods
		private string ModelId
		{
			get 
			{
				if (null == _modelId)
				{
					// Trailing whitespace is trimmed so that the EndsWith checks in IsLegacyModel
					// see the model number last; the value is cached after the first read.
					_modelId = Window.iPAQGetModelID().TrimEnd();
				}
				return _modelId;
			}
		}

		private bool IsLegacyModel
		{
			get
			{
				return ModelId.EndsWith("4150") || 
					ModelId.EndsWith("4155") ||
					ModelId.EndsWith("4350") || 
					ModelId.EndsWith("4355") ||
					ModelId.EndsWith("5450") || 
					ModelId.EndsWith("5455") ||
					ModelId.EndsWith("5550") || 
					ModelId.EndsWith("5555");

			}
		}

		private void SetWirelessLan(bool turnOnWirelessLan)
		{
			// Without this library the method does nothing, so Start and Dispose still raise their
			// events.
			if (!File.Exists(@"\Windows\ipaqutil.dll"))
			{
				return;
			}

			uint state = turnOnWirelessLan ? 1u : 0u;
			if (IsLegacyModel)
			{
				// These models use inverted values, so turning on requests 1 - 1 = 0 and turning
				// off requests 1; the status checks compare against the same inverted value.
				state = 1u - state;
			}
			if (Window.iPAQGetWLANRadioStatus() == state)
			{
				return;
			}
			try
			{
				Window.iPAQSetWLANRadio(state);
			}
			catch (MissingMethodException)
			{
				// This happens on some iPAQ models whose ipaqutil.dll lacks the radio functions
			}
			catch (Win32Exception ex)
			{
				Debug.WriteLine(ex.ToString());
			}

			// The wait runs even when the set call threw and was caught, so such a failure ends in
			// the exception after about 100 polls of 100 ms each.
			StopWatch watch = new StopWatch();
			while (watch.Current < TimeSpan.FromSeconds(10))
			{
				Thread.Sleep(100);
				if (Window.iPAQGetWLANRadioStatus() == state)
				{
					return;
				}
			}
			throw new InvalidOperationException(string.Format("Failed to turn {0} iPAQ WLAN", turnOnWirelessLan ? "ON" : "OFF"));
		}
		#endregion

		#region Event Helpers
		protected virtual void OnDataReceived(DataReceivedEventArgs args)
		{
			if (null != DataReceived)
			{
				DataReceived(this, args);
			}
		}

		protected virtual void OnDrawableChanged(EventArgs args)
		{
			if (null != DrawableChanged)
			{
				DrawableChanged(this, args);
			}
		}

		protected virtual void OnStarted(EventArgs args)
		{
			if (null != Started)
			{
				Started(this, args);
			}
		}

		protected virtual void OnStopped(EventArgs args)
		{
			if (null != Stopped)
			{
				Stopped(this, args);
			}
		}
		#endregion

		#region Private Data Members
		string _modelId = null;
		#endregion
	}
}
