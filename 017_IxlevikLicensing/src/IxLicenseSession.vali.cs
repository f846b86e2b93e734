/*
 * Serves the license-session remote calls by handing each one to the shared LM.IxLM.Instance and
 * returning the filled result through an out parameter, with a trace on entry and exit. A session
 * comes from the static Create. Create resolves the target name, opens a license session in IxLM
 * under the first resolved address, and then fills the new object's host and target properties.
 * GetVersion, GetNodeId and GetInstalledLicenses are static and need no session. Every other
 * operation runs on a session returned by Create. Each result object is allocated here, then
 * passed to IxLM to be filled.
 */
using System.Net;
using Ixlevik.RpFramework.Server.Core;
using Ixlevik.Licensing.LM;
using Thread = Ixlevik.RpFramework.Server.Core.XThread;


namespace Ixlevik.Licensing
{
	public partial class IxLicenseSession : IxLicenseSessionSkeleton
	{
		/// <summary>
		/// Private, so instances are built only inside Create, after the IxLM session has been
		/// opened; m_gcEnabled is set on every such instance.
		/// </summary>
		private IxLicenseSession()
		{
			this.m_gcEnabled = true;
		}

		/// <summary>
		///  Performs construction for the license session.
		/// </summary>
		/// <param name="i_clientId">ClientId</param>
		/// <param name="i_targetDns">Target DNS / IP address</param>
        /// <param name="i_hostInfo">Current user host details</param>
		/// <param name="o_session">Output the new Session object</param>
		public static void Create(System.Guid i_clientId, string i_targetDns, RpfHostInfo i_hostInfo, out IxLicenseSession o_session)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Create in ...");
            IPHostEntry hostEntry = null;
            // Dns.GetHostEntry throws when the name cannot be resolved, so a failed lookup leaves
            // no IxLM session opened and no session object created.
            hostEntry = Dns.GetHostEntry(i_targetDns);
            // Only the first entry of AddressList is used, here and below; an empty list makes the
            // [0] index throw before LicenseSessionOpen is reached.
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Create, passed Dns:" + i_targetDns + " resolved to ip " + hostEntry.AddressList[0].ToString());

            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Create, created session with ip " + hostEntry.AddressList[0].ToString() + ", in Thread: " + Thread.MyId);
            // The IxLM session is keyed by the resolved address, the client id and hostUsername;
            // userName is not passed here and is only traced and stored as TargetUsername.
            LM.IxLM.Instance.LicenseSessionOpen(hostEntry.AddressList[0].ToString(), i_clientId, i_hostInfo.hostUsername);
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Create, user " + i_hostInfo.userName);

            // The Host* properties copy what the caller sent in i_hostInfo, while TargetVersion
            // and TargetName describe this node, taken from GetVersion and IxLM.GetHost.
            IxLicenseSession session = new IxLicenseSession();
            session.HostUsername = i_hostInfo.hostUsername;    
            session.HostVersion = i_hostInfo.hostVersion;   
            session.HostName = i_hostInfo.hostDns;  
            session.TargetUsername = i_hostInfo.userName;   
            session.TargetVersion = GetVersion();
            session.TargetName = LM.IxLM.Instance.GetHost(); 

  
            // The out value is written only once every property has been set.
            o_session = session;
            if (hostEntry == null)
                Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Create out!");
            else
                Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Create out!" + " for dns:" + i_targetDns + " resolved to ip " + hostEntry.AddressList[0].ToString());
		}

		/// <summary>
		/// Gets the version of the package on this APM node
		/// </summary>
		/// <param name="o_version">The version of the package on this APM node</param>
		public static void GetVersion(out string o_version)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetVersion in ...");
            // Read from the IxLM.kNodeVersion member, not from the running IxLM instance.
            o_version = IxLM.kNodeVersion;
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetVersion out!" + o_version);
		}

		/// <summary>
		/// Gets the APM node ID
		/// </summary>
		/// <param name="o_id">The APM node ID</param>
		public static void GetNodeId(out string o_id)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetNodeId in ...");
            // Unlike the version, the node id is asked of the IxLM singleton on every call.
            o_id = LM.IxLM.Instance.GetNodeId();
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetNodeId out!" + o_id);
		}

		/// <summary>
        /// It is used by test APIs.
		/// </summary>
		public override void Ping()
		{
            // Nothing runs here beyond tracing; the skeleton handler still takes the object's lock
            // and sends an empty reply, so a reply means the object was reached and its lock
            // obtained.
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Ping in ...");
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Ping out!");
		}

		public override void GetFloatingLicenseStats(out IxLicenseSession.RpfFloatingFeatureInfoList o_result)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetFloatingLicenseStats in ...");
            o_result = new IxLicenseSession.RpfFloatingFeatureInfoList();
            // IxLM populates the list first; the loop below then overwrites name and version and
            // fills users and pools for each entry it reads back.
            LM.IxLM.Instance.GetFloatingLicenseStats(o_result);

            // The same index i is used as the list position for GetNextAt and as the IxLM feature
            // index, so both orderings must agree; with 3 features, i runs 0, 1, 2.
            int nrOfFeatures = LM.IxLM.Instance.GetNumFeatures();
            for (int i = 0; i < nrOfFeatures; ++i)
            {
                IxLicenseSession.RpfFloatingFeatureInfo rpfInfoItem = o_result.GetNextAt("Index() >= 0", i);
                rpfInfoItem.featureName = LM.IxLM.Instance.GetFeatureName(i);
                rpfInfoItem.featureVersion = LM.IxLM.Instance.GetFeatureVersion(i);

                // usersInfo and poolsInfo are created non-null with each RpfFloatingFeatureInfo,
                // so the Count values traced below can be read even when nothing was added.
                GetFeatureUsersInfo(i, rpfInfoItem.usersInfo);
                GetFeaturePoolInfo(i, rpfInfoItem.poolsInfo);

                Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "Feature: " + rpfInfoItem.featureName + " has " + rpfInfoItem.usersInfo.Count + " users " + rpfInfoItem.poolsInfo.Count + " pools");
            }
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetFloatingLicenseStats out!" + " nrOfFeatures:" + nrOfFeatures);
		}

		public override void GetPerpetualLicenses(string i_nodeId, out IxLicenseSession.RpfPerpetualLicenses o_result)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetPerpetualLicenses in ...");
            o_result = new IxLicenseSession.RpfPerpetualLicenses();
            // return both normal and evaluation licenses from here
            LM.IxLM.Instance.GetPerpetualLicensesInfo(o_result);
            // Evaluation licenses go into the same result object after the perpetual ones, so the
            // caller gets both kinds in one reply.
            LM.IxLM.Instance.GetEvaluationLicensesInfo(o_result);
            // i_nodeId is only traced; it is not passed to IxLM and does not select what is
            // returned.
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetPerpetualLicenses out! i_nodeId:" + i_nodeId);
		}

		public override void SyncLicenses(IxLicenseSession.RpfSubscriptionRequestInfoList i_inUseByClient, out IxLicenseSession.RpfSubscriptionResponseInfoList o_result)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "SyncLicenses in ...");
            o_result = new IxLicenseSession.RpfSubscriptionResponseInfoList();
            // The client's in-use list goes to IxLM unchanged; the per-feature answers come back
            // in o_result.
            LM.IxLM.Instance.SyncLicenses(i_inUseByClient, o_result);
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "SyncLicenses out!");
		}

		public override void CheckoutCountedLicenses(IxLicenseSession.eRequestType i_requestType, IxLicenseSession.RpfSubscriptionRequestInfoList i_request, out IxLicenseSession.RpfSubscriptionResponse o_result)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckoutCountedLicenses in ...");
            o_result = new IxLicenseSession.RpfSubscriptionResponse();
            LM.IxLM.Instance.CheckoutCountedLicenses(i_requestType, i_request, o_result);
            // The missing count is requested entries minus response entries; 5 requested features
            // with 3 responses log 2.
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckoutCountedLicenses out!" + " nrOfRequestedFeatures:" + i_request.Count + " nrOfFeaturesCheckedOut:" + o_result.responses.Count + " nrOfMissingFeatures" + (i_request.Count - o_result.responses.Count));
		}

		public override void CheckinCountedLicenses(IxLicenseSession.RpfSubscriptionRequestInfoList i_request, out IxLicenseSession.RpfSubscriptionResponse o_result)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckinCountedLicenses in ...");
            o_result = new IxLicenseSession.RpfSubscriptionResponse();
            LM.IxLM.Instance.CheckinCountedLicenses(i_request, o_result);
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckinCountedLicenses out! i_request:" + " nrOfCheckinLicenses:" + i_request.Count);
        }

		public override void CheckoutSlotLicense(IxLicenseSession.RpfSlotRequest i_request, out IxLicenseSession.RpfSlotResponse o_result)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckoutSlotLicense in ...");
            o_result = new IxLicenseSession.RpfSlotResponse();
            LM.IxLM.Instance.CheckoutSlotLicense(i_request, o_result);
            // Only grantedSlots is counted for the trace; failedSlots is filled by IxLM but not
            // logged.
            int nrSlotsGranted = o_result.grantedSlots.Count;
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckoutSlotLicense out! featureName:" + i_request.featureName +
                                                                        " nrRequestedSlots:" + i_request.slots.Count +
                                                                        " nrGrantedSlots:" + nrSlotsGranted);
		}

		public override void CheckinSlotLicense(IxLicenseSession.RpfSlotRequest i_request)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckinSlotLicense in ...");
            // There is no result object; the skeleton sends an empty reply once this returns.
            LM.IxLM.Instance.CheckinSlotLicense(i_request);
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "CheckinSlotLicense out! featureName:" + i_request.featureName +
                                                                        " nrRequestedSlots:" + i_request.slots.Count);
		}

		public static void GetInstalledLicenses(out IxLicenseSession.RpfLicenseInfoList o_licenseList)
		{
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetInstalledLicenses in ...");
            o_licenseList = new IxLicenseSession.RpfLicenseInfoList();
            // Static like GetVersion, so it is registered as kStatic and runs with no session
            // object and no lock.
            LM.IxLM.Instance.GetInstalledLiceses(o_licenseList);
            Trace.TraceIfLogging(Trace.MessageClass.kInfoMsgClass, "GetInstalledLicenses out!");
		}
	}

}
