using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixlevik.Licensing.AWS;
using Tests.Licensing;
using Xunit;

namespace Tests.LicensingAws
{
    /// <summary>
    /// AWSClient against the gateway stand-in: what each call sends, and what it keeps in the
    /// daemon's settings file (nodedv2settings.config beside nodedV2.exe, removed after each test).
    /// </summary>
    [Collection("nodedV2")]
    public class AwsClientTests : IDisposable
    {
        /// <summary>
        /// One fixed timestamp goes into both data objects and is expected verbatim in their
        /// bodies.
        /// </summary>
        private const string Time = "2030-01-02T03:04:05.0000000Z";

        private sealed class GatewaySettings : ApplicationSettings
        {
            private readonly string m_url;
            public GatewaySettings(string url) { m_url = url; }
            /// <summary>
            /// A distinct path per gateway lets the recorded calls show which setting each request
            /// used.
            /// </summary>
            public override string AwsDSSGateway { get { return m_url + "/dss"; } }
            public override string AwsAssetsGateway { get { return m_url + "/assets"; } }
            public override string AlfredGateway { get { return m_url + "/time"; } }
            public override string AssetLookupGateway { get { return m_url + "/lookup"; } }
            public override string AwsKey { get { return "k1"; } }
            /// <summary>
            /// After an accepted register or allocation call, SettingsReader reports this value;
            /// failed calls leave 0.
            /// </summary>
            public override int AwsCurrentMetaVersion { get { return 3; } }
        }

        /// <summary>
        /// The same reader is given to the client and queried by the test, so what the client
        /// stores is read back here.
        /// </summary>
        private readonly SettingsReader m_settings;

        public AwsClientTests()
        {
            // File.Delete does not throw for a missing file, so this always runs, and the reader
            // is made after the file is gone.
            File.Delete(AwsDaemonSettings.StateFile);
            m_settings = new SettingsReader();
        }

        public void Dispose()
        {
            File.Delete(AwsDaemonSettings.StateFile);
        }

        private AWSClient Client(string url)
        {
            return new AWSClient(new GatewaySettings(url), m_settings, new LicenseServerPlusSettingsReader());
        }

        private static long Now()
        {
            // Milliseconds since the Unix epoch in UTC, compared with GetAlfedTime within ±60 s.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        [Fact]
        public void EachCallSendsItsJsonWithTheKeyAndKeepsWhatWasAccepted()
        {
            using (AwsGatewayStandIn gateway = new AwsGatewayStandIn())
            {
                AWSClient client = Client(gateway.Url);
                Assert.InRange(client.GetAlfedTime(), Now() - 60000, Now() + 60000);

                AwsAssetRegistration registration = new AwsAssetRegistration { id = "node-7", companyName = "Acme", oracleCustomerId = "7", ownerEmails = { "o@example.com" } };
                // The id the gateway returns becomes the assetId in the later bodies.
                string assetId = client.PostAssetRegistration(registration).id;
                Assert.True(m_settings.ConainsAssetRegisteredEmail("o@example.com"));

                AwsRegisteredData installed = new AwsRegisteredData(assetId, Time);
                installed.licenses.Add(new AwsRegisteredStat { product = "Analyzer", partNumber = "PN-1", partDescription = "5 seats", expirationDate = "2099-12-31", count = 5, activationCode = "AC-1", owner = "o@example.com" });
                Assert.True(client.PostRegisteredData(installed));
                Assert.Equal(3, m_settings.LastMetaVersionForRegister);

                AwsAssetLookupResponse lookup = client.PostAssetLookup(new AwsAssetLookupData { id = "AC-1" });
                Assert.Equal("Acme", Assert.Single(lookup.assets).companyName);
                // After the lookup, the owner's email is found under the activation code AC-1.
                Assert.Equal("o@example.com", m_settings.GetActivationCodeEmail("AC-1"));

                AwsFloatingData usage = new AwsFloatingData(assetId, Time);
                // possibleInstalledLicenses is set but does not appear in the expected body, the
                // unset feature is sent as null, and the user's backslash is doubled by JSON
                // escaping.
                usage.licenses.Add(new AwsFloatingStat { partNumber = "PN-1", user = "pc1\\anna", count = 2, deniedCount = 1, possibleInstalledLicenses = new List<InstalledLicense> { new InstalledLicense() } });
                Assert.True(client.PostAllocationData(usage));
                Assert.Equal(3, m_settings.LastMetaVersionForAllocation);

                List<AwsGatewayStandIn.Call> calls = gateway.Calls();
                // Five calls in this order; registered data and allocation data both go to /dss.
                Assert.Equal(new[] { "GET /time", "POST /assets", "POST /dss", "POST /lookup", "POST /dss" }, calls.Select(c => c.method + " " + c.path));
                Assert.All(calls, c => Assert.Equal("k1", c.apiKey));
                // The client adds type, the machine's address list and the machine name to the
                // registration body.
                Assert.Equal("{\"id\":\"node-7\",\"type\":\"license\",\"ownerEmails\":[\"o@example.com\"],\"companyName\":\"Acme\",\"oracleCustomerId\":\"7\",\"address\":\""
                    + InstalledLicensesReader.Utils.GetMachineIPsAsString() + "\",\"name\":\"" + Environment.MachineName + "\"}", calls[1].body);
                Assert.Equal("{\"assetId\":\"" + assetId + "\",\"timestamp\":\"" + Time + "\",\"licenses\":[{\"product\":\"Analyzer\",\"partNumber\":\"PN-1\",\"partDescription\":\"5 seats\","
                    + "\"expirationDate\":\"2099-12-31\",\"count\":5,\"activationCode\":\"AC-1\",\"owner\":\"o@example.com\"}]}", calls[2].body);
                Assert.Equal("{\"id\":\"AC-1\"}", calls[3].body);
                Assert.Equal("{\"assetId\":\"" + assetId + "\",\"timestamp\":\"" + Time + "\",\"licenses\":[{\"feature\":null,\"user\":\"pc1\\\\anna\",\"partNumber\":\"PN-1\",\"count\":2,\"deniedCount\":1}]}", calls[4].body);
            }
        }

        [Fact]
        public void FailedCallsGiveNothingAndKeepNothing()
        {
            // The test expects no server on this loopback port, so every call fails.
            AWSClient client = Client("http://127.0.0.1:" + LoopbackPort.Free());

            // Failure gives 0, null or false, and none of the settings change.
            Assert.Equal(0, client.GetAlfedTime());
            Assert.Null(client.PostAssetLookup(new AwsAssetLookupData { id = "AC-1" }));
            Assert.Null(client.PostAssetRegistration(new AwsAssetRegistration { id = "node-7", ownerEmails = { "o@example.com" } }));
            Assert.False(client.PostAllocationData(new AwsFloatingData("asset-1", Time)));
            Assert.False(client.PostRegisteredData(new AwsRegisteredData("asset-1", Time)));

            Assert.False(m_settings.ConainsAssetRegisteredEmail("o@example.com"));
            Assert.Equal(0, m_settings.LastMetaVersionForAllocation);
            Assert.Equal(0, m_settings.LastMetaVersionForRegister);
        }

        [Fact]
        public void CallsGoThroughTheProxyOfLicenseServerSettingsWhenItIsEnabled()
        {
            // Deleted in finally whether the test passes or fails.
            string licenses = Path.Combine(Daemon.Folder, "licenses");
            Directory.CreateDirectory(licenses);
            try
            {
                using (AwsGatewayStandIn proxy = new AwsGatewayStandIn())
                {
                    // "{0}" is replaced with Replace rather than string.Format, because the JSON's
                    // own braces would break Format.
                    string settings = "{\"proxySettings\":{\"Enabled\":{0},\"UserDefined\":{\"Server\":\"127.0.0.1\",\"Port\":\"" + new Uri(proxy.Url).Port + "\"}}}";
                    File.WriteAllText(Path.Combine(licenses, "licenseserver.settings"), settings.Replace("{0}", "0"));
                    // Setting the file one minute back makes the rewrite below carry a clearly
                    // later modification time.
                    File.SetLastWriteTime(Path.Combine(licenses, "licenseserver.settings"), DateTime.Now.AddMinutes(-1));
                    // The .invalid top-level domain never resolves, so with the proxy disabled the
                    // time call fails and gives 0.
                    AWSClient client = Client("http://aws-gateway.invalid");
                    Assert.Equal(0, client.GetAlfedTime());

                    File.WriteAllText(Path.Combine(licenses, "licenseserver.settings"), settings.Replace("{0}", "1"));
                    Assert.InRange(client.GetAlfedTime(), Now() - 60000, Now() + 60000);
                    Assert.Equal("GET /time", Assert.Single(proxy.Calls().Select(c => c.method + " " + c.path)));
                }
            }
            finally
            {
                Directory.Delete(licenses, true);
            }
        }
    }
}
