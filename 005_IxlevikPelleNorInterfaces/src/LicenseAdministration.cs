using System;
using System.Collections.Generic;

namespace Ixlevik.PelleNor.Interfaces
{
    #region Public Interface
    #region Responses
    /// <summary>
    /// Response types in this file start with Status false and a pre-built FormattedError, so an
    /// untouched response reads as a failure with empty text.
    /// </summary>
    public class ServerVersionResponse
    {
        public bool Status { get; set; }
        public string Version { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public ServerVersionResponse()
        {
            Status = false;
            Version = string.Empty;
            FormattedError = new FormattedServerError();
        }
    }

    public class HostIdResponse
    {
        public bool Status { get; set; }
        public string HostId { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public HostIdResponse()
        {
            Status = false;
            HostId = string.Empty;
            FormattedError = new FormattedServerError();
        }
    }
    
    public class DiagnoseResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public DiagnoseResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
        }
    }

    public class CollectLogsResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        /// <summary>
        /// Empty until the service fills in a path; it starts empty, not null.
        /// </summary>
        public string TempZipPath { get; set; }

        public CollectLogsResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            TempZipPath = string.Empty;
        }
    }

    public class ExportLogsResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public ExportLogsResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
        }
    }

    public class CollectDiagnosticsResponse
    {
        public bool Status { get; set; }
        public string ZipArchiveLocation { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public CollectDiagnosticsResponse()
        {
            ZipArchiveLocation = string.Empty;
            Status = false;
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// One activation record; Quantity defaults to 0 and ActivationCode to null, since there is no
    /// constructor.
    /// </summary>
    public class FulfillInfo
    {
        public string ActivationCode { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Tells whether an imported offline file carried an activation or a deactivation.
    /// </summary>
    public enum eOfflineImportType
    {
        kActivation,
        kDeactivation,
    }
    public class ImportLicenseResponse
    {
        public bool Status { get; set; }
        public eOfflineImportType OfflineImportType { get; set; }
        public string ConfirmationCode { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public ImportLicenseResponse()
        {
            Status = false;
            // kActivation is the default, because it is the zero value of the enum.
            OfflineImportType = eOfflineImportType.kActivation;
            ConfirmationCode = string.Empty;
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// No constructor, so both strings start null, unlike the response types.
    /// </summary>
    public class PartNumberInfo
    {
        public string PartNumber { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// All fields are strings and start null; Count holds text, not a number.
    /// </summary>
    public class LicenseFeature
    {
        /// <summary>
        /// Name of the License feature
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Type of the License feature
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// count used / total count of the License feature
        /// </summary>
        public string Count { get; set; }
    }

    /// <summary>
    /// Quantity and the expiration dates are kept as service-formatted strings.
    /// </summary>
    public class LicenseInfo
    {
        public string Product { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string LicenseExpiration { get; set; }
        public string MaintenanceExpiration { get; set; }
        public string Quantity { get; set; }
        public string SerialNumber { get; set; }
        public bool IsExpired { get; set; }
        public string ActivationCode { get; set; }
        public List<PartNumberInfo> PartNumberList { get; set; }
        public List<LicenseFeature> LicenseFeatureList { get; set; }

        public LicenseInfo()
        {
            Product = string.Empty;
            PartNumber = string.Empty;
            Description = string.Empty;
            LicenseExpiration = string.Empty;
            MaintenanceExpiration = string.Empty;
            Quantity = string.Empty;
            ActivationCode = string.Empty;
            SerialNumber = string.Empty;
            // Starts as expired, so a record that was never filled in is not treated as valid.
            IsExpired = true;
            PartNumberList = new List<PartNumberInfo>();
            LicenseFeatureList = new List<LicenseFeature>();
        }
    }
    
    /// <summary>
    /// Licenses starts as an empty list, so callers can enumerate it even when Status is false.
    /// </summary>
    public class LicenseResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public List<LicenseInfo> Licenses { get; set; }
        public LicenseResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            Licenses = new List<LicenseInfo>();
        }
    }
    
    public class ServerResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public ServerResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
        }
    }
    
    /// <summary>
    /// LicenseContent carries the proxy license text returned by the proxy activate, deactivate and
    /// sync calls.
    /// </summary>
    public class ServerProxyResponse
    {
        public bool Status { get; set; }
        public string LicenseContent { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public ServerProxyResponse()
        {
            Status = false;
            LicenseContent = string.Empty;
            FormattedError = new FormattedServerError();
        }
    }

    //Query the license server information
    public class LicenseServerInfo
    {
        // Name of the server ip.
        public string ServerName { get; set; }

        // Host id of the server
        public string HostId { get; set; }

        // Information on the installed licenses on the server.
        public List<LicenseInfo> InstalledLicenses { get; set; }

        //the host details in json format
        public string HostDetailsJson { get; set; }

        /// <summary>
        /// Also passed as the remote server in the proxy calls; all fields start empty, not null.
        /// </summary>
        public LicenseServerInfo()
        {
            ServerName = string.Empty;
            HostId = string.Empty;
            InstalledLicenses = new List<LicenseInfo>();
            HostDetailsJson = String.Empty;
        }
    }
    
    public class LicenseServerInfoResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public LicenseServerInfo ServerInfo { get; set; }

        public LicenseServerInfoResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            ServerInfo = new LicenseServerInfo();
        }
    }
    
    /// <summary>
    /// Stats starts as an empty list, so a failed call yields no rows instead of a null.
    /// </summary>
    public class FeatureUsageResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public List<FloatingLicenseStat> Stats { get; set; }

        public FeatureUsageResponse()
        {
            Status = false;
            Stats = new List<FloatingLicenseStat>();
            FormattedError = new FormattedServerError();
        }
    }
    
    public class ServerSettingsResponse
    {
        public bool Status { get; set; }
        public string FrUrl { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public ServerSettingsResponse()
        {
            Status = false;
            FrUrl = string.Empty;
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// Both strings start empty.
    /// </summary>
    public class ConfirmationCodeResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public string LastImportedFileName { get; set; }
        public string LastConfirmationCode { get; set; }

        public ConfirmationCodeResponse()
        {
            Status = false;
            LastImportedFileName = String.Empty;
            LastConfirmationCode = String.Empty;
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// Despite its name this is a response: Status and FormattedError carry the outcome, and
    /// Request holds the returned text.
    /// </summary>
    public class OfflineRequest
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public string Request { get; set; }

        public OfflineRequest()
        {
            Status = false;
            Request = String.Empty;
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// Public fields, not properties; ActivationCode starts null and TotalQuantity starts 0.
    /// </summary>
    public class EntCodeActivationInfo
    {
        public string ActivationCode;
        public int TotalQuantity;
    }
    /// <summary>
    /// EntitlementCode and ActivationInfoList are public fields, unlike Status and FormattedError
    /// beside them.
    /// </summary>
    public class EntitlementCodeResponse
    {
        public string EntitlementCode;
        public List<EntCodeActivationInfo> ActivationInfoList;
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public EntitlementCodeResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            EntitlementCode = string.Empty;
            ActivationInfoList = new List<EntCodeActivationInfo>();
        }
    }

    /// <summary>
    /// Has no FormattedError, and only Status is set in the constructor: the string fields stay
    /// null and the quantities stay 0.
    /// </summary>
    public class ActivationCodeInfoResponse
    {
        public bool Status { get; set; }
        public string ActivationCode { get; set; }
        public int TotalQuantity { get; set; }
        public int AvailableQuantity { get; set; }
        public string Product { get; set; }
        public string Description { get; set; }

        public ActivationCodeInfoResponse()
        {
            Status = false;
        }
    }

    /// <summary>
    /// Describes a CloudCentral IE option.
    ///     kNoProxy, //keep it first as it was the default for IE COM object
    ///     kUserDefined,
    /// </summary>
    public enum eProxySettingType
    {
        /// <summary>
        /// Value 0 is the default for a fresh ProxySettings and for any unset enum field.
        /// </summary>
        kNoProxy = 0,
        kUserDefined
    };

    /// <summary>
    /// Port is a string, so it is never checked as numeric here; both fields start empty.
    /// </summary>
    public class UserDefinedProxySetting
    {
        /// <summary>
        /// Gets/Sets the proxy server name.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets/Sets the proxy server port.
        /// </summary>
        public string Port { get; set; }

        public UserDefinedProxySetting()
        {
            Server = string.Empty;
            Port = string.Empty;
        }
    };
    
    /// <summary>
    /// Enabled picks which mode applies; UserDefined is always allocated, even when Enabled is
    /// kNoProxy.
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// Gets/Sets the user defined proxy setting.
        /// </summary>
        public UserDefinedProxySetting UserDefined { get; set; }

        /// <summary>
        /// Gets/Sets the enabled proxy setting.
        /// </summary>
        public eProxySettingType Enabled { get; set; }

        public ProxySettings()
        {
            UserDefined = new UserDefinedProxySetting();
            Enabled = eProxySettingType.kNoProxy;
        }
    };
    
    /// <summary>
    /// Settings is pre-built, so reading it after a failure gives the defaults: no proxy and an
    /// empty server and port.
    /// </summary>
    public class ProxySettingsResponse
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }

        /// <summary>
        /// Encapsulates the proxy settings.
        /// </summary>
        public ProxySettings Settings { get; set; }

        public ProxySettingsResponse()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            Settings = new ProxySettings();
        }
    }

    /// <summary>
    /// Implements license administration API.
    /// </summary>
    public interface ILicenseAdministration
    {
       /// <summary>
        /// Probes the License Manager service to obtain the version string
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains version string on success or error string on failure</returns>
        ServerVersionResponse GetVersion(string dns);

        /// <summary>
        /// Obtains the host ID as reported by the license manager service so that it
        /// can be passed to the fulfillment portal for request creation
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains host ID on success or error string on failure</returns>
        HostIdResponse GetHostID(string dns);
       
        /// <summary>
        /// Activates license entitlements returned from the fulfillment portal
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="requests">A collection of license activation records</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ServerResponse ActivateLicenses(string dns, IEnumerable<FulfillInfo> requests);

        /// <summary>
        /// Deactivates license entitlements returned from the fulfillment portal
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="requests">A collection of license deactivation records</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ServerResponse DeactivateLicenses(string dns, IEnumerable<FulfillInfo> requests);

     
        /// <summary>
        /// Synchronizes license entitlements with the fulfillment portal
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ServerResponse SynchronizeLicenses(string dns);

        /// <summary>
        /// Activates allocations returned from the fulfillment portal for the specified remote server
        /// based on the supplied host information
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="requests">A collection of license activation records</param>
        /// <param name="remoteServer">License server information that contains connection information and remote server host id</param>
        /// <returns>A response structure that contains proxy license on success or error string on failure</returns>
        ServerProxyResponse ActivateProxyLicenses(string dns, IEnumerable<FulfillInfo> requests, LicenseServerInfo remoteServer);

        /// <summary>
        /// Deactivates previously activated proxy licenses
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="requests">A collection of license deactivation records</param>
        /// <param name="remoteServer">License server information that contains connection information and remote server host id</param>
        /// <returns>A response structure that contains updated license allocation on success or error string on failure</returns>
        ServerProxyResponse DeactivateProxyLicenses(string dns, IEnumerable<FulfillInfo> requests, LicenseServerInfo remoteServer);

        /// <summary>
        /// Synchronizes allocations that were activated on the remote server
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="remoteServer">License server information that contains connection information and remote server host id</param>
        /// <returns>A response structure that contains updated proxy license on success or error string on failure</returns>
        ServerProxyResponse SynchronizeProxyLicenses(string dns, LicenseServerInfo remoteServer);
        
        /// <summary>
        /// Import a supplied proxy license file that was generated by the remote server
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="licenseContent">Proxy license content to import</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ServerResponse ImportProxyLicense(string dns, string licenseContent);

        /// <summary>
        /// Provides license server information for the local host
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains license server information on success or error string on failure</returns>
        LicenseServerInfoResponse GetLicenseServerInfo(string dns);

        /// <summary>
        /// Provides a list of currently installed licenses on the local host
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains license list on success or error string on failure</returns>
        LicenseResponse GetLicenseList(string dns);

        /// <summary>
        /// Provides feature usage for the local host
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains license feature usage on success or and error string on failure</returns>
        FeatureUsageResponse GetFeatureUsage(string dns);

        /// <summary>
        /// Imports a license file that contains updated or one or more license entitlements
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="licensePath">Full path to license file that contains entitlements</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ImportLicenseResponse ImportLicenseFile(string dns, string licensePath, string licontent);

        /// <summary>
        /// Triggers built in diagnostic capabilities on the local machine for specified server role
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="option">One of the eDiagnoseOption values</param>
        /// <returns>A response structure that indicates success or failure</returns>
        DiagnoseResponse DiagnoseServer(string dns, eDiagnoseOption option);

        /// <summary>
        /// Provides all other common settings for the local license server
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains server settings on success or failure</returns>
        ServerSettingsResponse GetServerSettings(string dns);

        /// <summary>
        /// Gets the latest offline import server confirmation code
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains confirmation code on success or failure</returns>
        ConfirmationCodeResponse GetLastConfirmationCode(string dns);

        /// <summary>
        /// Gets the latest offline request
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains offline request code on success or failure</returns>
        OfflineRequest GetOfflineRequest(string dns);

        /// <summary>
        /// Collects logs from various sources on the local host and bundles them into a file;
        /// intended for client side support activity
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <returns>A response structure that contains the location of the bundle file on success or failure</returns>
        CollectLogsResponse CollectDiagnostics(string dns);

        /// <summary>
        /// Gets information about entitlement code
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="entitlementCode">The entitlement code value</param>
        /// <returns>A response structure that conatins the containing information about entitlement code on success or failure</returns>
        EntitlementCodeResponse GetEntitltmentCodeInfo(string dns, string entitlementCode);
        
        /// <summary>
        /// Gets information about activation code
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6 addres) of the license manager service (PelleNorHelperService)</param>
        /// <param name="activationCode">The activation code value</param>
        /// <returns>A response structure that conatins the containing information about activation code on success or failure</returns>
        ActivationCodeInfoResponse GetActivationCodeInfo(string dns, string activationCode);

        /// <summary>
        /// Apply specified user defined proxy settings
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <param name="ieSettings">The IE settings</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ProxySettingsResponse SetProxySettings(string dns, ProxySettings ieSettings);

        /// <summary>
        /// Query current user defined proxy settings
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <returns>A response structure that contains proxy setting on success or error on failure</returns>
        ProxySettingsResponse GetProxySettings(string dns);

        /// <summary>
        /// Apply specified Cloud Central proxy settings
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <param name="ieSettings">The IE settings</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ProxySettingsResponse SetCloudCentralStatus(string dns, ProxySettings ieSettings);

        /// <summary>
        /// Query current Cloud Central proxy settings
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <returns>A response structure that contains proxy setting on success or error on failure</returns>
        ProxySettingsResponse GetCloudCentralStatus(string dns);

        /// <summary>
        /// Apply specified Statistic upload server proxy settings
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <param name="ieSettings">The IE settings</param>
        /// <returns>A response structure that indicates success or failure</returns>
        ProxySettingsResponse SetLicenseStatsServerSettings(string dns, ProxySettings ieSettings);

        /// <summary>
        /// Query current Statistic upload server proxy settings
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <returns>A response structure that contains proxy setting on success or error on failure</returns>
        ProxySettingsResponse GetLicenseStatsServerSettings(string dns);
    }
    #endregion
    #endregion
}
