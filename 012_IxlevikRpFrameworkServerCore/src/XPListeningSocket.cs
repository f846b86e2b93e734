/*
 * Listens for TCP connections on all IPv4 addresses and hands each accepted socket to a callback.
 * The listener is bound either to a given port or to the first free port in a fixed range. Run
 * loops on the calling thread, starting one asynchronous accept at a time and waiting until its
 * callback fires. Close stops that loop by setting a flag and connecting to the port through
 * loopback, so the pending accept completes.
 */
namespace Ixlevik.RpFramework.Server.Core
{
    using Ixlevik.RpFramework.Logging;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class XPListeningSocket
    {
        private const int ms_maxBacklog = 500;
        private const int ms_minPort = 5768;
        private const int ms_maxPort = 5798;
        private AcceptHandler m_acceptor;
        private bool m_exitRequest;
        /// <summary>
        /// Starting point for the port scan in the constructor that takes only an acceptor.
        /// </summary>
        private int m_tcpPort = ms_minPort;
        private ManualResetEvent m_accepted = new ManualResetEvent(false);
        private Socket m_listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public XPListeningSocket(int i_port, AcceptHandler i_acceptor)
        {
            this.m_tcpPort = i_port;
            this.m_acceptor = i_acceptor;
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, this.m_tcpPort);
            try
            {
                this.m_listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
            }
            catch (SocketException exception)
            {
                Ixlevik.RpFramework.Logging.Log.Warning("Attempt to set SocketOptionName.KeepAlive failed", new object[0]);
                Ixlevik.RpFramework.Logging.Log.Warning(exception);
            }
            this.m_listener.Bind(localEP);
            this.m_listener.Listen(500);
        }

        /// <summary>
        /// Tries ports 5768 through 5797 in turn, moving on whenever setup or binding throws
        /// SocketException. Reaching 5798 means every port failed, and an exception is thrown.
        /// Example: if 5768 and 5769 are taken, Port ends at 5770.
        /// </summary>
        public XPListeningSocket(AcceptHandler i_acceptor)
        {
            this.m_acceptor = i_acceptor;
            for (; this.m_tcpPort < ms_maxPort; this.m_tcpPort++)
            {
                try
                {
                    IPEndPoint localEP = new IPEndPoint(IPAddress.Any, this.m_tcpPort);
                    try
                    {
                        this.m_listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
                    }
                    catch (SocketException exception)
                    {
                        Ixlevik.RpFramework.Logging.Log.Warning("Attempt to set SocketOptionName.KeepAlive failed", new object[0]);
                        Ixlevik.RpFramework.Logging.Log.Warning(exception);
                    }
                    this.m_listener.Bind(localEP);
                    this.m_listener.Listen(500);
                }
                catch (SocketException)
                {
                    continue;
                }
                break;
            }
            if (this.m_tcpPort >= ms_maxPort)
            {
                throw new Exception("Unable to bind");
            }
        }

        /// <summary>
        /// The loopback connection wakes Run, which then sees m_exitRequest and closes the
        /// listener. That connection still passes through acceptCallback and the AcceptHandler.
        /// </summary>
        public void Close()
        {
            this.m_exitRequest = true;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Loopback, this.m_tcpPort);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
            }
            catch (SocketException exception)
            {
                Ixlevik.RpFramework.Logging.Log.Warning("Attempt to set SocketOptionName.KeepAlive failed", new object[0]);
                Ixlevik.RpFramework.Logging.Log.Warning(exception);
            }
            socket.Connect(remoteEP);
        }

        private void acceptCallback(IAsyncResult i_arg)
        {
            Socket i_acceptor = null;
            // Signalled before EndAccept, so Run can start the next accept while this handler is
            // still running.
            this.m_accepted.Set();
            try
            {
                i_acceptor = this.m_listener.EndAccept(i_arg);
                try
                {
                    i_acceptor.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
                }
                catch (SocketException exception)
                {
                    Ixlevik.RpFramework.Logging.Log.Warning("Attempt to set SocketOptionName.KeepAlive failed", new object[0]);
                    Ixlevik.RpFramework.Logging.Log.Warning(exception);
                }
                this.m_acceptor(i_acceptor);
            }
            catch (Exception exception2)
            {
                if (i_acceptor != null)
                {
                    i_acceptor.Close();
                }
                Log.Warning(exception2);
            }
        }

        public void Run()
        {
            while (!this.m_exitRequest)
            {
                // Reset before BeginAccept so a signal left from the previous accept cannot
                // release the wait early.
                this.m_accepted.Reset();
                this.m_listener.BeginAccept(new AsyncCallback(this.acceptCallback), this);
                this.m_accepted.WaitOne();
            }
            if (this.m_listener.Connected)
            {
                this.m_listener.Shutdown(SocketShutdown.Both);
            }
            this.m_listener.Close();
        }

        public int Port
        {
            get
            {
                return this.m_tcpPort;
            }
        }

        public delegate void AcceptHandler(Socket i_acceptor);
    }
}
