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
        /// A session of anna@example.com asks for two of F together; the stand-in licence server
        /// refuses both.
        /// </summary>
        private static void RefusedCheckout(RpfWire wire)
        {
            XmlElement created = wire.Call(Guid.Empty, "Create", RpfWire.In(Guid.NewGuid()), RpfWire.In("localhost"),
                RpfWire.In(new S.RpfHostInfo { hostDns = "pc1", hostUsername = "anna", hostVersion = "1.0", userName = "anna@example.com" }), RpfWire.Out<IxLicenseSession>());
            S.RpfSubscriptionRequestInfoList request = new S.RpfSubscriptionRequestInfoList { new S.RpfSubscriptionRequestInfo { featureName = "F", count = 2 } };
            XmlElement response = wire.Call(RpfWire.ObjectId(created, 0), "CheckoutCountedLicenses", RpfWire.In(S.eRequestType.kLeastCommonAvailable),
                RpfWire.In(request), RpfWire.Out<S.RpfSubscriptionResponse>());
            Assert.Equal(0, Assert.Single(RpfWire.Retval<S.RpfSubscriptionResponse>(response, 0).responses.Cast<S.RpfSubscriptionResponseInfo>()).count);
        }

        [Fact]
        public void TheDaemonRegistersPushesItsLicencesAndARefusedCheckout()
        {
            string licenses = Path.Combine(Daemon.Folder, "licenses");
            Directory.CreateDirectory(licenses);
            File.WriteAllText(Path.Combine(licenses, "analyzer.json"),
                "{\"Count\":5,\"Product\":\"Analyzer\",\"PartNumber\":\"PN-1\",\"ActivationCode\":\"AC-1\",\"ExpirationDate\":\"2099-12-31\",\"Features\":[{\"Name\":\"G\",\"Count\":5}]}");
            try
            {
                using (AwsGatewayStandIn gateway = new AwsGatewayStandIn())
                using (new AwsDaemonSettings(true, gateway.Url))
                using (new Lmgrd())
                using (Daemon daemon = new Daemon("-console"))
                {
                    string log = daemon.WaitFor("LicenseServer was registered in AWS with id: asset-1");
                    string nodeId = Regex.Match(log, @"NodeID = (\w+)").Groups[1].Value;
                    Assert.Equal("{\"id\":\"AC-1\"}", gateway.WaitFor("/lookup", "AC-1").body);
                    Assert.Equal("test-key", gateway.WaitFor("/assets", "\"id\":\"" + nodeId + "-\"").apiKey);
                    gateway.WaitFor("/dss", "{\"product\":\"Analyzer\",\"partNumber\":\"PN-1\",\"partDescription\":null,\"expirationDate\":\"2099-12-31\",\"count\":5,\"activationCode\":\"AC-1\",\"owner\":\"unknown\"}");

                    using (RpfWire wire = new RpfWire())
                    {
                        RefusedCheckout(wire);
                        // While the session lasts its user is named as such (not host\user).
                        AwsGatewayStandIn.Call push = gateway.WaitFor("/dss", "{\"feature\":null,\"user\":\"anna@example.com\",\"partNumber\":\"unknown: F\",\"count\":0,\"deniedCount\":2}");
                        Assert.StartsWith("{\"assetId\":\"asset-1\",", push.body);
                        // The asset was pending without an owner: the session's user is registered with it.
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
                    RefusedCheckout(wire);

                Thread.Sleep(2000);   // ten push intervals
                Assert.Empty(gateway.Calls());
                Assert.False(File.Exists(AwsDaemonSettings.StateFile));
            }
        }
    }
}
