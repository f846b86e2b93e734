using System;
using System.Collections.Generic;

namespace Ixlevik.PelleNor.GUI
{
    /// <summary>
    /// The license server from Endpoints view(local license server, shared license server in LLS, IxLoad License Server).
    /// </summary>
    public class LicenseServer
    {
        /// <summary>
        /// The host where is running this license server or host:port in case is running a remote Ixlevik License server that supports proxy IP:PORT connection.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// This will be filled in Connection List view after querying the local server(localhost:port).
        /// Since they are not updated dimanically, I store the host id to link a connection with License server, but has null value for shared/IxLloadLS license servers.
        /// </summary>
        public string HostId { get; set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="host">The license server host</param>
        public LicenseServer(string host)
        {
            // HostId stays null until it is set elsewhere.
            this.Host = host;
        }

        /// <summary>
        /// Compares two objects for equality.
        /// </summary>
        /// <param name="obj">The instance of <see cref="LicenseServer"/> to compare to.</param>
        /// <returns>true if the instances are equal, false otherwise.</returns>
        public bool Equals(object obj)
        {
            LicenseServer _other = null;

            // A null argument casts without error and is rejected by the null check below. An
            // object of another type throws on the cast and yields false.
            try
            {
                _other = (LicenseServer)obj;
            }
            catch (InvalidCastException)
            {
                return false;
            }

            if (_other == null)
            {
                return false;
            }

            if (this.Host == null && _other.Host != null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison in which two null hosts count as equal. HostId is
            // not compared, so servers that differ only in HostId are equal.
            if (!string.Equals(this.Host, _other.Host))
            {
                return false;
            }

            //Both objects are of the same model and all fields match
            return true;
        }
    }
}
