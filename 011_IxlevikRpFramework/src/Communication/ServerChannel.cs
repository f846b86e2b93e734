/*
 * Listens on the loopback interface for a single TCP connection and hands its stream to a
 * ChunkReader that runs on a background thread. Start binds the first free port from 8769 upward
 * and starts Run. Run accepts the client, builds the reader and sets m_clientReady before reading.
 * GetOrCreateInputStream waits on that signal, so callers may ask for streams before the client
 * has connected.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixlevik.RpFramework.Communication
{
    public class ServerChannel
    {
        public const string sEventSource = "ChunkedChannel";
        public const string sEventLog = "Application";
        private StreamOpenEvent m_openCallback;
        private TcpListener m_server;
        private TcpClient m_client;
        private ChunkReader m_reader;
        int m_port = 8769;
        private ManualResetEvent m_clientReady = new ManualResetEvent(false);

        static ServerChannel()
        {
        }

        public ServerChannel(StreamOpenEvent openCallback)
        {
            m_openCallback = openCallback;
        }

        public int Port
        {
            get
            {
                return m_port;
            }
        }
            

        /// <summary>
        /// Tries ports 8769 to 8870 in turn, moving to the next port on each SocketException and
        /// rethrowing the 102nd failure. Returns the bound port, which Port also reports
        /// afterwards.
        /// </summary>
        public int Start()
        {
            int i = 0; 
            while (true)
            {
                try
                {
                    m_server = new TcpListener(IPAddress.Loopback, m_port);
                    m_server.Start();

                    Thread serverThread = new Thread(Run);
                    serverThread.Name = "IxN Internal Communication";
                    serverThread.IsBackground = true;
                    serverThread.Start();
                    return m_port;
                }
                catch (SocketException)
                {
                    if (i > 100)
                    {
                        throw;
                    }
                    m_port++;
                }
                i++;
            }
        }

        void WaitForClient()
        {
            m_clientReady.WaitOne();
        }

        public PushPullMemoryStream GetOrCreateInputStream(uint id, bool isRequest)
        {
            // m_reader is assigned only inside Run after the accept, so the wait is needed; the
            // event is never reset, so later calls pass at once.
            WaitForClient();
            return m_reader.GetOrCreateInputStream(id, isRequest);
        }

        void Run()
        {
            m_client = m_server.AcceptTcpClient();
            m_reader = new ChunkReader(m_client.GetStream(), m_openCallback);
            m_clientReady.Set();
            m_reader.Run();
        }
    }
}
