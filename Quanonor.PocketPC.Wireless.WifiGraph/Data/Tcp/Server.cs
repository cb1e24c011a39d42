using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data.Tcp
{
	/// <summary>
	/// Streams messages to any number of TCP clients. Each message goes to every connected client;
	/// a client that has gone is dropped and the others go on.
	/// </summary>
	public class Server : IDisposable
	{
		private ArrayList _clients;
		private TcpListener _listener;
		private int _portNumber;

		/// <summary>
		/// The server listens on the port of the TCP settings.
		/// </summary>
		public Server()
		{
			_clients = new ArrayList();
			_listener = null;
			_portNumber = WifiGraph.Settings.Default.PluginsSettings.TcpSettings.PortNumber;
		}

		public int PortNumber
		{
			get { return _portNumber; }
		}

		/// <summary>
		/// Listens on every interface; throws SocketException when the port cannot be opened.
		/// </summary>
		public void Start()
		{
			TcpListener listener = new TcpListener(IPAddress.Any, PortNumber);
			listener.Start();
			_listener = listener;
			listener.BeginAcceptTcpClient(new AsyncCallback(ProcessAccept), listener);
		}

		private void ProcessAccept(IAsyncResult result)
		{
			TcpListener listener = (TcpListener)result.AsyncState;
			try
			{
				TcpClient client = listener.EndAcceptTcpClient(result);
				lock (_clients.SyncRoot)
				{
					_clients.Add(client);
				}
				listener.BeginAcceptTcpClient(new AsyncCallback(ProcessAccept), listener);
			}
			catch (SocketException)
			{
				// The listener was stopped by Dispose.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Sends one message to every connected client. Called from the feeders' threads.
		/// </summary>
		public void WriteBytes(byte[] bytes)
		{
			lock (_clients.SyncRoot)
			{
				foreach (TcpClient client in _clients.ToArray())
				{
					try
					{
						client.GetStream().Write(bytes, 0, bytes.Length);
					}
					catch (IOException)
					{
						// The client has gone.
						_clients.Remove(client);
						client.Close();
					}
				}
			}
		}

		/// <summary>
		/// Gets the end points of the connected clients.
		/// </summary>
		public IPEndPoint[] GetClientEndPoints()
		{
			ArrayList endPoints = new ArrayList();
			lock (_clients.SyncRoot)
			{
				foreach (TcpClient client in _clients)
				{
					endPoints.Add(client.Client.RemoteEndPoint);
				}
			}
			return (IPEndPoint[])endPoints.ToArray(typeof(IPEndPoint));
		}

		/// <summary>
		/// Stops listening and disconnects every client.
		/// </summary>
		public void Dispose()
		{
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
			}
			lock (_clients.SyncRoot)
			{
				foreach (TcpClient client in _clients)
				{
					client.Close();
				}
				_clients.Clear();
			}
		}
	}
}
