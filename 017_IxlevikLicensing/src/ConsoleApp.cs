/*
 * Starts and stops the server and logging for both console and service use. Start sets up crash
 * handling and a log file for this process and hands the logger to the session and node id types.
 * It then creates the server and launches a background wait for the "lmgrd" process, and further
 * setup runs once that process appears. The static fields are shared by every method, so Start
 * must run before DumpCounted or LoadPerpetual, which use the logger it creates.
 */
namespace Ixlevik.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Ixlevik.RpFramework.Logging;
    using System.Threading;

    internal class ConsoleApp
    {
        /// <summary>
        /// The "Global\\" prefix asks for the machine-wide namespace for this name, which App uses
        /// for its single-instance event.
        /// </summary>
        public const string EV_NAME = "Global\\nodedV2";
        private const int TCPPORT = 8890;
        /// <summary>
        /// Sets the number of polls for the process. With a one-second sleep after each miss, the
        /// wait lasts about a minute.
        /// </summary>
        private const int ITERATIONS = 60;


        private static RpfServer m_server;
        private static LMShared.Logger m_logger;
        /// <summary>
        /// App sets this before calling Start; WaitForProcess reads it only after the process has
        /// been found.
        /// </summary>
        public static bool TraceNativeCalls = false;

        public static void Start(bool isConsole)
        {
            // The handler is registered first so that later startup failures are logged and end
            // the process.
            AppDomain.CurrentDomain.UnhandledException
                += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            m_logger = new LMShared.Logger();

            // Settings Log Folder and Log filename.
            string pid = Process.GetCurrentProcess().Id.ToString();
            string assemblyLocation = Assembly.GetEntryAssembly().Location;
            string logFolder = Path.Combine(Path.GetDirectoryName(assemblyLocation), "logs");
            if (!Directory.Exists(logFolder))
            {
                try
                {
                    Directory.CreateDirectory(logFolder);
                }
                catch (Exception)
                {
                    // If we fail to create the log directory - we're probably not administrator.
                    // If that's the case, log to the same location as the current EXE folder
                    logFolder = Path.GetDirectoryName(assemblyLocation);
                }
            }

            // The chosen folder is published in the process environment under IXLEVIK_LOG_FOLDER
            // for any code that reads it.
            Environment.SetEnvironmentVariable("IXLEVIK_LOG_FOLDER", logFolder);
            int logLevel = 5;
            Log.Instance.SetLogLevel(logLevel);

            // Log file name is assembly name dot process id
            string instanceName = Path.GetFileNameWithoutExtension(assemblyLocation);
            // For example, an entry assembly "svc.exe" running as process 4312 logs to
            // "svc.4312.log", so two running processes never share a file.
            string logFileName = Path.Combine(logFolder, instanceName + "." + pid + ".log");
            m_logger.SetOutputFilename(logFileName);

            // Both types receive the logger before GetVersion runs and before WaitForProcess reads
            // NodeId.Id.
            IxLicenseSession.Logger = m_logger;
            NodeId.Logger = m_logger;

            string ver;
            IxLicenseSession.GetVersion(out ver);
            m_logger.WriteLine("Starting NodedV2 v{0}", ver);

            m_server = new RpfServer(TCPPORT, m_logger);

            // Both branches start WaitForProcess the same way: BeginInvoke runs it on a
            // thread-pool thread, so Start returns without waiting for the process.
            if (isConsole)
            {
                Action wait = new Action(WaitForProcess);
                wait.BeginInvoke(null, null);
            }
            else
            {
                // Start the monitoring thread
                Action wait = new Action(WaitForProcess);
                wait.BeginInvoke(null, null);
            }
        }


        public static void Stop()
        {
            // The null check and the reset make repeated Stop calls harmless.
            if (m_server != null)
            {
                // Stop Pushing
                m_server.Stop();
            }

            m_server = null;
        }


        /// <summary>
        /// Polls for "lmgrd" up to ITERATIONS times. When it is found, this may enable native
        /// logging, then logs the node id, opens a session with a new Guid, pauses and constructs
        /// PerpetualLicenses. On timeout it only logs. Exceptions are logged and never rethrown.
        /// </summary>
        private static void WaitForProcess()
        {
            bool found = false;
            string processName = "lmgrd";

            try
            {
                m_logger.WriteLine("WaitForProcess...");
                m_logger.WriteLine("waiting for " + processName);

                int count = ITERATIONS;
                while (!found && count-- > 0)
                {
                    // An exception during a poll skips the one-second sleep, so the next poll
                    // follows at once.
                    try
                    {
                        Process[] p = Process.GetProcessesByName(processName);
                        if (p != null && p.Length > 0)
                        {
                            found = true;
                            break;
                        }

                        m_logger.WriteLine("Retry...");
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        m_logger.WriteLine("error2...");
                        m_logger.Write(ex);
                    }
                }

                if (found)
                {
                    if (TraceNativeCalls)
                    {
                        m_logger.WriteLine("Enabling native logging...");
                        FlexAPI.Instance.EnableNativeLogging();
                    }

                    // process is running
                    m_logger.WriteLine("NodeID = {0}", NodeId.Id);
                    m_logger.WriteLine("{0} is running", processName);

                    SessionsCollection.Instance.GetSession(Guid.NewGuid());

                    // count is decremented in the loop test. Finding the process on the first poll
                    // leaves count at 59 (ITERATIONS - 1) and gets the longer 1500 pause. A later
                    // find, say on the third poll with count at 57, sleeps only 100.
                    if (count == ITERATIONS - 1)
                    {
                        // give lmgrd a little time to load ISSv3 vendor daemon and load features to avoid initial error
                        // at application startup
                        Thread.Sleep(1500);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                    new PerpetualLicenses();
                }
                else
                {
                    Thread.Sleep(100);
                    m_logger.WriteLine("Failed to detect {0} instance", processName);
                }
            }
            catch (Exception ex)
            {
                m_logger.WriteLine("error2...");
                m_logger.Write(ex);
            }
        }

        /// <summary>
        /// Opens a fresh API instance and logs each feature's installed and available counts,
        /// adding the host id for node-locked features. It then disposes the instance.
        /// </summary>
        public static void DumpCounted()
        {
            m_logger.WriteLine("*** counted licenses ***");
            var api = LMAPIFactory.Create(Guid.NewGuid());
            var features = api.GetFloatingLicenseStats();
            foreach (var lic in features)
            {
                if (lic.IsNodeLocked)
                {
                    m_logger.WriteLine("NodeLocked: {0},\tInstalled = {1},\tAvailable = {2},\tHostId = {3}", lic.FeatureName, lic.InstalledCount, lic.AvailableCount, lic.HostID);
                }
                else
                {
                    m_logger.WriteLine("Floating  : {0},\tInstalled = {1},\tAvailable = {2}", lic.FeatureName, lic.InstalledCount, lic.AvailableCount);
                }
            }
            api.Dispose();
            m_logger.WriteLine("***********************");
        }

        /// <summary>
        /// Logs how many uncounted features PerpetualLicenses reports for this node's id.
        /// </summary>
        public static void LoadPerpetual()
        {
            PerpetualLicenses p = new PerpetualLicenses();
            List<IFeatureInfo> perpetual = p.UncountedFeatures(NodeId.Id);
            m_logger.WriteLine("Perpetual.UncountedFeatures = {0} count", perpetual.Count);
        }


        /// <summary>
        /// Each unhandled exception is logged and then ends the process with exit code 0, whether
        /// or not the runtime was already terminating.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;

            m_logger.WriteLine("Uncaught exception occurred...");
            m_logger.Write(ex);
            bool isTerminating = e.IsTerminating;
            m_logger.WriteLine("Runtime terminating : {0}", isTerminating);
            m_logger.WriteLine("Application will exit.");
            Environment.Exit(0);
        }

    }
}
