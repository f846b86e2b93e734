/*
 * TCP socket that opens its connection through a SOCKS4 proxy. Connect resolves the proxy and the
 * target host locally and connects to the proxy on port 1080, the standard SOCKS port. It then
 * sends the 9-byte CONNECT request built by Request and waits up to 100 seconds for the 8-byte
 * reply, whose status byte must signal success. After that, the socket carries the tunneled stream
 * to the target. While it waits, IsReallyConnected probes the link with a zero-byte non-blocking
 * send.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixlevik.RpFramework.Logging;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// Socket that connects to a host through a SOCKS4 proxy.
    /// </summary> 
    public class XPSocksWorkingSocket: System.Net.Sockets.Socket
    {

        public XPSocksWorkingSocket() : base(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp)
        {
        }

        public void Connect(string i_socksProxy, string i_host, int i_port)
        {
            // This option is set outside the try block, so a failure here propagates, while a
            // keep-alive failure is only logged.
            SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            try
            {
                SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
            }
            catch (SocketException e)
            {
                Ixlevik.RpFramework.Logging.Log.Warning("Attempt to set SocketOptionName.KeepAlive failed");
                Ixlevik.RpFramework.Logging.Log.Warning(e);
                // Just ignore.
            }    
        
            IPHostEntry socksProxyIPHostEntry = Dns.GetHostByName(i_socksProxy);
            // Only the first resolved proxy address is tried.
            IPEndPoint ipRemoteEndPoint = new IPEndPoint(socksProxyIPHostEntry.AddressList[0], 1080);

            // The target is resolved here because a SOCKS4 request carries only an IPv4 address;
            // Request rejects addresses that are not 4 bytes, such as IPv6.
            IPHostEntry ipHostEntry = Dns.GetHostByName(i_host);

            base.Connect(ipRemoteEndPoint);
            
            // Ports above 32767 turn negative as a short, but the byte split in Request still
            // yields the right bytes: 50000 becomes -15536, which gives 0xC3 and 0x50.
            Request req = new Request(ipHostEntry.AddressList[0], (short)i_port);
            this.Send(req.Bytes);

            byte[] resBytes = new byte[8];

            DateTime dtA = DateTime.Now;
            // Polls every millisecond until all 8 reply bytes are available. It throws after 100
            // seconds, or as soon as the link is found closed.
            while (this.Available < 8)
            {
                System.TimeSpan duration = DateTime.Now - dtA;
                if (duration.TotalSeconds > 100) { throw new Exception("SOCKS connection timeout."); }
                if (!this.IsReallyConnected() || !Connected) throw new Exception("SOCKS server closed connection.");
                Thread.Sleep(1);
            }

            int recv = Receive(resBytes);
            if (recv != 8) 
                throw new Exception("Response size must be 8.");

            // In SOCKS4, reply byte 1 is the status, and 90 means the request was granted; any
            // other value, such as 91, means it was refused.
            if (resBytes[1] != 90)
                throw new Exception(string.Format("SOCKS server return error {0}.",resBytes[1]));               
        }

        bool IsReallyConnected()
        {
            // The original blocking mode is restored in finally, whatever the probe's outcome.
            bool blockingState = Blocking;
            try
            {
                byte[] tmp = new byte[1];
                Blocking = false;
                // A zero-byte send that succeeds, or fails only with WSAEWOULDBLOCK, counts as
                // connected; any other socket error counts as closed.
                Send(tmp, 0, SocketFlags.None);
               
            }
            catch (SocketException e)
            {
                // 10035 == WSAEWOULDBLOCK
                if (!e.NativeErrorCode.Equals(10035)) 
                    return false;
            }
            finally
            {
                Blocking = blockingState;
            }
            return true;
        }

        /// <summary>
        /// Builds the SOCKS4 CONNECT request for one IPv4 address and port, with an empty user id.
        /// </summary>
        class Request
        {
            public readonly short Port;
            public readonly IPAddress Address;
            public readonly string User = string.Empty;
            public readonly byte[] Bytes;

            public Request(IPAddress i_address, short i_port)
            {
                byte[] address = i_address.GetAddressBytes();
                if (address.Length != 4)
                {
                    throw new Exception("Invalid IP address. Must be 4 bytes long.");
                }

                this.Port = i_port;
                this.Address = i_address;
                // The 9 bytes are version, command, two port bytes, four address bytes and the
                // user id's terminating zero.
                this.Bytes = new Byte[9];

                this.Bytes[0] = 4; // Version
                this.Bytes[1] = 1; // Connect

                // The port is written high byte first, so 8080 becomes 0x1F then 0x90.
                this.Bytes[2] = (byte)(i_port >> 8);
                this.Bytes[3] = (byte)i_port;

                this.Bytes[4] = address[0];
                this.Bytes[5] = address[1];
                this.Bytes[6] = address[2];
                this.Bytes[7] = address[3];

                // A single zero byte ends an empty user id string, as SOCKS4 requires.
                this.Bytes[8] = (byte)0; //User
            }
        }
    }
}
