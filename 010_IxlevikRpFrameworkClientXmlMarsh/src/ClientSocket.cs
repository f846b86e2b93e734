/*
 * Keeps one TCP connection for the RPF client, either dialed by init from a host string
 * (optionally through a SOCKS server written as "socks|host") or wrapped around an
 * already-connected Socket. Outgoing messages are byte buffers that must end in a zero byte and
 * are written to m_netstream. Incoming bytes are read asynchronously into a fixed buffer, split at
 * zero bytes, gathered in a MemoryStream, and each finished message is handed to OnReceived as an
 * XmlTextReader. A failed send or receive logs the error, raises OnAsyncError and closes the
 * stream, and m_closed keeps this from repeating. One of the init overloads must run before any
 * send, because init creates the stream and starts the receive loop, which re-arms itself after
 * each read.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.IO;
using System.Text;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Communication;
using System.Threading.Tasks;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
    internal class ClientSocket
    {
        #region Event

        /// <summary>
        /// Raised on the receive callback thread once per zero-terminated message; the reader is
        /// closed as soon as the handler returns, so the handler must consume it before returning.
        /// </summary>
        internal event OnReceivedHandler OnReceived;

        /// <summary>
        /// Raised just before close when a send or receive fails on a connection that is not yet
        /// closed.
        /// </summary>
        internal event OnAsyncErrorHandler OnAsyncError;

        #endregion

        private static int tcpBufferSize = 8192;
        /// <summary>
        /// Applied to SendBufferSize and ReceiveBufferSize only inside init, so TcpBufferSize has
        /// to be set before init to take effect.
        /// </summary>
        private int m_tcpBufferSize = tcpBufferSize;
        /// <summary>
        /// Passed only to the SOCKS socket; the direct path in OpenSocket connects without using
        /// this value.
        /// </summary>
        private long m_connectionTimeout = 100000;

        /// <summary>
        /// Also passed as the chunk size to ZipChunkStream when compression is on.
        /// </summary>
        private const int kRecvBufferSize = 65536; // do not allow user to modify recv buffer
        private byte[] m_recvBuffer = new byte[kRecvBufferSize];

        private Object m_sendLock = new Object();
        private Socket m_socket = null;
        /// <summary>
        /// Holds the bytes of a message that is not yet finished across several reads, until its
        /// terminating zero byte arrives.
        /// </summary>
        private MemoryStream m_stream = new MemoryStream();

        private String m_hostname = "";

        /// <summary>
        /// Either a NetworkStream that owns m_socket or a ZipChunkStream wrapped around it, so
        /// closing it also closes the socket.
        /// </summary>
        private Stream m_netstream = null;

        /// <summary>
        /// Set by close and checked by every error handler; nothing resets it, so a closed instance
        /// stays closed.
        /// </summary>
        private bool m_closed = false;

        internal const String kTraceComm = "TRACE_RPFCOMM";

        internal ClientSocket()
        {
        }

        public long ConnectionTimeout
        {
            get { return m_connectionTimeout; }
            set { m_connectionTimeout = value; }
        }

        public int TcpBufferSize
        {
            get { return m_tcpBufferSize; }
            set
            {
                m_tcpBufferSize = value;
            }
        }

        public String HostName
        {
            get { return m_hostname; }
        }

        /// <summary>
        /// The flag is set before the stream is closed so the error that a pending read hits after
        /// closing is handled silently rather than reported through OnAsyncError.
        /// </summary>
        internal void close()
        {
            m_closed = true;
            if (null != m_netstream)
            {
                if (m_netstream is Ixlevik.RpFramework.Communication.ZipChunkStream)
                {
                    var zipChunkStream = m_netstream as Ixlevik.RpFramework.Communication.ZipChunkStream;
                    Log.Info("compression rate Send {0} Recv {1}, send total {2}/{3} recv total {4}/{5}",
                        zipChunkStream.WriteCompressionRate,
                        zipChunkStream.ReadCompressionRate,
                        zipChunkStream.WriteTotalDecompressed, zipChunkStream.WriteTotalCompressed,
                        zipChunkStream.ReadTotalDecompressed, zipChunkStream.ReadTotalCompressed);
                }
                try
                {
                    m_netstream.Close();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Splits the host string at '|': "proxy|server" gives SOCKS server "proxy" and target
        /// "server", a plain "server" connects directly, and any parts after the second are
        /// ignored.
        /// </summary>
        internal void init(String i_hostname, int i_port, bool compress)
        {
            m_hostname = i_hostname;
            String[] hosts = i_hostname.Split("|".ToCharArray());
            String socksServer = String.Empty;
            String hostname;
            if (hosts.Length == 1)
                hostname = hosts[0];
            else
            {
                socksServer = hosts[0];
                hostname = hosts[1];
            }

            if (socksServer.Length != 0)
            {
                IPAddress[] addressList = Dns.GetHostAddresses(socksServer);

                // Each SOCKS address is tried in turn and the first Connect that succeeds wins; if
                // all of them fail, m_socket stays null and the direct path below is tried.
                foreach (IPAddress address in addressList)
                {
                    try
                    {
                        SocksClientSocket clientSocket = new SocksClientSocket(address.AddressFamily);

                        clientSocket.SendBufferSize = m_tcpBufferSize;
                        clientSocket.ReceiveBufferSize = m_tcpBufferSize;
                        clientSocket.SendTimeout = 300000;
                        clientSocket.ConnectionTimeout = ConnectionTimeout;
                        clientSocket.Connect(address.ToString(), hostname, i_port);
                        m_socket = clientSocket;
                    }
                    catch (SocketException ex)
                    {
                        Log.Error(ex);
                        continue;
                    }
                    break;
                }
            }

            // Only IPv4 and IPv6 addresses are tried; any exception from OpenSocket is logged and
            // the next address is tried.
            if (m_socket == null)
            {
                IPAddress[] addressList = Dns.GetHostAddresses(hostname);

                foreach (IPAddress curAdd in addressList)
                {
                    if (curAdd.AddressFamily == AddressFamily.InterNetwork
                        || curAdd.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        try
                        {
                            m_socket = OpenSocket(curAdd, i_port, curAdd.AddressFamily);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            continue;
                        }

                        break;
                    }
                }
            }

            // Every reason for failing to connect is reported to the caller as ConnectionRefused.
            if (m_socket == null)
                throw new SocketException((int)SocketError.ConnectionRefused);
            m_netstream = new NetworkStream(m_socket, true);
            if (compress)
            {
                // The byte 0xAB is written and flushed on the raw stream before wrapping, so it
                // reaches the peer uncompressed ahead of any compressed data.
                m_netstream.WriteByte(0xAB);
                m_netstream.Flush();
                m_netstream = new ZipChunkStream(m_netstream, kRecvBufferSize, true);
            }

            // The receive loop starts only after any wrapping, so every read goes through
            // ZipChunkStream when compression is on.
            beginReceive();
        }

        /// <summary>
        /// Connects a blocking TCP socket; a failure to set keep-alive is only logged, but any
        /// other exception, including one from Connect, goes back to init, which then tries the
        /// next address.
        /// </summary>
        private Socket OpenSocket(IPAddress ipaddress, int port, AddressFamily family)
        {
            Socket s = new Socket(family, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1); // enable TCP socket keep alive
            }
            catch (SocketException ex)
            {
                Log.Error(ex);
            }
            s.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1); // disable Nagle as well
            s.SendBufferSize = m_tcpBufferSize;
            s.ReceiveBufferSize = m_tcpBufferSize;

            // when send a lot of data and use blocking socket, always want the send to be fully complete within certain time
            // so that our code does not need to handle error of partial send, this should be a long time
            s.SendTimeout = 300000; // 300 seconds = 5 minutes

            s.Connect(ipaddress, port);
            return s;
        }

        /// <summary>
        /// Takes an already-connected socket: the stream is never compressed here and TcpBufferSize
        /// is not applied.
        /// </summary>
        internal void init(Socket i_soc)
        {
            m_socket = i_soc;

            m_netstream = new NetworkStream(m_socket, true);
            // Set no nagle
            m_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);
            // also when send a lot of data need to have long timeout
            m_socket.SendTimeout = 300000; // 300 seconds = 5 minutes
            try
            {
                m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1); // enable TCP socket keep alive
            }
            catch (SocketException ex)
            {
                Log.Error(ex);
            }

            beginReceive();
        }

        /// <summary>
        /// Does not take m_sendLock, so this method does nothing to keep its writes from
        /// interleaving with those of SendMessage or of callers using SendStream.
        /// </summary>
        internal async Task SendMessageAsync(byte[] i_buffer)
        {
            if (Log.TraceEnabled(kTraceComm))
            {
                Log.Trace(kTraceComm, "RPF Request:{0}\n{1}\n", m_hostname, Encoding.UTF8.GetString(i_buffer));
            }

            // The trailing zero byte is the message delimiter that onReceive splits on, e.g. the
            // bytes of "<a/>" followed by 0; a zero byte earlier in the buffer would split the
            // message on a peer that frames this way.
            if (i_buffer == null || i_buffer.Length == 0 || i_buffer[i_buffer.Length - 1] != 0)  // make sure message contain null
            {
                throw new ArgumentException();
            }

            try
            {
                await m_netstream.WriteAsync(i_buffer, 0, i_buffer.Length);
                await m_netstream.FlushAsync();
            }
            catch (ObjectDisposedException)
            {
                // when client shutdown, it will close the socket resulting in ObjectDisposedException, just ignore
            }
            catch (SocketException ex)
            {
                // when error happen, need to make sure everything is torn down
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on send with error {1} Win32 code {2}", m_hostname, ex.Message, ex.ErrorCode);
                    // also invoke callbacks
                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
                // The error is rethrown after teardown so the awaiting caller sees the failure as
                // well.
                throw;
            }
            catch (Exception ex)
            {
                // some other errors, just close the connnection
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on send with error {1}", m_hostname, ex.Message);

                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
                throw;
            }
        }

        /// <summary>
        /// The same lock SendMessage holds, so code writing through SendStream can keep its writes
        /// from interleaving with SendMessage.
        /// </summary>
        internal Object SendLock
        {
            get { return m_sendLock; }
        }

        /// <summary>
        /// Null until init runs; anything written here must follow the same zero-terminated
        /// framing.
        /// </summary>
        internal Stream SendStream
        {
            get { return m_netstream; }
        }

        /// <summary>
        /// Gives errors raised outside this class the same teardown as the send paths; both
        /// branches rethrow, so this method never returns normally.
        /// </summary>
        internal void ProcessError(Exception ex)
        {
            if (ex is SocketException)
            {
                // when error happen, need to make sure everything is torn down
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on send with error {1} Win32 code {2}", m_hostname, ex.Message, ((SocketException)ex).ErrorCode);
                    // also invoke callbacks
                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
                throw ex;
            }
            else
            {
                // some other errors, just close the connnection
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on send with error {1}", m_hostname, ex.Message);

                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// m_sendLock is held across Write and Flush so the bytes of messages sent from different
        /// threads are not interleaved.
        /// </summary>
        private void SendMessage(byte[] i_buffer)
        {
            if (Log.TraceEnabled(kTraceComm))
            {
                Log.Trace(kTraceComm, "RPF Request:{0}\n{1}\n", m_hostname, Encoding.UTF8.GetString(i_buffer));
            }

            if (i_buffer == null || i_buffer.Length == 0 || i_buffer[i_buffer.Length - 1] != 0)  // make sure message contain null
            {
                throw new ArgumentException();
            }

            try
            {
                // hold on sendlock for atomic operation
                lock (m_sendLock)
                {
                    m_netstream.Write(i_buffer, 0, i_buffer.Length);
                    m_netstream.Flush();
                }
            }
            catch (ObjectDisposedException)
            {
                // when client shutdown, it will close the socket resulting in ObjectDisposedException, just ignore
            }
            catch (SocketException ex)
            {
                // when error happen, need to make sure everything is torn down
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on send with error {1} Win32 code {2}", m_hostname, ex.Message, ex.ErrorCode);
                    // also invoke callbacks
                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
                throw;
            }
            catch (Exception ex)
            {
                // some other errors, just close the connnection
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on send with error {1}", m_hostname, ex.Message);

                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
                throw;
            }
        }

        private void beginReceive()
        {
            // Only one read is pending at a time, and the next is issued only after onReceive has
            // processed the buffer, so m_recvBuffer is never overwritten while it is being parsed.
            IAsyncResult ar = m_netstream.BeginRead(m_recvBuffer, 0, m_recvBuffer.Length, new AsyncCallback(onDataReceived), this);
        }

        /// <summary>
        /// Trace for "ab\0cd" with count 5: IndexOf finds zero at 2, "ab" is written and
        /// dispatched, idx becomes 3; the next search finds none, so "cd" goes into a fresh stream
        /// and waits for the next read. Two zeros in a row dispatch an empty message.
        /// </summary>
        private void onReceive(byte[] i_buffer, int i_offset, int i_count)
        {
            int idx = i_offset;
            int end = i_offset + i_count;
            do
            {
                byte b = (byte)0;
                bool zero = false;
                int v = Array.IndexOf(i_buffer, b, idx, end - idx);
                if (v == -1)
                {
                    v = end;
                }
                else
                    zero = true;

                // The zero byte itself is never copied into the message stream.
                m_stream.Write(i_buffer, idx, v - idx);

                idx = v;
                if (zero)
                {
                    idx++;
                    // Parse message
                    m_stream.Position = 0;
                    if (Log.TraceEnabled(kTraceComm))
                    {
                        Log.Trace(kTraceComm, "RPF Response:{0}\n{1}\n", m_hostname, Encoding.UTF8.GetString(m_stream.ToArray()));
                    }
                    if (null != OnReceived)
                    {
                        XmlTextReader reader = new XmlTextReader(m_stream);
                        // A null resolver keeps the reader from resolving external DTDs or
                        // entities.
                        reader.XmlResolver = null;
                        // An exception thrown by a handler passes up to onDataReceived's catch,
                        // which closes the connection.
                        OnReceived(this, reader);
                        reader.Close();
                    }
                    // alloc new stream
                    m_stream = new MemoryStream();
                }
            } while (idx < end);
        }

        /// <summary>
        /// Runs as the BeginRead callback. A read of zero bytes means the peer closed the
        /// connection, and it is turned into an exception so it follows the same teardown path as
        /// other errors. Reading stops for good once either catch runs, because beginReceive is
        /// then not called again.
        /// </summary>
        private void onDataReceived(IAsyncResult i_asyn)
        {
            try
            {
                int received = m_netstream.EndRead(i_asyn);
                if (received > 0)
                {
                    onReceive(m_recvBuffer, 0, received);

                    beginReceive();
                }
                else
                {
                    throw new InvalidOperationException("target host gracefully terminated connection");
                }
            }
            catch (SocketException ex)
            {
                if (!m_closed)
                {
                    // when error happen, need to make sure everything is torn down
                    Log.Error("RPF Connection to {0} terminated on recv with error {1} Win32 code {2}", m_hostname, ex.Message, ex.ErrorCode);
                    // also invoke callbacks
                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
            }
            catch (Exception ex)
            {
                // some other errors, just close the connnection
                if (!m_closed)
                {
                    Log.Error("RPF Connection to {0} terminated on recv with error {1}", m_hostname, ex.Message);

                    if (null != OnAsyncError)
                    {
                        OnAsyncError(this, new CommunicationException(ex.Message));
                    }

                    close();
                }
            }
        }
    }
}
