/*
 * Keeps one process-wide registry of licences checked out per user, feature and slot id, guarded
 * by a single lock. Request walks the slot ids, keeps a slot that already holds a grant and checks
 * out a new licence for each empty slot, reporting per slot whether it is held. Release checks in
 * the listed slots, and ReleaseUser checks in every slot of one user. Each grant owns its API
 * object, which Checkin releases and disposes, so a grant leaves the map as it is checked in.
 * Logging runs after the lock is left.
 */
using System;
using System.Collections.Generic;

namespace Ixlevik.Licensing
{
    /// <summary>
    /// Slot-based licences: each slot id a user asks for holds one licence of the feature, checked
    /// out through its own licence-manager API (so that slots are checked in one by one), with the
    /// user's version and checkout order. Holds every grant until the slot or the user is released.
    /// </summary>
    internal class SlotBasedLicenses
    {
        static SlotBasedLicenses()
        {
            Instance = new SlotBasedLicenses();
        }

        /// <summary>
        /// The constructor is private, so the static constructor's Instance is the only registry.
        /// </summary>
        private SlotBasedLicenses()
        {
        }

        internal static SlotBasedLicenses Instance { get; private set; }

        private class SlotGrant
        {
            public ILMApi Driver;
            public string Version;
        }

        /// <summary>
        /// Every read or change of m_grants, and every checkout and checkin, runs under this lock,
        /// so one slow checkout holds up all other calls.
        /// </summary>
        private object Sync = new object();

        /// <summary>
        /// user -> feature -> slot id -> the grant held for it
        /// </summary>
        private Dictionary<Guid, Dictionary<string, Dictionary<int, SlotGrant>>> m_grants =
            new Dictionary<Guid, Dictionary<string, Dictionary<int, SlotGrant>>>();

        public SlotRequestInfoResponse Request(SlotRequestInfo request)
        {
            SlotRequestInfoResponse response = new SlotRequestInfoResponse(request);
            lock (Sync)
            {
                // Creates the user's and feature's maps on first use, so a request that is refused
                // everything still leaves empty maps behind.
                Dictionary<int, SlotGrant> slots = GetSlots(request.UserId, request.FeatureName, true);
                foreach (int slotId in request.SlotIds)
                {
                    SlotGrant grant;
                    // A slot already held counts as granted without a new checkout, so repeating a
                    // request does not take a second licence.
                    if (!slots.TryGetValue(slotId, out grant))
                    {
                        grant = Checkout(request);
                        if (grant != null)
                        {
                            // Only granted slots are stored; a refused slot stays empty and is
                            // tried again on the next request.
                            slots[slotId] = grant;
                        }
                    }
                    // One entry per slot id, so a slot id listed twice overwrites its earlier
                    // result.
                    response.Granted[slotId] = grant != null;
                    if (grant != null)
                    {
                        // FeatureVersion ends as the version of the last granted slot in request
                        // order, and is not set here when no slot is granted.
                        response.FeatureVersion = grant.Version;
                    }
                }
            }
            WriteLine("Slot request {0} '{1}' slots [{2}]: granted [{3}]", request.UserId, request.FeatureName,
                string.Join(",", request.SlotIds), string.Join(",", GrantedSlots(response)));
            return response;
        }

        public void Release(SlotRequestInfo request)
        {
            lock (Sync)
            {
                // create is false, so releasing an unknown user or feature adds nothing and
                // returns at once.
                Dictionary<int, SlotGrant> slots = GetSlots(request.UserId, request.FeatureName, false);
                if (slots == null)
                {
                    return;
                }
                foreach (int slotId in request.SlotIds)
                {
                    SlotGrant grant;
                    if (slots.TryGetValue(slotId, out grant))
                    {
                        // The slot leaves the map before its checkin, so a later request for it
                        // checks out anew.
                        slots.Remove(slotId);
                        Checkin(grant);
                    }
                }
            }
            WriteLine("Slot release {0} '{1}' slots [{2}]", request.UserId, request.FeatureName, string.Join(",", request.SlotIds));
        }

        public void ReleaseUser(Guid userId)
        {
            Dictionary<string, Dictionary<int, SlotGrant>> features;
            lock (Sync)
            {
                if (!m_grants.TryGetValue(userId, out features))
                {
                    return;
                }
                m_grants.Remove(userId);
                foreach (Dictionary<int, SlotGrant> slots in features.Values)
                {
                    foreach (SlotGrant grant in slots.Values)
                    {
                        Checkin(grant);
                    }
                }
            }
            WriteLine("Slots of {0} released", userId);
        }

        private Dictionary<int, SlotGrant> GetSlots(Guid userId, string featureName, bool create)
        {
            Dictionary<string, Dictionary<int, SlotGrant>> features;
            if (!m_grants.TryGetValue(userId, out features))
            {
                if (!create)
                {
                    return null;
                }
                features = new Dictionary<string, Dictionary<int, SlotGrant>>();
                m_grants[userId] = features;
            }
            Dictionary<int, SlotGrant> slots;
            // With create false a missing feature gives null; with create true a first request of
            // user U for feature F leaves an empty map at U, F.
            if (!features.TryGetValue(featureName, out slots) && create)
            {
                slots = new Dictionary<int, SlotGrant>();
                features[featureName] = slots;
            }
            return slots;
        }

        /// <summary>
        /// One licence of the feature for one slot, on a new API that keeps it; null when refused.
        /// </summary>
        private SlotGrant Checkout(SlotRequestInfo request)
        {
            // Each checkout gets its own API object, so ReleaseAll at checkin gives back just this
            // slot's licence.
            ILMApi driver = LMAPIFactory.Create(request.UserId);
            IxLicenseSession session = SessionsCollection.Instance.GetSession(request.UserId);
            // Without a session the checkout goes ahead with no host or user set here.
            if (session != null)
            {
                driver.SetUserInfo(session.HostDns, session.GetSessionUser());
            }

            LMRequestInfo info = new LMRequestInfo();
            info.Add(new LMFeatureRequest()
            {
                Name = request.FeatureName,
                Version = request.UserVersion,
                Count = 1,
                CheckoutOrder = request.CheckoutOrder
            });
            LMRequestResponse response = driver.RequestLicenses(info);
            // Only the first feature of the response is read, since the request asks for one
            // feature.
            LMFeatureResponse feature = (response.Features != null && response.Features.Count > 0) ? response.Features[0] : null;
            // A grant needs overall success and at least one licence granted; success with
            // GrantedCount 0 counts as refused.
            if (response.ErrCode == IxLicenseSessionSkeleton.eLMError.kLMSuccess && feature != null && feature.GrantedCount > 0)
            {
                return new SlotGrant() { Driver = driver, Version = feature.Version };
            }

            if (feature != null)
            {
                WriteLine("Slot checkout of '{0}' refused: {1} {2}", request.FeatureName, feature.ErrCode, feature.ErrMsg);
            }
            // A refused API object is disposed at once, since no grant keeps it.
            driver.Dispose();
            return null;
        }

        private static void Checkin(SlotGrant grant)
        {
            // The licence is released before the API object is disposed.
            grant.Driver.ReleaseAll();
            grant.Driver.Dispose();
        }

        /// <summary>
        /// Yields the granted slot ids in Granted's order, for the log line.
        /// </summary>
        private static IEnumerable<int> GrantedSlots(SlotRequestInfoResponse response)
        {
            foreach (KeyValuePair<int, bool> slot in response.Granted)
            {
                if (slot.Value)
                {
                    yield return slot.Key;
                }
            }
        }

        private static void WriteLine(string text, params object[] args)
        {
            if (IxLicenseSession.Logger != null)
            {
                IxLicenseSession.Logger.WriteLine(text, args);
            }
        }
    }
}
