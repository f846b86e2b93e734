/*
 * Binds the license-session operations to the remote-call framework and defines the data types
 * they exchange. The static constructor copies the base method table and registers one entry per
 * operation, keyed by a fingerprint string that gives the method name and its in and out parameter
 * types in order. GetRemoteMethod and GetRemoteMethodStatic look entries up by that string. Each
 * Xml_ handler reads its arguments by position, calls ReleaseArgs, runs the operation and writes
 * any out value into the response. Handlers for instance operations hold the object's SyncRoot
 * lock for the whole request, while handlers for static operations ignore i_object and take no
 * lock.
 */
using System.Collections;
using System.Collections.ObjectModel;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;


namespace Ixlevik.Licensing
{
	/// <summary>
	/// Abstract: the concrete session supplies the eight instance operations declared near the end,
	/// while the kStatic ones are called directly on IxLicenseSession.
	/// </summary>
	public abstract class IxLicenseSessionSkeleton : XProtocolObject
	{
		/// <summary>
		/// Built once in the static constructor and shared by every instance; it describes
		/// IxLicenseSession rather than this abstract type.
		/// </summary>
		public static readonly SchemaNode ms_metaSchema;
		public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;
		/// <summary>
		/// Maps fingerprint strings to XRemoteMethod entries for this class; it starts as a copy of
		/// the base table, so base methods stay reachable through the same lookup.
		/// </summary>
		protected static readonly Hashtable ms_Methods;

		static IxLicenseSessionSkeleton()
		{
			// Cloning keeps the additions below out of XProtocolObjectSkeleton.ms_Methods;
			// Hashtable.Clone is shallow, so the inherited entries are the same XRemoteMethod
			// objects.
			ms_Methods = (Hashtable)XProtocolObjectSkeleton.ms_Methods.Clone();
			// After the name, each part lists one parameter in declaration order, and the in_
			// parts match the GetArg indices in the handler: Create reads the guid at 0, the
			// string at 1 and RpfHostInfo at 2. A signature change needs the fingerprint and the
			// handler changed together.
			AddRemoteMethod("Create/in_guid/in_string/in_RpfHostInfo/out_IxLicenseSession", XRemoteMethod.eMethodType.kStatic, Xml_Create_1);
			AddRemoteMethod("GetVersion/out_string", XRemoteMethod.eMethodType.kStatic, Xml_GetVersion_2);
			AddRemoteMethod("GetNodeId/out_string", XRemoteMethod.eMethodType.kStatic, Xml_GetNodeId_3);
			// Four entries are kStatic (Create, GetVersion, GetNodeId, GetInstalledLicenses) and
			// never use i_object; the eight kDefault entries cast i_object and call the instance
			// method under its lock.
			AddRemoteMethod("Ping", XRemoteMethod.eMethodType.kDefault, Xml_Ping_4);
			AddRemoteMethod("GetFloatingLicenseStats/out_RpfFloatingFeatureInfoList", XRemoteMethod.eMethodType.kDefault, Xml_GetFloatingLicenseStats_5);
			AddRemoteMethod("GetPerpetualLicenses/in_string/out_RpfPerpetualLicenses", XRemoteMethod.eMethodType.kDefault, Xml_GetPerpetualLicenses_6);
			AddRemoteMethod("SyncLicenses/in_RpfSubscriptionRequestInfoList/out_RpfSubscriptionResponseInfoList", XRemoteMethod.eMethodType.kDefault, Xml_SyncLicenses_7);
			AddRemoteMethod("CheckoutCountedLicenses/in_eRequestType/in_RpfSubscriptionRequestInfoList/out_RpfSubscriptionResponse", XRemoteMethod.eMethodType.kDefault, Xml_CheckoutCountedLicenses_8);
			AddRemoteMethod("CheckinCountedLicenses/in_RpfSubscriptionRequestInfoList/out_RpfSubscriptionResponse", XRemoteMethod.eMethodType.kDefault, Xml_CheckinCountedLicenses_9);
			AddRemoteMethod("CheckoutSlotLicense/in_RpfSlotRequest/out_RpfSlotResponse", XRemoteMethod.eMethodType.kDefault, Xml_CheckoutSlotLicense_10);
			AddRemoteMethod("CheckinSlotLicense/in_RpfSlotRequest", XRemoteMethod.eMethodType.kDefault, Xml_CheckinSlotLicense_11);
			AddRemoteMethod("GetInstalledLicenses/out_RpfLicenseInfoList", XRemoteMethod.eMethodType.kStatic, Xml_GetInstalledLicenses_12);
			// Property metadata is read from this skeleton type, and the schema node built from it
			// is tied to IxLicenseSession.
			ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(IxLicenseSessionSkeleton));
			ms_metaSchema = new SchemaNode(typeof(IxLicenseSession), ms_propertyMetadataMap);
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException for a key already present, so a fingerprint that
		/// repeats a base entry or another registration here makes the static constructor fail and
		/// the type unusable.
		/// </summary>
		private static void AddRemoteMethod(string i_fingerprint, XRemoteMethod.eMethodType i_methodType, XRemoteMethod.XRemoteMethodHandler i_handler)
		{
			ms_Methods.Add(i_fingerprint, new XRemoteMethod(i_fingerprint, i_methodType, i_handler));
		}

		public IxLicenseSessionSkeleton()
		{
		}

		public override SchemaNode schema
		{
			// Every instance returns the same static schema node.
			get { return ms_metaSchema; }
		}

		public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
		{
			get { return ms_propertyMetadataMap; }
		}

		/// <summary>
		/// The Hashtable indexer returns null for an unknown key, so an unregistered fingerprint
		/// yields null rather than an exception; this and the instance lookup read the same table.
		/// </summary>
		public static XRemoteMethod GetRemoteMethodStatic(string i_fingerprint)
		{
			return (XRemoteMethod)ms_Methods[i_fingerprint];
		}

		public override XRemoteMethod GetRemoteMethod(string i_fingerprint)
		{
			return (XRemoteMethod)ms_Methods[i_fingerprint];
		}

		private static void Xml_Create_1(ServerObjectBase i_object, IRequest i_context)
		{
			// Arguments are fetched by the position given in the fingerprint, and each GetArg
			// names the expected type before the result is cast to it.
			System.Guid clientId = (System.Guid)i_context.GetArg(typeof(System.Guid), 0);
			string targetDns = (string)i_context.GetArg(typeof(string), 1);
			RpfHostInfo hostInfo = (RpfHostInfo)i_context.GetArg(typeof(RpfHostInfo), 2);
			// In every handler all GetArg calls come before ReleaseArgs, and the response is begun
			// only after the operation has returned.
			i_context.ReleaseArgs();
			IxLicenseSession session;
			// Runs without any lock because no session object exists yet; the new session becomes
			// the reply's return value.
			IxLicenseSession.Create(clientId, targetDns, hostInfo, out session);
			i_context.BeginResponse();
			// The out value is added with its declared type, and EndAndSendResponse completes the
			// reply.
			i_context.AddRetval(session, typeof(IxLicenseSession));
			i_context.EndAndSendResponse();
		}

		private static void Xml_GetVersion_2(ServerObjectBase i_object, IRequest i_context)
		{
			// There are no inputs, but ReleaseArgs is still called before the operation, as in
			// every other handler.
			i_context.ReleaseArgs();
			string version;
			IxLicenseSession.GetVersion(out version);
			i_context.BeginResponse();
			i_context.AddRetval(version, typeof(string));
			i_context.EndAndSendResponse();
		}

		private static void Xml_GetNodeId_3(ServerObjectBase i_object, IRequest i_context)
		{
			i_context.ReleaseArgs();
			string nodeId;
			IxLicenseSession.GetNodeId(out nodeId);
			i_context.BeginResponse();
			i_context.AddRetval(nodeId, typeof(string));
			i_context.EndAndSendResponse();
		}

		private static void Xml_Ping_4(ServerObjectBase i_object, IRequest i_context)
		{
			// The using block keeps the object's SyncRoot lock from reading the arguments through
			// sending the response; i_object must be a WriteLockable for this cast to succeed.
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				i_context.ReleaseArgs();
				((IxLicenseSessionSkeleton)i_object).Ping();
				i_context.BeginResponse();
				// No AddRetval, because Ping has no out value; the reply only confirms completion.
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_GetFloatingLicenseStats_5(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				i_context.ReleaseArgs();
				RpfFloatingFeatureInfoList result;
				((IxLicenseSessionSkeleton)i_object).GetFloatingLicenseStats(out result);
				i_context.BeginResponse();
				i_context.AddRetval(result, typeof(RpfFloatingFeatureInfoList));
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_GetPerpetualLicenses_6(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				// The node id is the single argument, at index 0, passed on to
				// GetPerpetualLicenses.
				string nodeId = (string)i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();
				RpfPerpetualLicenses result;
				((IxLicenseSessionSkeleton)i_object).GetPerpetualLicenses(nodeId, out result);
				i_context.BeginResponse();
				i_context.AddRetval(result, typeof(RpfPerpetualLicenses));
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_SyncLicenses_7(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				// The client's in-use list is the single argument, at index 0.
				RpfSubscriptionRequestInfoList inUseByClient = (RpfSubscriptionRequestInfoList)i_context.GetArg(typeof(RpfSubscriptionRequestInfoList), 0);
				i_context.ReleaseArgs();
				RpfSubscriptionResponseInfoList result;
				((IxLicenseSessionSkeleton)i_object).SyncLicenses(inUseByClient, out result);
				i_context.BeginResponse();
				i_context.AddRetval(result, typeof(RpfSubscriptionResponseInfoList));
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_CheckoutCountedLicenses_8(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				// The request type is read at index 0 and the request list at 1, in the order of
				// the fingerprint.
				eRequestType requestType = (eRequestType)i_context.GetArg(typeof(eRequestType), 0);
				RpfSubscriptionRequestInfoList request = (RpfSubscriptionRequestInfoList)i_context.GetArg(typeof(RpfSubscriptionRequestInfoList), 1);
				i_context.ReleaseArgs();
				RpfSubscriptionResponse result;
				((IxLicenseSessionSkeleton)i_object).CheckoutCountedLicenses(requestType, request, out result);
				i_context.BeginResponse();
				i_context.AddRetval(result, typeof(RpfSubscriptionResponse));
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_CheckinCountedLicenses_9(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				RpfSubscriptionRequestInfoList request = (RpfSubscriptionRequestInfoList)i_context.GetArg(typeof(RpfSubscriptionRequestInfoList), 0);
				i_context.ReleaseArgs();
				RpfSubscriptionResponse result;
				((IxLicenseSessionSkeleton)i_object).CheckinCountedLicenses(request, out result);
				i_context.BeginResponse();
				i_context.AddRetval(result, typeof(RpfSubscriptionResponse));
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_CheckoutSlotLicense_10(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				// The slot request is the single argument; its featureName and slots list are read
				// later by the operation's trace.
				RpfSlotRequest request = (RpfSlotRequest)i_context.GetArg(typeof(RpfSlotRequest), 0);
				i_context.ReleaseArgs();
				RpfSlotResponse result;
				((IxLicenseSessionSkeleton)i_object).CheckoutSlotLicense(request, out result);
				i_context.BeginResponse();
				i_context.AddRetval(result, typeof(RpfSlotResponse));
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_CheckinSlotLicense_11(ServerObjectBase i_object, IRequest i_context)
		{
			using (new Lock(((WriteLockable)i_object).SyncRoot))
			{
				RpfSlotRequest request = (RpfSlotRequest)i_context.GetArg(typeof(RpfSlotRequest), 0);
				i_context.ReleaseArgs();
				((IxLicenseSessionSkeleton)i_object).CheckinSlotLicense(request);
				// As with Ping, the operation has no out value, so the response carries nothing.
				i_context.BeginResponse();
				i_context.EndAndSendResponse();
			}
		}

		private static void Xml_GetInstalledLicenses_12(ServerObjectBase i_object, IRequest i_context)
		{
			// Static: no lock is taken and i_object is not used.
			i_context.ReleaseArgs();
			RpfLicenseInfoList licenseList;
			IxLicenseSession.GetInstalledLicenses(out licenseList);
			i_context.BeginResponse();
			i_context.AddRetval(licenseList, typeof(RpfLicenseInfoList));
			i_context.EndAndSendResponse();
		}

		/// <summary>
		/// Only forwards to the base matcher; nothing specific to license sessions is matched here.
		/// </summary>
		public override bool EventMatcher(IRequest i_context)
		{
			return base.EventMatcher(i_context);
		}

		/// <summary>
		/// Instance operations dispatched by the kDefault handlers above; IxLicenseSession
		/// implements them.
		/// </summary>
		public abstract void Ping();

		public abstract void GetFloatingLicenseStats(out RpfFloatingFeatureInfoList o_result);

		public abstract void GetPerpetualLicenses(string i_nodeId, out RpfPerpetualLicenses o_result);

		public abstract void SyncLicenses(RpfSubscriptionRequestInfoList i_inUseByClient, out RpfSubscriptionResponseInfoList o_result);

		public abstract void CheckoutCountedLicenses(eRequestType i_requestType, RpfSubscriptionRequestInfoList i_request, out RpfSubscriptionResponse o_result);

		public abstract void CheckinCountedLicenses(RpfSubscriptionRequestInfoList i_request, out RpfSubscriptionResponse o_result);

		public abstract void CheckoutSlotLicense(RpfSlotRequest i_request, out RpfSlotResponse o_result);

		public abstract void CheckinSlotLicense(RpfSlotRequest i_request);

		/// <summary>
		/// A new ClassInfo is built on every read. Each of the twelve struct types below gets a
		/// UserDefinedTypeVersion with version 1 and flag false, and the class itself is placed
		/// under the base skeleton's class info with version 1.
		/// </summary>
		public static PackageManager.ClassInfo _classInfo
		{
			get
			{
				System.Type[] userDefinedTypes = new System.Type[]
				{
					typeof(RpfHostInfo),
					typeof(RpfFloatingFeatureUserInfo),
					typeof(RpfFloatingFeaturePoolInfo),
					typeof(RpfFloatingFeatureInfo),
					typeof(RpfPerpetualFeatureInfo),
					typeof(RpfPerpetualLicenses),
					typeof(RpfSubscriptionRequestInfo),
					typeof(RpfSubscriptionResponseInfo),
					typeof(RpfSubscriptionResponse),
					typeof(RpfSlotRequest),
					typeof(RpfSlotResponse),
					typeof(RpfLicenseInfo)
				};
				ArrayList typeVersions = new ArrayList();
				foreach (System.Type userDefinedType in userDefinedTypes)
					typeVersions.Add(new PackageManager.UserDefinedTypeVersion(userDefinedType, 1, false));
				return new PackageManager.ClassInfo(XProtocolObjectSkeleton._classInfo, typeof(IxLicenseSession), 1, true, typeVersions, "");
			}
		}

		/// <summary>
		/// Caller-side details sent to Create; all four strings default to "", so an unset field is
		/// never null.
		/// </summary>
		public class RpfHostInfo : UdtStruct
		{
			private string m_hostUsername = "";
			private string m_hostDns = "";
			private string m_hostVersion = "";
			private string m_userName = "";

			public string hostUsername
			{
				get { return m_hostUsername; }
				set { m_hostUsername = value; }
			}

			public string hostDns
			{
				get { return m_hostDns; }
				set { m_hostDns = value; }
			}

			public string hostVersion
			{
				get { return m_hostVersion; }
				set { m_hostVersion = value; }
			}

			public string userName
			{
				get { return m_userName; }
				set { m_userName = value; }
			}
		}

		/// <summary>
		/// One usage row inside RpfFloatingFeatureInfo.usersInfo; strings default to "" and count
		/// to 0.
		/// </summary>
		public class RpfFloatingFeatureUserInfo : UdtStruct
		{
			private string m_user = "";
			private string m_host = "";
			private string m_ip = "";
			private int m_count;

			public string user
			{
				get { return m_user; }
				set { m_user = value; }
			}

			public string host
			{
				get { return m_host; }
				set { m_host = value; }
			}

			public string ip
			{
				get { return m_ip; }
				set { m_ip = value; }
			}

			public int count
			{
				get { return m_count; }
				set { m_count = value; }
			}
		}

		/// <summary>
		/// One pool row inside poolsInfo; expirationDate is kept as text and is not parsed here.
		/// </summary>
		public class RpfFloatingFeaturePoolInfo : UdtStruct
		{
			private string m_expirationDate = "";
			private int m_installedCount;
			private int m_availableCount;

			public string expirationDate
			{
				get { return m_expirationDate; }
				set { m_expirationDate = value; }
			}

			public int installedCount
			{
				get { return m_installedCount; }
				set { m_installedCount = value; }
			}

			public int availableCount
			{
				get { return m_availableCount; }
				set { m_availableCount = value; }
			}
		}

		public class RpfFloatingFeatureUserInfoList : UdtList<RpfFloatingFeatureUserInfo>
		{
		}

		public class RpfFloatingFeaturePoolInfoList : UdtList<RpfFloatingFeaturePoolInfo>
		{
		}

		/// <summary>
		/// Both nested lists are created with the object, so GetFloatingLicenseStats can fill
		/// usersInfo and poolsInfo and read their Count without null checks; assigning null through
		/// a setter would remove that guarantee.
		/// </summary>
		public class RpfFloatingFeatureInfo : UdtStruct
		{
			private string m_featureName = "";
			private string m_featureVersion = "";
			private int m_installedCount;
			private int m_availableCount;
			private RpfFloatingFeatureUserInfoList m_usersInfo = new RpfFloatingFeatureUserInfoList();
			private RpfFloatingFeaturePoolInfoList m_poolsInfo = new RpfFloatingFeaturePoolInfoList();

			public string featureName
			{
				get { return m_featureName; }
				set { m_featureName = value; }
			}

			public string featureVersion
			{
				get { return m_featureVersion; }
				set { m_featureVersion = value; }
			}

			public int installedCount
			{
				get { return m_installedCount; }
				set { m_installedCount = value; }
			}

			public int availableCount
			{
				get { return m_availableCount; }
				set { m_availableCount = value; }
			}

			public RpfFloatingFeatureUserInfoList usersInfo
			{
				get { return m_usersInfo; }
				set { m_usersInfo = value; }
			}

			public RpfFloatingFeaturePoolInfoList poolsInfo
			{
				get { return m_poolsInfo; }
				set { m_poolsInfo = value; }
			}
		}

		public class RpfFloatingFeatureInfoList : UdtList<RpfFloatingFeatureInfo>
		{
		}

		public class RpfPerpetualFeatureInfo : UdtStruct
		{
			private string m_featureName = "";
			private string m_expirationDate = "";

			public string featureName
			{
				get { return m_featureName; }
				set { m_featureName = value; }
			}

			public string expirationDate
			{
				get { return m_expirationDate; }
				set { m_expirationDate = value; }
			}
		}

		public class RpfPerpetualFeatureList : UdtList<RpfPerpetualFeatureInfo>
		{
		}

		/// <summary>
		/// availableFeatures starts empty and non-null; GetPerpetualLicenses has IxLM fill
		/// perpetual and evaluation entries into this one object.
		/// </summary>
		public class RpfPerpetualLicenses : UdtStruct
		{
			private RpfPerpetualFeatureList m_availableFeatures = new RpfPerpetualFeatureList();

			public RpfPerpetualFeatureList availableFeatures
			{
				get { return m_availableFeatures; }
				set { m_availableFeatures = value; }
			}
		}

		/// <summary>
		/// An unset checkoutOrder holds kOldestFirst, because that member is 0; count defaults to
		/// 0.
		/// </summary>
		public class RpfSubscriptionRequestInfo : UdtStruct
		{
			private eCheckoutOrder m_checkoutOrder;
			private string m_featureName = "";
			private int m_count;

			public eCheckoutOrder checkoutOrder
			{
				get { return m_checkoutOrder; }
				set { m_checkoutOrder = value; }
			}

			public string featureName
			{
				get { return m_featureName; }
				set { m_featureName = value; }
			}

			public int count
			{
				get { return m_count; }
				set { m_count = value; }
			}
		}

		/// <summary>
		/// Holds a request entry together with featureName, count and the feature, oldest and
		/// newest versions; request starts as a new default object, not null.
		/// </summary>
		public class RpfSubscriptionResponseInfo : UdtStruct
		{
			private RpfSubscriptionRequestInfo m_request = new RpfSubscriptionRequestInfo();
			private string m_featureVersion = "";
			private string m_oldestVersion = "";
			private string m_newestVersion = "";
			private string m_featureName = "";
			private int m_count;

			public RpfSubscriptionRequestInfo request
			{
				get { return m_request; }
				set { m_request = value; }
			}

			public string featureVersion
			{
				get { return m_featureVersion; }
				set { m_featureVersion = value; }
			}

			public string oldestVersion
			{
				get { return m_oldestVersion; }
				set { m_oldestVersion = value; }
			}

			public string newestVersion
			{
				get { return m_newestVersion; }
				set { m_newestVersion = value; }
			}

			public string featureName
			{
				get { return m_featureName; }
				set { m_featureName = value; }
			}

			public int count
			{
				get { return m_count; }
				set { m_count = value; }
			}
		}

		public class RpfSubscriptionRequestInfoList : UdtList<RpfSubscriptionRequestInfo>
		{
		}

		public class RpfSubscriptionResponseInfoList : UdtList<RpfSubscriptionResponseInfo>
		{
		}

		/// <summary>
		/// error defaults to kLMSuccess because that member is 0, so a response that IxLM never
		/// marks reads as success.
		/// </summary>
		public class RpfSubscriptionResponse : UdtStruct
		{
			private RpfSubscriptionResponseInfoList m_responses = new RpfSubscriptionResponseInfoList();
			private eLMError m_error;

			public RpfSubscriptionResponseInfoList responses
			{
				get { return m_responses; }
				set { m_responses = value; }
			}

			public eLMError error
			{
				get { return m_error; }
				set { m_error = value; }
			}
		}

		/// <summary>
		/// Slot numbers as ints, used for the requested, granted and failed slot lists.
		/// </summary>
		public class RpfSlotList : UdtList<int>
		{
		}

		public class RpfSlotRequest : UdtStruct
		{
			private string m_featureName = "";
			private RpfSlotList m_slots = new RpfSlotList();
			private eCheckoutOrder m_checkoutOrder;

			public string featureName
			{
				get { return m_featureName; }
				set { m_featureName = value; }
			}

			public RpfSlotList slots
			{
				get { return m_slots; }
				set { m_slots = value; }
			}

			public eCheckoutOrder checkoutOrder
			{
				get { return m_checkoutOrder; }
				set { m_checkoutOrder = value; }
			}
		}

		/// <summary>
		/// grantedSlots and failedSlots both start empty; CheckoutSlotLicense traces only
		/// grantedSlots.Count.
		/// </summary>
		public class RpfSlotResponse : UdtStruct
		{
			private RpfSlotRequest m_request = new RpfSlotRequest();
			private RpfSlotList m_grantedSlots = new RpfSlotList();
			private RpfSlotList m_failedSlots = new RpfSlotList();
			private string m_featureVersion = "";

			public RpfSlotRequest request
			{
				get { return m_request; }
				set { m_request = value; }
			}

			public RpfSlotList grantedSlots
			{
				get { return m_grantedSlots; }
				set { m_grantedSlots = value; }
			}

			public RpfSlotList failedSlots
			{
				get { return m_failedSlots; }
				set { m_failedSlots = value; }
			}

			public string featureVersion
			{
				get { return m_featureVersion; }
				set { m_featureVersion = value; }
			}
		}

		/// <summary>
		/// One installed-license row returned by GetInstalledLicenses; count defaults to 0 and
		/// every text field to "".
		/// </summary>
		public class RpfLicenseInfo : UdtStruct
		{
			private int m_count;
			private string m_product = "";
			private string m_partNo = "";
			private string m_description = "";
			private string m_version = "";
			private string m_activationKey = "";

			public int count
			{
				get { return m_count; }
				set { m_count = value; }
			}

			public string product
			{
				get { return m_product; }
				set { m_product = value; }
			}

			public string partNo
			{
				get { return m_partNo; }
				set { m_partNo = value; }
			}

			public string description
			{
				get { return m_description; }
				set { m_description = value; }
			}

			public string version
			{
				get { return m_version; }
				set { m_version = value; }
			}

			public string activationKey
			{
				get { return m_activationKey; }
				set { m_activationKey = value; }
			}
		}

		public class RpfLicenseInfoList : UdtList<RpfLicenseInfo>
		{
		}

		/// <summary>
		/// Sent as ints; kOldestFirst is 0 and is what an unset checkoutOrder holds.
		/// </summary>
		public enum eCheckoutOrder : int
		{
			[Help("\r\n\t\t\t\t\tLicenses are checked out from the oldest pool first. This is the default mode.\r\n\t\t\t\t")]
			kOldestFirst = 0,
			[Help("\r\n\t\t\t\t\tLicenses are checked out from the newest pool first. \r\n\t\t\t\t")]
			kNewestFirst = 1,
		}

		/// <summary>
		/// 0 means success; the failure codes start at 100.
		/// </summary>
		public enum eLMError : int
		{
			[Help("\r\n\t\t\t\t\tThere was no error\r\n\t\t\t\t")]
			kLMSuccess = 0,
			[Help("\r\n\t\t\t\t\tInvalid options passed to the license request (i.e. options do not exist\r\n\t\t\t\t\tin Ixlevik.Licensing.IxLicenseSession.eRequestType enum)\r\n\t\t\t\t")]
			kLMInvalidOpts = 100,
			[Help("\r\n\t\t\t\t\tThe passed options are valid (i.e. options exist in\r\n\t\t\t\t\tIxlevik.Licensing.IxLicenseSession.eRequestType enum, but the logic for the\r\n\t\t\t\t\trequired options is not implemented)\r\n\t\t\t\t")]
			kLMOptsNotIMplemented = 101,
			[Help("\r\n\t\t\t\t\tCannot obtain a valid license handle from license server. This usually\r\n\t\t\t\t\thappens when the server is down or in a bad state\r\n\t\t\t\t")]
			kLMCannotGetHandle = 102,
			[Help("\r\n\t\t\t\t\tCannot connect to LMGRD\r\n\t\t\t\t\thappens when the server is down or in a bad state\r\n\t\t\t\t")]
			kLMCannotConnect = 103,
		}

		/// <summary>
		/// Numbering starts at 1, so default(eRequestType), which is 0, matches no member and a
		/// caller must set the type explicitly.
		/// </summary>
		public enum eRequestType : int
		{
			[Help("\r\n\t\t\t\t\tAttempt to check out the requested count per feature.\r\n\t\t\t\t\tThe returned count per feature is either the requested count, or the max available count\r\n\t\t\t\t\ton the given server\r\n\t\t\t\t")]
			kAnyAvailable = 1,
			[Help("\r\n\t\t\t\t\tChecks out the smallest available common feature count.\r\n\t\t\t\t\tE.g. featureA has a count = 10 and featureB a count  = 8.\r\n\t\t\t\t\tA request for anything greater than 8 will return in a count of 8 being checked out\r\n\t\t\t\t")]
			kLeastCommonAvailable = 2,
			[Help("\r\n\t\t\t\t\tIf any of the features fails to check out the requested count, \r\n\t\t\t\t\tall features will fail and nothing is checked out\r\n\t\t\t\t")]
			kAllOrNothing = 3,
		}
	}
}
