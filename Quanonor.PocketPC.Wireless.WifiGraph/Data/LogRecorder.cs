using System;
using System.Text;
using System.Xml;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
	/// <summary>
	/// Records log entries into a file.
	/// </summary>
	public class LogRecorder
	{
		/// <summary>
		/// Provides timing for the recorder.
		/// </summary>
		private StopWatch _stopWatch;

		/// <summary>
		/// The XML writer.
		/// </summary>
		private XmlTextWriter _writer;

		/// <summary>
		/// Constructs a new instance of the <see cref="LogRecorder"/> class with a specified file name.
		/// </summary>
		/// <param name="fileName">Name of file to record the log into.</param>
		public LogRecorder(string fileName)
		{
			_stopWatch = new StopWatch();
			_writer = new XmlTextWriter(fileName, Encoding.UTF8);
			_writer.Formatting = Formatting.Indented;

			this.PrepareLog();
		}

		/// <summary>
		/// Gets the stopwatch associated with the instance of the <see cref="LogRecorder"/>.
		/// </summary>
		public StopWatch StopWatch
		{
			get
			{
				return _stopWatch;
			}
		}

		/// <summary>
		/// Gets the XML writer associated with the instance.
		/// </summary>
		protected XmlTextWriter Writer
		{
			get
			{
				return _writer;
			}
		}

		/// <summary>
		/// Prepares the log file.
		/// </summary>
		private void PrepareLog()
		{
			_writer.WriteStartElement("Log");
			// Local time in the current culture format; playback ignores this attribute.
			_writer.WriteAttributeString("startTime", DateTime.Now.ToString());
		}

		/// <summary>
		/// Prepares and closes the log file.
		/// </summary>
		/// <exception cref="ObjectDisposedException">when already disposed.</exception>
		private void FinalizeLog()
		{
			if (_writer == null) { throw new ObjectDisposedException("LogRecorder"); }

			_writer.WriteEndElement();
			_writer.Flush();
			_writer.Close();
		}

		/// <summary>
		/// Closes the log file.
		/// </summary>
		/// <exception cref="ObjectDisposedException">when already disposed.</exception>
		public void Close()
		{
			this.FinalizeLog();
			// Nulling the writer makes later Write or Close calls throw ObjectDisposedException.
			_writer = null;
		}

		/// <summary>
		/// Writes the entry to a log file.
		/// </summary>
		/// <param name="entry">Entry to be logged.</param>
		/// <exception cref="ObjectDisposedException">when already disposed.</exception>
		public void Write(IDataEntry entry)
		{
			if (_writer == null) { throw new ObjectDisposedException("LogRecorder"); }

			_writer.WriteStartElement("Entry");
			// Written with the current culture; LogFeeder parses it with Single.Parse, so both
			// must run under the same culture.
			_writer.WriteAttributeString("at", this.StopWatch.Current.TotalMilliseconds.ToString());

			entry.WriteXml(_writer);

			_writer.WriteEndElement();
		}

	}
}
