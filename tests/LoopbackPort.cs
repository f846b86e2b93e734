/*
 * Binds a loopback listener to port 0 so the OS picks an unused port, reads that port, then stops
 * listening.
 */
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    internal static class LoopbackPort
    {
        /// <summary>A loopback port where nothing listens.</summary>
        public static int Free()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
