/*
 * Checks the RpFramework logger's two outputs: a log file in the folder named by
 * IXLEVIK_LOG_FOLDER, and RFC 5424 messages sent to a syslog server over UDP. The file test writes
 * its lines in a fresh application domain, restores the variable and then reads every matching log
 * file in the folder. The syslog test listens on a loopback port and closes the shared
 * SyslogClient when it is done.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ixlevik.RpFramework.Logging;
using Xunit;

namespace Tests.RpFramework
{
    public class LogTests
    {
        [Fact]
        public void LogWritesToTheFolderNamedByIxlevikLogFolder()
        {
            // A random temp folder, so no earlier log files are read.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string old = Environment.GetEnvironmentVariable("IXLEVIK_LOG_FOLDER");
            Environment.SetEnvironmentVariable("IXLEVIK_LOG_FOLDER", dir);
            // Log reads the folder once, when it starts: a domain of its own starts it afresh.
            AppDomain domain = AppDomain.CreateDomain("LogTests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(WriteLines);
            }
            finally
            {
                AppDomain.Unload(domain);
                // Restoring the old value, which may be null and then removes the variable, keeps
                // later tests away from the temp folder.
                Environment.SetEnvironmentVariable("IXLEVIK_LOG_FOLDER", old);
            }

            // Joins every matching log file in the folder, so the check does not depend on how
            // many files were written.
            string text = string.Concat(Directory.GetFiles(dir, "Ixlevik.RpFramework.Server.Core.*.log").Select(File.ReadAllText));
            Assert.Contains("NOTE ", text);
            Assert.Contains("note from the test", text);
            // The Debug line must not reach the file.
            Assert.DoesNotContain("debug line", text);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SyslogGetsEachLineAsAnRfc5424Message()
        {
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Ten seconds, so a lost datagram fails the test instead of hanging it.
                receiver.Client.ReceiveTimeout = 10000;
                // The receiver was bound to port 0, so it reads back the port it was actually
                // given.
                Log.ConnectSysLog("127.0.0.1", ((IPEndPoint)receiver.Client.LocalEndPoint).Port);
                try
                {
                    Log.Warning("to the syslog server");
                    IPEndPoint from = null;
                    string message = Encoding.UTF8.GetString(receiver.Receive(ref from));
                    // The structured data is one element: its SD-ID, then the event id parameter.
                    Assert.Matches(@"^<\d+>1 \S+ \S+ \S+ \S+ - \[[^\s=\]""]+@\d+ eventID=""[^""]*""\] : to the syslog server$", message);
                }
                finally
                {
                    // Closes the shared client even when the match fails.
                    SyslogClient.Instance.Close();
                }
            }
        }

        /// <summary>
        /// Runs inside the test's own domain; the format argument fills {0}.
        /// </summary>
        private static void WriteLines()
        {
            Log.Note("note from the {0}", "test");
            Log.Debug("debug line");
        }
    }
}
