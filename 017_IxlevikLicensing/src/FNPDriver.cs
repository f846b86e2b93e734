/*
 * Checks out and checks in licenses through the shared FlexAPI instance, and reports which
 * licenses the server holds. The constructor opens one long-lived handle (LicHandle) aimed at the
 * local server. RequestLicenses checks each requested feature out of its pools onto that handle
 * and records every grant in m_checkedPools. A later request for the same feature first hands
 * those grants back through ReleaseFeature, and Dispose releases the handle. GetNodeLockedFeatures
 * and GetFloatingLicenseStats read pools through short-lived handles into FeatureInfo and
 * FeaturePoolInfo snapshots, and the Build* helpers turn outcomes into response objects.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Ixlevik.Licensing
{
    /// <summary>
    /// Represents a Floating Network License Program API
    /// </summary>
    internal class FNPDriver : ILMApi, IDisposable
    {
        /// <summary>
        /// Static, so every driver instance in the process works through the same FlexAPI.Instance.
        /// </summary>
        internal static FlexAPI FNP = FlexAPI.Instance;
        /// <summary>
        /// Zero means no handle: it stays zero in test mode and is reset to zero by Dispose, and
        /// ReleaseFeature skips all check-ins while it is zero.
        /// </summary>
        internal int LicHandle { get; private set; }
        internal Guid Id { get; private set; }

        /// <summary>
        /// Releases the license handle and reset int to represent an invalid handle.
        /// </summary>
        public void Dispose()
        {
            FNP.ReleaseHandle(LicHandle);
            // After this, ReleaseFeature returns early instead of checking in against the released
            // handle.
            LicHandle = 0;
        }

        /// <summary>
        /// Implements the floating network license request interface to lmgrd through the Floating Network License Program. 
        /// </summary>
        /// <param name="request">The <see cref="LMRequestInfo"/> containing the information about the feature request</param>
        /// <returns>A <see cref="LMRequestResponse"/> containing the results of the feature request</returns>
        public LMRequestResponse RequestLicenses(LMRequestInfo request)
        {
            // Each pass of the feature loop below appends exactly one response, so responses line
            // up one-to-one with request.Features in the same order.
            LMRequestResponse result = new LMRequestResponse();
            // With no server connection, every feature gets kLMCannotConnect, and the
            // request-level ErrCode and ErrMsg are set too.
            if (!FNP.CheckLMGRDConnection())
            {
                return BuildErrorLMRequestResponse(IxLicenseSessionSkeleton.eLMError.kLMCannotConnect
                    , "Cannot connect to license server", request);
            }

            // Only kAnyAvailable is handled; any other request type marks every feature with
            // kLMOptsNotIMplemented and checks nothing out.
            if (request.RequestType != IxLicenseSessionSkeleton.eRequestType.kAnyAvailable)
            {
                result = BuildErrorLMRequestResponse(IxLicenseSessionSkeleton.eLMError.kLMOptsNotIMplemented
                        , "Required options are not implemented yet", request);
                return result;
            }

            // If a node locked license is requested and failed, we cannot fall back
            // to use floating license
            //
            foreach (LMFeatureRequest feature in request.Features)
            {
                // When the order is kNewestFirst, the pool list is reversed; in every other order,
                // checkNewest turns on the version floor and expiry filters in the pool loop.
                bool checkOldest = (feature.CheckoutOrder == IxLicenseSessionSkeleton.eCheckoutOrder.kNewestFirst);
                bool checkNewest = !checkOldest;

                string featureName = feature.Name;
                // A feature with no name is answered as a success with zero granted, and nothing
                // is released or checked out for it.
                if (string.IsNullOrEmpty(featureName))
                {
                    result.Add(this.BuildLMFeatureResponse(string.Empty, null));
                    continue;
                }

                string version = feature.Version;
                int reqCount = feature.Count;
                int currentCount = reqCount;

                // Checks in whatever this driver granted earlier for the same name, so a repeated
                // request replaces the earlier grant instead of adding to it.
                ReleaseFeature(featureName);

                // A count of zero works as a pure release: the earlier grant is checked in and a
                // success with zero granted is returned.
                if (currentCount == 0)
                {
                    result.Add(this.BuildLMFeatureResponse(featureName, null));
                    continue;
                }

                // give each feature its own handle, because each feature may have different attributes.
                //
                int tempHandle = FNP.CreateHandle();

                // CreateHandle returning zero counts as failure; the earlier grant has already
                // been released at this point.
                if (tempHandle == 0)
                {
                    result.Add(this.BuildErrorLMFeatureResponse(IxLicenseSessionSkeleton.eLMError.kLMCannotGetHandle
                         , "Could not obtain a valid license handle", featureName));
                    continue;
                }

                List<CheckoutInfo> checkedOutPools = new List<CheckoutInfo>();
                // The list is registered before any checkout and stays registered even if it ends
                // up empty, replacing any earlier entry for this name.
                m_checkedPools[featureName] = checkedOutPools;

                IEnumerable<FlexAPI.IFNPConfig> pools = FNP.GetConfigs(tempHandle, featureName);
                // Builds the pool list from a second GetConfigs call and reverses it, so pools A,
                // B, C are tried in the order C, B, A.
                if(checkOldest)
                {
                    List<FlexAPI.IFNPConfig> newestFirstPools = new List<FlexAPI.IFNPConfig>();

                    foreach(var pool in FNP.GetConfigs(tempHandle, featureName))
                    {
                        int count = pool.AvailableCount;
                        var date = pool.ExpirationDate;

                        newestFirstPools.Add(pool);
                    }

                    newestFirstPools.Reverse();
                    pools = newestFirstPools;
                }

                foreach (FlexAPI.IFNPConfig pool in pools)
                {
                    // process one entry of license for one feature
                    //
                    if (pool == null)
                        continue;

                    // A culture-sensitive string comparison against the requested version. For
                    // example, with a request for "2.0", a pool at "1.5" is skipped.
                    if (checkNewest && string.Compare(pool.Version, version) < 0)
                        continue;

                    // A node-locked request only accepts node-locked pools whose HostID exactly
                    // matches request.NodeId; any other pool is passed over.
                    if (request.NodeLocked)
                    {
                        if (!pool.IsNodeLocked)
                            continue;

                        if (pool.HostID != request.NodeId)
                            continue;
                    }

                    int count = pool.AvailableCount;
                    if (count == 0)
                        continue;

                    // Pools with negative days left are skipped. This check runs only when
                    // checkNewest is set, and it queries through LicHandle rather than tempHandle.
                    if (checkNewest && FNP.GetExpireDays(LicHandle, pool) < 0)
                        continue;

                    // Takes no more than the pool has free. For example, with 5 still wanted and a
                    // pool offering 3, it checks out 3 and leaves 2 for the next pool.
                    int checkouts = currentCount;
                    if (checkouts > count)
                        checkouts = count;

                    // Tags the checkout with the pool version; ReleaseFeature sets the same value
                    // again from CheckoutInfo.Tag before checking in.
                    FNP.SetCheckoutData(LicHandle, pool.Version);

                    FlexAPI.eResult fnpResult = FNP.Checkout(LicHandle, featureName, pool.Version, checkouts);
                    // A failed checkout leaves currentCount unchanged, and the loop moves on to
                    // the next pool.
                    if(fnpResult == FlexAPI.eResult.Success)
                    {
                        currentCount -= checkouts;
                        checkedOutPools.Add(new CheckoutInfo
                        {
                            Version = pool.Version,
                            FeatureName = featureName,
                            Count = checkouts,
                            Tag = pool.Version
                        });
                    }

                    // Stops once the full count has been granted, so later pools are not touched.
                    if (currentCount <= 0)
                    {
                        break;
                    }
                }

                // Only the pool enumeration used tempHandle; the granted licenses are held on
                // LicHandle.
                FNP.ReleaseHandle(tempHandle);

                // True only when nothing was granted. A partial grant, for example 3 of 5, takes
                // the else branch and is reported as a success with GrantedCount 3.
                if (currentCount == reqCount)
                {
                    // retrieve single error message for this feature.
                    // The checkout result is passed on as an LM error code.
                    //
                    FlexAPI.eResult errorResult = FNP.Checkout(LicHandle, featureName, version, reqCount);
                    string errorMessage = FNP.GetLastErrMsg(LicHandle);
                    result.Add(this.BuildErrorLMFeatureResponse((IxLicenseSessionSkeleton.eLMError)errorResult, errorMessage, featureName));
                }
                else
                {
                    result.Add(this.BuildLMFeatureResponse(featureName, checkedOutPools));
                }
            }

         
            return result;
        }

        /// <summary>
        /// Calls FNP.SetAttribute()
        /// </summary>
        /// <param name="host">Override the hostname of the client</param>
        /// <param name="user">Override the username of the client</param>
        public void SetUserInfo(string host, string user)
        {
            // Empty strings leave that attribute unchanged; a null host or user throws on .Length.
            if (host.Length > 0)
            {
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.HostOverride, host);
            }
            if (user.Length > 0)
            {
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.UserOverride, user);
            }
        }

        /// <summary>
        /// Releases all the licenses
        /// </summary>
        public void ReleaseAll()
        {
            // Checks in everything on LicHandle but leaves m_checkedPools as it is, so a later
            // request for the same feature still runs ReleaseFeature over those entries.
            FNP.Checkin(LicHandle);

        }

        /// <summary>
        /// Retrieves the list of node locked licenses that are available on the server
        /// </summary>
        /// <returns></returns>
        public List<IFeatureInfo> GetNodeLockedFeatures()
        {
            // Stays empty when the server cannot be reached.
            List<IFeatureInfo> n_lockedLicenses = new List<IFeatureInfo>();

            if (!FNP.CheckLMGRDConnection())
            {
                return n_lockedLicenses;
            }
            // A separate handle for enumeration, released after the loops; it is not checked for
            // zero.
            int handle = FNP.CreateHandle();
            HashSet<string> allFeatureNames = FNP.FullFeatureList(handle);
            foreach (var featureName in allFeatureNames)
            {
                foreach (var pool in FNP.GetConfigs(handle, featureName))
                {
                    // Adds one FeatureInfo per matching pool, so a feature with two unexpired
                    // node-locked pools appears twice in the list.
                    if ((pool != null) && (FNP.GetExpireDays(handle, pool) >= 0) && (pool.IsNodeLocked))
                    {
                        n_lockedLicenses.Add(new FeatureInfo(pool));
                    }
                }
            }
            FNP.ReleaseHandle(handle);

            return n_lockedLicenses;
        }

        /// <summary>
        /// Retrieves the list of counted licenses that are not expired
        /// </summary>
        /// <returns></returns>
        public List<IFeatureInfo> GetFloatingLicenseStats()
        {
            if (!FNP.CheckLMGRDConnection())
            {
                return new List<IFeatureInfo>();
            }

            // Keyed by feature name, so every counted pool of one feature folds into a single
            // FeatureInfo.
            Dictionary<string, FeatureInfo> featureUsage = new Dictionary<string, FeatureInfo>();

            int handle = FNP.CreateHandle();
            HashSet<string> allFeatureNames = FNP.FullFeatureList(handle);
            foreach (var featureName in allFeatureNames)
            {
                // After the pool loop, this holds the aggregate for this feature, or null if none
                // of its pools qualified.
                FeatureInfo singleFeature = null;

                foreach (var pool in FNP.GetConfigs(handle, featureName))
                {
                    // Skips uncounted and expired pools. The first qualifying pool creates the
                    // FeatureInfo, and each later one is merged with AddPool.
                    if ((pool != null) && (!pool.IsUncounted) && (FNP.GetExpireDays(handle, pool) >= 0))
                    {
                        if (!featureUsage.TryGetValue(featureName, out singleFeature))
                        {
                            singleFeature = new FeatureInfo(pool);
                            featureUsage[featureName] = singleFeature;
                        }
                        else
                        {
                            singleFeature.AddPool(new FeaturePoolInfo(pool));
                        }


                    }
                }

                // User details are fetched only when some seats are in use. For example, with 10
                // installed and 7 available, 3 are in use, so users are queried.
                if ((singleFeature != null) && (singleFeature.AvailableCount < singleFeature.InstalledCount))
                {
                    var tempHandle = FNP.CreateHandle();
                    singleFeature.AddUserInfo(FNP.GetUserInfos(tempHandle, featureName));
                    FNP.ReleaseHandle(tempHandle);
                }
            }
            FNP.ReleaseHandle(handle);

            // The list follows the dictionary's enumeration order, not server order.
            List<IFeatureInfo> result = new List<IFeatureInfo>(featureUsage.Values);
            return result;
        }

        /// <summary>
        /// Used on class construction.  Creates a license handle and sets up the default values for license
        /// lookup and processing.
        /// </summary>
        /// <param name="clientid">the Id of the client using this driver instance</param>
        internal FNPDriver(Guid clientid, bool istest)
        {
            Id = clientid;
            // In test mode, no handle is created and no attributes are set, so LicHandle stays
            // zero.
            if (!istest)
            {
                LicHandle = FNP.CreateHandle();
                // The vendor ID is set right after the handle is created and before the other
                // attributes.
                FNP.SetVendorID(LicHandle);
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.HostId, NodeId.Id);
                // Points license lookup at the local server for every checkout made on this
                // handle.
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.LicenseLocation, "@localhost");
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.CheckoutInstallLic, 0);
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.CheckBadDate, 1);
                FNP.SetAttribute(LicHandle, FlexAPI.eAttribute.TcpTimeout, 10000);
            }


        }


        /// <summary>
        /// The non-test constructor, which is the one LMAPIFactory uses by default.
        /// </summary>
        internal FNPDriver(Guid clientid)
            : this(clientid, false)
        {

        }

        /// <summary>
        /// Does nothing without a handle or without an earlier grant for this name. The entry is
        /// removed before the check-ins, so a repeated call finds nothing to release.
        /// </summary>
        private void ReleaseFeature(string feature)
        {
            if (LicHandle == 0)
                return;

            List<CheckoutInfo> handles;
            if (!m_checkedPools.TryGetValue(feature, out handles))
                return;

            m_checkedPools.Remove(feature);

            foreach (var info in handles)
            {
                // Checks in once per recorded checkout, re-applying that checkout's tag first.
                FNP.SetCheckoutData(LicHandle, info.Tag);
                FNP.Checkin(LicHandle, info.FeatureName);
            }
        }

        /// <summary>
        /// A snapshot of one user's usage, copied from FlexAPI.FNPUserInfo at construction.
        /// </summary>
        private class FeatureUserInfo : IFeatureUserInfo
        {
            public string User { get; set; }
            public string Host { get; set; }
            public int Count { get; set; }

            public FeatureUserInfo(FlexAPI.FNPUserInfo user)
            {
                User = user.Name;
                Host = user.Node;
                Count = user.Count;
            }

            public override string ToString()
            {
                return string.Format("User: {0}, Count {1}", User, Count);
            }
        }

        /// <summary>
        /// A snapshot of one pool's settings and counts, copied from the config at construction,
        /// with no later refresh.
        /// </summary>
        private class FeaturePoolInfo : IFeaturePoolInfo
        {
            public bool IsNodeLocked { get; private set; }
            public bool IsUncounted { get; private set; }
            public bool IsPermanent { get; private set; }
            public string FeatureName { get; private set; }
            public string Version { get; private set; }
            public string HostID { get; private set; }
            public string ExpirationDate { get; private set; }
            public int InstalledCount { get; private set; }
            public int AvailableCount { get; private set; }

            internal FeaturePoolInfo(FlexAPI.IFNPConfig cfg)
            {
                IsNodeLocked = cfg.IsNodeLocked;
                IsUncounted = cfg.IsUncounted;
                IsPermanent = cfg.IsPermanent;
                FeatureName = cfg.FeatureName;
                Version = cfg.Version;
                HostID = cfg.HostID;
                ExpirationDate = cfg.ExpirationDate;
                InstalledCount = cfg.InstalledCount;
                AvailableCount = cfg.AvailableCount;
            }

            /// <summary>
            /// Node-locked pools show their name, expiry or permanence, and whether they are
            /// uncounted. Other pools show installed and in-use counts, for example Installed = 10,
            /// InUse = 6 when 4 are available.
            /// </summary>
            public override string ToString()
            {
                StringBuilder temp = new StringBuilder();
                if (IsNodeLocked)
                {
                    temp.AppendFormat("{0}, ", FeatureName);
                    if (IsPermanent)
                    {
                        temp.Append("Permanant, ");
                    }
                    else
                    {
                        temp.AppendFormat("Expiration {0}, ", ExpirationDate);
                    }
                    if (IsUncounted)
                    {
                        temp.Append("Uncounted");
                    }
                }
                else
                {
                    return string.Format("{0}(Installed = {1}, InUse = {2}", FeatureName, InstalledCount, (InstalledCount - AvailableCount));
                }
                return temp.ToString();
            }

        }

        /// <summary>
        /// Merges one feature's pools. The counts are totals across pools, while the descriptive
        /// properties come from Last, the most recently added pool.
        /// </summary>
        private class FeatureInfo : IFeatureInfo
        {
            /// <summary>
            /// Last never fails here, because the constructor always adds the first pool.
            /// </summary>
            public bool IsNodeLocked { get { return Last.IsNodeLocked; } }
            public bool IsUncounted { get { return Last.IsUncounted; } }
            public bool IsPermanent { get { return Last.IsPermanent; } }
            public string FeatureName { get; private set; }
            public string Version { get { return Last.Version; } }
            public string HostID { get { return Last.HostID; } }
            public string ExpirationDate { get { return Last.ExpirationDate; } }
            public int InstalledCount { get; private set; }
            public int AvailableCount { get; private set; }

            public IFeatureUserInfo[] Users { get; private set; }

            /// <summary>
            /// Returns a new array on each access.
            /// </summary>
            public IFeaturePoolInfo[] Pools { get { return m_pools.ToArray(); } }

            List<FeaturePoolInfo> m_pools = new List<FeaturePoolInfo>();

            public FeatureInfo(FlexAPI.IFNPConfig cfg)
            {
                FeatureName = cfg.FeatureName;
                Users = new IFeatureUserInfo[] { };
                AddPool(new FeaturePoolInfo(cfg));
            }

            public void AddPool(FeaturePoolInfo pool)
            {
                m_pools.Add(pool);
                // IsNodeLocked reads Last, which is the pool just added. A non-node-locked pool
                // whose InstalledCount equals int.MaxValue - 1 replaces the totals instead of
                // adding to them. Otherwise the counts add up, for example 3 + 5 installed gives
                // 8.
                if ((!IsNodeLocked) && 
                    (pool.InstalledCount == int.MaxValue - 1))
                {
                    InstalledCount = pool.InstalledCount;
                    AvailableCount = pool.AvailableCount;
                    return;
                }
                InstalledCount += pool.InstalledCount;
                AvailableCount += pool.AvailableCount;
            }

            /// <summary>
            /// Replaces any earlier user list and drops entries with an empty name; a null name
            /// throws on .Length.
            /// </summary>
            public void AddUserInfo(List<FlexAPI.FNPUserInfo> users)
            {
                List<IFeatureUserInfo> temp = new List<IFeatureUserInfo>();
                foreach (var user in users)
                {
                    if (user.Name.Length > 0)
                    {
                        temp.Add(new FeatureUserInfo(user));
                    }
                }
                Users = temp.ToArray();
            }

            FeaturePoolInfo Last { get { return m_pools[m_pools.Count - 1]; } }
        }


        /// <summary>
        /// One successful checkout: the granted count, plus the tag needed to check it in again.
        /// </summary>
        private class CheckoutInfo
        {
            public string FeatureName, Version, Tag;
            public int Count;
        }

        /// <summary>
        /// Per-instance record of grants per feature name. RequestLicenses writes to it and
        /// ReleaseFeature reads and removes from it.
        /// </summary>
        private Dictionary<string, List<CheckoutInfo>> m_checkedPools = new Dictionary<string, List<CheckoutInfo>>();

        /// <summary>
        /// With null pools, it reports success with zero granted. Otherwise it adds up the counts
        /// and sets Version to the last entry's version.
        /// </summary>
        private LMFeatureResponse BuildLMFeatureResponse(string feature, List<CheckoutInfo> pools)
        {
            LMFeatureResponse result = new LMFeatureResponse();

            result.FeatureName = feature;
            result.GrantedCount = 0;
            result.ErrCode = IxLicenseSessionSkeleton.eLMError.kLMSuccess;
            result.ErrMsg = "No error";

            if (pools != null)
            {
                foreach(var p in pools)
                { 
                    result.GrantedCount += p.Count;
                    result.Version = p.Version;

                    // Newest and Oldest come from string comparison. For example, entries "1.0"
                    // then "2.0" give Newest "2.0" and Oldest "1.0".
                    if (string.IsNullOrEmpty(result.NewestVersion) || string.Compare(p.Version, result.NewestVersion) > 0)
                        result.NewestVersion = p.Version;

                    if (string.IsNullOrEmpty(result.OldestVersion) || string.Compare(p.Version, result.OldestVersion) < 0)
                        result.OldestVersion = p.Version;
                }
            }

            return result;
        }

        /// <summary>
        /// Version, NewestVersion and OldestVersion stay null in error responses.
        /// </summary>
        private LMFeatureResponse BuildErrorLMFeatureResponse(IxLicenseSessionSkeleton.eLMError errCode, string errorMessage, string feature)
        {
            LMFeatureResponse result = new LMFeatureResponse();
            result.FeatureName = feature;
            result.GrantedCount = 0;
            result.ErrCode = errCode;
            result.ErrMsg = errorMessage;
            return result;
        }

        private LMRequestResponse BuildErrorLMRequestResponse(IxLicenseSessionSkeleton.eLMError errCode, string errorMessage, LMRequestInfo request)
        {
            // simply create a set of error responses for all features
            //
            LMRequestResponse result = new LMRequestResponse();
            // Unlike the per-feature builders, this also sets the request-level error, which the
            // success path of RequestLicenses never assigns.
            result.ErrCode = errCode;
            result.ErrMsg = errorMessage;
            foreach (var feature in request.Features)
            {
                LMFeatureResponse response = new LMFeatureResponse();

                response.FeatureName = feature.Name;
                response.GrantedCount = 0;
                response.ErrCode = errCode;
                response.ErrMsg = errorMessage;

                result.Add(response);
            }


            return result;
        }
    }
}
