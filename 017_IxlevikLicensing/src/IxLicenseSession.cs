/*
 * Runs one license-server session per connected client, turning remote calls into license requests
 * to a per-session driver and to a shared slot-license pool. IxLicenseSession.Create reuses or
 * builds the session for a client id and registers it in the SessionsCollection singleton, which
 * also notifies an AWS license manager. When the channel is disposed, the session is disposed,
 * which releases its driver, its collection entry and any slot licenses held under its id. Counted
 * checkouts and checkins keep a per-feature record of what the client was given and what the
 * driver granted. Each driver request sends an absolute total per feature, not a change. NodeId
 * lazily fetches and caches the host id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixlevik.LMShared;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Server.Core;
using Ixlevik.Licensing.AWS;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace Ixlevik.Licensing
{
    using Log = Ixlevik.RpFramework.Logging.Log;
    using HostInfo = IxLicenseSessionSkeleton.RpfHostInfo;
    using SubscriptionRequestInfo = IxLicenseSessionSkeleton.RpfSubscriptionRequestInfo;
    using SubscriptionRequestInfoList = IxLicenseSessionSkeleton.RpfSubscriptionRequestInfoList;
    using SubscriptionResponseInfo = IxLicenseSessionSkeleton.RpfSubscriptionResponseInfo;
    using SubscriptionResponseInfoList = IxLicenseSessionSkeleton.RpfSubscriptionResponseInfoList;
    using SubscriptionResponse = IxLicenseSessionSkeleton.RpfSubscriptionResponse;
    using FloatingFeatureInfo = IxLicenseSessionSkeleton.RpfFloatingFeatureInfo;
    using FloatingFeatureInfoList = IxLicenseSessionSkeleton.RpfFloatingFeatureInfoList;
    using FloatingFeatureUserInfo = IxLicenseSessionSkeleton.RpfFloatingFeatureUserInfo;

    /// <summary>
    /// Each instance serves a single client id; only Create builds one. Per-feature counts in
    /// m_features are guarded by Sync, while driver calls run outside that lock.
    /// </summary>
    public class IxLicenseSession : IxLicenseSessionSkeleton
    {
        public Guid Id { get; private set; }
        public static ILogger Logger { get; set; }
        /// <summary>
        /// Used as the prefix of every session log line, e.g. host "pc1" with user "ann" gives
        /// "&lt;pc1:ann&gt;".
        /// </summary>
        public string DisplayId { get { return "<" + HostDns + ":" + HostUsername + ">"; } }
        public string HostUsername { get; private set; }
        public string HostDns { get; private set; }
        public string HostVersion { get; private set; }
        public string UserName { get; private set; }

        /// <summary>
        /// Falls back to the host login when no separate user name was supplied; Create passes this
        /// value to the driver, and the failure event reports it.
        /// </summary>
        public string GetSessionUser()
        {
            if (string.IsNullOrEmpty(this.UserName))
                return this.HostUsername;

            return this.UserName;
        }

        /// <summary>
        /// This event is fired when this Node agent has checked the floating license
        /// </summary>
        internal event Action FloatingLicenseChecked;

        /// <summary>
        /// Raised only by the least-common checkout when fewer licenses were granted than
        /// requested, carrying the shortfall and the features involved.
        /// </summary>
        internal event Action<FailedLicenseData> FloatingLicenseCheckedFailed;

        /// <summary>
        /// Every IxLicenseSession is tied to a channel via it ClientId. If the client tries to instantiate a new IxLicenseSession, but this clientId already has
        /// an existing session, this existing session is returend.
        /// </summary>
        public static void Create(Guid i_clientId, string targetDns, HostInfo hostInfo, out IxLicenseSession o_session)
        {
            // A known client id gets its existing session back, with its counts intact, and is
            // registered on the new channel instead of getting a second session.
            IxLicenseSession session = SessionsCollection.Instance.GetSession(i_clientId);
            if (session != null)
            {
                o_session = session;
                // Every time a client connects to the service ope the driver 
                // registers the RpHandler engines.
                // Hence every time me must hook the onChannelClosedEventHandler to them.
                ExecContext.CurrentContext.Channel.RegisterObject(session);
                Logger.WriteLine("Reconnect from Session {0}, User = {1}, Dns = {2}", session.Id.ToString(), session.HostUsername, session.HostDns);
                return;
            }

            // The private constructor throws unless DisableEvents is set, so this flag is what
            // lets Create, and nothing else, build a session; it is cleared again once the driver
            // has the user info.
            ExecContext.CurrentContext.DisableEvents = true;

            session = new IxLicenseSession(i_clientId);
            session.HostDns = hostInfo.hostDns;
            session.HostUsername = hostInfo.hostUsername;
            session.HostVersion = hostInfo.hostVersion;
            session.UserName = hostInfo.userName;

            // Gives the driver the host and the effective user, which is the UserName or else the
            // host login, before the session is published to the collection.
            session.m_driver.SetUserInfo(session.HostDns, session.GetSessionUser());
            ExecContext.CurrentContext.DisableEvents = false;

            o_session = session;

            // Add overwrites any entry with the same id and notifies the AWS manager. The
            // OnDisposed hook ties the session's lifetime to this channel, and it is skipped when
            // there is no channel.
            SessionsCollection.Instance.Add(session);
            if (ExecContext.CurrentContext.Channel != null)
                ExecContext.CurrentContext.Channel.OnDisposed += session.OnChannelClosedEventHandler;

            Logger.WriteLine("Session Created ClientId({0}), Host = {1}, Dns = {2}", session.Id.ToString(), session.HostUsername, session.HostDns);
            Logger.WriteLine("Session {0} created", session.objectId);
        }

        /// <summary>
        /// Undoes Create in reverse order: driver first, then the collection entry (which notifies
        /// the AWS manager), then all slot licenses held under this client id.
        /// </summary>
        public override void Dispose()
        {
            this.m_driver.Dispose();
            SessionsCollection.Instance.Remove(this);
            SlotBasedLicenses.Instance.ReleaseUser(this.Id);
            Logger.WriteLine("Session Closed ClientId({0}), {1} ", this.Id.ToString(), this.DisplayId);
            Logger.WriteLine("Session {0} disposed", this.objectId);
            base.Dispose();
        }

        /// <summary>
        /// Runs when the channel that created the session is disposed, so a dropped connection
        /// frees the session's licenses.
        /// </summary>
        private void OnChannelClosedEventHandler(object sender, EventArgs e)
        {
            ((IxLicenseSessionSkeleton)this).Dispose();
        }

        public static void GetVersion(out string o_version)
        {
            // Default returned when the executing assembly has no AssemblyFileVersionAttribute;
            // otherwise the first such attribute's Version replaces it.
            o_version = "1.0.0.0";
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

            if (attributes.Length > 0)
            {
                AssemblyFileVersionAttribute fileVersionInfo = (AssemblyFileVersionAttribute)attributes[0];
                o_version = fileVersionInfo.Version;
            }
        }

        /// <summary>
        /// Delegates to the lazily cached host id in NodeId, so only the first successful call
        /// reaches FlexAPI.
        /// </summary>
        public static void GetNodeId(out string o_id)
        {
            o_id = NodeId.Id;
        }

        /// <summary>
        /// Created per client id in the constructor and disposed in Dispose; every counted request
        /// and the floating statistics go through it.
        /// </summary>
        private ILMApi m_driver;
        /// <summary>
        /// Guards m_features and the FeatureCountTracking objects in it; driver calls are made
        /// after releasing it.
        /// </summary>
        private object Sync = new object();
        /// <summary>
        /// Feature name to counts for this session; entries are created on first use by GetFeature
        /// and are never removed.
        /// </summary>
        private Dictionary<string, FeatureCountTracking> m_features = new Dictionary<string, FeatureCountTracking>();

        /// <summary>
        /// Constructor
        /// </summary>
        private IxLicenseSession(Guid clientId)
        {
            // DisableEvents is only true while Create runs, so a client-side attempt to construct
            // a session fails here.
            if (!ExecContext.CurrentContext.DisableEvents)
                throw new Exception("cannot be instantiated from the client. Use IxLicenseSession.Create instead");

            this.Id = clientId;
            this.HostVersion = "0";
            // HostVersion starts as "0" until Create copies the host's version; it is sent as the
            // version of every feature request.
            this.m_driver = LMAPIFactory.Create(clientId);
        }

        /// <summary>
        /// Only calls string.Format when arguments are given, so a bare text containing braces is
        /// logged as it is.
        /// </summary>
        private void WriteLine(string text, params object[] args)
        {
            if (args.Length > 0)
            {
                Logger.WriteLine(this.DisplayId + ": " + string.Format(text, args));
                return;
            }
            Logger.WriteLine(this.DisplayId + ": " + text);
        }
        public override void Ping()
        {
            WriteLine("{0}.Ping()", this.objectId);
        }

        /// <summary>
        /// Lists the uncounted features for the given node that suit this host's version. On an
        /// exception the error is logged and the features collected so far are still returned.
        /// </summary>
        public override void GetPerpetualLicenses(string i_nodeId, out RpfPerpetualLicenses o_result)
        {
            WriteLine(">>GetPerpetualLicenses({0})", i_nodeId);
            PerpetualLicenses info = new PerpetualLicenses();

            o_result = new RpfPerpetualLicenses();
            try
            {
                foreach (IFeatureInfo fi in info.UncountedFeatures(i_nodeId))
                {
                    RpfPerpetualFeatureInfo perpetualFeatureInfo = new RpfPerpetualFeatureInfo();
                    perpetualFeatureInfo.featureName = fi.FeatureName;
                    perpetualFeatureInfo.expirationDate = fi.ExpirationDate;
                                                                
                    // Culture-sensitive string comparison: a feature is kept when its version
                    // sorts at or after HostVersion, e.g. host "2019" with feature "2020" is
                    // included.
                    if (string.Compare(this.HostVersion, fi.Version) <= 0)
                        o_result.availableFeatures.Add(perpetualFeatureInfo);
                }
            }
            catch (Exception ex)
            { 
                WriteLine("Error: {0}", ex.Message);
                Log.Error(ex);
            }
            WriteLine("<<GetPerpetualLicenses({0}), Count = {1}", i_nodeId, o_result.availableFeatures.Count);
        }

        /// <summary>
        /// Restores counts for a client that already holds licenses, e.g. after reconnecting. It is
        /// allowed only while m_features is empty, and it reports back exactly the counts the
        /// client claimed, whatever the driver grants.
        /// </summary>
        public override void SyncLicenses(SubscriptionRequestInfoList i_inUseByClient, out SubscriptionResponseInfoList o_result)
        {
            WriteLine(">>SyncLicenses()");
            LMRequestInfo requestInfo = new LMRequestInfo();
            requestInfo.RequestType = eRequestType.kAnyAvailable;
            lock (this.Sync)
            {
                // Any earlier call that touched GetFeature makes this throw, so the call must come
                // before any checkout or checkin on the session.
                if (this.m_features.Count > 0)
                    throw new Exception("SyncLicenses can only be called on an empty (newly created) session");

                foreach (SubscriptionRequestInfo inUse in i_inUseByClient)
                {
                    LMFeatureRequest featureRequest = new LMFeatureRequest();
                    featureRequest.Name = inUse.featureName;
                    featureRequest.Version = this.HostVersion;
                    featureRequest.Count = inUse.count;
                    // Entries with a zero or negative count are not sent to the driver but still
                    // appear in the result list below.
                    if (featureRequest.Count > 0)
                    {
                        requestInfo.Add(featureRequest);
                        WriteLine("\tSyncRequest '{0}' = {1}", featureRequest.Name, featureRequest.Count);
                    }
                }
            }

            // The driver is called outside the lock; its error code is not checked here.
            LMRequestResponse requestResponse = this.m_driver.RequestLicenses(requestInfo);
            lock (this.Sync)
            {
                // If a feature name appears twice in the input, both entries go to o_result, but
                // the later one decides the expected count.
                Dictionary<string, SubscriptionResponseInfo> allocations = new Dictionary<string, SubscriptionResponseInfo>();
                o_result = new SubscriptionResponseInfoList();

                foreach (SubscriptionRequestInfo inUse in i_inUseByClient)
                {
                    SubscriptionResponseInfo responseInfo = new SubscriptionResponseInfo();
                    responseInfo.featureName = inUse.featureName;
                    responseInfo.request = inUse;
                    responseInfo.count = inUse.count;
                    o_result.Add(responseInfo);
                    allocations[inUse.featureName] = responseInfo;
                }

                // Expected keeps what the client says it holds and Actual what the driver granted,
                // e.g. the client reports 3, the driver grants 2, giving Expected 3 and Actual 2.
                foreach (LMFeatureResponse featureResponse in requestResponse.Features)
                {
                    string featureName = featureResponse.FeatureName;
                    WriteLine("\tGranted '{0}' = {1}, Expected = {2}", featureName, featureResponse.GrantedCount, allocations[featureName].count);
                    FeatureCountTracking feature = this.GetFeature(featureName);
                    feature.ActualCount = featureResponse.GrantedCount;
                    feature.ExpectedCount = allocations[featureName].count;
                }

            }

            if (this.FloatingLicenseChecked != null)
                this.FloatingLicenseChecked();

            WriteLine("<<SyncLicenses()");
        }

        /// <summary>
        /// Each feature's driver request asks for the client's new total, which is its current
        /// ExpectedCount plus the new count. The response count is then only the newly granted
        /// part, decided per feature (kAnyAvailable) or as one common count for all features
        /// (kLeastCommonAvailable).
        /// </summary>
        public override void CheckoutCountedLicenses(eRequestType i_requestType, SubscriptionRequestInfoList i_request, out SubscriptionResponse o_result)
        {
            WriteLine(">>CheckoutCountedLicenses()");

            // holds the final requested featurename -> count
            Dictionary<string, SubscriptionResponseInfo> allocations = new Dictionary<string, SubscriptionResponseInfo>();
            o_result = new SubscriptionResponse();
            o_result.error = eLMError.kLMSuccess;

            #region no features requested
            // An empty request succeeds at once with no responses and never reaches the driver.
            if (i_request.Count == 0)
            {
                WriteLine("<<CheckoutSubscriptionLicenses(), count = 0", this.DisplayId);
                return;
            }
            #endregion

            #region Form the request
            // the request to the driver
            LMRequestInfo requestInfo = new LMRequestInfo();
            requestInfo.RequestType = eRequestType.kAnyAvailable;

            lock (this.Sync)
            {
                foreach (SubscriptionRequestInfo inRequest in i_request)
                {
                    WriteLine("\tRequest '{0}' = {1}", inRequest.featureName, inRequest.count);
                    LMFeatureRequest featureRequest = new LMFeatureRequest();
                    featureRequest.Name = inRequest.featureName;
                    featureRequest.Version = this.HostVersion;
                    // Absolute total, e.g. already holding 2 and asking for 3 sends 5 to the
                    // driver.
                    featureRequest.Count = inRequest.count + this.GetFeature(featureRequest.Name).ExpectedCount;
                    featureRequest.CheckoutOrder = inRequest.checkoutOrder;
                    requestInfo.Add(featureRequest);

                    SubscriptionResponseInfo responseInfo = new SubscriptionResponseInfo();
                    responseInfo.featureName = inRequest.featureName;
                    responseInfo.request = inRequest;
                    // Keyed by feature name so the driver's per-feature results below can find
                    // their response entry; a repeated name keeps only the last entry here.
                    allocations[responseInfo.featureName] = responseInfo;
                    o_result.responses.Add(responseInfo);
                }
            }
            #endregion

            #region send the request
            // On a driver error the responses are returned without granted counts and no tracking
            // is changed.
            LMRequestResponse requestResponse = this.m_driver.RequestLicenses(requestInfo);
            if (requestResponse.ErrCode != eLMError.kLMSuccess)
            {
                o_result.error = requestResponse.ErrCode;
                WriteLine("<<CheckoutCountedLicenses() error = {0}", requestResponse.ErrCode);
                return;
            }
            // Raised after every successful driver reply, before the grants are split up by
            // request type.
            if (this.FloatingLicenseChecked != null)
                this.FloatingLicenseChecked();
            #endregion

            #region request and grant all
            // Each feature is judged on its own: the new part is the grant above ExpectedCount,
            // never below 0.
            if (i_requestType == eRequestType.kAnyAvailable)
            {
                lock (this.Sync)
                {
                    foreach (LMFeatureResponse featureResponse in requestResponse.Features)
                    {
                        FeatureCountTracking feature = this.GetFeature(featureResponse.FeatureName);
                        // E.g. Expected 2, request 3 sends 5; a grant of 4 gives delta 2 and
                        // Expected 4, while a grant of 1 gives delta 0 and leaves Expected at 2
                        // with Actual 1.
                        int delta = featureResponse.GrantedCount - feature.ExpectedCount;
                        if (delta < 0)
                            delta = 0;
                        feature.ActualCount = featureResponse.GrantedCount;
                        if (delta > 0)
                            feature.ExpectedCount = feature.ExpectedCount + delta;

                        allocations[featureResponse.FeatureName].count = delta;
                        FillVersion(allocations[featureResponse.FeatureName], featureResponse);

                        WriteLine("\tGranted '{0}' = {1}", featureResponse.FeatureName, delta);
                    }

                    WriteLine("<<CheckoutCountedLicenses()");
                }
                return;
            }
            #endregion

            #region request and grant least common count
            // All features must be granted the same new count. The lowest surplus across features
            // wins, and any extra licenses the driver handed out are given back with a second
            // request.
            if (i_requestType == eRequestType.kLeastCommonAvailable)
            {
                // The count of the first entry stands for the whole request; this branch compares
                // every feature's grant against it.
                int requestedCount = i_request[0].count;
                int grantedCount = Int32.MaxValue;

                LMRequestInfo retryAllocateLicensesRequest = new LMRequestInfo();
                retryAllocateLicensesRequest.RequestType = eRequestType.kAnyAvailable;
                
                List<string> deniedFeaturesList = null;

                lock (this.Sync)
                {
                    // grantedCount ends as the smallest of (granted − Expected) over all features,
                    // floored at 0, e.g. surpluses 2 and 1 give 1, and surpluses 2 and −1 give 0.
                    foreach (LMFeatureResponse featureResponse in requestResponse.Features)
                    {
                        FeatureCountTracking feature = this.GetFeature(featureResponse.FeatureName);
                        int delta = featureResponse.GrantedCount - feature.ExpectedCount;
                        if (delta < grantedCount)
                            grantedCount = delta;
                        if (grantedCount < 0)
                            grantedCount = 0;
                    }
                    
                    #region fast path no re-allocation
                    // the request succeeded
                    if (grantedCount == requestedCount)
                    {
                        // Every feature got the full amount, so both counts take the driver's
                        // grant and each response reports the requested count.
                        foreach (LMFeatureResponse featureResponse in requestResponse.Features)
                        {
                            FeatureCountTracking feature = this.GetFeature(featureResponse.FeatureName);
                            feature.ActualCount = featureResponse.GrantedCount;
                            feature.ExpectedCount = featureResponse.GrantedCount;

                            allocations[featureResponse.FeatureName].count = grantedCount;
                            FillVersion(allocations[featureResponse.FeatureName], featureResponse);

                            WriteLine("\tGranted '{0}' = {1}, FeatureVersion = {2}", featureResponse.FeatureName, grantedCount, featureResponse.Version);
                        }

                        WriteLine("<<CheckoutCountedLicenses()");
                        return;
                    }
                    #endregion

                    // Every feature in the reply is listed as denied, not only the ones that fell
                    // short, and each is credited with the common grantedCount.
                    deniedFeaturesList = new List<string>();
                    foreach (LMFeatureResponse featureResponse in requestResponse.Features)
                    {
                        deniedFeaturesList.Add(featureResponse.FeatureName);

                        allocations[featureResponse.FeatureName].count = grantedCount;
                        FeatureCountTracking feature = this.GetFeature(featureResponse.FeatureName);
                        // E.g. request 2 with Expected 1 for A and B; grants A 3 and B 2 give
                        // grantedCount 1, so both Expected values become 2.
                        feature.ExpectedCount = feature.ExpectedCount + grantedCount;
                        int delta = featureResponse.GrantedCount - feature.ExpectedCount;
                        // A surplus means the driver holds more than the client will use, like A
                        // above (3 granted, 2 kept), so A is asked again with its new total of 2;
                        // B, with no surplus, just records Actual 2.
                        if (delta > 0)
                        {
                            LMFeatureRequest freq = new LMFeatureRequest();
                            freq.Name = featureResponse.FeatureName;
                            freq.Count = feature.ExpectedCount;
                            freq.Version = this.HostVersion;
                            retryAllocateLicensesRequest.Add(freq);
                        }
                        else 
                        {
                            feature.ActualCount = featureResponse.GrantedCount;
                        }
                        WriteLine("\tGranted '{0}' = {1}", featureResponse.FeatureName, grantedCount);
                    }
                   
                    // Handlers run while Sync is held; DeniedCount is the shortfall per feature,
                    // e.g. requested 2, granted 1 gives 1.
                    if (this.FloatingLicenseCheckedFailed != null)
                        this.FloatingLicenseCheckedFailed(new FailedLicenseData()
                        {
                            FullHostName = this.HostDns + "//" + this.GetSessionUser(),
                            User = this.GetSessionUser(),
                            Host = this.HostDns,
                            Features = deniedFeaturesList,
                            DeniedCount = requestedCount - grantedCount,
                        });

                }

                // The second driver call is made only when some feature had a surplus. Only
                // ActualCount is updated from its reply, since ExpectedCount was already set
                // above.
                if (retryAllocateLicensesRequest.Features.Count > 0)
                {
                    requestResponse = this.m_driver.RequestLicenses(retryAllocateLicensesRequest);
                    lock (this.Sync)
                    {
                        foreach (LMFeatureResponse featureResponse in requestResponse.Features)
                        {
                            FeatureCountTracking feature = this.GetFeature(featureResponse.FeatureName);
                            feature.ActualCount = featureResponse.GrantedCount;
                        }
                    }
                }

                WriteLine("<<CheckoutCountedLicenses()");
            }

            #endregion

        }
        /// <summary>
        /// Copies only version fields the driver filled in, so a null leaves the response's
        /// existing value.
        /// </summary>
        private void FillVersion(SubscriptionResponseInfo dst, LMFeatureResponse featureresponse)
        {
            if (featureresponse.Version != null)
                dst.featureVersion = featureresponse.Version;

            if (featureresponse.OldestVersion != null)
                dst.oldestVersion = featureresponse.OldestVersion;

            if (featureresponse.NewestVersion != null)
                dst.newestVersion = featureresponse.NewestVersion;
        }

        /// <summary>
        /// Reduces each feature's total by the returned count, floored at 0, and reports how many
        /// were actually released. An empty request returns success without logging or calling the
        /// driver.
        /// </summary>
        public override void CheckinCountedLicenses(SubscriptionRequestInfoList i_request, out SubscriptionResponse o_result)
        {
            o_result = new SubscriptionResponse();
            o_result.error = eLMError.kLMSuccess;    
            if (i_request.Count == 0)
                return;

            WriteLine(">>CheckinCountedLicenses()");

            LMRequestInfo requestInfo = new LMRequestInfo();
            requestInfo.RequestType = eRequestType.kAnyAvailable;
            lock (this.Sync)
            {
                foreach (SubscriptionRequestInfo inUse in i_request)
                {
                    FeatureCountTracking feature = this.GetFeature(inUse.featureName);
                    LMFeatureRequest featureRequest = new LMFeatureRequest();
                    featureRequest.Name = inUse.featureName;
                    featureRequest.Version = this.HostVersion;
                    // E.g. Expected 3 and a checkin of 5 gives a new total of 0 and a released
                    // count of 3, which becomes the response count.
                    featureRequest.Count = feature.ExpectedCount - inUse.count;
                    if (featureRequest.Count < 0)
                        featureRequest.Count = 0;
                    int delta = feature.ExpectedCount - featureRequest.Count;
                    WriteLine("\tRequest '{0}' = {1}", inUse.featureName, delta);
                    // ExpectedCount is lowered before the driver answers, so it stays lowered even
                    // when the driver reports an error.
                    feature.ExpectedCount = featureRequest.Count;
                    requestInfo.Add(featureRequest);

                    SubscriptionResponseInfo responseInfo = new SubscriptionResponseInfo();
                    responseInfo.featureName = inUse.featureName;
                    responseInfo.request = inUse;
                    responseInfo.count = delta;
                    o_result.responses.Add(responseInfo);
                }
            }

            LMRequestResponse requestResponse = this.m_driver.RequestLicenses(requestInfo);

            // Unlike checkout, the event is raised whatever the driver's error code.
            if (this.FloatingLicenseChecked != null)
                this.FloatingLicenseChecked();
            
            lock (this.Sync)
            {
                // ActualCount takes whatever the driver still reports as granted, and this happens
                // before the error check.
                foreach (LMFeatureResponse featureresponse in requestResponse.Features)
                {
                    FeatureCountTracking feature = this.GetFeature(featureresponse.FeatureName);
                    feature.ActualCount = featureresponse.GrantedCount;
                }
            }
            if (requestResponse.ErrCode != eLMError.kLMSuccess)
            {
                o_result.error = requestResponse.ErrCode;
                WriteLine("<<CheckoutCountedLicenses() error = {0}", requestResponse.ErrCode);
                return;
            }

            WriteLine("<<CheckinCountedLicenses()");
        }

        /// <summary>
        /// Converts the driver's floating-license statistics into the RPC types, with pools and
        /// users per feature, and adds an IPv4 address for each user's host.
        /// </summary>
        public override void GetFloatingLicenseStats(out FloatingFeatureInfoList result)
        {
            // helper map to keep host name -> ip name
            Dictionary<string, string> machine_ips = new Dictionary<string, string>();

            WriteLine(">>GetFloatingLicenseStats()");
            result = new FloatingFeatureInfoList();
            // The driver call is made outside the lock, because this method reads no session
            // counts.
            List<IFeatureInfo> info = this.m_driver.GetFloatingLicenseStats();

            foreach(IFeatureInfo fi in info)
            {
                FloatingFeatureInfo V1FeatureInfo = new FloatingFeatureInfo();
                result.Add(V1FeatureInfo);
                V1FeatureInfo.featureName = fi.FeatureName;
                V1FeatureInfo.featureVersion = fi.Version;
                V1FeatureInfo.installedCount = fi.InstalledCount;
                V1FeatureInfo.availableCount = fi.AvailableCount;

                foreach (IFeaturePoolInfo pi in fi.Pools)
                {
                    IxLicenseSessionSkeleton.RpfFloatingFeaturePoolInfo poolInfo = new IxLicenseSessionSkeleton.RpfFloatingFeaturePoolInfo();
                    poolInfo.availableCount = pi.AvailableCount;
                    poolInfo.installedCount = pi.InstalledCount;
                    poolInfo.expirationDate = pi.ExpirationDate;
                    V1FeatureInfo.poolsInfo.Add(poolInfo);
                }

                foreach (IFeatureUserInfo user in fi.Users)
                {
                    // fill user names
                    FloatingFeatureUserInfo V1UserInfo = new FloatingFeatureUserInfo();
                    V1FeatureInfo.usersInfo.Add(V1UserInfo);

                    V1UserInfo.user = user.User;
                    V1UserInfo.host = user.Host;
                    V1UserInfo.count = user.Count;

                    //get the ip
                    string ip = string.Empty;
                    const string kTerminalServerMask = "169.254";

                    // Each host is resolved at most once per call; the cache lives only for this
                    // call.
                    if (!machine_ips.TryGetValue(user.Host, out ip))
                    {
                        // TryGetValue sets ip to null on a miss, so it is reset to avoid storing
                        // and returning null.
                        ip = string.Empty;
                        try
                        {
                            IPHostEntry machine = Dns.GetHostEntry(user.Host);
                            foreach (IPAddress addr  in machine.AddressList)
                            {
                                // Takes the first non-loopback IPv4 address that does not begin
                                // with kTerminalServerMask. If all of them begin with it, the last
                                // one is kept; a lookup failure leaves the address empty.
                                if (addr.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr))
                                {
                                    ip = addr.ToString();
                                    if(!ip.StartsWith(kTerminalServerMask))
                                        break;
                                }
                            }
                        }
                        catch
                        {}
                        machine_ips[user.Host] = ip;
                    }
                    V1UserInfo.ip = ip;
                }
            }

            WriteLine("<<GetFloatingLicenseStats()");
        }

        /// <summary>
        /// Slot licenses come from the shared SlotBasedLicenses pool, keyed by this session's id,
        /// rather than from the session driver. Every slot in the pool's answer ends up as either
        /// granted or failed.
        /// </summary>
        public override void CheckoutSlotLicense(IxLicenseSessionSkeleton.RpfSlotRequest i_request, out IxLicenseSessionSkeleton.RpfSlotResponse o_result)
        {
            o_result = new IxLicenseSessionSkeleton.RpfSlotResponse();
            o_result.request = i_request;
            SlotRequestInfo slotRequestInfo = new SlotRequestInfo();
            // Using the client id as owner is what lets Dispose free all of this session's slots
            // with a single ReleaseUser call.
            slotRequestInfo.UserId = this.Id;
            slotRequestInfo.UserVersion = this.HostVersion;
            slotRequestInfo.FeatureName = i_request.featureName;
            slotRequestInfo.CheckoutOrder = i_request.checkoutOrder;
            foreach (int slotid in i_request.slots)
                slotRequestInfo.SlotIds.Add(slotid);

            SlotRequestInfoResponse slotResponse = SlotBasedLicenses.Instance.Request(slotRequestInfo);
            o_result.featureVersion = slotResponse.FeatureVersion;
            foreach (int slot in slotResponse.Granted.Keys)
            {
                if (slotResponse.Granted[slot])
                    o_result.grantedSlots.Add(slot);
                else
                    o_result.failedSlots.Add(slot);
            }
        }

        /// <summary>
        /// Releases the listed slots for this session's id; unlike checkout it passes no checkout
        /// order and returns nothing.
        /// </summary>
        public override void CheckinSlotLicense(IxLicenseSessionSkeleton.RpfSlotRequest i_request)
        {
            SlotRequestInfo slotRequestInfo = new SlotRequestInfo();
            slotRequestInfo.UserId = this.Id;
            slotRequestInfo.UserVersion = this.HostVersion;
            slotRequestInfo.FeatureName = i_request.featureName;

            foreach (int slotid in i_request.slots)
                slotRequestInfo.SlotIds.Add(slotid);

            SlotBasedLicenses.Instance.Release(slotRequestInfo);
        }

        /// <summary>
        /// Does not depend on any session; a failed read returns an empty list rather than an
        /// error.
        /// </summary>
        public static void GetInstalledLicenses(out RpfLicenseInfoList o_licenseList)
        {
            o_licenseList = new RpfLicenseInfoList();

            InstalledLicensesReader reader = new InstalledLicensesReader();
            if (reader.ReadAllLicenses())
            {
                foreach(InstalledLicense lobj in reader.InstalledLicenses)
                {
                    o_licenseList.Add(new IxLicenseSessionSkeleton.RpfLicenseInfo() { count = lobj.Count, product = lobj.Product, description=lobj.PartDescription, version = lobj.Version, activationKey = lobj.ActivationCode, partNo = lobj.PartNumber});
                }
            }
        }

        /// <summary>
        /// Returns the live tracking object, creating it with zero counts on first use. Callers
        /// already holding Sync re-enter the lock safely because Monitor locks are reentrant.
        /// </summary>
        internal FeatureCountTracking GetFeature(string featurename)
        {
            lock (this.Sync)
            {
                FeatureCountTracking ft;
                if (!this.m_features.TryGetValue(featurename, out ft))
                {
                    ft = new FeatureCountTracking(featurename);
                    this.m_features[featurename] = ft;
                }
                return ft;
            }
        }

        /// <summary>
        /// ExpectedCount is the total this session has told the client it holds. ActualCount is the
        /// total the driver last reported as granted, and the two can differ, e.g. after a short
        /// grant.
        /// </summary>
        internal class FeatureCountTracking
        {
            public string FeatureName { get; set; }
            public int ActualCount { get; set; }
            public int ExpectedCount { get; set; }
            public FeatureCountTracking(string featureName)
            {
                this.FeatureName = featureName;
            }
    
            public override string ToString()
            {
                return string.Format("{0}, Expected = {1}, Actual = {2}", this.FeatureName, this.ExpectedCount, this.ActualCount);
            }
        }

    }

    /// <summary>
    /// Process-wide map from client id to session. Add and Remove also report the session to the
    /// AWS license manager after the lock is released.
    /// </summary>
    internal class SessionsCollection
    {
        /// <summary>
        /// Returns null for an unknown id; Create relies on that to decide between reuse and
        /// creation.
        /// </summary>
        internal IxLicenseSession GetSession(Guid sessionsId)
        {
            IxLicenseSession session = null;
            lock (this.Sync)
            {
                this.m_sessions.TryGetValue(sessionsId, out session);
            }
            return session;
        }

        /// <summary>
        /// A second session with the same id replaces the first in the map, and the AWS manager is
        /// still notified of the new one.
        /// </summary>
        internal void Add(IxLicenseSession session)
        {
            lock (this.Sync)
            {
                this.m_sessions[session.Id] = session;
            }
            AwsFloatingLicenseManager.SessionCreated(session);
        }

        /// <summary>
        /// Removing an id that is not present does nothing to the map, but the AWS manager is still
        /// told about the removal.
        /// </summary>
        internal void Remove(IxLicenseSession session)
        {
            lock (this.Sync)
            {
                this.m_sessions.Remove(session.Id);
            }
            AwsFloatingLicenseManager.SessionRemoved(session);
        }

        internal int NoOfSessions
        {
            get
            {
                lock (this.Sync)
                {
                    return this.m_sessions.Count;
                }
            }
        }

        /// <summary>
        /// This singleton should not call into other framework components.
        /// I am using a static constructur to ensure that this is initialized first (.net always calls the static initializer before anything else).
        /// </summary>
        static SessionsCollection()
        {
            SessionsCollection.Instance = new SessionsCollection();
        }

        private SessionsCollection()
        {
            // The AWS manager is created once, together with the singleton, and shared by all
            // sessions.
            this.AwsFloatingLicenseManager = new Ixlevik.Licensing.AWS.AWSLicenseManager();
        }
        
        internal static SessionsCollection Instance { get; private set; }

        public AWSLicenseManager AwsFloatingLicenseManager { get; private set; }

        /// <summary>
        /// Reports every stored session to the AWS manager as removed and then empties the map; the
        /// sessions themselves are not disposed.
        /// </summary>
        internal void Cleanup()
        {

            foreach (var item in m_sessions)
                AwsFloatingLicenseManager.SessionRemoved(item.Value);

            m_sessions.Clear();

        }

        private object Sync = new object();
        private Dictionary<Guid, IxLicenseSession> m_sessions = new Dictionary<Guid, IxLicenseSession>();
    }

    /// <summary>
    /// Holds the host id used as the node id, fetched from FlexAPI on first use and also passed to
    /// FlexAPI as the vendor string.
    /// </summary>
    class NodeId
    {
        static NodeId()
        {
            m_id = string.Empty;
        }
        /// <summary>
        /// An empty string means the id has not been fetched yet; it stays empty after a failure,
        /// so the next read tries again.
        /// </summary>
        private static string m_id;
        public static Logger Logger { get; set; }

    
        public static string Id 
        {
            get
            {    
                // On success the id is cached and set as the vendor string; an exception is logged
                // when a Logger is set and an empty string is returned.
                if (m_id.Length == 0)
                {
                    try
                    {
                        
                        m_id = GetId();
                        FlexAPI.Instance.SetVendorString(m_id);
                    }
                    catch (Exception ex)
                    {
                        if (Logger != null)
                            Logger.Write(ex);
                    }
                }
                return m_id;
            }
        }

        private static string GetId()
        {
            WriteLine(">>GetId");
            string result = FlexAPI.Instance.GetHostId();
            WriteLine("<<GetId = {0}", result);
            return result;
        }

        /// <summary>
        /// Logging is skipped when no Logger is set, and each logged line is followed by a 100 ms
        /// pause, which slows only logged runs.
        /// </summary>
        private static void WriteLine(string text, params object[] args)
        {
            if (Logger != null)
            {
                Logger.WriteLine(text, args);
                Thread.Sleep(100);
            }
        }
    }
}
