/*
 * Creating a proxy sets static state shared by the whole process: Servers, ErrorFormatter and, in
 * the public constructors, Logger. A later instance therefore replaces the objects set by an
 * earlier one. The shared constructor also registers one LicenseManagement object with
 * LicenseManager for three interfaces. The public constructors then create an LMLogger and, when
 * given a non-empty path, point it at a log file named after the current process.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ixlevik.PelleNor.ClientProxy
{
    /// <summary>
    /// Server connection / discovery
    /// </summary>
    public class LicensePlusClientProxy
    {
        /// <summary>
        /// Logger stays unset until a public constructor runs; the internal constructor alone does
        /// not assign it.
        /// </summary>
        public static ILMLogger Logger { get; protected set; }

        public static ErrorFormatting ErrorFormatter { get; private set; }

        internal static LicenseServers Servers { get; private set; }

        internal LicensePlusClientProxy(Guid clientId)
        {
            UserInfo = new Interfaces.LoggedUserInfo();
            ClientId = clientId;

            Servers = new LicenseServers(clientId);
            ErrorFormatter = new ErrorFormatting();

            // Register interfaces
            LicenseManagement impl = new LicenseManagement();
            // The same instance serves administration, migration and user authentication.
            Interfaces.LicenseManager.Register<Interfaces.ILicenseAdministration>(impl);
            Interfaces.LicenseManager.Register<Interfaces.ILicenseMigration>(impl);
            Interfaces.LicenseManager.Register<Interfaces.ILicenseUserAuth>(impl);
        }

        public LicensePlusClientProxy(Guid clientId, string logName, string logPath)
            :this(clientId)
        {
            Logger = new LMLogger();
            // logPath must not be null. An empty string skips file output.
            if (logPath.Length > 0)
            {
                SetLogPath(logName, logPath);
            }
        }

        public LicensePlusClientProxy(Guid clientId, string logPath)
            :this(clientId)
        {
            Logger = new LMLogger();
            if (logPath.Length > 0)
            {
                SetLogPath(logPath);
            }
        }

        public Interfaces.LoggedUserInfo UserInfo { get; set; }

        public void CloseConnection(string dns)
        {
            Servers.CloseConnection(dns);
        }
        public void CloseAllConnections()
        {
            Servers.CloseAllConnections();
        }

        private Guid ClientId { get; set; }

        public static string Version
        {
            get
            {
                // This default is returned when the assembly has no AssemblyFileVersionAttribute.
                string version = "1.0.0.0";
                object[] attribs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attribs.Length > 0)
                {
                    version = ((AssemblyFileVersionAttribute)attribs[0]).Version;
                }
                return version;
            }
        }

        /// <summary>
        /// The file name is "licenseV3.&lt;process id&gt;.log", for example licenseV3.4242.log for
        /// process 4242. Any exception, including a Logger that is not an LMLogger (which makes
        /// logger null), is swallowed.
        /// </summary>
        public void SetLogPath(string path)
        {
            try
            {
                LMLogger logger = Logger as LMLogger;
                string processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                Directory.CreateDirectory(path);
                string fileName = Path.Combine(path, "licenseV3." + processId + ".log");
                logger.SetOutputFilename(fileName);
                Logger.WriteLine("License Manager Client Proxy Version {0}", Version);
            }
            catch
            { // Ignore errors - may be we'll got undeleted immutable file, or lack of adminitrative rights
            }
        }
        /// <summary>
        /// Same as above, except the caller's name replaces "licenseV3"; for example "client" in
        /// process 4242 gives client.4242.log.
        /// </summary>
        public void SetLogPath(string logName, string path)
        {
            try
            {
                LMLogger logger = Logger as LMLogger;
                string processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string fileName = Path.Combine(path, logName + "." + processId + ".log");
                logger.SetOutputFilename(fileName);
                Logger.WriteLine("License Manager Client Proxy Version {0}", (object)Version);
            }
            catch
            { // Ignore errors - may be we'll got undeleted immutable file, or lack of adminitrative rights
            }
        }
    }
}
