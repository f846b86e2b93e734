/*
 * Starts the remote-procedure server on the given TCP port and stops it on request. This assembly
 * is registered as a plugin before start. Startup failures are logged instead of thrown, so the
 * constructor returns even if the server did not start.
 */
using System;
using System.Reflection;
using Ixlevik.RpFramework.Server.Core;

namespace Ixlevik.Licensing
{
    public class RpfServer
    {
        private LMShared.ILogger Logger { get; set; }
        public RpfServer(int tcpPort, LMShared.ILogger logger)
        {
            Logger = logger;
            Logger.WriteLine("Starting RPFServer, listening on port {0}", tcpPort);
            try
            {
                // register local assemblies
                // entry point to deamon
                PackageManager.AddPlugin(Assembly.GetAssembly(typeof(RpfServer)));
                XPServer.Instance.Start(tcpPort, false);
                Logger.WriteLine("Ready...");
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Stops the shared server instance that the constructor started.
        /// </summary>
        public void Stop()
        {
            XPServer.Instance.Stop();
            Logger.WriteLine("Service stopped. Socket closed.");
        }// stop the RPF server.
    }
}
