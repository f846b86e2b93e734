/*
 * Runs the licence-manager driver against a FakeFlexApi and checks which pools each request draws
 * from, in what order, and what it reports. Each test fills the fake with pools of F, given a
 * version, an available count and optionally an installed count or an expiry offset in days. While
 * the fake is installed, the test creates a driver and calls it, then reads the fake's Checkouts
 * record. Request holds the fake installed only for one call, so tests needing several calls on
 * one driver install it themselves.
 */
using System;
using System.Linq;
using Ixlevik.Licensing;
using Xunit;
using Order = Ixlevik.Licensing.IxLicenseSessionSkeleton.eCheckoutOrder;
using RequestType = Ixlevik.Licensing.IxLicenseSessionSkeleton.eRequestType;
using LMError = Ixlevik.Licensing.IxLicenseSessionSkeleton.eLMError;

namespace Tests.Licensing
{
    /// <summary>
    /// The rules of the licence-manager driver (FNPDriver) that checkouts and the dump rest on,
    /// with the licence manager set through FlexAPI.SetMock / SetFNPConfigsMock.
    /// </summary>
    [Collection("nodedV2")]
    public class DriverRuleTests
    {
        /// <summary>
        /// Each call gets a new driver with a new id. The request is always one feature, F at
        /// version 2.0, so the response is expected to hold exactly one entry.
        /// </summary>
        private static LMFeatureResponse Request(FakeFlexApi fake, int count, Order order, RequestType type = RequestType.kAnyAvailable)
        {
            using (fake.Install())
            {
                ILMApi driver = LMAPIFactory.Create(Guid.NewGuid());
                LMRequestInfo request = new LMRequestInfo { RequestType = type };
                request.Add(new LMFeatureRequest { Name = "F", Version = "2.0", Count = count, CheckoutOrder = order });
                LMRequestResponse response = driver.RequestLicenses(request);
                Assert.Single(response.Features);
                return response.Features[0];
            }
        }

        /// <summary>
        /// Five of 1.0, two of 2.0 and five of 3.0: twelve F in all, with version 2.0 in the
        /// middle.
        /// </summary>
        private static FakeFlexApi ThreePools()
        {
            FakeFlexApi fake = new FakeFlexApi();
            fake.Add("F", "1.0", 5);
            fake.Add("F", "2.0", 2);
            fake.Add("F", "3.0", 5);
            return fake;
        }

        [Fact]
        public void OldestFirstSkipsOlderVersionsAndTakesThePoolsInOrder()
        {
            FakeFlexApi fake = ThreePools();
            // Four F oldest first: 1.0 is older than the requested 2.0 and is skipped. 2.0 gives
            // its 2, and 3.0 gives the remaining 2.
            LMFeatureResponse response = Request(fake, 4, Order.kOldestFirst);

            Assert.Equal(new[] { "F 2.0 x2", "F 3.0 x2" }, fake.Checkouts);
            Assert.Equal(4, response.GrantedCount);
            Assert.Equal("2.0", response.OldestVersion);
            Assert.Equal("3.0", response.NewestVersion);
        }

        [Fact]
        public void NewestFirstStartsAtTheNewestPool()
        {
            FakeFlexApi fake = ThreePools();
            // Eight F newest first: 3.0 gives 5 and 2.0 gives 2. The last one comes from 1.0, even
            // though it is older than the requested version.
            LMFeatureResponse response = Request(fake, 8, Order.kNewestFirst);

            Assert.Equal(new[] { "F 3.0 x5", "F 2.0 x2", "F 1.0 x1" }, fake.Checkouts);
            Assert.Equal(8, response.GrantedCount);
        }

        [Fact]
        public void ExpiredPoolsAreSkipped()
        {
            FakeFlexApi fake = new FakeFlexApi();
            // An expireDays of -1 makes this pool already expired.
            fake.Add("F", "2.0", 5, expireDays: -1);
            fake.Add("F", "3.0", 5);

            Request(fake, 1, Order.kOldestFirst);

            Assert.Equal(new[] { "F 3.0 x1" }, fake.Checkouts);
        }

        [Fact]
        public void NothingGrantedGivesTheManagersErrorAndMessage()
        {
            FakeFlexApi fake = new FakeFlexApi();
            fake.Add("F", "2.0", 0);

            LMFeatureResponse response = Request(fake, 1, Order.kOldestFirst);

            Assert.Equal(0, response.GrantedCount);
            // With nothing granted, the driver passes on the manager's error code, cast to the
            // session's error type, and its message.
            Assert.Equal((LMError)FlexAPI.eResult.Error, response.ErrCode);
            Assert.Equal("no licence left", response.ErrMsg);
        }

        [Fact]
        public void RequestsAreRefusedBeforeAnyCheckoutWithoutLmgrdOrForOtherRequestTypes()
        {
            FakeFlexApi fake = ThreePools();
            // Only kAnyAvailable is served: kAllOrNothing is refused with kLMOptsNotIMplemented.
            Assert.Equal(LMError.kLMOptsNotIMplemented, Request(fake, 1, Order.kOldestFirst, RequestType.kAllOrNothing).ErrCode);

            // With the fake disconnected, the request is refused as kLMCannotConnect.
            fake.Connected = false;
            Assert.Equal(LMError.kLMCannotConnect, Request(fake, 1, Order.kOldestFirst).ErrCode);
            Assert.Empty(fake.Checkouts);
        }

        [Fact]
        public void ARepeatedRequestReplacesWhatTheDriverHeld()
        {
            FakeFlexApi fake = ThreePools();
            using (fake.Install())
            {
                ILMApi driver = LMAPIFactory.Create(Guid.NewGuid());
                foreach (int count in new[] { 2, 1 })
                {
                    LMRequestInfo request = new LMRequestInfo();
                    request.Add(new LMFeatureRequest { Name = "F", Version = "2.0", Count = count });
                    driver.RequestLicenses(request);
                }
            }

            // The second request, for 1, first checks in the 2.0 licences held from the first
            // request. It then checks out one F from 3.0.
            Assert.Equal(new[] { "F 2.0 x2", "in F 2.0", "F 3.0 x1" }, fake.Checkouts);
        }

        [Fact]
        public void FloatingStatsSumTheCountedPoolsThatHaveNotExpired()
        {
            FakeFlexApi fake = new FakeFlexApi();
            fake.Add("F", "1.0", 7, installed: 10);
            fake.Add("F", "2.0", 5, installed: 5);
            fake.Add("F", "3.0", 9, expireDays: -1);
            fake.Add("G", "1.0", 0, installed: 0);
            fake.Users.Add(new FlexAPI.FNPUserInfo("anna", "pc1", 3));
            fake.Users.Add(new FlexAPI.FNPUserInfo("", "pc2", 1));

            using (fake.Install())
            {
                // G is left out because nothing of it is installed. F's 3.0 pool has expired, so
                // only 1.0 and 2.0 are summed: installed 10 + 5 = 15, available 7 + 5 = 12.
                IFeatureInfo feature = Assert.Single(LMAPIFactory.Create(Guid.NewGuid()).GetFloatingLicenseStats());
                Assert.Equal("F", feature.FeatureName);
                Assert.Equal(15, feature.InstalledCount);
                Assert.Equal(12, feature.AvailableCount);
                Assert.Equal(new[] { "1.0", "2.0" }, feature.Pools.Select(p => p.Version));
                // The user with an empty name is left out, so only anna is listed.
                Assert.Equal("anna", Assert.Single(feature.Users).User);
            }
        }
    }
}
