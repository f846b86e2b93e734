/*
 * Checks IxLicenseSession's counted and slot checkout rules in process against a FakeManager. The
 * test seeds its Free counts before Install, and its Held sums what every session's licence API
 * holds. xUnit builds a new class instance per test, so each test starts with a fresh manager, and
 * the using block clears the factory callback afterwards. Sessions are created, and in the slot
 * test disposed, inside an ExecContext with a null XPSession.
 */
using System;
using System.Linq;
using Ixlevik.Licensing;
using Ixlevik.RpFramework.Server.Core;
using Xunit;
using Assert = Xunit.Assert;
using S = Ixlevik.Licensing.IxLicenseSessionSkeleton;

namespace Tests.Licensing
{
    /// <summary>
    /// The rules of IxLicenseSession's counted and slot checkouts, in process, with the licence
    /// manager set through LMAPIFactory.CreateCallback.
    /// </summary>
    [Collection("nodedV2")]
    public class SessionRuleTests
    {
        private readonly FakeManager m_manager = new FakeManager();

        private static IxLicenseSession NewSession()
        {
            // Logger is static, so each new session overwrites the one used by all sessions.
            IxLicenseSession.Logger = new Ixlevik.LMShared.Logger();
            IxLicenseSession session;
            using (new ExecContext((Ixlevik.RpFramework.XPSession)null))
            {
                // Each session gets a new Guid and the same host info, and comes back through the
                // out parameter.
                IxLicenseSession.Create(Guid.NewGuid(), "localhost", new S.RpfHostInfo { hostDns = "pc1", hostUsername = "anna", hostVersion = "1.0" }, out session);
            }
            return session;
        }

        /// <summary>
        /// Takes alternating name and count; for example, Features("A", 10, "B", 10) makes two
        /// requests. A wrong order fails the casts.
        /// </summary>
        private static S.RpfSubscriptionRequestInfoList Features(params object[] nameAndCount)
        {
            S.RpfSubscriptionRequestInfoList list = new S.RpfSubscriptionRequestInfoList();
            for (int i = 0; i < nameAndCount.Length; i += 2)
                list.Add(new S.RpfSubscriptionRequestInfo { featureName = (string)nameAndCount[i], count = (int)nameAndCount[i + 1] });
            return list;
        }

        private static int[] Counts(S.RpfSubscriptionResponse response)
        {
            // Gives the counts in the response's order, which the asserts compare with the request
            // order.
            return response.responses.Cast<S.RpfSubscriptionResponseInfo>().Select(r => r.count).ToArray();
        }

        [Fact]
        public void LeastCommonGivesEveryFeatureTheSmallestCountAndReturnsTheRest()
        {
            // A has 10 free and B 8, and both ask 10. The smallest available is 8, so each gets 8
            // and A keeps 2 free.
            m_manager.Free["A"] = 10;
            m_manager.Free["B"] = 8;
            using (m_manager.Install())
            {
                S.RpfSubscriptionResponse response;
                NewSession().CheckoutCountedLicenses(S.eRequestType.kLeastCommonAvailable, Features("A", 10, "B", 10), out response);

                Assert.Equal(new[] { 8, 8 }, Counts(response));
                Assert.Equal(8, m_manager.Held("A"));
                Assert.Equal(8, m_manager.Held("B"));
            }
        }

        [Fact]
        public void AnyAvailableGrantsWhatIsFreeAndCheckinGivesBackTheCount()
        {
            // Three free and 5 asked gives 3. Checking in 2 reports 2 and leaves 1 held.
            m_manager.Free["A"] = 3;
            using (m_manager.Install())
            {
                IxLicenseSession session = NewSession();
                S.RpfSubscriptionResponse response;
                session.CheckoutCountedLicenses(S.eRequestType.kAnyAvailable, Features("A", 5), out response);
                Assert.Equal(new[] { 3 }, Counts(response));

                session.CheckinCountedLicenses(Features("A", 2), out response);
                Assert.Equal(new[] { 2 }, Counts(response));
                Assert.Equal(1, m_manager.Held("A"));
            }
        }

        [Fact]
        public void SlotsHoldOneLicenceEachUntilCheckedInOrTheSessionCloses()
        {
            // Two free for three slots: slots 1 and 2 get one each and slot 3 fails.
            m_manager.Free["F"] = 2;
            using (m_manager.Install())
            {
                IxLicenseSession session = NewSession();
                S.RpfSlotRequest request = new S.RpfSlotRequest { featureName = "F" };
                foreach (int slot in new[] { 1, 2, 3 })
                    request.slots.Add(slot);

                S.RpfSlotResponse response;
                session.CheckoutSlotLicense(request, out response);
                Assert.Equal(new[] { 1, 2 }, response.grantedSlots.Cast<int>());
                Assert.Equal(new[] { 3 }, response.failedSlots.Cast<int>());
                Assert.Equal("1.0", response.featureVersion);

                // A slot already held keeps its one licence.
                session.CheckoutSlotLicense(new S.RpfSlotRequest { featureName = "F", slots = { 2 } }, out response);
                Assert.Equal(2, m_manager.Held("F"));

                // Returns slot 1's single licence; slot 2 still holds its own.
                session.CheckinSlotLicense(new S.RpfSlotRequest { featureName = "F", slots = { 1 } });
                Assert.Equal(1, m_manager.Held("F"));

                // Disposing returns slot 2's licence, bringing Held to 0, and every licence API
                // the session made must end up disposed.
                using (new ExecContext((Ixlevik.RpFramework.XPSession)null))
                {
                    session.Dispose();
                }
                Assert.Equal(0, m_manager.Held("F"));
                Assert.All(m_manager.Apis, api => Assert.True(api.Disposed));
            }
        }
    }
}
