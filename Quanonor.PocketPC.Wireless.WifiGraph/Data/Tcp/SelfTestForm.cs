/*
 * Connects a TcpClient to the loopback address on the given port when the form loads. A 200 ms
 * timer then drains the bytes that have arrived, gathering them until a zero byte and appending
 * each finished message to the read-only box. A failed connect is shown in the box and leaves the
 * timer off, and an IOException stops it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Screen;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data.Tcp
{
	/// <summary>
	/// Connects to the TCP server on this device, as a client would, and shows the messages that
	/// arrive. Each message ends with a zero byte.
	/// </summary>
	public class SelfTestForm : Form
	{
		private Label titleLabel;
		private TextBox messagesTextBox;
		private Timer receiveTimer;
		private MainMenu mainMenu;

		private int _portNumber;
		private TcpClient _client;
		/// <summary>
		/// Holds the unfinished message between ticks, so a message split across two ticks is
		/// joined.
		/// </summary>
		private MemoryStream _message;

		public SelfTestForm(int portNumber)
		{
			_portNumber = portNumber;
			_message = new MemoryStream();

			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.titleLabel = new System.Windows.Forms.Label();
			this.messagesTextBox = new System.Windows.Forms.TextBox();
			this.receiveTimer = new System.Windows.Forms.Timer();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.titleLabel.Location = new System.Drawing.Point(8, 8);
			this.titleLabel.Size = new System.Drawing.Size(224, 20);
			// 
			// messagesTextBox
			// 
			this.messagesTextBox.Location = new System.Drawing.Point(8, 32);
			this.messagesTextBox.Multiline = true;
			this.messagesTextBox.ReadOnly = true;
			this.messagesTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.messagesTextBox.Size = new System.Drawing.Size(224, 232);
			// 
			// receiveTimer
			// 
			this.receiveTimer.Interval = 200;
			this.receiveTimer.Tick += new System.EventHandler(this.receiveTimer_Tick);
			// 
			// SelfTestForm
			// 
			this.Controls.Add(this.messagesTextBox);
			this.Controls.Add(this.titleLabel);
			this.Menu = this.mainMenu;
			this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Text = "TCP Self-Test";
			this.Load += new System.EventHandler(this.SelfTestForm_Load);
			this.Closed += new System.EventHandler(this.SelfTestForm_Closed);
		}
		#endregion

		private void SelfTestForm_Load(object sender, EventArgs e)
		{
			this.titleLabel.Text = string.Format("Messages from port {0}", _portNumber);
			try
			{
				_client = new TcpClient();
				_client.Connect(new IPEndPoint(IPAddress.Loopback, _portNumber));
				// The timer starts only after Connect succeeds, so Tick never runs on an
				// unconnected client.
				this.receiveTimer.Enabled = true;
			}
			catch (SocketException ex)
			{
				this.messagesTextBox.Text = string.Format("Failed to connect to port {0}\r\n{1}", _portNumber, ex.Message);
			}
		}

		/// <summary>
		/// Reads what has arrived and shows each complete message.
		/// </summary>
		private void receiveTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				NetworkStream stream = _client.GetStream();
				while (stream.DataAvailable)
				{
					int value = stream.ReadByte();
					if (value > 0)
					{
						_message.WriteByte((byte)value);
					}
					else
					{
						// Line feeds become CR LF for the multiline box, so "a\nb" shows as two
						// lines.
						this.messagesTextBox.AppendText(Encoding.UTF8.GetString(_message.ToArray()).Replace("\n", "\r\n") + "\r\n");
						_message.SetLength(0);
					}
				}
			}
			catch (IOException ex)
			{
				this.receiveTimer.Enabled = false;
				this.messagesTextBox.AppendText(ex.Message + "\r\n");
			}
		}

		private void SelfTestForm_Closed(object sender, EventArgs e)
		{
			this.receiveTimer.Enabled = false;
			if (_client != null)
			{
				_client.Close();
			}
		}
	}
}
