using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
    /// <summary>
    /// TCP socket that connects to its target through a SOCKS4 proxy fixed on port 1080.
    /// </summary>
    public class SocksClientSocket : Socket
    {
		private class Request
		{
			public readonly short Port;
			public readonly IPAddress Address;
			public readonly byte[] Bytes;
            public readonly string User = String.Empty;
			/// <summary>
			/// The request uses the first IPv4 address of the target; Address, however, holds the
			/// first address of any family.
			/// </summary>
			public Request(IPAddress[] i_addresses, short i_port)
			{
				IPAddress l_targetIP = null;

				foreach (IPAddress l_addr in i_addresses)
				{
                    if (l_addr.AddressFamily == AddressFamily.InterNetwork)
					{
						l_targetIP = l_addr;
						break;
					}
				}

                if (l_targetIP == null)
                {
                    throw new CommunicationException("IP v 4 undefined.");
                }

				// Convert IP Address bytes to integer
				byte[] l_addressBytes = l_targetIP.GetAddressBytes();

				if (l_addressBytes.Length != 4)
					throw new CommunicationException("Invalid IP address. Must be 4 bytes long.");

				Port = i_port;
				Address = i_addresses[0];
				Bytes = new byte[9];
				Bytes[0] = 4;		// SOCKS VERSION NUMBER
				Bytes[1] = 1;		// Always CONNECT(1)
				// Port goes in network byte order: 8080 becomes bytes 0x1F, 0x90.
				Bytes[2] = (byte)(i_port >> 8);
				Bytes[3] = (byte)i_port;
				Bytes[4] = l_addressBytes[0];
				Bytes[5] = l_addressBytes[1];
				Bytes[6] = l_addressBytes[2];
				Bytes[7] = l_addressBytes[3];
				// Terminates the empty user id field.
				Bytes[8] = 0;
			}
		}

		/// <summary>
		/// Each instance takes the static default at construction; changing the default later does
		/// not affect existing sockets.
		/// </summary>
		private long m_connectionTimeout = ms_connectionTimeout;
		private static long ms_connectionTimeout = 100000;

        public static void SetConnectionTimeout(long millisec)
        {
            SocksClientSocket.ms_connectionTimeout = millisec;
        }

        public static long GetConnectionTimeout()
        {
            return SocksClientSocket.ms_connectionTimeout;
        }

        /// <summary>
        ///   Timeout for connection.
        /// </summary>
        public long ConnectionTimeout
        {
            get { return m_connectionTimeout; }
            set { m_connectionTimeout = value; }
        }

        public SocksClientSocket() : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) {}
        public SocksClientSocket(AddressFamily addrFamily) : base(addrFamily, SocketType.Stream, ProtocolType.Tcp) {}

        public void Connect(string i_socksProxy, string i_host, int i_port)
        {
            SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            try
            {
                SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
            }
            catch (SocketException socketException)
            {
                Console.Error.WriteLine("Attempt to set SocketOptionName.KeepAlive socket option failed");
                Console.Error.WriteLine("{0}", socketException);
            }

            //
            // Get host addresses for target
            //
            Debug.WriteLine(String.Format("Target host {0}:{1}", i_host, i_port));

            IPAddress[] l_addresses = Dns.GetHostAddresses(i_host);

            //
            // Try connect to SOCKS server
            //	
            Debug.WriteLine("Trying to connect to SOCKS");

            base.Connect(i_socksProxy, 1080);

			// Ports above 32767 turn negative in this cast, but the shifts still produce the
			// correct two low bytes.
			Request l_request = new Request(l_addresses, (short)i_port);
            
			// Send command to SOCKS server
            this.Send(l_request.Bytes);

			// Allocate 8 bytes to receive command from SOCKS server
			byte[] l_buffer = new byte[8];
			DateTime l_startWait = DateTime.Now;

			// wait for the response
			while (this.Available < 8)
			{
                // allow timeout
				TimeSpan l_timeSpan = DateTime.Now - l_startWait;

				if (l_timeSpan.TotalMilliseconds > this.ConnectionTimeout)
				{
					throw new CommunicationException("SOCKS connection timeout.");
				}

                // Scenario: Suppose that we have a socket connected and look up the Connected property (on the client side)
				//           and find a value of true. If you then drop the network connection or start executing a
				//			 long-running operation on the host (such as closing the socket), then checking of the Connected property
				//           will show a value of true for some undefined period of time. This may not be the actual state of the
				//           connection, but rather just what the socket was before the loss of connection.
				//
				// ... so
				if (!IsReallyConnected() || !this.Connected)
				{
					throw new CommunicationException("SOCKS server closed connection.");
				}

                Thread.Sleep(1);
            }

			// The SOCKS4 reply is 8 bytes, and byte 1 holds the status.
			if (this.Receive(l_buffer) != 8)
			{
				throw new CommunicationException("Response size must be 8.");
			}

			// Error codes (90=OK, 91..95=Errors)
			if (l_buffer[1] != 90)
			{
				throw new CommunicationException(String.Format("SOCKS server return error {0}.",
                                                                     (int)l_buffer[1]));
			}
        }

        // Hack to determine if the system is connected
        private bool IsReallyConnected()
        {
            // The blocking mode is restored in finally so the probe leaves the socket as it was.
            bool isBlocked = Blocking;
            try
            {
                byte[] tmp = new byte[1];

                // Make non blocking
                Blocking = false;

                // Send 0 bytes - If the connection is closed or lost, 
                // send will throw an exception
                Send(tmp, 0, 0);
            }
            catch (SocketException e)
            {
                // Catch error for a non-blocking socket.
                // Likewise, this means the send would block
                if (!e.NativeErrorCode.Equals(10035))
                    return false;
            }
            finally
            {
                Blocking = isBlocked;
            }

            return true;
        }
    }
}
