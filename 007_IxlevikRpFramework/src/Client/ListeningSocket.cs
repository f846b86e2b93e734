/*
 * Accepts incoming TCP connections on a given port on a background thread and passes each one to a
 * handler as a new TransactionContext. The thread posts one asynchronous accept at a time and
 * waits on m_accepted until AcceptCallback signals it. Close sets an exit flag and then connects
 * to its own port over loopback, which wakes the pending accept so the loop can end.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Logging;

namespace Ixlevik.RpFramework.Client
{
	public class ListeningSocket
	{
		/// <summary>
		/// Maximum queue of pending connections passed to Listen.
		/// </summary>
		const int ms_maxBacklog = 500;

		private Socket m_listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		private ManualResetEvent m_accepted = new ManualResetEvent(false);
		private NewContextHandler m_acceptor;
		private bool m_exitRequest = false;
		private int m_tcpPort;
		private Thread m_runner;

		public ListeningSocket(int i_port, NewContextHandler i_acceptor)
		{
			m_acceptor = i_acceptor;
			m_tcpPort = i_port;
			// Binds to every local IPv4 address on the given port.
			IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, m_tcpPort);
			try
			{
				m_listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
			}
			catch (SocketException e)
			{
				Log.Warning("Attempt to set SocketOptionName.KeepAlive socket option failed");
				Log.Warning(e);
			}
			// Bind and Listen run in the constructor, so a port that is already taken throws here,
			// before the thread starts.
			m_listener.Bind(endPoint);
			m_listener.Listen(ms_maxBacklog);
			m_runner = new Thread(Run);
			m_runner.Name = "Reverse communication channel";
			m_runner.IsBackground = true;
			m_runner.Start();
		}

		private void Run()
		{
			while(!m_exitRequest)
			{
				m_accepted.Reset();
				m_listener.BeginAccept(AcceptCallback, this);
				m_accepted.WaitOne();
			}
			// The listener is disposed by the loop thread itself, once no accept remains posted.
			m_listener.Dispose();
		}

		public void Close()
		{
			if(m_runner != null)
			{
				// The flag is set before the wake-up connect, so the accept callback sees it and
				// closes the connection it has just accepted.
				m_exitRequest = true;
				Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
				}
				catch (SocketException e)
				{
					Log.Warning("Attempt to set SocketOptionName.KeepAlive socket option failed");
					Log.Warning(e);
				}			
				var endPoint = new IPEndPoint(IPAddress.Loopback, m_tcpPort);
				s.Connect(endPoint);
				// Join returns once Run has disposed the listener; clearing m_runner turns later
				// Close calls into no-ops.
				m_runner.Join();
				m_runner = null;
			}
		}

		private void AcceptCallback(IAsyncResult i_arg)
		{
			Socket handler = null;
			// Signalled once EndAccept has returned, so the next accept is posted only after that.
			// An exception from EndAccept or the acceptor is logged here.
			try
			{
				handler = m_listener.EndAccept(i_arg);
			}
			catch (Exception e)
			{
				Log.Warning(e);
			}
			finally
			{
				m_accepted.Set();
			}
			if (handler == null)
				return;
			// Closes the loopback connection that Close made, instead of handing it to the
			// acceptor.
			if (m_exitRequest)
			{
				handler.Close();
				return;
			}
			try
			{
				handler.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
			}
			catch (SocketException e)
			{
				Log.Warning("Attempt to set SocketOptionName.KeepAlive socket option failed");
				Log.Warning(e);
			}
			try
			{
				TransactionContext ctx = new TransactionContext(handler);
				m_acceptor(ctx);
			}
			catch (Exception e)
			{
				Log.Warning(e);
			}
		}
	}
}
