/*
 * Adapts an estimation-mode scanner to the plugin feeder interface. Start creates the scanner,
 * subscribes to its data-captured and error events, starts it and raises Started. Each capture
 * becomes a BssListDataEntry sent through DataReceived. An error is sent as an ErrorDataEntry, and
 * then the feeder disposes itself, which detaches, interrupts and disposes the scanner and raises
 * Stopped. Handlers are added and removed under a lock on the instance, but raising reads the
 * delegate fields without that lock.
 */
using System;
using Kdg = Quanonor.PocketPC.Drawing.GraphicsUI;
using Kwn = Quanonor.PocketPC.Wireless.Ndis80211;
using Kwne = Quanonor.PocketPC.Wireless.Ndis80211.Estimation;
using Kwgpd = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Kwgpwl = Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data
{
	[Kwgpd.Feeder("Wireless LAN (NDIS 5.1)")]
	public class Feeder : Kwgpd.IFeeder, IDisposable
	{
		private Kwgpd.DataReceivedEventHandler _dataReceivedEventHandler;
		private EventHandler _drawableChangedEventHandler;
		private EventHandler _startedEventHandler;
		private EventHandler _stoppedEventHandler;

		/// <summary>
		/// Null until Start, and null again after DestroyEstimationMode.
		/// </summary>
		private Kwne.EstimationMode _estimationMode;

		public Feeder()
		{
			_estimationMode = null;
		}

		~Feeder()
		{
			// Passing false leaves the scanner alone on the finalizer path, where other managed
			// objects may already have been finalized.
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Without this, the finalizer would later run Dispose(false) and raise Stopped a
			// second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Stopped is raised on every call, including from the finalizer of a feeder never
		/// disposed and when no scan was ever started. The estimator is only torn down when
		/// disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DestroyEstimationMode();
			}

			this.OnStopped(EventArgs.Empty);
		}

		private void DestroyEstimationMode()
		{
			// Makes teardown a no-op when Start was never called or the scanner was already
			// destroyed.
			if (this.EstimationMode != null)
			{
				// Detaching first means the scanner keeps no handler pointing back at this feeder
				// once it is disposed.
				this.EstimationMode.DataCaptured -= new Kwne.DataCapturedEventHandler(this.EstimationMode_DataCaptured);
				this.EstimationMode.Error -= new Kwne.ErrorEventHandler(this.EstimationMode_Error);

				this.EstimationMode.Interrupt();
				this.EstimationMode.Dispose();

				// Clearing the field lets a repeated Dispose skip the block above.
				_estimationMode = null;
			}
		}

		public event Kwgpd.DataReceivedEventHandler DataReceived
		{
			// Synchronized on an instance accessor locks on this feeder, so concurrent subscribe
			// and unsubscribe calls do not lose updates to the delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { _dataReceivedEventHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { _dataReceivedEventHandler -= value; }
		}

		public event EventHandler DrawableChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { _drawableChangedEventHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { _drawableChangedEventHandler -= value; }
		}

		public event EventHandler Started
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { _startedEventHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { _startedEventHandler -= value; }
		}

		public event EventHandler Stopped
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { _stoppedEventHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { _stoppedEventHandler -= value; }
		}

		protected virtual void OnDataReceived(Kwgpd.DataReceivedEventArgs args)
		{
			// The delegate is null when nobody subscribes, and invoking it would throw.
			if (_dataReceivedEventHandler != null)
			{
				_dataReceivedEventHandler(this, args);
			}
		}

		protected virtual void OnDrawableChanged(EventArgs args)
		{
			if (_drawableChangedEventHandler != null)
			{
				_drawableChangedEventHandler(this, args);
			}
		}

		protected virtual void OnStarted(EventArgs args)
		{
			if (_startedEventHandler != null)
			{
				_startedEventHandler(this, args);
			}
		}

		protected virtual void OnStopped(EventArgs args)
		{
			if (_stoppedEventHandler != null)
			{
				_stoppedEventHandler(this, args);
			}
		}

		protected Kwne.EstimationMode EstimationMode
		{
			get { return _estimationMode; }
		}

		public Kdg.IDrawable[] GetDrawables()
		{
			// Callers get null rather than an empty array and must handle it.
			return null;
		}

		public void Start()
		{
			_estimationMode = new Kwne.EstimationMode();
			// Handlers are attached before the scanner starts, so events raised right after Start
			// reach this feeder.
			this.EstimationMode.DataCaptured += new Kwne.DataCapturedEventHandler(this.EstimationMode_DataCaptured);
			this.EstimationMode.Error += new Kwne.ErrorEventHandler(this.EstimationMode_Error);
			this.EstimationMode.Start();

			this.OnStarted(EventArgs.Empty);
		}

		private void EstimationMode_DataCaptured(object sender, Kwne.DataCapturedEventArgs e)
		{
			Kwn.Bss[] bsss = e.GetBsss();
			Kwgpd.IDataEntry da = new BssListDataEntry(bsss);
			this.OnDataReceived(new Kwgpd.DataReceivedEventArgs(da));
		}

		private void EstimationMode_Error(object sender, Kwne.ErrorEventArgs e)
		{
			// The device name is read before Dispose clears the scanner, because EstimationMode
			// returns null afterwards.
			Kwgpd.IDataEntry de = new Kwgpwl.ErrorDataEntry(this.EstimationMode.DeviceName, this.EstimationMode.DeviceDescription, e.Exception.Message);
			this.OnDataReceived(new Kwgpd.DataReceivedEventArgs(de));
			// Listeners receive the error entry first and then Stopped, and no further captures
			// arrive.
			this.Dispose();
		}
	}
}
