/*
 * Opens the TCP connection that the chunked output streams of a client share, either directly or
 * through a SOCKS4 proxy. The host argument is either "server" or "proxy|server". With a proxy,
 * the channel connects to port 1080 and sends a CONNECT request for the server's first IPv4
 * address and port. It then requires the 8-byte reply to report success before any data flows.
 * CreateRequestStream and CreateResponseStream wrap the resulting network stream, while SendRaw
 * writes to it without chunk framing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Ixlevik.RpFramework.Logging;

namespace Ixlevik.RpFramework.Communication
{
    /// <summary>
    /// UI/Local end of communication channel.
    /// </summary>
    public class ClientChannel
    {
        private TcpClient m_client;
        public Stream m_stream;

        /// <summary>
        /// Builds a SOCKS4 CONNECT request: version 4, command 1, the port in network byte order,
        /// the four address bytes, and a zero byte that ends an empty user id.
        /// </summary>
        private class Request
        {
            public readonly short Port;
            public readonly IPAddress Address;
            public readonly byte[] Bytes;
            public readonly string User = string.Empty;

            public Request(IPAddress[] i_addresses, short i_port)
            {
                // Only the first resolved address is used, and it must be IPv4; an empty array or
                // an IPv6 address throws ArgumentException.
                if (i_addresses.Length == 0)
                    throw (new ArgumentException("Empty IP address array."));

                byte[] ips = i_addresses[0].GetAddressBytes();
                if (ips.Length != 4)
                    throw (new ArgumentException("Invalid IP address. Must be 4 bytes long."));

                this.Port = i_port;
                this.Address = i_addresses[0];
                this.Bytes = new byte[9];
                this.Bytes[0] = 4;
                this.Bytes[1] = 1;
                // The byte casts keep only the low 8 bits, so port 8080 (0x1F90) gives 0x1F, 0x90.
                // A port above 32767 turns negative as a short but still yields its correct two
                // bytes; for example, 50000 gives 0xC3, 0x50.
                this.Bytes[2] = (byte)(i_port >> 8);
                this.Bytes[3] = (byte)i_port;
                this.Bytes[4] = ips[0];
                this.Bytes[5] = ips[1];
                this.Bytes[6] = ips[2];
                this.Bytes[7] = ips[3];
                this.Bytes[8] = 0;
            }
        }

        public ClientChannel(string host, int port)
        {
            // With one part the whole string names the server; any text after a second separator
            // is ignored.
            string[] hostDetails = host.Split("|".ToCharArray());
            string proxyHost = string.Empty;
            string serverHost = string.Empty;

            if (hostDetails.Length == 1)
            {
                serverHost = hostDetails[0].Trim();
            }
            else
            {
                proxyHost = hostDetails[0].Trim();
                serverHost = hostDetails[1].Trim();
            }

            if (proxyHost.Length > 0)
            {
                this.m_client = new TcpClient(proxyHost, 1080);
                this.m_client.NoDelay = true;
                this.m_client.ReceiveTimeout = 100000;
                this.m_client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
                try
                {
                    this.m_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
                }
                catch (SocketException ex)
                {
                    Log.Error(ex);
                }

                m_stream = m_client.GetStream();

                IPAddress[] addrL = System.Net.Dns.GetHostAddresses(serverHost);
                Request request = new Request(addrL, (short)port);
                m_stream.Write(request.Bytes, 0, request.Bytes.Length);
                m_stream.Flush();

                // read output
                for (int i = 0; i < 8; i++)
                {
                    // A SOCKS4 reply is 8 bytes. Only the second is checked, where 90 means the
                    // request was granted; the rest are read just to clear them from the stream.
                    int read = this.m_stream.ReadByte();
                    if (read == -1)
                    {
                        throw new IOException("SOCKS connection timeout.");
                    }

                    if (i == 1 && read != 90)
                    {
                        throw new IOException(string.Format("SOCKS server return error {0}.", read));
                    }
                }
            }
            else
            {
                // The parsed server name is used here; no proxy was given on this path.
                this.m_client = new TcpClient(serverHost, port);
                this.m_client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

                try
                {
                    this.m_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
                }
                catch (SocketException ex)
                {
                    Log.Error(ex);
                }

                this.m_stream = this.m_client.GetStream();
            }
        }

        public void SendRaw(byte[] data, int offset, int len)
        {
            m_stream.Write(data, offset, len);
            m_stream.Flush();
        }

        public ChunkedOutputStream CreateRequestStream()
        {
            return new ChunkedOutputStream(m_stream);
        }

        public ChunkedOutputStream CreateResponseStream(uint id)
        {
            return new ChunkedOutputStream(m_stream, id);
        }

        public void Close()
        {
            m_client.Close();
        }
    }
}
