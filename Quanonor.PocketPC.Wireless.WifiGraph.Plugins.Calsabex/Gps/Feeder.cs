/*
 * Wraps a GPS device on a serial port as a graph data feeder and turns its events into data
 * entries for listeners. Start calls SetupGpsDevice, which drops any earlier device, finds a COM
 * port, wires the device's events to the handlers below and starts it. DestroyGpsDevice undoes
 * that wiring, disposes the device and raises Stopped; it runs on Dispose and on each restart.
 * Each handler forwards only events whose sender is the current device, so a replaced device's
 * late events are dropped. The two action methods open modal forms.
 */
using System;
using System.Windows.Forms;

using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
  [FeederAttribute("GPS (NMEA-0183)")]
  public class Feeder : IFeeder, IDisposable
  {
    private GpsDevice _device = null;

    public Feeder()
    {
    }

    /// <summary>
    /// The finalizer passes false, so it leaves the device alone; only an explicit Dispose releases
    /// it.
    /// </summary>
    ~Feeder()
    {
      Dispose(false);
    }

    #region IDisposable members

    public void Dispose()
    {
      Dispose(true);
    }

    #endregion

    #region Protected members

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
        DestroyGpsDevice();
    }

    protected GpsDevice Device
    {
      get { return _device; }
    }

    #endregion

    #region Private methods

    private void SetupGpsDevice()
    {
      // Tearing down first means calling Start twice does not leave an old device running or
      // subscribed; the old one's Stopped is raised here.
      DestroyGpsDevice();

      // An empty port name makes the user choose: declining or a failed scan throws
      // InvalidOperationException out of Start, and no device is created.
      if (Settings.Default.ComPort.Length == 0)
      {
        if (DialogResult.Yes == MessageBox.Show(
          "No COM port is set.\r\n" +
          "Do you want to scan GPS?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1))
        {
          Cursor.Current = Cursors.WaitCursor;
          // An empty string from the scanner means no port answered within the three-second
          // timeout.
          string comPort = GpsScanner.ScanAvailablePorts(TimeSpan.FromSeconds(3));
          Cursor.Current = Cursors.Default;
          if (comPort.Length == 0)
          {
            throw new InvalidOperationException("No GPS device found");
          }
          // Keeping the found port in Settings lets later Start calls skip the prompt and scan.
          Settings.Default.ComPort = comPort;

          MessageBox.Show(string.Format("GPS device found at {0}", comPort),
            "Notes", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        else
        {
          throw new InvalidOperationException("Please setup COM port in Settings menu.");
        }
      }

      _device = new GpsDevice(Settings.Default.ComPort);
      // Handlers are attached before Start so events raised while the device starts up reach this
      // feeder.
      _device.Error += new EventHandler(Device_Error);
      _device.Started += new EventHandler(Device_Started);
      _device.Stopped += new EventHandler(Device_Stopped);
      _device.Updated += new UpdatedEventHandler(Device_Updated);
      _device.Start();
      
      // Started is raised as soon as Start returns, separately from the device's own Started
      // event.
      OnStarted(EventArgs.Empty);
    }

    private void DestroyGpsDevice()
    {
      if (_device != null)
      {
        // Unsubscribing with new delegate instances works because delegates compare equal by
        // target and method.
        _device.Error -= new EventHandler(Device_Error);
        _device.Started -= new EventHandler(Device_Started);
        _device.Stopped -= new EventHandler(Device_Stopped);
        _device.Updated -= new UpdatedEventHandler(Device_Updated);
        _device.Dispose();
        _device = null;

        // Stopped is raised only when a device actually existed.
        OnStopped(EventArgs.Empty);
      }
    }

    #endregion

    #region IFeeder members

    public event DataReceivedEventHandler DataReceived;
    public event EventHandler DrawableChanged;
    public event EventHandler Started;
    public event EventHandler Stopped;

    protected virtual void OnDataReceived(DataReceivedEventArgs args)
    {
      if (DataReceived != null)
      {
        DataReceived(this, args);
      }
    }

    protected virtual void OnDrawableChanged(EventArgs args)
    {
      if (DrawableChanged != null)
      {
        DrawableChanged(this, args);
      }
    }

    protected virtual void OnStarted(EventArgs args)
    {
      if (Started != null)
      {
        Started(this, args);
      }
    }

    protected virtual void OnStopped(EventArgs args)
    {
      if (Stopped != null)
      {
        Stopped(this, args);
      }
    }

    public IDrawable[] GetDrawables()
    {
      return null;
    }

    public void Start()
    {
      SetupGpsDevice();
    }

    #endregion

    #region Actions generator

    [ActionAttribute("View Satellites...")]
    public void ViewSatellites()
    {
      ViewSatellitesForm form = new ViewSatellitesForm(this);
      // A form shown with ShowDialog is not disposed when closed, so it is disposed here
      // explicitly.
      form.ShowDialog();
      form.Dispose();
    }

    [ActionAttribute("Settings...")]
    static public void ShowSettings()
    {
      SettingsForm form = new SettingsForm();
      form.ShowDialog();
      form.Dispose();
    }

    #endregion

    #region Device event handlers

    private void Device_Error(object sender, EventArgs e)
    {
      if (Device == sender)
      {
        OnDataReceived(new DataReceivedEventArgs(
          new DisconnectedDataEntry(e)));
      }
    }

    private void Device_Started(object sender, EventArgs e)
    {
      if (Device == sender)
      {
        OnDataReceived(new DataReceivedEventArgs(
          new ConnectedDataEntry(Device.ComPort)));
      }
    }

    private void Device_Stopped(object sender, EventArgs e)
    {
      // Error and Stopped produce the same DisconnectedDataEntry, each built from the event's own
      // args.
      if (Device == sender)
      {
        OnDataReceived(new DataReceivedEventArgs(
          new DisconnectedDataEntry(e)));
      }
    }

    private void Device_Updated(object sender, UpdatedEventArgs e)
    {
      // Each update becomes three entries, in the order location, satellites, time, all built from
      // the same e.State.
      if (Device == sender)
      {
        OnDataReceived(new DataReceivedEventArgs(
          new LocationDataEntry(e.State)));
        OnDataReceived(new DataReceivedEventArgs(
          new SatelliteInfoDataEntry(e.State)));
        OnDataReceived(new DataReceivedEventArgs(
          new TimeDataEntry(e.State)));
      }
    }

    #endregion
  }
}
