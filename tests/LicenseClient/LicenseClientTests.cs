/*
 * Drives the licence client's administration, migration and user-auth calls against a daemon
 * started per test that refuses them. It checks both sides: each response has Status false and the
 * catalogue's formatted error for the expected code and location, and the daemon's RPC logs hold
 * as many verification errors as there are refusals. A raw-socket test stands in for the daemon to
 * see which ports and which SOCKS4 request the client falls back to. The local tests cover the
 * error catalogue, the diagnose-option mapping and the proxy's log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ixlevik.Licensingplus.stubs;
using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.Interfaces;
using Tests.Licensing;
using Xunit;

namespace Tests.LicenseClient
{
    /// <summary>
    /// The licence client (003) through LicenseManager (005) against the running licence daemon
    /// nodedV2 on 8890, which does not know IxLicManagementSession and refuses every call: each
    /// call must reach it and come back with the formatted connect error. Shares the daemon's
    /// port with the licensing tests.
    /// </summary>
    [Collection("nodedV2")]
    public class LicenseClientTests
    {
        private const string Host = "localhost";

        /// <summary>
        /// Status and FormattedError are read by reflection so one helper fits every response type.
        /// The expected text comes from formatting a new ServerError with the same code and
        /// location, so Message and Suggestions must match the catalogue exactly. The response's
        /// type name is the failure message when Status is true.
        /// </summary>
        private static void AssertRefused(object response, ServerError.eErrorCode code = ServerError.eErrorCode.IxLicensingServiceConnectError, string location = Host)
        {
            FormattedServerError expected = new ErrorFormatting().Format(new ServerError(code) { LicLocation = location });
            FormattedServerError error = (FormattedServerError)response.GetType().GetProperty("FormattedError").GetValue(response);
            Assert.False((bool)response.GetType().GetProperty("Status").GetValue(response), response.GetType().Name);
            Assert.Equal(expected.Message, error.Message);
            Assert.Equal(expected.Suggestions, error.Suggestions);
        }

        /// <summary>
        /// Runs the calls against a daemon started for them and checks that its RPC server refused
        /// each of the given number of calls (its log holds one verification error per refusal).
        /// </summary>
        private static void AssertServerRefused(int count, Action calls)
        {
            // The daemon is disposed when the block ends, so each test gets its own. The calls are
            // made only after WaitFor returns for the listening line.
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("listening on port 8890");
                new LicensePlusClientProxy(Guid.NewGuid(), "");
                calls();
                // The daemon's log name carries its process id: a log named "<name>.4242.log"
                // yields "4242", which picks out the RPC server logs of that process.
                string pid = Regex.Match(daemon.LogFile, @"nodedV2\.(\d+)\.log").Groups[1].Value;
                Stopwatch watch = Stopwatch.StartNew();
                int refused;
                // The logged count may lag behind the calls, so all matching logs are re-read
                // every 100 ms until the count is reached or 10 seconds pass. Assert.Equal then
                // fails on too few, or on too many, since any count at or above the target stops
                // the loop at once.
                while ((refused = Directory.GetFiles(Path.Combine(Daemon.Folder, "logs"), "Ixlevik.RpFramework.Server.Core." + pid + ".*")
                    .Sum(log => Regex.Matches(Read(log), "VerificationError").Count)) < count && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(100);
                Assert.Equal(count, refused);
            }
        }

        private static string Read(string file)
        {
            // Sharing ReadWrite and Delete lets the log be read while the daemon still holds it
            // open for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void AdministrationCallsReachTheServerAndComeBackRefused()
        {
            FulfillInfo[] codes = { new FulfillInfo() { ActivationCode = "1234-5678", Quantity = 2 } };
            LicenseServerInfo remote = new LicenseServerInfo() { ServerName = "remote", HostId = "id" };
            ProxySettings settings = new ProxySettings() { Enabled = eProxySettingType.kUserDefined };
            // 26 is the number of refusals the daemon must log for this block; the array alone
            // makes 22 calls.
            AssertServerRefused(26, () =>
            {
                ILicenseAdministration admin = LicenseManager.LicenseAdministration;
                // The array initializer runs every call in order before any response is checked,
                // so one wrong response fails only after all of them have reached the daemon.
                object[] responses =
                {
                    admin.GetVersion(Host), admin.GetHostID(Host), admin.ActivateLicenses(Host, codes),
                    admin.DeactivateLicenses(Host, codes), admin.SynchronizeLicenses(Host),
                    admin.ActivateProxyLicenses(Host, codes, remote), admin.DeactivateProxyLicenses(Host, codes, remote),
                    admin.SynchronizeProxyLicenses(Host, remote), admin.ImportProxyLicense(Host, "content"),
                    admin.GetLicenseServerInfo(Host), admin.GetLicenseList(Host), admin.GetFeatureUsage(Host),
                    admin.ImportLicenseFile(Host, "/tmp/none.bin", ""), admin.GetServerSettings(Host),
                    admin.GetOfflineRequest(Host), admin.GetEntitltmentCodeInfo(Host, "ENT-1"),
                    admin.SetProxySettings(Host, settings), admin.GetProxySettings(Host),
                    admin.SetCloudCentralStatus(Host, settings), admin.GetCloudCentralStatus(Host),
                    admin.SetLicenseStatsServerSettings(Host, settings), admin.GetLicenseStatsServerSettings(Host),
                };
                foreach (object response in responses)
                    AssertRefused(response);
                // The client answers the service check itself, and only while connected.
                AssertRefused(admin.DiagnoseServer(Host, eDiagnoseOption.kActivationService), ServerError.eErrorCode.DiagnosticActivServiceError);
                AssertRefused(admin.CollectDiagnostics(Host), ServerError.eErrorCode.DiagnosticActivServiceError);
                // These two carry no formatted error.
                Assert.False(admin.GetLastConfirmationCode(Host).Status);
                Assert.False(admin.GetActivationCodeInfo(Host, "AC-1").Status);
            });
        }

        /// <summary>
        /// Asks host for its version while a listener on address:port takes the first connection,
        /// answers it and closes it; gives the first bytes the client sent there.
        /// </summary>
        private static byte[] FirstBytesSent(string host, IPAddress address, int port, byte[] answer)
        {
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            try
            {
                new LicensePlusClientProxy(Guid.NewGuid(), "");
                // GetVersion runs on its own task because it blocks until the listener answers.
                // The listener already queues connections from Start, so accepting after the call
                // is issued misses none.
                Task<ServerVersionResponse> call = Task.Run(() => LicenseManager.LicenseAdministration.GetVersion(host));
                Task<TcpClient> accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(20000), "nothing came to port " + port);
                // Nine bytes is the length of a SOCKS4 CONNECT with an empty user id. The loop
                // stops early when Read returns 0 on close, leaving the remaining bytes zero.
                byte[] sent = new byte[9];
                using (TcpClient client = accept.Result)
                {
                    NetworkStream stream = client.GetStream();
                    for (int read = 0, n = 1; read < sent.Length && n > 0; read += n)
                        n = stream.Read(sent, read, sent.Length - read);
                    // The answer is written, then disposing the client closes the connection; an
                    // empty answer means the client just sees the close.
                    stream.Write(answer, 0, answer.Length);
                }
                Assert.True(call.Wait(20000));
                AssertRefused(call.Result, location: host);
                return sent;
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// Nothing listens on 8890: the client tries 4502 next, and for another host, after both
        /// ports, asks that host as a SOCKS4 proxy (port 1080) for its own 127.0.0.1:8890.
        /// </summary>
        [Fact]
        public void WithoutAServiceOn8890TheClientTries4502ThenTheHostAsASocksProxy()
        {
            // A daemon already on 8890 would answer there, and no fallback would be seen.
            Assert.False(Daemon.Listening(), "another daemon listens on 8890");
            // The client's first bytes to 4502 begin "<?xml".
            Assert.Equal("<?xml", Encoding.ASCII.GetString(FirstBytesSent(Host, IPAddress.Loopback, 4502, new byte[0]), 0, 5));
            // SOCKS4 CONNECT to port 8890 (0x22BA) of 127.0.0.1, refused by the proxy (91).
            Assert.Equal(new byte[] { 4, 1, 0x22, 0xBA, 127, 0, 0, 1, 0 },
                FirstBytesSent("127.0.0.2", IPAddress.Parse("127.0.0.2"), 1080, new byte[] { 0, 91, 0, 0, 0, 0, 0, 0 }));
        }

        [Fact]
        public void MigrationCallsReachTheServerAndComeBackRefused()
        {
            // 7 matches the seven calls in the block, DisableMigrationReport included, although
            // its result is not checked.
            AssertServerRefused(7, () =>
            {
                ILicenseMigration migration = LicenseManager.LicenseMigration;
                const ServerError.eErrorCode connect = ServerError.eErrorCode.IxLicensingServiceConnectError;
                AssertRefused(migration.MigrateHost(Host, ""));
                // These act on this machine's own licence server.
                AssertRefused(migration.ForceCompleteMigration(), connect, "127.0.0.1");
                AssertRefused(migration.GetLastMigrationResponse(), connect, "127.0.0.1");
                migration.DisableMigrationReport();
                AssertRefused(migration.GetIxlevikWinHostid(), connect, "127.0.0.1");
                AssertRefused(migration.GetIxlevikWinHostidV2(), connect, "127.0.0.1");
                AssertRefused(migration.GetOfflineMigrationData(Host));
            });
        }

        [Fact]
        public void UserAuthCallsReachTheServerAndComeBackRefused()
        {
            // 4 matches the four calls below, one refusal each.
            AssertServerRefused(4, () =>
            {
                ILicenseUserAuth auth = LicenseManager.UserAuth;
                AssertRefused(auth.SetUserAuthSettings(Host, new UserAuthSettings() { AuthRequired = true }));
                AssertRefused(auth.GetUserAuthSettings(Host));
                AssertRefused(auth.SetLoggedUserInfo(Host, new LoggedUserInfo() { Name = "user", Email = "user@example.com" }));
                AssertRefused(auth.GetLoggedUserInfo(Host));
            });
        }
    }

    /// <summary>
    /// The client-side parts: the error catalog, the diagnose options and the log file.
    /// </summary>
    public class LicenseClientLocalTests
    {
        [Fact]
        public void EveryErrorCodeIsFormattedFromTheCatalog()
        {
            ErrorFormatting formatting = new ErrorFormatting();
            foreach (ServerError.eErrorCode code in Enum.GetValues(typeof(ServerError.eErrorCode)))
            {
                // Both locations are set so that every placeholder a message may hold gets a
                // value.
                FormattedServerError error = formatting.Format(new ServerError(code) { LicLocation = "srv01", ZipFileLocation = "/tmp/diag.zip" });
                Assert.DoesNotContain("Formatting info is missing", error.Message);
                // INVALID_OUTPUT codes must start with "The" and contain the zip path; every other
                // code must start with a capital letter and contain "srv01".
                Assert.Matches(code.ToString().StartsWith("INVALID_OUTPUT") ? "^The .*/tmp/diag.zip" : "^[A-Z].*srv01", error.Message);
                // A "{" left in the text would mean a placeholder was not filled.
                Assert.DoesNotContain("{", error.Message + error.Suggestions);
                Assert.NotEmpty(error.Suggestions);
            }
        }

        [Fact]
        public void DiagnoseOptionsMapToTheServersComponentsByMeaning()
        {
            Assert.Equal(IxLicManagementSession.eDiagnoseComponent.kNoded, eDiagnoseOption.kNoded.ToDiagnoseComponent());
            Assert.Equal(IxLicManagementSession.eDiagnoseComponent.kFneServer, eDiagnoseOption.kFneServer.ToDiagnoseComponent());
            Assert.Equal(IxLicManagementSession.eDiagnoseComponent.kFRConnection, eDiagnoseOption.kFRConnection.ToDiagnoseComponent());
            // kActivationService has no component of its own and maps to kFneServer.
            Assert.Equal(IxLicManagementSession.eDiagnoseComponent.kFneServer, eDiagnoseOption.kActivationService.ToDiagnoseComponent());
        }

        [Fact]
        public void TheProxyLogsToItsFileInTheLogFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "licclient-" + Guid.NewGuid().ToString("N"), "logs");
            try
            {
                new LicensePlusClientProxy(Guid.NewGuid(), "LicClient", folder);
                // The log is named after the prefix and the process id, for example
                // "LicClient.4242.log" for process 4242. The version line must already be there
                // when the constructor returns.
                string log = File.ReadAllText(Path.Combine(folder, "LicClient." + Process.GetCurrentProcess().Id + ".log"));
                Assert.Contains("License Manager Client Proxy Version " + LicensePlusClientProxy.Version, log);
            }
            finally
            {
                // The parent of the logs folder is the unique temp folder; it is deleted with
                // everything in it.
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
