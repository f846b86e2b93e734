using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Ixlevik.Licensing;
using Tests.Licensing;
using Xunit;
using S = Ixlevik.Licensing.IxLicenseSessionSkeleton;

namespace Tests.LicensingAws
{
    /// <summary>
    /// The daemon's cloud push, run as README says (mono nodedV2.exe -console with the stand-in
    /// lmgrd), its gateways pointed at the stand-in through nodedV2.exe.config.
    /// </summary>
    [Collection("nodedV2")]
    public class AwsPushTests
    {
        /// <summary>
        /// A session of anna@example.com on the host asks for two of F and of H together; the
        /// stand-in licence server refuses them.
        /// </summary>
        private static void RefusedCheckout(RpfWire wire, string host)
        {
            XmlElement created = wire.Call(Guid.Empty, "Create", RpfWire.In(Guid.NewGuid()), RpfWire.In("localhost"),
                RpfWire.In(new S.RpfHostInfo { hostDns = host, hostUsername = "anna", hostVersion = "1.0", userName = "anna@example.com" }), RpfWire.Out<IxLicenseSession>());
            S.RpfSubscriptionRequestInfoList request = new S.RpfSubscriptionRequestInfoList
            {
                new S.RpfSubscriptionRequestInfo { featureName = "F", count = 2 }, new S.RpfSubscriptionRequestInfo { featureName = "H", count = 2 }
            };
            XmlElement response = wire.Call(RpfWire.ObjectId(created, 0), "CheckoutCountedLicenses", RpfWire.In(S.eRequestType.kLeastCommonAvailable),
                RpfWire.In(request), RpfWire.Out<S.RpfSubscriptionResponse>());
            Assert.Equal(new[] { 0, 0 }, RpfWire.Retval<S.RpfSubscriptionResponse>(response, 0).responses.Cast<S.RpfSubscriptionResponseInfo>().Select(r => r.count));
        }

        [Fact]
        public void TheDaemonRegistersPushesItsLicencesAndTheRefusedCheckouts()
        {
            string licenses = Path.Combine(Daemon.Folder, "licenses");
            Directory.CreateDirectory(licenses);
            File.WriteAllText(Path.Combine(licenses, "analyzer.json"),
                "{\"Count\":5,\"Product\":\"Analyzer\",\"PartNumber\":\"PN-1\",\"ActivationCode\":\"AC-1\",\"ExpirationDate\":\"2099-12-31\",\"Features\":[{\"Name\":\"F\",\"Count\":5}]}");
            int port = LoopbackPort.Free();
            try
            {
                using (new AwsDaemonSettings(true, "http://127.0.0.1:" + port))
                using (new Lmgrd())
                using (Daemon daemon = new Daemon("-console"))
                using (RpfWire wire = new RpfWire())
                {
                    // Refusals wait until the asset is registered (the gateway is not up yet), and
                    // then go in one push while their sessions are open.
                    RefusedCheckout(wire, "pc1");
                    RefusedCheckout(wire, "pc2");
                    using (AwsGatewayStandIn gateway = new AwsGatewayStandIn(port))
                    {
                        string log = daemon.WaitFor("LicenseServer was registered in AWS with id: asset-1");
                        string nodeId = Regex.Match(log, @"NodeID = (\w+)").Groups[1].Value;
                        Assert.Equal("{\"id\":\"AC-1\"}", gateway.WaitFor("/lookup", "AC-1").body);
                        Assert.Equal("test-key", gateway.WaitFor("/assets", "\"id\":\"" + nodeId + "-\"").apiKey);
                        gateway.WaitFor("/dss", "{\"product\":\"Analyzer\",\"partNumber\":\"PN-1\",\"partDescription\":\"\",\"expirationDate\":\"2099-12-31\",\"count\":5,\"activationCode\":\"AC-1\",\"owner\":\"unknown\"}");

                        // The user is named as such while a session lasts (not host\user); a refused
                        // feature counts under the part number of the installed licence that holds
                        // it, else under "unknown: " and its name, the two hosts' refusals added up.
                        AwsGatewayStandIn.Call push = gateway.WaitFor("/dss", "\"licenses\":["
                            + "{\"feature\":null,\"user\":\"anna@example.com\",\"partNumber\":\"unknown: H\",\"count\":0,\"deniedCount\":4},"
                            + "{\"feature\":null,\"user\":\"anna@example.com\",\"partNumber\":\"PN-1\",\"count\":0,\"deniedCount\":4}]}");
                        Assert.StartsWith("{\"assetId\":\"asset-1\",", push.body);
                        // The asset was pending without an owner: the sessions' user is registered with it.
                        gateway.WaitFor("/assets", "\"id\":\"asset-1\",\"type\":\"license\",\"ownerEmails\":[\"anna@example.com\"]");
                    }
                }
            }
            finally
            {
                Directory.Delete(licenses, true);
            }
        }

        [Fact]
        public void WithAwsDisabledNothingIsSent()
        {
            using (AwsGatewayStandIn gateway = new AwsGatewayStandIn())
            using (new AwsDaemonSettings(false, gateway.Url))
            using (new Lmgrd())
            using (Daemon daemon = new Daemon("-console"))
            {
                daemon.WaitFor("lmgrd is running");
                using (RpfWire wire = new RpfWire())
                    RefusedCheckout(wire, "pc1");

                Thread.Sleep(2000);   // ten push intervals
                Assert.Empty(gateway.Calls());
                Assert.False(File.Exists(AwsDaemonSettings.StateFile));
            }
        }
    }
}
