using System;
using System.Net.Sockets;
using System.Threading;
using Ixlevik.RpFramework.Server.Core;

namespace Ixlevik.RpFramework.Server.Core
{
	/// <summary>
	/// Process-wide singleton listener. Start and Stop are counted, so the socket closes only once
	/// every Start has been matched by a Stop.
	/// </summary>
	public class XPServer : IWriteOwner
	{
		public const string kTraceDataSync = "TRACE_SYNC";

		#region Handling multiple clients
		private XPListeningSocket	m_listener = null;
		private Thread             m_listeningThread = null;
		#endregion

		#region Server Termination
		public EventHandler OnStop;
		private bool m_autoExit = false;
		private int m_startCount = 0;

		public bool AutoExit
		{
			get { return m_autoExit; }
			set { m_autoExit = value; }
		}
		#endregion

		#region IWriteOwner Members

		public string LockOwnerId
		{
			get { return "Test Server"; }
		}

		public bool Disposed
		{
			get { return false; }
		}
		#endregion

		#region Construction
		private XPServer()
		{
		}

		public static readonly XPServer Instance;

		static XPServer()
		{
			Instance = new XPServer ();

            // The value is discarded; reading it makes XPServerRemote initialize together with
            // this class.
            XPServerRemote remote = XPServerRemote.Server;
		}
		#endregion

		#region Operational members
		public void Start ()
		{
			if (m_listener == null) {
				m_listener = new XPListeningSocket (new XPListeningSocket.AcceptHandler(acceptor));
				m_listeningThread = new Thread (new ThreadStart (run));
				// A foreground thread keeps the process alive until the listener is closed.
				m_listeningThread.IsBackground = false; // WARNING: This may cause impredictible effects for singleton servers!
				// Otherwise, you must call close before the server process end!
				m_listeningThread.Start ();
			}
			
			// Add to the multiple instance socket listening            
            m_startCount++;
		}

		public void Stop ()
		{
			// Extra Stop calls never push the count below zero.
			if (m_startCount > 0) {
				m_startCount--;
			}

			if (m_startCount == 0 && m_listener != null) {
				m_listener.Close ();
				m_listener = null;

				// The thread may actually close before us, but not vice versa.
				if (OnStop != null) {
					OnStop (this, new EventArgs ());
				}
			}
		}

		public void Start (int i_port, bool i_background)
		{
			if (m_listener == null) {
				m_listener = new XPListeningSocket (i_port, new XPListeningSocket.AcceptHandler(acceptor));
				m_listeningThread = new Thread (new ThreadStart (run));
				m_listeningThread.IsBackground = i_background;
				m_listeningThread.Start ();
			} else if ( i_port != Port ) {
				throw new ServerException (
						"Valdelin.DifferentPortUsed",
						i_port, Port
						);
			}

			// Add to the multiple instance socket listening
			m_startCount++;
		}

		public int Port {
			get {
				return m_listener.Port;
			}
		}

		private void run ()
		{
			m_listener.Run ();
		}

		private void acceptor (System.Net.Sockets.Socket i_acceptor)
		{
			// Read the protocol variant (1 or more incoming bytes)
			Byte[] data;
			data = new Byte [1];
			// Only the first byte is read; it selects the protocol variant. If the peer closes
			// first, Receive returns 0 and data[0] stays 0.
			i_acceptor.Receive (data);

			XmlXPChannel chan = new XmlXPChannel (i_acceptor, data [0]);
		}
		#endregion
	}
}
