/*
 * Runs a reading loop on its own thread. The loop opens the given serial port at 4800 baud, turns
 * incoming bytes into lines and passes each line starting with "$GP" to a GpsState. Started fires
 * once, at the first such line. Updated fires whenever the state reports a change, and Error fires
 * when a Win32Exception ends the loop. The constructor refuses callers whose assembly key fails
 * CodeAccessSecurity.ValidatePublicKey, and the port is closed however the loop ends.
 */
using System;
using System.Text;
using System.Threading;
using System.Reflection;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Threading;

namespace Quanonor.PocketPC.Gps.Nmea
{
	public class GpsDevice: ExtendedThread
	{
		public GpsDevice(string comPort) : base("GPS Device")
		{
			// GetCallingAssembly names the assembly whose code invoked this constructor. If its
			// key matches no allowed key, SecurityException is thrown and no device is created.
			byte[] pubKey = Assembly.GetCallingAssembly().GetName().GetPublicKey();
			CodeAccessSecurity.ValidatePublicKey(pubKey);

			this.comPort = comPort;
		}

		private string comPort;
		public string ComPort
		{
			get
			{
				return this.comPort;
			}
		}

        //
		// Events
        //
		public event EventHandler Error;
		public event EventHandler Started;
		public event UpdatedEventHandler Updated;

		protected virtual void OnError(EventArgs args)
		{
			if (Error != null)
				Error(this, args);
		}

		protected virtual void OnStarted(EventArgs args)
		{
			if (Started != null)
				Started(this, args);
		}

		protected virtual void OnUpdated(UpdatedEventArgs args)
		{
			if (Updated != null)
				Updated(this, args);
		}

        //
		// ThreadStart
        //
		protected override void ThreadStart()
		{
			ComPortStream stream = null;

			try
			{
				try
				{
					GpsState state = new GpsState();
					state.Modified += new EventHandler(ProcessStateModified);
					
					stream = new ComPortStream(this.comPort, 4800);

					bool started = false;
					byte[] readBuffer = new byte[Settings.Default.BufferSize];
					string buffer = String.Empty;
					for(; ;)
					{
						if (IsInterrupted) break;

						// Read returns 0 when nothing is waiting, so the loop polls rather than
						// blocks.
						int numRead = stream.Read(readBuffer, 0, readBuffer.Length);

						if (numRead != 0)
						{
							buffer += Encoding.ASCII.GetString(readBuffer, 0, numRead);

							// Splitting waits for a "\r\n" anywhere in the text, so lines ended by
							// a bare "\n" stay buffered until one arrives.
							if (buffer.IndexOf("\r\n") >= 0)
							{
								// The last piece is the unfinished tail and is kept for the next
								// read. For example, "$GPGGA,1\r\n$GPR" processes "$GPGGA,1" and
								// keeps "$GPR".
								string[] lines = buffer.Split('\n');
								buffer = lines[lines.Length-1];
								for(int i=0;i<lines.Length-1;i++)
								{
									string line = lines[i].TrimEnd('\r');
									if (line.StartsWith("$GP"))
									{
										if (!started)
										{
											started = true;
											OnStarted(EventArgs.Empty);
										}
										
										state.ProcessSentence(line);
									}
								}
							}
						}
						
                        try
                        {
                            // Yields the processor on each pass. An interruption raised here as
                            // the library's ThreadInterruptedException ends the loop, as
                            // IsInterrupted does at the top.
                            Sleep(0);
                        }
                        catch (Quanonor.PocketPC.TheLibrary.ThreadInterruptedException)
                        {
                            break;
                        }
					}
				}
				catch (System.ComponentModel.Win32Exception)
				{
					OnError(EventArgs.Empty);
				}
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}

		private void ProcessStateModified(object sender, EventArgs e)
		{
			// Subscribers receive the result of Clone() on the sender, not the GpsState object the
			// loop keeps updating.
			OnUpdated(new UpdatedEventArgs(((GpsState) sender).Clone()));

		}
	}

	public class UpdatedEventArgs: EventArgs
	{
		private GpsState _state;

		public UpdatedEventArgs(GpsState state)
		{
			if (state == null)
				throw new ArgumentNullException("state");
			this._state = state;
		}

		public GpsState State
		{
			get 
			{
				return this._state;
			}
		}
	}

	public class ConnectedEventArgs: EventArgs
	{
		private GpsDevice _device;

		public ConnectedEventArgs(GpsDevice device)
		{
			if (device == null)
				throw new ArgumentNullException("device");

			this._device = device;
		}

		public GpsDevice Device
		{
			get 
			{
				return this._device;
			}
		}
	}
}
