/*
 * Starts the daemon with its console switch, sometimes alongside an lmgrd process, and checks its
 * log and the answers its licence session gives over TCP. RpfWire sends each call as a method name
 * with in and out arguments to an object id. Calls on Guid.Empty reach the daemon itself, and
 * CreateSession returns the id that later session calls use. The tests wait on log lines from the
 * daemon to know when it has reached each stage before they call it or assert on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Ixlevik.Licensing;
using Xunit;
using S = Ixlevik.Licensing.IxLicenseSessionSkeleton;

namespace Tests.Licensing
{
    /// <summary>
    /// The daemon's jobs, run as README says: mono nodedV2.exe -console, with the stand-in lmgrd
    /// and the stand-in licence library, and its IxLicenseSession called over TCP on 8890.
    /// </summary>
    [Collection("nodedV2")]
    public class DaemonTests
    {
        /// <summary>
        /// The line the daemon logs when a checkout of F is refused, awaited and matched in
        /// CheckoutsAreRefusedWithTheLicenceServersMessage.
        /// </summary>
        private const string Refusal = "refused (error 1): this licence server holds no features";

        private static Guid CreateSession(RpfWire wire, Guid clientId)
        {
            // The client id, server name and host details identify the session. The daemon logs
            // the client id when the session is created and again when it is closed.
            XmlElement response = wire.Call(Guid.Empty, "Create", RpfWire.In(clientId), RpfWire.In("localhost"),
                RpfWire.In(new S.RpfHostInfo { hostDns = "pc1", hostUsername = "anna", hostVersion = "1.0" }), RpfWire.Out<IxLicenseSession>());
            // Index 0 picks the first returned object, the session, whose id addresses all later
            // session calls.
            return RpfWire.ObjectId(response, 0);
        }

        private static S.RpfSubscriptionRequestInfoList Features(string name, int count)
        {
            return new S.RpfSubscriptionRequestInfoList { new S.RpfSubscriptionRequestInfo { featureName = name, count = count } };
        }

        private static S.RpfSubscriptionResponse CheckoutCounted(RpfWire wire, Guid session)
        {
            XmlElement response = wire.Call(session, "CheckoutCountedLicenses", RpfWire.In(S.eRequestType.kAnyAvailable),
                RpfWire.In(Features("F", 2)), RpfWire.Out<S.RpfSubscriptionResponse>());
            return RpfWire.Retval<S.RpfSubscriptionResponse>(response, 0);
        }

        private static S.RpfSlotResponse CheckoutSlots(RpfWire wire, Guid session)
        {
            XmlElement response = wire.Call(session, "CheckoutSlotLicense",
                RpfWire.In(new S.RpfSlotRequest { featureName = "F", slots = { 1, 2 } }), RpfWire.Out<S.RpfSlotResponse>());
            return RpfWire.Retval<S.RpfSlotResponse>(response, 0);
        }

        [Fact]
        public void WithoutLmgrdItListensKeepsWaitingAndCheckoutsCannotConnect()
        {
            // An lmgrd process already running would make the daemon find a licence manager, and
            // the log checks below would then fail.
            Assert.Empty(Process.GetProcessesByName("lmgrd"));
            using (Daemon daemon = new Daemon("-console"))
            {
                // "Retry..." is logged while the daemon waits for lmgrd, so the log up to it holds
                // the startup lines.
                string log = daemon.WaitFor("Retry...");
                Assert.Contains("Starting NodedV2 v2.0.0.0", log);
                Assert.Contains("listening on port 8890", log);
                Assert.DoesNotContain("lmgrd is running", log);

                using (RpfWire wire = new RpfWire())
                {
                    S.RpfSubscriptionResponse response = CheckoutCounted(wire, CreateSession(wire, Guid.NewGuid()));
                    Assert.Equal(S.eLMError.kLMCannotConnect, response.error);
                }
            }
        }

        /// <summary>
        /// With -logfnp the daemon logs each native call with its result. The host id read from
        /// _getHostId must be the one the daemon reports as its NodeID.
        /// </summary>
        [Fact]
        public void WithLmgrdAndLogfnpItLoadsThePerpetualLicencesAndLogsEachNativeCall()
        {
            using (new Lmgrd())
            using (Daemon daemon = new Daemon("-console", "-logfnp"))
            {
                // This line comes at the end of licence loading, so every native call asserted
                // below has been logged by then.
                string log = daemon.WaitFor("No NodeLocked Uncounted features available");
                Assert.Contains("lmgrd is running", log);
                Assert.Contains("Enabling native logging...", log);
                string hostId = Regex.Match(log, @"_getHostId\(\) = (\w+)").Groups[1].Value;
                Assert.NotEmpty(hostId);
                Assert.Contains("NodeID = " + hostId, log);
                Assert.Contains("_checkLMGRDConnection() = 1", log);
                Assert.Contains("_getFeatureList(", log);
            }
        }

        [Fact]
        public void TypedDumpAndPerpetualLogWhatTheLicenceManagerHolds()
        {
            using (new Lmgrd())
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("lmgrd is running");
                daemon.Type("dump");
                // The asterisk line closes the dump, so the whole dump is in the returned log.
                string log = daemon.WaitFor("***********************");
                Assert.Contains("*** counted licenses ***", log);

                daemon.Type("perpetual");
                daemon.WaitFor("Perpetual.UncountedFeatures = 0 count");
            }
        }

        [Fact]
        public void SessionCallsOverTcp()
        {
            // The licence files are written before lmgrd and the daemon start, so the daemon finds
            // them when it loads licences.
            string licenses = Path.Combine(Daemon.Folder, "licenses");
            Directory.CreateDirectory(licenses);
            File.WriteAllText(Path.Combine(licenses, "analyzer.json"),
                "{\"Count\":5,\"Product\":\"Analyzer\",\"PartNumber\":\"PN-1\",\"Version\":\"3.0\",\"ActivationCode\":\"AC-1\",\"ExpirationDate\":\"2099-12-31\",\"Features\":[{\"Name\":\"F\",\"Count\":5}]}");
            // This licence expired in 2001, so GetInstalledLicenses below is expected to return
            // only the Analyzer licence.
            File.WriteAllText(Path.Combine(licenses, "old.json"), "{\"Count\":1,\"Product\":\"Old\",\"ExpirationDate\":\"2001-01-31\"}");
            try
            {
                using (new Lmgrd())
                using (Daemon daemon = new Daemon("-console"))
                using (RpfWire wire = new RpfWire())
                {
                    string nodeId = Regex.Match(daemon.WaitFor("lmgrd is running"), @"NodeID = (\w+)").Groups[1].Value;
                    Assert.Equal("2.0.0.0", RpfWire.Retval<string>(wire.Call(Guid.Empty, "GetVersion", RpfWire.Out<string>()), 0));
                    Assert.Equal(nodeId, RpfWire.Retval<string>(wire.Call(Guid.Empty, "GetNodeId", RpfWire.Out<string>()), 0));

                    S.RpfLicenseInfoList installed = RpfWire.Retval<S.RpfLicenseInfoList>(wire.Call(Guid.Empty, "GetInstalledLicenses", RpfWire.Out<S.RpfLicenseInfoList>()), 0);
                    S.RpfLicenseInfo license = Assert.Single(installed.Cast<S.RpfLicenseInfo>());
                    Assert.Equal("PN-1", license.partNo);
                    Assert.Equal(5, license.count);
                    Assert.Equal("AC-1", license.activationKey);
                    Assert.Equal("Analyzer", license.product);
                    Assert.Equal("3.0", license.version);
                    // The JSON gives no description, and the daemon answers with an empty string
                    // rather than null.
                    Assert.Equal("", license.description);

                    Guid session = CreateSession(wire, Guid.NewGuid());
                    wire.Call(session, "Ping");
                    // lmgrd holds no counted features, so both floating statistics and perpetual
                    // features come back empty.
                    Assert.Empty(RpfWire.Retval<S.RpfFloatingFeatureInfoList>(wire.Call(session, "GetFloatingLicenseStats", RpfWire.Out<S.RpfFloatingFeatureInfoList>()), 0).Cast<object>());
                    Assert.Empty(RpfWire.Retval<S.RpfPerpetualLicenses>(wire.Call(session, "GetPerpetualLicenses", RpfWire.In(nodeId), RpfWire.Out<S.RpfPerpetualLicenses>()), 0).availableFeatures.Cast<object>());

                    S.RpfSubscriptionResponseInfoList synced = RpfWire.Retval<S.RpfSubscriptionResponseInfoList>(
                        wire.Call(session, "SyncLicenses", RpfWire.In(Features("F", 1)), RpfWire.Out<S.RpfSubscriptionResponseInfoList>()), 0);
                    Assert.Equal("F", Assert.Single(synced.Cast<S.RpfSubscriptionResponseInfo>()).featureName);

                    S.RpfSubscriptionResponse checkin = RpfWire.Retval<S.RpfSubscriptionResponse>(
                        wire.Call(session, "CheckinCountedLicenses", RpfWire.In(Features("F", 1)), RpfWire.Out<S.RpfSubscriptionResponse>()), 0);
                    Assert.Equal(S.eLMError.kLMSuccess, checkin.error);
                    wire.Call(session, "CheckinSlotLicense", RpfWire.In(new S.RpfSlotRequest { featureName = "F", slots = { 1 } }));
                }
            }
            finally
            {
                // The licence folder is removed even when an assertion fails, so later daemon runs
                // do not load these files.
                Directory.Delete(licenses, true);
            }
        }

        [Fact]
        public void CheckoutsAreRefusedWithTheLicenceServersMessage()
        {
            using (new Lmgrd())
            using (Daemon daemon = new Daemon("-console"))
            using (RpfWire wire = new RpfWire())
            {
                daemon.WaitFor("lmgrd is running");
                Guid session = CreateSession(wire, Guid.NewGuid());

                S.RpfSubscriptionResponse counted = CheckoutCounted(wire, session);
                // Two F were asked for and none granted, so the single response row has count 0.
                Assert.Equal(0, Assert.Single(counted.responses.Cast<S.RpfSubscriptionResponseInfo>()).count);

                S.RpfSlotResponse slots = CheckoutSlots(wire, session);
                Assert.Empty(slots.grantedSlots.Cast<int>());
                Assert.Equal(new[] { 1, 2 }, slots.failedSlots.Cast<int>());
                // The logged refusal names the slot, the count, the feature and version 1.0,
                // followed by the licence server's message.
                Assert.Contains("Slot checkout of 'F' refused: 1 Checkout of 1 'F' version 1.0 " + Refusal, daemon.WaitFor(Refusal));
            }
        }

        [Fact]
        public void ASessionIsReleasedWhenItsClientDisconnects()
        {
            using (new Lmgrd())
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("lmgrd is running");
                Guid clientId = Guid.NewGuid();
                // Disposing the wire closes the connection, and the daemon is expected to close
                // the session and release its slots.
                using (RpfWire wire = new RpfWire())
                {
                    CheckoutSlots(wire, CreateSession(wire, clientId));
                    Assert.Contains("Session Created ClientId(" + clientId + ")", daemon.Log);
                }

                string log = daemon.WaitFor("Session Closed ClientId(" + clientId + ")");
                Assert.Contains("Slots of " + clientId + " released", log);
            }
        }
    }
}
