using System;
using System.Xml;
using Quanonor.PocketPC.TheLibrary.Threading;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.TheLibrary;
using System.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
	/// <summary>
	/// Feeds data from a log file. No user interface.
	/// </summary>
	[FeederAttribute("Log Playback")]
	public class LogFeeder : ExtendedThread, IFeeder
	{
		/// <summary>
		/// The path of the log file.
		/// </summary>
		private string _fileName;

		/// <summary>
		/// The control on whose thread the message boxes are shown.
		/// </summary>
		private Control _syncControl;

		/// <summary>
		/// Initializes the log feeder.
		/// </summary>
		/// <param name="fileName">The path of the file containing a log.</param>
		/// <param name="syncControl">The control on whose thread the message boxes are shown.</param>
		public LogFeeder(string fileName, Control syncControl)
			: base("Log Feeder")
		{
			_fileName = fileName;
			_syncControl = syncControl;
		}

		/// <summary>
		/// Cleans up unmanaged and managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> if disposing managed resources, or <see langword="false"/> if not disposing managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the path of the file from which to read the log entries.
		/// </summary>
		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		/// <summary>
		/// Code that gets executed when thread starts.
		/// </summary>
		protected override void ThreadStart()
		{
			// Started is raised on the playback thread before the file is opened, so a missing
			// file still reports Started.
			this.OnStart(EventArgs.Empty);

			using (XmlTextReader reader = new XmlTextReader(this.FileName))
			{
				// Disabling the resolver keeps the reader from fetching external entities or DTDs
				// referenced by the log.
				reader.XmlResolver = null;

				try
				{
					StopWatch stopWatch = new StopWatch();
					TimeSpan dataTime = TimeSpan.MinValue;

					// Moved onto the root first, so a log with no entries, <Log />, is seen as empty.
					reader.MoveToContent();
					if (reader.IsEmptyElement)
					{
						reader.ReadStartElement("Log");
					}
					else
					{
						reader.ReadStartElement("Log");

						while (true)
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								if (reader.Name == "Entry")
								{
									if (reader.IsEmptyElement)
									{
										reader.ReadStartElement("Entry");
									}
									else
									{
										// Times are stored as milliseconds from the recorder's
										// stopwatch; the first entry's time becomes zero so
										// playback starts immediately.
										TimeSpan newDataTime = TimeSpan.FromMilliseconds(Single.Parse(reader.GetAttribute("at")));
										// The factory is expected to consume the Entry element and
										// advance the reader, otherwise this loop would not
										// progress.
										IDataEntry newEntry = DataEntryFactory.Instance.CreateDataEntry(reader);

										if (dataTime == TimeSpan.MinValue)
										{
											dataTime = newDataTime;
										}

										newDataTime -= dataTime;

										// Sleeps in slices of at most 100 ms so an interrupt is
										// noticed promptly; an entry at 350 ms sleeps 100, 100,
										// 100, 50.
										while (stopWatch.Current < newDataTime)
										{
											try
											{
												this.Sleep((int)Math.Min((newDataTime - stopWatch.Current).TotalMilliseconds, 100));
											}
											catch (ThreadInterruptedException)
											{
												// An interrupt ends playback quietly without the
												// corrupted-file message.
												return;
											}
										}

										this.OnDataReceived(new DataReceivedEventArgs(newEntry));
									}
								}
								else
								{
									reader.Skip();
								}
							}
							else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
							{
								break;
							}
							else
							{
								reader.Skip();
							}
						}

						reader.ReadEndElement();
					}
				}
				catch
				{
					// Any failure while reading, including a bad time value or unknown entry, is
					// reported as a corrupted log, on the control's thread; playback waits for the
					// answer.
					_syncControl.Invoke(new MethodInvoker(ShowCorrupted));
				}
				finally
				{
					reader.Close();
				}
			}
		}

		private void ShowCorrupted()
		{
			MessageBox.Show("Log file is corrupted", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		#region IFeeder Members

		void IFeeder.Start()
		{
			this.Start();
		}

		/// <summary>
		/// Occurs when data has been received and is ready to use.
		/// </summary>
		public event Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data.DataReceivedEventHandler DataReceived;

		/// <summary>
		/// Raises the <see cref="DataReceived"/> event.
		/// </summary>
		/// <param name="args">An instance of <see cref="DataReceivedEventArgs"/> associated with the event.</param>
		protected virtual void OnDataReceived(Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data.DataReceivedEventArgs args)
		{
			if (this.DataReceived != null)
			{
				this.DataReceived(this, args);
			}
		}

		/// <summary>
		/// Occurs when a drawable has changed and the representation of data needs to be redrawn.
		/// </summary>
		public event System.EventHandler DrawableChanged;

		/// <summary>
		/// Raises the <see cref="DrawableChanged"/> event.
		/// </summary>
		/// <param name="args">An instance of <see cref="EventArgs"/> associated with the feeder.</param>
		protected virtual void OnDrawableChanged(System.EventArgs args)
		{
			if (this.DrawableChanged != null)
			{
				this.DrawableChanged(this, args);
			}
		}

		/// <summary>
		/// Returns the feeder's drawables; the log feeder has none.
		/// </summary>
		/// <returns>Always <see langword="null"/>.</returns>
		public Quanonor.PocketPC.Drawing.GraphicsUI.IDrawable[] GetDrawables()
		{
			return null;
		}

		/// <summary>
		/// Occurs when the feeder starts.
		/// </summary>
		public event System.EventHandler Started;

		/// <summary>
		/// Raises the <see cref="Started"/> event.
		/// </summary>
		/// <param name="args">An instance of <see cref="EventArgs"/> associated with the feeder.</param>
		protected virtual void OnStart(EventArgs args)
		{
			if (this.Started != null)
			{
				this.Started(this, args);
			}
		}

		/// <summary>
		/// Occurs when the feeder stops.
		/// </summary>
		event System.EventHandler IFeeder.Stopped
		{
			add
			{
				// Stopped is forwarded to the thread base class, so it fires when the playback
				// thread ends.
				base.Stopped += value;
			}
			remove
			{
				base.Stopped -= value;
			}
		}

		#endregion
	}
}
