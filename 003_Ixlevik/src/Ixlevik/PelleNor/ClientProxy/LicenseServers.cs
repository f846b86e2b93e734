using System;
using System.Collections.Generic;

namespace Ixlevik.PelleNor.ClientProxy
{
    /// <summary>
    /// The connections of one client (LicensePlusClientProxy.Servers): one LicensePlusServer per
    /// host name, opened on first use and kept until it is closed here.
    /// </summary>
    internal class LicenseServers
    {
        private object Sync = new object();
        private Dictionary<string, LicensePlusServer> m_servers = new Dictionary<string, LicensePlusServer>(StringComparer.OrdinalIgnoreCase);

        public LicenseServers(Guid clientId)
        {
            ClientId = clientId;
        }

        public Guid ClientId { get; private set; }

        /// <summary>
        /// Returns the server for dns, opening its connection when it is not up. A server that
        /// can't be reached is returned too: its calls then answer with the connect error.
        /// </summary>
        public LicensePlusServer OpenConnection(string dns)
        {
            LicensePlusServer server;
            lock (Sync)
            {
                if (!m_servers.TryGetValue(dns, out server))
                {
                    server = new LicensePlusServer(ClientId, dns);
                    m_servers.Add(dns, server);
                }
            }
            server.Open();
            return server;
        }

        public void CloseConnection(string dns)
        {
            LicensePlusServer server;
            lock (Sync)
            {
                if (!m_servers.TryGetValue(dns, out server))
                {
                    return;
                }
                m_servers.Remove(dns);
            }
            server.Close();
        }

        public void CloseAllConnections()
        {
            List<LicensePlusServer> servers;
            lock (Sync)
            {
                servers = new List<LicensePlusServer>(m_servers.Values);
                m_servers.Clear();
            }
            foreach (LicensePlusServer server in servers)
            {
                server.Close();
            }
        }
    }
}
