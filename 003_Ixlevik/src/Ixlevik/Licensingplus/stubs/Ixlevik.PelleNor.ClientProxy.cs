/*
 * Provides the client proxy for a license-management session: a remote object class whose
 * operations each become a Request queued on an ITransactionContext, plus the nested structs,
 * lists and enumerations those requests carry. Each operation comes as three overloads: a
 * non-blocking public one that takes a callback, a blocking public one that waits on a
 * GenericCallback and copies the reply into a ref parameter, and a private one that builds the
 * Request with its in and out arguments. Static operations target the type and need a context
 * passed in; instance operations target this object and queue on its own _Context. One server
 * subscription stays open while any handler is attached to the communication-channel event.
 * Class-wide schema and property metadata are built once in the static constructor and shared by
 * every instance.
 */
namespace Ixlevik.Licensingplus.stubs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Ixlevik.RpFramework.Metaschema;
    using Ixlevik.RpFramework.Client;
    using Ixlevik.RpFramework.Client.Marshaller;
    using Ixlevik.RpFramework.Client.XmlMarshaller;
    using Ixlevik.RpFramework.stubs;

    /// <summary>
    /// Session object for license management.
    /// </summary>
    [System.ComponentModel.Description("Session object for license management.")]
    [HelpAttribute("\r\n    IxLicManagementSession object provides administrative license operations, such as:\r\n    get all installed licenses, view feature usage, activate, deactivate, etc.\r\n  ")]
    public class IxLicManagementSession : XProtocolObject
    {
        /// <summary>
        /// Schema node for this class, built once from the type and the property metadata map;
        /// _Schema returns this same object for every instance, so no instance carries its own
        /// copy.
        /// </summary>
        public static readonly SchemaNode ms_metaSchema;

        /// <summary>
        /// Properties metadata
        /// </summary>
        public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;

        /// <summary>
        /// Static and protected, so one value is shared across the whole class and any derived
        /// class; it starts as false and nothing in this class assigns it again.
        /// </summary>
        protected static bool ms_serverInstantiate = false;

        /// <summary>
        /// Class-wide version number, 1 here. The nested structs below each declare their own
        /// static member of the same name, which belongs to those types and is separate from this
        /// one.
        /// </summary>
        protected static int ms_serverClassVersion = 1;

        /// <summary>
        /// Runs once, before the type is first used. The metadata map is assigned before the schema
        /// because the SchemaNode constructor takes that map; swapping the two assignments would
        /// pass it the field's default value of null.
        /// </summary>
        static IxLicManagementSession()
        {
            ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(IxLicManagementSession));

            // Both fields are static readonly, so this constructor is the only place they can be
            // assigned; afterwards every instance reads the same two objects.
            ms_metaSchema = new SchemaNode(typeof(IxLicManagementSession), ms_propertyMetadataMap);
        }


        /// <summary>
        /// Hosting info. Usually client application username and info.
        /// </summary>
        public class RpfHostInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            /// <summary>
            /// Declared with new to hide the inherited member of the same name, so this struct
            /// keeps its own static version value of 1 next to its constant kVersion. The same pair
            /// appears in every struct below.
            /// </summary>
            protected static new int ms_serverClassVersion = 1;

            /// <summary>
            /// The three host properties are backed by fields that start as string.Empty, not null,
            /// so a struct the caller fills only partly still has a value for each. This struct
            /// travels as the in argument of Create.
            /// </summary>
            public string hostUsername { get { return m_hostUsername; } set { m_hostUsername = value; } }

            public string hostDns { get { return m_hostDns; } set { m_hostDns = value; } }

            public string hostVersion { get { return m_hostVersion; } set { m_hostVersion = value; } }

            private string m_hostUsername = string.Empty;
            private string m_hostDns = string.Empty;
            private string m_hostVersion = string.Empty;

            /// <summary>
            /// Field initializers in C# run before the base constructor, so by the time UdtStruct's
            /// constructor runs, every string field here already holds string.Empty.
            /// </summary>
            public RpfHostInfo() : base() { }
        }

        /// <summary>
        /// Error detail embedded in every struct here that has a status flag, except
        /// RpfActivationCodeInfoResponse. Depending on the struct, it sits under a property named
        /// error or one named errorInfo.
        /// </summary>
        public class RpfOperationError : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string message { get { return m_message; } set { m_message = value; } }

            public string suggestions { get { return m_suggestions; } set { m_suggestions = value; } }

            /// <summary>
            /// Both strings start empty, so an untouched error object reads as having no message
            /// and no suggestions rather than throwing on null.
            /// </summary>
            private string m_message = string.Empty;
            private string m_suggestions = string.Empty;

            public RpfOperationError() : base() { }
        }

        /// <summary>
        /// Reply type shared by GetHostId, GetIxlevikWinHostid and GetIxlevikWinHostidV2; the type
        /// alone does not tell a caller which of the three calls produced it.
        /// </summary>
        public class RpfHostIdResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            /// <summary>
            /// Has no initializer, so a new instance starts with status false, the same value the
            /// property's comment gives for an error. A reply has to set it to true to report
            /// success, and the same holds for every status field below.
            /// </summary>
            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public string hostId { get { return m_hostId; } set { m_hostId = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private string m_hostId = string.Empty;
            /// <summary>
            /// The error object is created with the response, so error is never null on a freshly
            /// built instance; only assigning null through the setter would make it so.
            /// </summary>
            private RpfOperationError m_error = new RpfOperationError();

            public RpfHostIdResponse() : base() { }
        }

        /// <summary>
        /// Name and email pair; it is the in argument of SetUserLoggedInfo and also the loggedUser
        /// payload of RpfLoggedUserResponse.
        /// </summary>
        public class RpfLoggedUserInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string name { get { return m_name; } set { m_name = value; } }

            public string email { get { return m_email; } set { m_email = value; } }

            private string m_name = string.Empty;
            private string m_email = string.Empty;

            public RpfLoggedUserInfo() : base() { }
        }

        /// <summary>
        /// Reply type shared by GetUserLoggedInfo and SetUserLoggedInfo, so both calls hand back
        /// the same three members: status, loggedUser and error.
        /// </summary>
        public class RpfLoggedUserResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfLoggedUserInfo loggedUser { get { return m_loggedUser; } set { m_loggedUser = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            /// <summary>
            /// Both nested objects are built at construction, so loggedUser and error can be
            /// dereferenced on a new reply without null checks.
            /// </summary>
            private RpfLoggedUserInfo m_loggedUser = new RpfLoggedUserInfo();
            private RpfOperationError m_error = new RpfOperationError();

            public RpfLoggedUserResponse() : base() { }
        }

        /// <summary>
        /// Holds a single flag. m_authRequired has no initializer, so a new instance reports false
        /// until it is set.
        /// </summary>
        public class RpfUserAuthSettings : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            /// <summary>
            /// Sent in by SetUserAuthSettings and returned inside RpfUserAuthSettingsResponse by
            /// both the get and the set call.
            /// </summary>
            private bool m_authRequired;
            /// <summary>
            /// User authentication for KMS is required or Not.
            /// </summary>
            public bool authRequired { get { return m_authRequired; } set { m_authRequired = value; } }

            public RpfUserAuthSettings() : base() { }
        }

        /// <summary>
        /// Reply type shared by GetUserAuthSettings and SetUserAuthSettings; userAuthSettings is
        /// pre-built, so its authRequired reads false on an untouched reply.
        /// </summary>
        public class RpfUserAuthSettingsResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfUserAuthSettings userAuthSettings { get { return m_userAuthSettings; } set { m_userAuthSettings = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private RpfUserAuthSettings m_userAuthSettings = new RpfUserAuthSettings();
            private RpfOperationError m_error = new RpfOperationError();

            public RpfUserAuthSettingsResponse() : base() { }
        }

        /// <summary>
        /// One line of an activation, deactivation or offline request: an activation code with a
        /// quantity. Here quantity is an int defaulting to 0, while RpfLicenseInfo keeps quantity
        /// as a string, so values moved between the two need converting.
        /// </summary>
        public class RpfFulfillRequestInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string activationCode { get { return m_activationCode; } set { m_activationCode = value; } }

            private int m_quantity;
            public int quantity { get { return m_quantity; } set { m_quantity = value; } }

            private string m_activationCode = string.Empty;

            public RpfFulfillRequestInfo() : base() { }
        }

        /// <summary>
        /// The list types in this class derive from UdtList and add nothing but two constructors:
        /// an empty one, and one that builds the list from any IEnumerable of items. This one is
        /// the in argument of the activate, deactivate, proxy and offline-request calls.
        /// </summary>
        public class RpfFulfillRequestList : UdtList<RpfFulfillRequestInfo> 
        {
            public RpfFulfillRequestList() : base() {}
        
            public RpfFulfillRequestList(IEnumerable<RpfFulfillRequestInfo> collection) : base(collection) {}
        }

        /// <summary>
        /// Reply of ActivateLicenses, DeactivateLicenses and SyncLicenses. It holds only status and
        /// error, so it gives no per-line result for the codes in the request list.
        /// </summary>
        public class RpfFulfillResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private RpfOperationError m_error = new RpfOperationError();

            public RpfFulfillResponse() : base() { }
        }

        /// <summary>
        /// Status-plus-error shape with no payload, the same layout as RpfFulfillResponse.
        /// </summary>
        public class RpfDataCollectionResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private RpfOperationError m_error = new RpfOperationError();

            public RpfDataCollectionResponse() : base() { }
        }

        /// <summary>
        /// isEnabled has no initializer, so a new setting reads as disabled until it is set.
        /// </summary>
        public class RpfDataCollectionSetting : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_isEnabled;
            public bool isEnabled { get { return m_isEnabled; } set { m_isEnabled = value; } }

            public RpfDataCollectionSetting() : base() { }
        }

        /// <summary>
        /// Describe a remote user using a floating feature.
        /// </summary>
        public class RpfFloatingFeatureUserInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            /// <summary>
            /// Every usage figure here, including countTaken, hoursUsed and daysLeftToExpire, is a
            /// string. Callers must parse them before doing arithmetic and must handle the
            /// empty-string default when a value was never filled.
            /// </summary>
            public string user { get { return m_user; } set { m_user = value; } }

            public string host { get { return m_host; } set { m_host = value; } }

            public string IP { get { return m_IP; } set { m_IP = value; } }

            public string countTaken { get { return m_countTaken; } set { m_countTaken = value; } }

            public string borrowed { get { return m_borrowed; } set { m_borrowed = value; } }

            public string duration { get { return m_duration; } set { m_duration = value; } }

            public string hoursUsed { get { return m_hoursUsed; } set { m_hoursUsed = value; } }

            public string daysLeftToExpire { get { return m_daysLeftToExpire; } set { m_daysLeftToExpire = value; } }

            private string m_user = string.Empty;
            private string m_host = string.Empty;
            private string m_IP = string.Empty;
            private string m_countTaken = string.Empty;
            private string m_borrowed = string.Empty;
            private string m_duration = string.Empty;
            private string m_hoursUsed = string.Empty;
            private string m_daysLeftToExpire = string.Empty;

            public RpfFloatingFeatureUserInfo() : base() { }
        }

        /// <summary>
        /// Per-user rows nested in the users property of each RpfFloatingFeatureInfo, giving a
        /// two-level tree of features, each with its users.
        /// </summary>
        public class RpfFloatingFeatureUserList : UdtList<RpfFloatingFeatureUserInfo> 
        {
            public RpfFloatingFeatureUserList() : base() {}
        
            public RpfFloatingFeatureUserList(IEnumerable<RpfFloatingFeatureUserInfo> collection) : base(collection) {}
        }

        /// <summary>
        /// Describes the floating features statistics.
        /// </summary>
        public class RpfFloatingFeatureInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string featureName { get { return m_featureName; } set { m_featureName = value; } }

            public string featureVersion { get { return m_featureVersion; } set { m_featureVersion = value; } }

            /// <summary>
            /// installedCount and availableCount are text like the per-user figures, so comparing
            /// them needs parsing first; an empty string means no value was filled.
            /// </summary>
            public string installedCount { get { return m_installedCount; } set { m_installedCount = value; } }

            public string availableCount { get { return m_availableCount; } set { m_availableCount = value; } }

            public string borrowable { get { return m_borrowable; } set { m_borrowable = value; } }

            /// <summary>
            /// users starts as an empty list, so a feature with no current users can still be
            /// enumerated without a null check.
            /// </summary>
            public RpfFloatingFeatureUserList users { get { return m_users; } set { m_users = value; } }

            private string m_featureName = string.Empty;
            private string m_featureVersion = string.Empty;
            private string m_installedCount = string.Empty;
            private string m_availableCount = string.Empty;
            private string m_borrowable = string.Empty;
            private RpfFloatingFeatureUserList m_users = new RpfFloatingFeatureUserList();

            public RpfFloatingFeatureInfo() : base() { }
        }

        /// <summary>
        /// Carried in the stats property of RpfFloatingFeatureInfoResponse, one entry per feature.
        /// </summary>
        public class RpfFloatingFeatureInfoList : UdtList<RpfFloatingFeatureInfo> 
        {
            public RpfFloatingFeatureInfoList() : base() {}
        
            public RpfFloatingFeatureInfoList(IEnumerable<RpfFloatingFeatureInfo> collection) : base(collection) {}
        }

        /// <summary>
        /// Reply of GetFloatingStats; stats and error are both created with the reply, so neither
        /// is null on a new instance.
        /// </summary>
        public class RpfFloatingFeatureInfoResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfFloatingFeatureInfoList stats { get { return m_stats; } set { m_stats = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private RpfFloatingFeatureInfoList m_stats = new RpfFloatingFeatureInfoList();
            private RpfOperationError m_error = new RpfOperationError();

            public RpfFloatingFeatureInfoResponse() : base() { }
        }

        /// <summary>
        /// Part number and description pair; a license lists these in its partNumberList.
        /// </summary>
        public class RpfPartNumberInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string partNumber { get { return m_partNumber; } set { m_partNumber = value; } }

            public string description { get { return m_description; } set { m_description = value; } }

            private string m_partNumber = string.Empty;
            private string m_description = string.Empty;

            public RpfPartNumberInfo() : base() { }
        }

        public class RpfPartNumberList : UdtList<RpfPartNumberInfo> 
        {
            public RpfPartNumberList() : base() {}
        
            public RpfPartNumberList(IEnumerable<RpfPartNumberInfo> collection) : base(collection) {}
        }

        /// <summary>
        /// Feature row inside RpfLicenseInfo.featureList; count is kept as text, like the other
        /// counts read from licenses in this file.
        /// </summary>
        public class RpfLicenseFeature : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string name { get { return m_name; } set { m_name = value; } }

            public string type { get { return m_type; } set { m_type = value; } }

            public string count { get { return m_count; } set { m_count = value; } }

            private string m_name = string.Empty;
            private string m_type = string.Empty;
            private string m_count = string.Empty;

            public RpfLicenseFeature() : base() { }
        }

        public class RpfLicenseFeatureList : UdtList<RpfLicenseFeature> 
        {
            public RpfLicenseFeatureList() : base() {}
        
            public RpfLicenseFeatureList(IEnumerable<RpfLicenseFeature> collection) : base(collection) {}
        }

        /// <summary>
        /// Describes a license.
        /// </summary>
        public class RpfLicenseInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 2;

            /// <summary>
            /// For this struct kVersion is 2 while ms_serverClassVersion is 1; they are separate
            /// members and neither is derived from the other.
            /// </summary>
            protected static new int ms_serverClassVersion = 1;

            /// <summary>
            /// Quantities and dates are strings here, while isExpired and daysLeftToExpire are
            /// typed and default to false and 0. A 0 for daysLeftToExpire therefore looks the same
            /// as a value that was never set.
            /// </summary>
            public string activationCode { get { return m_activationCode; } set { m_activationCode = value; } }

            public string quantity { get { return m_quantity; } set { m_quantity = value; } }

            public string product { get { return m_product; } set { m_product = value; } }

            public string partNumber { get { return m_partNumber; } set { m_partNumber = value; } }

            public string description { get { return m_description; } set { m_description = value; } }

            public string expirationDate { get { return m_expirationDate; } set { m_expirationDate = value; } }

            public string maintenanceEndDate { get { return m_maintenanceEndDate; } set { m_maintenanceEndDate = value; } }

            /// <summary>
            /// If activationCode is a perpetual activation code, the serial number 
            /// for the internal license purchase.
            /// </summary>
            public string serialNumber { get { return m_serialNumber; } set { m_serialNumber = value; } }

            /// <summary>
            /// List of corresponding part number for the installed license 
            /// </summary>
            public RpfPartNumberList partNumberList { get { return m_partNumberList; } set { m_partNumberList = value; } }

            public RpfLicenseFeatureList featureList { get { return m_featureList; } set { m_featureList = value; } }

            private bool m_isExpired;
            /// <summary>
            /// isExpired is a stored value, not derived from expirationDate in this class, so the
            /// two can disagree if only one is filled.
            /// </summary>
            public bool isExpired { get { return m_isExpired; } set { m_isExpired = value; } }

            private int m_daysLeftToExpire;
            public int daysLeftToExpire { get { return m_daysLeftToExpire; } set { m_daysLeftToExpire = value; } }

            private string m_activationCode = string.Empty;
            private string m_quantity = string.Empty;
            private string m_product = string.Empty;
            private string m_partNumber = string.Empty;
            private string m_description = string.Empty;
            private string m_expirationDate = string.Empty;
            private string m_maintenanceEndDate = string.Empty;
            private string m_serialNumber = string.Empty;
            /// <summary>
            /// Both nested lists are created with the object, so a license read back with no part
            /// numbers or features still exposes two empty lists rather than null.
            /// </summary>
            private RpfPartNumberList m_partNumberList = new RpfPartNumberList();
            private RpfLicenseFeatureList m_featureList = new RpfLicenseFeatureList();

            public RpfLicenseInfo() : base() { }
        }

        /// <summary>
        /// Used in two places: as licenseInfoList in RpfLicenseInfoResponse and as
        /// installedLicenses in RpfLicenseServerInfo.
        /// </summary>
        public class RpfLicenseInfoList : UdtList<RpfLicenseInfo> 
        {
            public RpfLicenseInfoList() : base() {}
        
            public RpfLicenseInfoList(IEnumerable<RpfLicenseInfo> collection) : base(collection) {}
        }

        public class RpfLicenseInfoResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 2;

            /// <summary>
            /// Reply of GetInstalledLicenseInfoList, also at kVersion 2. Its error property is
            /// named errorInfo rather than error, so code written against the error-named replies
            /// does not carry over unchanged.
            /// </summary>
            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfLicenseInfoList licenseInfoList { get { return m_licenseInfoList; } set { m_licenseInfoList = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            private RpfLicenseInfoList m_licenseInfoList = new RpfLicenseInfoList();
            private RpfOperationError m_errorInfo = new RpfOperationError();

            public RpfLicenseInfoResponse() : base() { }
        }

        /// <summary>
        /// Describes a license server: name, host id, installed licenses, and hostDetailsJson,
        /// which this class keeps as an unparsed string. The same type is returned by
        /// GetLicenseServerInfo and passed in as the remote server of the three proxy calls.
        /// </summary>
        public class RpfLicenseServerInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string serverName { get { return m_serverName; } set { m_serverName = value; } }

            public string hostId { get { return m_hostId; } set { m_hostId = value; } }

            public RpfLicenseInfoList installedLicenses { get { return m_installedLicenses; } set { m_installedLicenses = value; } }

            public string hostDetailsJson { get { return m_hostDetailsJson; } set { m_hostDetailsJson = value; } }

            private string m_serverName = string.Empty;
            private string m_hostId = string.Empty;
            private RpfLicenseInfoList m_installedLicenses = new RpfLicenseInfoList();
            /// <summary>
            /// All fields start non-null: three empty strings and an empty license list.
            /// </summary>
            private string m_hostDetailsJson = string.Empty;

            public RpfLicenseServerInfo() : base() { }
        }

        /// <summary>
        /// Reply of the three proxy calls. licenseContent is a string, the same type
        /// ImportProxyLicense takes as its i_licenseContent argument.
        /// </summary>
        public class RpfProxyFulfillResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public string licenseContent { get { return m_licenseContent; } set { m_licenseContent = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private string m_licenseContent = string.Empty;
            private RpfOperationError m_error = new RpfOperationError();

            public RpfProxyFulfillResponse() : base() { }
        }

        /// <summary>
        /// Status-plus-error reply of ImportProxyLicense, with no payload.
        /// </summary>
        public class RpfImportProxyLicenseResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private RpfOperationError m_error = new RpfOperationError();

            public RpfImportProxyLicenseResponse() : base() { }
        }

        /// <summary>
        /// Reply of GetLicenseServerInfo. serverInfo is pre-built, so it and its installedLicenses
        /// list are non-null on a new instance.
        /// </summary>
        public class RpfLicenseServerInfoResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            public RpfLicenseServerInfo serverInfo { get { return m_serverInfo; } set { m_serverInfo = value; } }

            private RpfOperationError m_error = new RpfOperationError();
            private RpfLicenseServerInfo m_serverInfo = new RpfLicenseServerInfo();

            public RpfLicenseServerInfoResponse() : base() { }
        }

        /// <summary>
        /// Reply of ImportLicenseFile, carrying a confirmation code and the kind of operation the
        /// imported file represented.
        /// </summary>
        public class RpfImportLicenseFileResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public string confirmationCode { get { return m_confirmationCode; } set { m_confirmationCode = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            /// <summary>
            /// No initializer, so it defaults to enum value 0, which is kActivation; a reply that
            /// leaves it unset reads as an activation.
            /// </summary>
            private eImportOperationType m_operationType;
            public eImportOperationType operationType { get { return m_operationType; } set { m_operationType = value; } }

            private string m_confirmationCode = string.Empty;
            private RpfOperationError m_errorInfo = new RpfOperationError();

            public RpfImportLicenseFileResponse() : base() { }
        }

        /// <summary>
        /// Reply of GetLastConfirmationCode: the last confirmation code and the last imported
        /// license file, both strings, plus status and errorInfo.
        /// </summary>
        public class RpfConfirmationCodeResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            public string lastConfirmationCode { get { return m_lastConfirmationCode; } set { m_lastConfirmationCode = value; } }

            public string lastImportedLicenseFile { get { return m_lastImportedLicenseFile; } set { m_lastImportedLicenseFile = value; } }

            private RpfOperationError m_errorInfo = new RpfOperationError();
            private string m_lastConfirmationCode = string.Empty;
            private string m_lastImportedLicenseFile = string.Empty;

            public RpfConfirmationCodeResponse() : base() { }
        }

        /// <summary>
        /// This is the out argument of GenerateOfflineRequest, not its input: generatedRequest
        /// holds the produced request text alongside status and errorInfo.
        /// </summary>
        public class RpfOfflineRequest : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            public string generatedRequest { get { return m_generatedRequest; } set { m_generatedRequest = value; } }

            private RpfOperationError m_errorInfo = new RpfOperationError();
            private string m_generatedRequest = string.Empty;

            public RpfOfflineRequest() : base() { }
        }

        /// <summary>
        /// Reply of Diagnose, and also the second out argument of CollectDiagnostics.
        /// </summary>
        public class RpfDiagnoseResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            private RpfOperationError m_errorInfo = new RpfOperationError();

            public RpfDiagnoseResponse() : base() { }
        }

        /// <summary>
        /// Reply of GetServerSettings; frUrl is a single string with no format check in this class.
        /// </summary>
        public class RpfServerSettingsResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public string frUrl { get { return m_frUrl; } set { m_frUrl = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            private string m_frUrl = string.Empty;
            private RpfOperationError m_errorInfo = new RpfOperationError();

            public RpfServerSettingsResponse() : base() { }
        }

        /// <summary>
        /// Plain string list of activation codes, one code per entry, nested inside
        /// RpfMigrationActivations.
        /// </summary>
        public class RpfMigrationActivationCodesList : UdtList<string>
        {
            public RpfMigrationActivationCodesList() : base() {}
        
            public RpfMigrationActivationCodesList(IEnumerable<string> collection) : base(collection) {}
        }

        /// <summary>
        /// Groups activation codes under one registrationNumber; a migration result holds a list of
        /// these groups.
        /// </summary>
        public class RpfMigrationActivations : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string registrationNumber { get { return m_registrationNumber; } set { m_registrationNumber = value; } }

            public RpfMigrationActivationCodesList activationCodesList { get { return m_activationCodesList; } set { m_activationCodesList = value; } }

            private string m_registrationNumber = string.Empty;
            private RpfMigrationActivationCodesList m_activationCodesList = new RpfMigrationActivationCodesList();

            public RpfMigrationActivations() : base() { }
        }

        public class RpfMigrationActivationsList : UdtList<RpfMigrationActivations> 
        {
            public RpfMigrationActivationsList() : base() {}
        
            public RpfMigrationActivationsList(IEnumerable<RpfMigrationActivations> collection) : base(collection) {}
        }

        /// <summary>
        /// Strings for entries that did not migrate, kept apart from the successful groups in
        /// migrationActivationsList.
        /// </summary>
        public class RpfFailedToMigrateList : UdtList<string>
        {
            public RpfFailedToMigrateList() : base() {}
        
            public RpfFailedToMigrateList(IEnumerable<string> collection) : base(collection) {}
        }

        /// <summary>
        /// Full outcome of a host migration: status and errorInfo, the migration file and message
        /// text, three flags, and the migrated and failed lists.
        /// </summary>
        public class RpfLastMigrationResult : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            public string migrationFile { get { return m_migrationFile; } set { m_migrationFile = value; } }

            public string migrationMessages { get { return m_migrationMessages; } set { m_migrationMessages = value; } }

            /// <summary>
            /// isMigrated, isRehosted and showMigrationReport have no initializers, so all three
            /// read false on a new result until set.
            /// </summary>
            private bool m_isMigrated;
            public bool isMigrated { get { return m_isMigrated; } set { m_isMigrated = value; } }

            private bool m_isRehosted;
            public bool isRehosted { get { return m_isRehosted; } set { m_isRehosted = value; } }

            private bool m_showMigrationReport;
            public bool showMigrationReport { get { return m_showMigrationReport; } set { m_showMigrationReport = value; } }

            public RpfMigrationActivationsList migrationActivationsList { get { return m_migrationActivationsList; } set { m_migrationActivationsList = value; } }

            public RpfFailedToMigrateList failedToMigrateList { get { return m_failedToMigrateList; } set { m_failedToMigrateList = value; } }

            private RpfOperationError m_errorInfo = new RpfOperationError();
            private string m_migrationFile = string.Empty;
            private string m_migrationMessages = string.Empty;
            /// <summary>
            /// Both lists are created with the result, so a migration with nothing migrated or
            /// nothing failed still exposes empty lists.
            /// </summary>
            private RpfMigrationActivationsList m_migrationActivationsList = new RpfMigrationActivationsList();
            private RpfFailedToMigrateList m_failedToMigrateList = new RpfFailedToMigrateList();

            public RpfLastMigrationResult() : base() { }
        }

        /// <summary>
        /// Reply of MigrateHost, ForceCompleteMigration and GetLastMigrationResponse. It has two
        /// error objects, error at this level and errorInfo inside lastMigrationResult; they are
        /// separate objects, so reading one says nothing about the other.
        /// </summary>
        public class RpfServerMigrationResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfLastMigrationResult lastMigrationResult { get { return m_lastMigrationResult; } set { m_lastMigrationResult = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            private RpfLastMigrationResult m_lastMigrationResult = new RpfLastMigrationResult();
            private RpfOperationError m_error = new RpfOperationError();

            public RpfServerMigrationResponse() : base() { }
        }

        /// <summary>
        /// Reply of GetMigrationOfflineData; data is kept as a plain string and not interpreted
        /// here.
        /// </summary>
        public class RpfMigrationOfflineDataResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            public string data { get { return m_data; } set { m_data = value; } }

            private RpfOperationError m_errorInfo = new RpfOperationError();
            private string m_data = string.Empty;

            public RpfMigrationOfflineDataResponse() : base() { }
        }

        /// <summary>
        /// One activation code with its total quantity, an int defaulting to 0; listed in
        /// RpfEntitlementCodeResponse.
        /// </summary>
        public class RpfEntCodeActivationInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string activationCode { get { return m_activationCode; } set { m_activationCode = value; } }

            private int m_totalQuantity;
            public int totalQuantity { get { return m_totalQuantity; } set { m_totalQuantity = value; } }

            private string m_activationCode = string.Empty;

            public RpfEntCodeActivationInfo() : base() { }
        }

        public class RpfEntCodeActivationInfoList : UdtList<RpfEntCodeActivationInfo> 
        {
            public RpfEntCodeActivationInfoList() : base() {}
        
            public RpfEntCodeActivationInfoList(IEnumerable<RpfEntCodeActivationInfo> collection) : base(collection) {}
        }

        /// <summary>
        /// Reply of GetEntitlementCodeInfo: for the one entitlement code sent in, a list of
        /// activation codes with their quantities comes back.
        /// </summary>
        public class RpfEntitlementCodeResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError errorInfo { get { return m_errorInfo; } set { m_errorInfo = value; } }

            public RpfEntCodeActivationInfoList activationInfoList { get { return m_activationInfoList; } set { m_activationInfoList = value; } }

            private RpfOperationError m_errorInfo = new RpfOperationError();
            private RpfEntCodeActivationInfoList m_activationInfoList = new RpfEntCodeActivationInfoList();

            public RpfEntitlementCodeResponse() : base() { }
        }

        /// <summary>
        /// Details of a single activation code: total and available quantities as ints, both
        /// defaulting to 0, plus product and description text.
        /// </summary>
        public class RpfActivationCodeInfo : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string activationCode { get { return m_activationCode; } set { m_activationCode = value; } }

            private int m_totalQuantity;
            public int totalQuantity { get { return m_totalQuantity; } set { m_totalQuantity = value; } }

            private int m_availableQuantity;
            public int availableQuantity { get { return m_availableQuantity; } set { m_availableQuantity = value; } }

            public string product { get { return m_product; } set { m_product = value; } }

            public string description { get { return m_description; } set { m_description = value; } }

            private string m_activationCode = string.Empty;
            private string m_product = string.Empty;
            private string m_description = string.Empty;

            public RpfActivationCodeInfo() : base() { }
        }

        /// <summary>
        /// Reply of GetActivationCodeInfo. Unlike the other status-bearing replies it has no error
        /// object, so when status is false this type carries no message.
        /// </summary>
        public class RpfActivationCodeInfoResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfActivationCodeInfo activationCodeInfo { get { return m_activationCodeInfo; } set { m_activationCodeInfo = value; } }

            private RpfActivationCodeInfo m_activationCodeInfo = new RpfActivationCodeInfo();

            public RpfActivationCodeInfoResponse() : base() { }
        }

        /// <summary>
        /// Endpoint typed by the user; port is text, not a number, so nothing here checks its range
        /// or format.
        /// </summary>
        public class RpfUserProxySetting : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public string server { get { return m_server; } set { m_server = value; } }

            public string port { get { return m_port; } set { m_port = value; } }

            private string m_server = string.Empty;
            private string m_port = string.Empty;

            public RpfUserProxySetting() : base() { }
        }

        /// <summary>
        /// Pairs a user-entered endpoint with the setting that chooses whether it is used.
        /// </summary>
        public class RpfProxySettings : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            public RpfUserProxySetting userdefined { get { return m_userdefined; } set { m_userdefined = value; } }

            /// <summary>
            /// No initializer, so a new instance holds kNoProxy, enum value 0; the settings select
            /// no proxy even though userdefined holds an empty endpoint.
            /// </summary>
            private eRpfProxySettingType m_enabledSetting;
            public eRpfProxySettingType enabledSetting { get { return m_enabledSetting; } set { m_enabledSetting = value; } }

            private RpfUserProxySetting m_userdefined = new RpfUserProxySetting();

            public RpfProxySettings() : base() { }
        }

        /// <summary>
        /// Reply type of six calls: SetProxySettings, GetProxySettings, GetCloudCentralStatus,
        /// SetCloudCentralStatus, SetLicenseStatsServerSettings and GetLicenseStatsServerSettings.
        /// The payload sits under settings.
        /// </summary>
        public class RpfProxySettingsResponse : UdtStruct
        {
            /// <summary>
            /// Struct version
            /// </summary>
            public const int kVersion = 1;

            protected static new int ms_serverClassVersion = 1;

            private bool m_status;
            /// <summary>
            /// false if error occured, true otherwise.
            /// </summary>
            public bool status { get { return m_status; } set { m_status = value; } }

            public RpfOperationError error { get { return m_error; } set { m_error = value; } }

            public RpfProxySettings settings { get { return m_settings; } set { m_settings = value; } }

            private RpfOperationError m_error = new RpfOperationError();
            private RpfProxySettings m_settings = new RpfProxySettings();

            public RpfProxySettingsResponse() : base() { }
        }

        /// <summary>
        /// Specifies the diagnose target.
        /// </summary>
        public enum eDiagnoseComponent : int
        {
            /// <summary>
            /// Diagnose the FNE License Server.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("Diagnose the FNE License Server.")] kFneServer = 0,

            /// <summary>
            /// Diagnose the Noded service.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("Diagnose the Noded service.")] kNoded = 1,

            /// <summary>
            /// Diagnose connection to Fulfillment Router.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("Diagnose connection to Fulfillment Router.")] kFRConnection = 2,
        };

        /// <summary>
        /// Specifies the activation/deactivation operation for imported licensing file using offline method.
        /// </summary>
        public enum eImportOperationType : int
        {
            /// <summary>
            /// The bin license file was generated using offline activation.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("The bin license file was generated using offline activation.")] kActivation = 0,

            /// <summary>
            /// The bin license file was generated using offline deactivation.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("The bin license file was generated using offline deactivation.")] kDeactivation = 1,
        };

        /// <summary>
        /// Specifies Activation and Deactivation operations.
        /// </summary>
        public enum eRpfOperationType : int
        {
            /// <summary>
            /// Activation.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("Activation.")] kActivation = 0,

            /// <summary>
            /// Deactivation.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("Deactivation.")] kDeactivation = 1,

            /// <summary>
            /// Sync.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("Sync.")] kSync = 2,
        };

        /// <summary>
        /// Specifies the Licensing Server proxy setting type: none or user defined.
        /// </summary>
        public enum eRpfProxySettingType : int
        {
            /// <summary>
            /// No Proxy.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("No Proxy.")] kNoProxy = 0,

            /// <summary>
            /// User Defined Proxy.
            /// </summary>
            [Ixlevik.RpFramework.Metaschema.HelpAttribute("User Defined Proxy.")] kUserProxy = 1,
        };

        /// <summary>
        /// Event delegate.
        /// </summary>
        public delegate void RpfCommunicationChannelEventHandler(string i_aString, ClientException i_exception);

        /// <summary>
        /// Multicast delegate holding every attached handler. Null means no subscriber, and that
        /// null test is what decides when the server subscription is opened or cancelled. It is
        /// read and written only under lock(this).
        /// </summary>
        private RpfCommunicationChannelEventHandler m_RpfCommunicationChannelEvent;
        /// <summary>
        /// The one outstanding subscription request; it is non-null only while at least one handler
        /// is attached, and remove takes it from here to cancel it.
        /// </summary>
        private Request m_RpfCommunicationChannelEventRequest;

        /// <summary>
        /// Notify client when communication channel between client and server has been restored.
        /// </summary>
        public event RpfCommunicationChannelEventHandler RpfCommunicationChannelEvent
        {
            // Only the first handler opens a server subscription: register is true when the
            // delegate was null before this add. Later handlers join the multicast delegate and
            // share the request already queued.
            add
            {
                bool register = false;
                lock (this)
                {
                    register = (m_RpfCommunicationChannelEvent == null);

                    m_RpfCommunicationChannelEvent += value;

                    if (register)
                    {
                        // Built with sync, implicit and interrupt all false and a single out
                        // String argument; the invoker reads that string as i_args[0] and hands it
                        // to the handlers.
                        m_RpfCommunicationChannelEventRequest = new Request(this, "RpfCommunicationChannelEvent", 
                            /*sync*/ false, /*aImplicit*/ false, /*interrupt*/ false);
                        m_RpfCommunicationChannelEventRequest.AddArg(null, typeof(String), eArgumentDirection.kOut);
                        // Routes every notification for this subscription to the invoker, which
                        // calls whatever handlers are attached at that moment.
                        m_RpfCommunicationChannelEventRequest.Callback = _RpfCommunicationChannelEventInvoker;
                    }
                }
                // Queued after the lock is released, so the context call never runs while this
                // object is locked; the request was fully set up inside the lock, so what gets
                // queued is complete.
                if (register)
                {
                    _Context.QueueRequest(m_RpfCommunicationChannelEventRequest, false);
                }
            }
            // Cancels only on the change from some handlers to none: unregister records that a
            // request and handlers existed before the removal, and the later check confirms the
            // delegate is now null. Removing a handler that was never added leaves the delegate as
            // it was and cancels nothing.
            remove
            {
                Request eventRequest = null;
                lock (this)
                {
                    bool unregister = (m_RpfCommunicationChannelEventRequest != null) && (m_RpfCommunicationChannelEvent != null);

                    m_RpfCommunicationChannelEvent -= value;

                    if (unregister && m_RpfCommunicationChannelEvent == null)
                    {
                        eventRequest = m_RpfCommunicationChannelEventRequest;
                        // Clearing the field inside the lock means a handler added afterwards sees
                        // a null delegate and opens a fresh request instead of reusing the one
                        // being cancelled.
                        m_RpfCommunicationChannelEventRequest = null;
                    }
                }
                if (eventRequest != null)
                {
                    // Marked as an event cancel and queued with true as the second argument, the
                    // one place in this class that passes true; it is also queued outside the
                    // lock.
                    eventRequest.IsEventCancel = true;

                    _Context.QueueRequest(eventRequest, true);
                }
            }
        }

        /// <summary>
        /// Callback for the subscription request. The delegate is copied under the lock and called
        /// outside it, so handlers run without the lock held and a concurrent remove cannot change
        /// the list mid-call. Nothing is raised when i_args is null, even if i_exception is set, or
        /// when no handlers remain.
        /// </summary>
        private void _RpfCommunicationChannelEventInvoker(object[] i_args, ClientException i_exception)
        {
            RpfCommunicationChannelEventHandler eventDelegate;

            lock (this)
            {
                eventDelegate = m_RpfCommunicationChannelEvent;
            }

            if (i_args != null && eventDelegate != null)
            {
                // Index 0 is the single out String added when the subscription was built; the
                // exception is passed on exactly as received.
                eventDelegate((string)i_args[0], i_exception);
            }
        }

        /// <summary>
        /// Creates a new session object in the given context.
        /// </summary>
        public static IxLicManagementSession _Create(ITransactionContext i_context)
        {
            // Asks the context for a new proxy object of this type. This differs from the static
            // Create operation below, which queues a request and returns the session through its
            // out argument.
            return (IxLicManagementSession)i_context.CreateNewObject(typeof(IxLicManagementSession));
        }

        /// <summary>
        /// Creates or gets the session object with the given id in the given context.
        /// </summary>
        public static IxLicManagementSession _Create(ITransactionContext i_context, Guid i_objectId)
        {
            // Passes the id through to CreateOrGetObject, unlike the overload above, which takes
            // no id and uses CreateNewObject.
            return (IxLicManagementSession)i_context.CreateOrGetObject(typeof(IxLicManagementSession), i_objectId);
        }

        /// <summary>
        /// Protected, so outside code obtains instances through the _Create helpers and the context
        /// rather than through new.
        /// </summary>
        protected IxLicManagementSession(ITransactionContext i_context, Guid i_objectId) : base(i_context, i_objectId)
        {
            init();
        }

        private void init()
        {
        }

        /// <summary>
        /// Returns the shared static schema, so every instance reports the same schema object.
        /// </summary>
        public override SchemaNode _Schema
        {
            get { return ms_metaSchema; }
        }

        /// <summary>
        /// Returns the map built in the static constructor; it is a ReadOnlyDictionary, so
        /// instances cannot add or change entries through it.
        /// </summary>
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
        {
            get { return ms_propertyMetadataMap; }
        }

        /// <summary>
        /// Returns single instance.
        /// </summary>
        /// <param name='i_clientId'>A guid identifying the client.</param>
        /// <param name='i_hostInfo'>The host info.</param>
        /// <param name='o_session'>The created session.</param>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(0)]
        [HelpAttribute("Returns single instance.")]
        public static void Create([HelpAttribute("A guid identifying the client.")] Guid i_clientId, [HelpAttribute("The host info.")] RpfHostInfo i_hostInfo, [HelpAttribute("The created session.")] IxLicManagementSession o_session, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Non-blocking entry point: results arrive only through i_callBack. o_session is sent
            // as the out slot but is not written back by this method.
            Create(i_clientId, i_hostInfo, o_session, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of Create method, generated for convenience.
        /// Returns single instance.
        /// </summary>
        /// <param name='i_clientId'>A guid identifying the client.</param>
        /// <param name='i_hostInfo'>The host info.</param>
        /// <param name='o_session'>The created session.</param>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(0)]
        [HelpAttribute("Returns single instance.")]
        public static void Create([HelpAttribute("A guid identifying the client.")] Guid i_clientId, [HelpAttribute("The host info.")] RpfHostInfo i_hostInfo, [HelpAttribute("The created session.")] ref IxLicManagementSession o_session, ITransactionContext i_context)
        {
            // Blocking pattern used by every blocking overload in this class: a GenericCallback
            // bound to the context collects the reply, the request is built with sync true, and
            // WaitOne holds the calling thread until the callback fires.
            GenericCallback callback = new GenericCallback(i_context);
            Create(i_clientId, i_hostInfo, o_session, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            // callback[0] is the first out argument. The caller's variable now holds whatever
            // session the reply carried, which need not be the object passed in.
            o_session = (IxLicManagementSession)callback[0];
        }

        /// <summary>
        /// Targets typeof(IxLicManagementSession) instead of an instance, since no session exists
        /// yet. Arguments are added in parameter order with their directions: client id and host
        /// info in, session out.
        /// </summary>
        private static void Create(Guid i_clientId, RpfHostInfo i_hostInfo, IxLicManagementSession o_session, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "Create", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_clientId, typeof(Guid), eArgumentDirection.kIn);
            request.AddArg(i_hostInfo, typeof(RpfHostInfo), eArgumentDirection.kIn);
            request.AddArg(o_session, typeof(IxLicManagementSession), eArgumentDirection.kOut);

            // The second argument is false here, as on every ordinary call in this class; only the
            // event cancellation passes true.
            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Get version.
        /// </summary>
        /// <param name='o_version'>The version.</param>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(1)]
        public static void GetVersion(string o_version, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static, so it needs an explicit context; the version string comes back as the only
            // argument of the request.
            GetVersion(o_version, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetVersion method, generated for convenience.
        /// Get version.
        /// </summary>
        /// <param name='o_version'>The version.</param>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(1)]
        public static void GetVersion(ref string o_version, ITransactionContext i_context)
        {
            // o_version is sent in the out slot and then overwritten with callback[0] after
            // WaitOne, so its incoming value does not survive.
            GenericCallback callback = new GenericCallback(i_context);
            GetVersion(o_version, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_version = (string)callback[0];
        }

        private static void GetVersion(string o_version, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetVersion", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_version, typeof(String), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Get license server's host id.
        /// </summary>
        /// <param name='o_result'>The license server host id.</param>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(2)]
        public static void GetHostId(RpfHostIdResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static query with no input; its reply shares a type with both Ixlevik host-id calls
            // further down.
            GetHostId(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetHostId method, generated for convenience.
        /// Get license server's host id.
        /// </summary>
        /// <param name='o_result'>The license server host id.</param>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(2)]
        public static void GetHostId(ref RpfHostIdResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetHostId(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfHostIdResponse)callback[0];
        }

        /// <summary>
        /// The response object is the only argument, added as out; the request carries no in
        /// arguments.
        /// </summary>
        private static void GetHostId(RpfHostIdResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetHostId", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfHostIdResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Get logged user information.
        /// </summary>
        /// <param name='o_result'>The user logged in info.</param>
        [DisplayOrderAttribute(3)]
        public void GetUserLoggedInfo(RpfLoggedUserResponse o_result, ArgumentsCallback i_callBack)
        {
            // Instance method: the request targets this session, so it needs a session obtained
            // from Create or the _Create helpers, and it queues on the session's own _Context
            // rather than on a passed context.
            GetUserLoggedInfo(o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of GetUserLoggedInfo method, generated for convenience.
        /// Get logged user information.
        /// </summary>
        /// <param name='o_result'>The user logged in info.</param>
        [DisplayOrderAttribute(3)]
        public void GetUserLoggedInfo(ref RpfLoggedUserResponse o_result)
        {
            // The GenericCallback is built on this session's _Context, the same context the
            // private overload queues on.
            GenericCallback callback = new GenericCallback(_Context);
            GetUserLoggedInfo(o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfLoggedUserResponse)callback[0];
        }

        private void GetUserLoggedInfo(RpfLoggedUserResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            // The context is read once into a local, so the whole call builds and queues on that
            // one context.
            ITransactionContext context = _Context;
            Request request = new Request(this, "GetUserLoggedInfo", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfLoggedUserResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        [DisplayOrderAttribute(4)]
        public void SetUserLoggedInfo(RpfLoggedUserInfo i_user, RpfLoggedUserResponse o_result, ArgumentsCallback i_callBack)
        {
            // Sends user details in; the reply comes back in the same response type that
            // GetUserLoggedInfo returns.
            SetUserLoggedInfo(i_user, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of SetUserLoggedInfo method, generated for convenience.
        /// </summary>
        [DisplayOrderAttribute(4)]
        public void SetUserLoggedInfo(RpfLoggedUserInfo i_user, ref RpfLoggedUserResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            SetUserLoggedInfo(i_user, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            // Index 0 is read even though the in argument i_user was added first. The cast to
            // RpfLoggedUserResponse would fail if the index counted i_user, so the callback's
            // indices count out arguments only, in the order they were added.
            o_result = (RpfLoggedUserResponse)callback[0];
        }

        /// <summary>
        /// In argument first, then the reply out, matching the parameter order of the public
        /// overloads.
        /// </summary>
        private void SetUserLoggedInfo(RpfLoggedUserInfo i_user, RpfLoggedUserResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "SetUserLoggedInfo", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_user, typeof(RpfLoggedUserInfo), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfLoggedUserResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Sets user authentication settings for KMS.
        /// </summary>
        [DisplayOrderAttribute(5)]
        public void SetUserAuthSettings(RpfUserAuthSettings i_userAuthSettings, RpfUserAuthSettingsResponse o_result, ArgumentsCallback i_callBack)
        {
            // Settings go in and a settings reply comes out; the reply type is the same one
            // GetUserAuthSettings returns.
            SetUserAuthSettings(i_userAuthSettings, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of SetUserAuthSettings method, generated for convenience.
        /// Sets user authentication settings for KMS.
        /// </summary>
        [DisplayOrderAttribute(5)]
        public void SetUserAuthSettings(RpfUserAuthSettings i_userAuthSettings, ref RpfUserAuthSettingsResponse o_result)
        {
            // Same blocking pattern on this session's _Context; the reply is the first and only
            // out argument, hence index 0.
            GenericCallback callback = new GenericCallback(_Context);
            SetUserAuthSettings(i_userAuthSettings, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfUserAuthSettingsResponse)callback[0];
        }

        /// <summary>
        /// Both arguments are passed by reference to the request as given; nothing here checks
        /// authRequired before sending.
        /// </summary>
        private void SetUserAuthSettings(RpfUserAuthSettings i_userAuthSettings, RpfUserAuthSettingsResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "SetUserAuthSettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_userAuthSettings, typeof(RpfUserAuthSettings), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfUserAuthSettingsResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Gets the client available user authentication settings desired by the the license server administrator.
        /// </summary>
        [DisplayOrderAttribute(6)]
        public void GetUserAuthSettings(RpfUserAuthSettingsResponse o_result, ArgumentsCallback i_callBack)
        {
            // Takes no input besides the out reply; authRequired inside the reply defaults to
            // false until the server fills it.
            GetUserAuthSettings(o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of GetUserAuthSettings method, generated for convenience.
        /// Gets the client available user authentication settings desired by the the license server 
        /// administrator.
        /// </summary>
        [DisplayOrderAttribute(6)]
        public void GetUserAuthSettings(ref RpfUserAuthSettingsResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            GetUserAuthSettings(o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfUserAuthSettingsResponse)callback[0];
        }

        /// <summary>
        /// The single out argument is the whole RpfUserAuthSettingsResponse, not the bare settings
        /// struct.
        /// </summary>
        private void GetUserAuthSettings(RpfUserAuthSettingsResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "GetUserAuthSettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfUserAuthSettingsResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Activates the specified licenses list. <p>
        /// Returns RpfFulfillResponse object.<br />
        /// Throws ClientException.</p>
        /// </summary>
        /// <param name='i_fulfillList'>A list containing the activation codes and quantities to be activated.</param>
        [DisplayOrderAttribute(7)]
        public void ActivateLicenses(RpfFulfillRequestList i_fulfillList, RpfFulfillResponse o_result, ArgumentsCallback i_callBack)
        {
            // An empty i_fulfillList is still sent; no check on the count of lines or their
            // quantities happens before the request is queued.
            ActivateLicenses(i_fulfillList, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of ActivateLicenses method, generated for convenience.
        /// Activates the specified licenses list. <p>
        /// Returns RpfFulfillResponse object.<br />
        /// Throws ClientException.</p>
        /// </summary>
        /// <param name='i_fulfillList'>A list containing the activation codes and quantities to be activated.</param>
        [DisplayOrderAttribute(7)]
        public void ActivateLicenses(RpfFulfillRequestList i_fulfillList, ref RpfFulfillResponse o_result)
        {
            // The fulfilment list is an in argument and is not copied back; only the reply at
            // index 0 replaces o_result.
            GenericCallback callback = new GenericCallback(_Context);
            ActivateLicenses(i_fulfillList, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfFulfillResponse)callback[0];
        }

        /// <summary>
        /// The list travels as one in argument of type RpfFulfillRequestList, not as one argument
        /// per line.
        /// </summary>
        private void ActivateLicenses(RpfFulfillRequestList i_fulfillList, RpfFulfillResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "ActivateLicenses", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_fulfillList, typeof(RpfFulfillRequestList), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfFulfillResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Deactivates the specified licenses list. <p>
        /// Returns RpfFulfillResponse object.<br />
        /// Throws ClientException.</p>
        /// </summary>
        /// <param name='i_fulfillList'>A list containing the activation codes and quantities to be deactivated.</param>
        [DisplayOrderAttribute(8)]
        public void DeactivateLicenses(RpfFulfillRequestList i_fulfillList, RpfFulfillResponse o_result, ArgumentsCallback i_callBack)
        {
            // Same argument layout as ActivateLicenses; only the method name in the request
            // differs, and that name is what selects deactivation.
            DeactivateLicenses(i_fulfillList, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of DeactivateLicenses method, generated for convenience.
        /// Deactivates the specified licenses list. <p>
        /// Returns RpfFulfillResponse object.<br />
        /// Throws ClientException.</p>
        /// </summary>
        /// <param name='i_fulfillList'>A list containing the activation codes and quantities to be deactivated.</param>
        [DisplayOrderAttribute(8)]
        public void DeactivateLicenses(RpfFulfillRequestList i_fulfillList, ref RpfFulfillResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            DeactivateLicenses(i_fulfillList, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfFulfillResponse)callback[0];
        }

        /// <summary>
        /// List in, reply out, queued on this session's _Context like the other instance calls.
        /// </summary>
        private void DeactivateLicenses(RpfFulfillRequestList i_fulfillList, RpfFulfillResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "DeactivateLicenses", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_fulfillList, typeof(RpfFulfillRequestList), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfFulfillResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Sync license information with Fulfillment Router. <p>
        /// Returns RpfFulfillResponse object.<br />
        /// Throws ClientException.</p>
        /// </summary>
        [DisplayOrderAttribute(9)]
        public void SyncLicenses(RpfFulfillResponse o_result, ArgumentsCallback i_callBack)
        {
            // Takes no input besides the reply object; the request carries a single out argument.
            SyncLicenses(o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of SyncLicenses method, generated for convenience.
        /// Sync license information with Fulfillment Router. <p>
        /// Returns RpfFulfillResponse object.<br />
        /// Throws ClientException.</p>
        /// </summary>
        [DisplayOrderAttribute(9)]
        public void SyncLicenses(ref RpfFulfillResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            SyncLicenses(o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfFulfillResponse)callback[0];
        }

        /// <summary>
        /// Instance call on this session, sharing its reply type with ActivateLicenses and
        /// DeactivateLicenses.
        /// </summary>
        private void SyncLicenses(RpfFulfillResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "SyncLicenses", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfFulfillResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Gets the floating licenses usage information.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(10)]
        public static void GetFloatingStats(RpfFloatingFeatureInfoResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static, like the other read-only queries; the whole feature and user tree comes back
            // in one out argument.
            GetFloatingStats(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetFloatingStats method, generated for convenience.
        /// Gets the floating licenses usage information.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(10)]
        public static void GetFloatingStats(ref RpfFloatingFeatureInfoResponse o_result, ITransactionContext i_context)
        {
            // The reply replaces o_result after WaitOne, with its stats list nested inside.
            GenericCallback callback = new GenericCallback(i_context);
            GetFloatingStats(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfFloatingFeatureInfoResponse)callback[0];
        }

        private static void GetFloatingStats(RpfFloatingFeatureInfoResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetFloatingStats", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfFloatingFeatureInfoResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Gets the installed licenses list.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(11)]
        public static void GetInstalledLicenseInfoList(RpfLicenseInfoResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static query; the reply's list uses the error property name errorInfo, not error.
            GetInstalledLicenseInfoList(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetInstalledLicenseInfoList method, generated for convenience.
        /// Gets the installed licenses list.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(11)]
        public static void GetInstalledLicenseInfoList(ref RpfLicenseInfoResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetInstalledLicenseInfoList(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfLicenseInfoResponse)callback[0];
        }

        /// <summary>
        /// A single out argument; no filter or paging value is sent, so the request has no in
        /// arguments.
        /// </summary>
        private static void GetInstalledLicenseInfoList(RpfLicenseInfoResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetInstalledLicenseInfoList", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfLicenseInfoResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Acts for another server: i_remoteServer is an RpfLicenseServerInfo, the same struct type
        /// GetLicenseServerInfo returns inside its reply, sent together with the fulfilment list.
        /// </summary>
        [DisplayOrderAttribute(12)]
        public void ActivateProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfFulfillRequestList i_fulfillmentList, RpfProxyFulfillResponse o_result, ArgumentsCallback i_callBack)
        {
            ActivateProxyLicenses(i_remoteServer, i_fulfillmentList, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of ActivateProxyLicenses method, generated for convenience.
        /// </summary>
        [DisplayOrderAttribute(12)]
        public void ActivateProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfFulfillRequestList i_fulfillmentList, ref RpfProxyFulfillResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            ActivateProxyLicenses(i_remoteServer, i_fulfillmentList, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfProxyFulfillResponse)callback[0];
        }

        /// <summary>
        /// Three arguments in this order: remote server in, fulfilment list in, reply out. The
        /// blocking overload still reads index 0 because the reply is the only out argument.
        /// </summary>
        private void ActivateProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfFulfillRequestList i_fulfillmentList, RpfProxyFulfillResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "ActivateProxyLicenses", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_remoteServer, typeof(RpfLicenseServerInfo), eArgumentDirection.kIn);
            request.AddArg(i_fulfillmentList, typeof(RpfFulfillRequestList), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfProxyFulfillResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Same inputs as ActivateProxyLicenses; only the method name sent differs.
        /// </summary>
        [DisplayOrderAttribute(13)]
        public void DeactivateProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfFulfillRequestList i_fulfillmentList, RpfProxyFulfillResponse o_result, ArgumentsCallback i_callBack)
        {
            DeactivateProxyLicenses(i_remoteServer, i_fulfillmentList, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of DeactivateProxyLicenses method, generated for convenience.
        /// </summary>
        [DisplayOrderAttribute(13)]
        public void DeactivateProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfFulfillRequestList i_fulfillmentList, ref RpfProxyFulfillResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            DeactivateProxyLicenses(i_remoteServer, i_fulfillmentList, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfProxyFulfillResponse)callback[0];
        }

        /// <summary>
        /// Remote server and list go in ahead of the reply, keeping the parameter order of the
        /// public overloads.
        /// </summary>
        private void DeactivateProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfFulfillRequestList i_fulfillmentList, RpfProxyFulfillResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "DeactivateProxyLicenses", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_remoteServer, typeof(RpfLicenseServerInfo), eArgumentDirection.kIn);
            request.AddArg(i_fulfillmentList, typeof(RpfFulfillRequestList), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfProxyFulfillResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Needs only the remote server description; no fulfilment list is sent for a sync.
        /// </summary>
        [DisplayOrderAttribute(14)]
        public void SyncProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfProxyFulfillResponse o_result, ArgumentsCallback i_callBack)
        {
            SyncProxyLicenses(i_remoteServer, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of SyncProxyLicenses method, generated for convenience.
        /// </summary>
        [DisplayOrderAttribute(14)]
        public void SyncProxyLicenses(RpfLicenseServerInfo i_remoteServer, ref RpfProxyFulfillResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            SyncProxyLicenses(i_remoteServer, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfProxyFulfillResponse)callback[0];
        }

        /// <summary>
        /// Two arguments: remote server in, reply out.
        /// </summary>
        private void SyncProxyLicenses(RpfLicenseServerInfo i_remoteServer, RpfProxyFulfillResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "SyncProxyLicenses", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_remoteServer, typeof(RpfLicenseServerInfo), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfProxyFulfillResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Takes license text as a plain string; licenseContent in RpfProxyFulfillResponse has this
        /// same type.
        /// </summary>
        [DisplayOrderAttribute(15)]
        public void ImportProxyLicense(string i_licenseContent, RpfImportProxyLicenseResponse o_result, ArgumentsCallback i_callBack)
        {
            ImportProxyLicense(i_licenseContent, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of ImportProxyLicense method, generated for convenience.
        /// </summary>
        [DisplayOrderAttribute(15)]
        public void ImportProxyLicense(string i_licenseContent, ref RpfImportProxyLicenseResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            ImportProxyLicense(i_licenseContent, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfImportProxyLicenseResponse)callback[0];
        }

        /// <summary>
        /// The string is sent as given; an empty or null string is not rejected before queuing.
        /// </summary>
        private void ImportProxyLicense(string i_licenseContent, RpfImportProxyLicenseResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "ImportProxyLicense", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_licenseContent, typeof(String), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfImportProxyLicenseResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(16)]
        public static void GetLicenseServerInfo(Guid i_sessionId, RpfLicenseServerInfoResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static, yet it takes a session id Guid as an in argument, so the session is
            // identified by that value rather than by calling on a session object.
            GetLicenseServerInfo(i_sessionId, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetLicenseServerInfo method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(16)]
        public static void GetLicenseServerInfo(Guid i_sessionId, ref RpfLicenseServerInfoResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetLicenseServerInfo(i_sessionId, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfLicenseServerInfoResponse)callback[0];
        }

        /// <summary>
        /// Guid in, reply out; the Guid is sent as passed, with no check for Guid.Empty.
        /// </summary>
        private static void GetLicenseServerInfo(Guid i_sessionId, RpfLicenseServerInfoResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetLicenseServerInfo", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_sessionId, typeof(Guid), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfLicenseServerInfoResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Imports a license file to the client's library through offline activation or deactivation method.
        /// </summary>
        [DisplayOrderAttribute(17)]
        public void ImportLicenseFile(string i_licensePath, string i_licenseContent, RpfImportLicenseFileResponse o_result, ArgumentsCallback i_callBack)
        {
            // Sends both a path and the file content as strings; this method reads neither, and
            // both go out as given, path first.
            ImportLicenseFile(i_licensePath, i_licenseContent, o_result, i_callBack, /*sync*/ false);
        }

        /// <summary>
        /// Blocking version of ImportLicenseFile method, generated for convenience.
        /// Imports a license file to the client's library through offline activation or deactivation method.
        /// </summary>
        [DisplayOrderAttribute(17)]
        public void ImportLicenseFile(string i_licensePath, string i_licenseContent, ref RpfImportLicenseFileResponse o_result)
        {
            GenericCallback callback = new GenericCallback(_Context);
            ImportLicenseFile(i_licensePath, i_licenseContent, o_result, callback.Callback, /*sync*/ true);
            callback.WaitOne();
            o_result = (RpfImportLicenseFileResponse)callback[0];
        }

        /// <summary>
        /// Argument order is path, content, reply; the reply's operationType defaults to
        /// kActivation if left unset.
        /// </summary>
        private void ImportLicenseFile(string i_licensePath, string i_licenseContent, RpfImportLicenseFileResponse o_result, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = _Context;
            Request request = new Request(this, "ImportLicenseFile", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_licensePath, typeof(String), eArgumentDirection.kIn);
            request.AddArg(i_licenseContent, typeof(String), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfImportLicenseFileResponse), eArgumentDirection.kOut);

            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Returns the last confirmation code from the Fulfillment Router when 
        /// using Offline activation/deactivation method
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(18)]
        public static void GetLastConfirmationCode(RpfConfirmationCodeResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static query with a single out reply holding the last confirmation code and the last
            // imported file.
            GetLastConfirmationCode(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetLastConfirmationCode method, generated for convenience.
        /// Returns the last confirmation code from the Fulfillment Router when 
        /// using Offline activation/deactivation method
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(18)]
        public static void GetLastConfirmationCode(ref RpfConfirmationCodeResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetLastConfirmationCode(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfConfirmationCodeResponse)callback[0];
        }

        /// <summary>
        /// No in arguments; only the reply slot is added.
        /// </summary>
        private static void GetLastConfirmationCode(RpfConfirmationCodeResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetLastConfirmationCode", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfConfirmationCodeResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Generates a Offline Activation or Offline Deactivation request
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(19)]
        public static void GenerateOfflineRequest(RpfFulfillRequestList i_fulfillRequests, eRpfOperationType i_opType, RpfOfflineRequest o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // i_opType picks the kind of request. eRpfOperationType also has kSync, and this
            // method passes any value through without limiting it to activation or deactivation.
            GenerateOfflineRequest(i_fulfillRequests, i_opType, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GenerateOfflineRequest method, generated for convenience.
        /// Generates a Offline Activation or Offline Deactivation request
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(19)]
        public static void GenerateOfflineRequest(RpfFulfillRequestList i_fulfillRequests, eRpfOperationType i_opType, ref RpfOfflineRequest o_result, ITransactionContext i_context)
        {
            // The reply is an RpfOfflineRequest whose generatedRequest holds the produced text,
            // read back at index 0.
            GenericCallback callback = new GenericCallback(i_context);
            GenerateOfflineRequest(i_fulfillRequests, i_opType, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfOfflineRequest)callback[0];
        }

        /// <summary>
        /// Three arguments: request list in, operation type in, reply out.
        /// </summary>
        private static void GenerateOfflineRequest(RpfFulfillRequestList i_fulfillRequests, eRpfOperationType i_opType, RpfOfflineRequest o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GenerateOfflineRequest", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_fulfillRequests, typeof(RpfFulfillRequestList), eArgumentDirection.kIn);
            request.AddArg(i_opType, typeof(eRpfOperationType), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfOfflineRequest), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Diagnose the license server components.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(20)]
        public static void Diagnose(eDiagnoseComponent i_component, RpfDiagnoseResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // i_component picks one of kFneServer, kNoded or kFRConnection; each call sends
            // exactly one component value.
            Diagnose(i_component, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of Diagnose method, generated for convenience.
        /// Diagnose the license server components.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(20)]
        public static void Diagnose(eDiagnoseComponent i_component, ref RpfDiagnoseResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            Diagnose(i_component, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfDiagnoseResponse)callback[0];
        }

        /// <summary>
        /// The enum is sent as an in argument ahead of the reply.
        /// </summary>
        private static void Diagnose(eDiagnoseComponent i_component, RpfDiagnoseResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "Diagnose", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_component, typeof(eDiagnoseComponent), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfDiagnoseResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <summary>
        /// Collect logs from License Server for diagnostics.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(21)]
        public static void CollectDiagnostics(RemoteFile o_diagnosticsZipFile, RpfDiagnoseResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Two out arguments: the zip file handle first, the diagnose reply second.
            CollectDiagnostics(o_diagnosticsZipFile, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of CollectDiagnostics method, generated for convenience.
        /// Collect logs from License Server for diagnostics.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(21)]
        public static void CollectDiagnostics(RemoteFile o_diagnosticsZipFile, ref RpfDiagnoseResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            CollectDiagnostics(o_diagnosticsZipFile, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            // Index 1 because the RemoteFile was added first. o_diagnosticsZipFile is not a ref
            // parameter, so nothing is copied back into it; the caller keeps the object it passed
            // in.
            o_result = (RpfDiagnoseResponse)callback[1];
        }

        /// <summary>
        /// Both arguments are out; the request has no in arguments.
        /// </summary>
        private static void CollectDiagnostics(RemoteFile o_diagnosticsZipFile, RpfDiagnoseResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "CollectDiagnostics", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_diagnosticsZipFile, typeof(RemoteFile), eArgumentDirection.kOut);
            request.AddArg(o_result, typeof(RpfDiagnoseResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(22)]
        public static void GetServerSettings(RpfServerSettingsResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static query whose reply holds frUrl along with status and errorInfo.
            GetServerSettings(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetServerSettings method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(22)]
        public static void GetServerSettings(ref RpfServerSettingsResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetServerSettings(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfServerSettingsResponse)callback[0];
        }

        /// <summary>
        /// Single out argument; no in arguments are sent.
        /// </summary>
        private static void GetServerSettings(RpfServerSettingsResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetServerSettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfServerSettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(23)]
        public static void MigrateHost(RpfServerMigrationResponse o_result, string i_offlineMigrationResponse, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Parameter order puts the out reply before the in string, and the request keeps that
            // same order.
            MigrateHost(o_result, i_offlineMigrationResponse, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of MigrateHost method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(23)]
        public static void MigrateHost(ref RpfServerMigrationResponse o_result, string i_offlineMigrationResponse, ITransactionContext i_context)
        {
            // Index 0 because the reply is the first and only out argument, even though a string
            // follows it as an in argument.
            GenericCallback callback = new GenericCallback(i_context);
            MigrateHost(o_result, i_offlineMigrationResponse, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfServerMigrationResponse)callback[0];
        }

        /// <summary>
        /// The reply is added before i_offlineMigrationResponse; moving the AddArg calls would
        /// change the order the arguments are sent in.
        /// </summary>
        private static void MigrateHost(RpfServerMigrationResponse o_result, string i_offlineMigrationResponse, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "MigrateHost", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfServerMigrationResponse), eArgumentDirection.kOut);
            request.AddArg(i_offlineMigrationResponse, typeof(String), eArgumentDirection.kIn);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(24)]
        public static void ForceCompleteMigration(RpfServerMigrationResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Takes no input; its reply type is the same as that of MigrateHost.
            ForceCompleteMigration(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of ForceCompleteMigration method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(24)]
        public static void ForceCompleteMigration(ref RpfServerMigrationResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            ForceCompleteMigration(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfServerMigrationResponse)callback[0];
        }

        /// <summary>
        /// A single out argument, queued on the passed context.
        /// </summary>
        private static void ForceCompleteMigration(RpfServerMigrationResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "ForceCompleteMigration", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfServerMigrationResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(25)]
        public static void GetLastMigrationResponse(RpfServerMigrationResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Fetches the stored migration reply without sending anything; the reply type is
            // shared with MigrateHost.
            GetLastMigrationResponse(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetLastMigrationResponse method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(25)]
        public static void GetLastMigrationResponse(ref RpfServerMigrationResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetLastMigrationResponse(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfServerMigrationResponse)callback[0];
        }

        /// <summary>
        /// Single out argument; no in arguments.
        /// </summary>
        private static void GetLastMigrationResponse(RpfServerMigrationResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetLastMigrationResponse", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfServerMigrationResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(26)]
        public static void DisableMigrationReport(ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // No arguments and no reply payload: the callback only signals completion.
            DisableMigrationReport(i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of DisableMigrationReport method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(26)]
        public static void DisableMigrationReport(ITransactionContext i_context)
        {
            // With nothing to copy back, this overload returns as soon as WaitOne does.
            GenericCallback callback = new GenericCallback(i_context);
            DisableMigrationReport(callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
        }

        /// <summary>
        /// The request has no AddArg calls at all; the method name alone identifies the operation.
        /// </summary>
        private static void DisableMigrationReport(ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "DisableMigrationReport", i_sync);
            request.Callback = i_callBack;

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(27)]
        public static void GetIxlevikWinHostid(RpfHostIdResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static host-id query whose reply type is shared with GetHostId.
            GetIxlevikWinHostid(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetIxlevikWinHostid method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(27)]
        public static void GetIxlevikWinHostid(ref RpfHostIdResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetIxlevikWinHostid(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfHostIdResponse)callback[0];
        }

        /// <summary>
        /// Single out argument, reply only.
        /// </summary>
        private static void GetIxlevikWinHostid(RpfHostIdResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetIxlevikWinHostid", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfHostIdResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(28)]
        public static void GetIxlevikWinHostidV2(RpfHostIdResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Same shape as GetIxlevikWinHostid; the two differ only in the method name sent.
            GetIxlevikWinHostidV2(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetIxlevikWinHostidV2 method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(28)]
        public static void GetIxlevikWinHostidV2(ref RpfHostIdResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetIxlevikWinHostidV2(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfHostIdResponse)callback[0];
        }

        /// <summary>
        /// Identical to the request above apart from the name GetIxlevikWinHostidV2.
        /// </summary>
        private static void GetIxlevikWinHostidV2(RpfHostIdResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetIxlevikWinHostidV2", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfHostIdResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(29)]
        public static void GetMigrationOfflineData(RpfMigrationOfflineDataResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Static query; the reply's data string comes back alongside status and errorInfo.
            GetMigrationOfflineData(o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetMigrationOfflineData method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(29)]
        public static void GetMigrationOfflineData(ref RpfMigrationOfflineDataResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetMigrationOfflineData(o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfMigrationOfflineDataResponse)callback[0];
        }

        /// <summary>
        /// Single out argument, no inputs.
        /// </summary>
        private static void GetMigrationOfflineData(RpfMigrationOfflineDataResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetMigrationOfflineData", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfMigrationOfflineDataResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(30)]
        public static void GetEntitlementCodeInfo(RpfEntitlementCodeResponse o_result, string i_entitlementCode, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // The reply parameter comes before the entitlement code, and the request mirrors that
            // order.
            GetEntitlementCodeInfo(o_result, i_entitlementCode, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetEntitlementCodeInfo method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(30)]
        public static void GetEntitlementCodeInfo(ref RpfEntitlementCodeResponse o_result, string i_entitlementCode, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetEntitlementCodeInfo(o_result, i_entitlementCode, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            // Index 0 holds the reply because it is the only out argument, even though the code
            // string follows it.
            o_result = (RpfEntitlementCodeResponse)callback[0];
        }

        /// <summary>
        /// Out reply first, then the code in; the code is sent as passed, with no check for null or
        /// empty.
        /// </summary>
        private static void GetEntitlementCodeInfo(RpfEntitlementCodeResponse o_result, string i_entitlementCode, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetEntitlementCodeInfo", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfEntitlementCodeResponse), eArgumentDirection.kOut);
            request.AddArg(i_entitlementCode, typeof(String), eArgumentDirection.kIn);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(31)]
        public static void GetActivationCodeInfo(RpfActivationCodeInfoResponse o_result, string i_activationCode, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Same layout as GetEntitlementCodeInfo: reply first, activation code second.
            GetActivationCodeInfo(o_result, i_activationCode, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetActivationCodeInfo method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(31)]
        public static void GetActivationCodeInfo(ref RpfActivationCodeInfoResponse o_result, string i_activationCode, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetActivationCodeInfo(o_result, i_activationCode, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            // The reply has no error object, so a false status here comes with no message to show.
            o_result = (RpfActivationCodeInfoResponse)callback[0];
        }

        /// <summary>
        /// Out reply first, then the activation code in.
        /// </summary>
        private static void GetActivationCodeInfo(RpfActivationCodeInfoResponse o_result, string i_activationCode, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetActivationCodeInfo", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_result, typeof(RpfActivationCodeInfoResponse), eArgumentDirection.kOut);
            request.AddArg(i_activationCode, typeof(String), eArgumentDirection.kIn);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(32)]
        public static void SetProxySettings(RpfProxySettings i_settings, RpfProxySettingsResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Settings go in and an RpfProxySettingsResponse comes out, the reply type shared by
            // the six proxy, cloud-status and license-stats calls.
            SetProxySettings(i_settings, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of SetProxySettings method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(32)]
        public static void SetProxySettings(RpfProxySettings i_settings, ref RpfProxySettingsResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            SetProxySettings(i_settings, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfProxySettingsResponse)callback[0];
        }

        /// <summary>
        /// Settings in, reply out; enabledSetting is sent as set, kNoProxy unless the caller
        /// changed it.
        /// </summary>
        private static void SetProxySettings(RpfProxySettings i_settings, RpfProxySettingsResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "SetProxySettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_settings, typeof(RpfProxySettings), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfProxySettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(33)]
        public static void GetProxySettings(RpfProxySettingsResponse o_settings, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // The parameter is named o_settings but typed as the whole reply, so the settings
            // themselves sit under o_settings.settings.
            GetProxySettings(o_settings, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetProxySettings method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(33)]
        public static void GetProxySettings(ref RpfProxySettingsResponse o_settings, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetProxySettings(o_settings, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_settings = (RpfProxySettingsResponse)callback[0];
        }

        /// <summary>
        /// Single out argument; the request has no inputs.
        /// </summary>
        private static void GetProxySettings(RpfProxySettingsResponse o_settings, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetProxySettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_settings, typeof(RpfProxySettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(34)]
        public static void GetCloudCentralStatus(RpfProxySettingsResponse o_settings, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Returns RpfProxySettingsResponse like GetProxySettings; only the method name in the
            // request differs.
            GetCloudCentralStatus(o_settings, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetCloudCentralStatus method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(34)]
        public static void GetCloudCentralStatus(ref RpfProxySettingsResponse o_settings, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetCloudCentralStatus(o_settings, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_settings = (RpfProxySettingsResponse)callback[0];
        }

        /// <summary>
        /// Single out argument, queued on the passed context.
        /// </summary>
        private static void GetCloudCentralStatus(RpfProxySettingsResponse o_settings, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetCloudCentralStatus", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_settings, typeof(RpfProxySettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(35)]
        public static void SetCloudCentralStatus(RpfProxySettings i_settings, RpfProxySettingsResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Takes RpfProxySettings as input like SetProxySettings; only the method name sent
            // differs.
            SetCloudCentralStatus(i_settings, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of SetCloudCentralStatus method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(35)]
        public static void SetCloudCentralStatus(RpfProxySettings i_settings, ref RpfProxySettingsResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            SetCloudCentralStatus(i_settings, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfProxySettingsResponse)callback[0];
        }

        /// <summary>
        /// Settings in, reply out, same order as SetProxySettings.
        /// </summary>
        private static void SetCloudCentralStatus(RpfProxySettings i_settings, RpfProxySettingsResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "SetCloudCentralStatus", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_settings, typeof(RpfProxySettings), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfProxySettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(36)]
        public static void SetLicenseStatsServerSettings(RpfProxySettings i_settings, RpfProxySettingsResponse o_result, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Same argument types and order as SetProxySettings, under the name
            // SetLicenseStatsServerSettings.
            SetLicenseStatsServerSettings(i_settings, o_result, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of SetLicenseStatsServerSettings method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(36)]
        public static void SetLicenseStatsServerSettings(RpfProxySettings i_settings, ref RpfProxySettingsResponse o_result, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            SetLicenseStatsServerSettings(i_settings, o_result, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_result = (RpfProxySettingsResponse)callback[0];
        }

        /// <summary>
        /// Settings in, reply out; the reply is read back at index 0 by the blocking overload.
        /// </summary>
        private static void SetLicenseStatsServerSettings(RpfProxySettings i_settings, RpfProxySettingsResponse o_result, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "SetLicenseStatsServerSettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_settings, typeof(RpfProxySettings), eArgumentDirection.kIn);
            request.AddArg(o_result, typeof(RpfProxySettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(37)]
        public static void GetLicenseStatsServerSettings(RpfProxySettingsResponse o_settings, ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // Mirrors GetProxySettings: the o_settings parameter is the full reply, with its
            // payload under settings.
            GetLicenseStatsServerSettings(o_settings, i_callBack, /*sync*/ false, i_context);
        }

        /// <summary>
        /// Blocking version of GetLicenseStatsServerSettings method, generated for convenience.
        /// </summary>
        /// <param name='i_context'>Context to use for the command.</param>
        [DisplayOrderAttribute(37)]
        public static void GetLicenseStatsServerSettings(ref RpfProxySettingsResponse o_settings, ITransactionContext i_context)
        {
            GenericCallback callback = new GenericCallback(i_context);
            GetLicenseStatsServerSettings(o_settings, callback.Callback, /*sync*/ true, i_context);
            callback.WaitOne();
            o_settings = (RpfProxySettingsResponse)callback[0];
        }

        /// <summary>
        /// Single out argument and no inputs, like the other settings getters in this class.
        /// </summary>
        private static void GetLicenseStatsServerSettings(RpfProxySettingsResponse o_settings, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request request = new Request(typeof(IxLicManagementSession), "GetLicenseStatsServerSettings", i_sync);
            request.Callback = i_callBack;
            request.AddArg(o_settings, typeof(RpfProxySettingsResponse), eArgumentDirection.kOut);

            i_context.QueueRequest(request, false);
        }

    }
}
