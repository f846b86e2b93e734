/*
 * Runs a Python gateway script as a child process and lets a test read back every HTTP request it
 * recorded, while AwsDaemonSettings rewrites the daemon's configuration so that its gateways point
 * at that script. The AwsGatewayStandIn constructor blocks until the script prints its listening
 * address. Calls fetches the recorded requests as JSON from /calls, and WaitFor polls Calls until
 * a matching request arrives or 30 seconds pass. AwsDaemonSettings keeps the earlier configuration
 * text and puts it back on Dispose, and it deletes the daemon's saved state both at the start and
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web.Script.Serialization;
using Tests.Licensing;
using Xunit;

namespace Tests.LicensingAws
{
    /// <summary>
    /// The gateway stand-in (stubs/AwsGateway/aws_gateway.py) on the given port (0: a free one) for a
    /// test; stopped on Dispose, or when it does not start.
    /// </summary>
    internal sealed class AwsGatewayStandIn : IDisposable
    {
        private readonly Process m_process;

        public AwsGatewayStandIn(int port = 0)
        {
            // The script path comes from Script, and port 0 is passed on unchanged, so the script
            // picks the port.
            m_process = Process.Start(new ProcessStartInfo("python3", "\"" + Script() + "\" --port " + port)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // No handler is attached; reading the redirected error stream in the background keeps
            // the script from stalling on a full pipe.
            m_process.BeginErrorReadLine();
            // Blocks until the first line arrives; null means the output closed before the script
            // printed anything.
            string line = m_process.StandardOutput.ReadLine();   // listening on 127.0.0.1:PORT
            if (line == null)
            {
                // Dispose ends the process and the failing assertion throws, so the address parse
                // below is never reached.
                Dispose();
                Assert.True(false, "the gateway stand-in did not start on port " + port);
            }
            Url = "http://" + line.Split(' ')[2];
        }

        public string Url { get; private set; }

        public sealed class Call
        {
            public string method { get; set; }
            public string path { get; set; }
            public string apiKey { get; set; }
            public string body { get; set; }
        }

        /// <summary>Every call the stand-in received, in order.</summary>
        public List<Call> Calls()
        {
            // Proxy = null sends the loopback request straight to the script rather than through
            // any configured proxy.
            using (WebClient client = new WebClient { Proxy = null })
                return new JavaScriptSerializer().Deserialize<List<Call>>(client.DownloadString(Url + "/calls"));
        }

        /// <summary>Waits (30 s at most) for a call to the path whose body holds the text.</summary>
        public Call WaitFor(string path, string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Each pass fetches the whole list again and returns the first match; after 30000 ms
            // the assertion fails and lists every recorded path and body, otherwise the loop
            // sleeps 200 ms and tries again.
            while (true)
            {
                List<Call> calls = Calls();
                Call call = calls.FirstOrDefault(c => c.path == path && c.body.Contains(text));
                if (call != null)
                    return call;
                Assert.False(watch.ElapsedMilliseconds > 30000, "no " + path + " call with " + text + ":\n" + string.Join("\n", calls.Select(c => c.path + " " + c.body)));
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
                m_process.Kill();
            m_process.WaitForExit();
        }

        /// <summary>
        /// CallerFilePath supplies this source file's compile-time path, so the script is found two
        /// folders up under stubs/AwsGateway whatever the working directory is.
        /// </summary>
        private static string Script([CallerFilePath] string here = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "AwsGateway", "aws_gateway.py"));
        }
    }

    /// <summary>
    /// nodedV2.exe.config beside the daemon the tests start, with the cloud push on or off and the
    /// gateways at the stand-in, and no registration kept (nodedv2settings.config); both files are
    /// put back on Dispose.
    /// </summary>
    internal sealed class AwsDaemonSettings : IDisposable
    {
        private static readonly string ConfigFile = Path.Combine(Daemon.Folder, "nodedV2.exe.config");
        public static readonly string StateFile = Path.Combine(Daemon.Folder, "nodedv2settings.config");
        /// <summary>
        /// Field initialisers run before the constructor body, so this holds the configuration as
        /// it was before being overwritten.
        /// </summary>
        private readonly string m_original = File.ReadAllText(ConfigFile);

        public AwsDaemonSettings(bool enabled, string gateway)
        {
            // Without the state file the daemon has no earlier registration and starts
            // unregistered.
            File.Delete(StateFile);
            File.WriteAllText(ConfigFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                + "    <add key=\"AwsEnabled\" value=\"" + (enabled ? "true" : "false") + "\" />\n"
                + "    <add key=\"AwsDSSGateway\" value=\"" + gateway + "/dss\" />\n"
                + "    <add key=\"AwsAssetsGateway\" value=\"" + gateway + "/assets\" />\n"
                + "    <add key=\"AlfredGateway\" value=\"" + gateway + "/time\" />\n"
                + "    <add key=\"AssetLookupGateway\" value=\"" + gateway + "/lookup\" />\n"
                + "    <add key=\"AwsKey\" value=\"test-key\" />\n"
                + "    <add key=\"AwsPushInterval\" value=\"200\" />\n"
                + "    <add key=\"AwsCurrentMetaVersion\" value=\"1\" />\n"
                + "    <add key=\"AwsLoggingLevel\" value=\"1\" />\n"
                + "  </appSettings>\n</configuration>\n");
        }

        public void Dispose()
        {
            File.WriteAllText(ConfigFile, m_original);
            // Removes whatever registration the daemon saved during the test.
            File.Delete(StateFile);
        }
    }
}
