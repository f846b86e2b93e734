/*
 * A single shared instance is created on first use of Instance. That first creation starts the
 * licence client when none is registered yet and gives the diagnostics page the client's logger.
 * License operations turn the client's responses into OperationResult through toResult, which
 * keeps the error only for failed calls. Queries and settings mostly return the client's response
 * as it came. Two queries return null for a failed answer, and GetActivationCodeInfo fills in a
 * missing code. The administration interface is looked up in LicenseManager on every call rather
 * than kept here.
 */
using System;
using System.Collections.Generic;
using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.GUI.ViewModel;
using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.GUI
{
    /// <summary>
    /// The view models' way to the licence client: each call hands on to the interfaces that the
    /// licence client (LicensePlusClientProxy) registers in LicenseManager. License operations come
    /// back as an OperationResult named after the operation, carrying the server's formatted error
    /// when they fail.
    /// </summary>
    public class ClientProxy
    {
        /// <summary>
        /// These names become OperationResult.Operation. The proxy variants reuse the same names as
        /// the direct ones, so a result alone does not tell which path produced it.
        /// </summary>
        private const string ACTIVATE_LICENSE = "Activate License";
        private const string DEACTIVATE_LICENSE = "Deactivate License";
        private const string SYNCHRONIZE_LICENSES = "Synchronize licenses";
        private const string DIAGNOSE_SERVER = "Diagnose server";

        /// <summary>
        /// Guards only the first creation of _instance; later calls take the lock just to read it.
        /// </summary>
        private static readonly object _sync = new object();
        private static ClientProxy _instance;

        /// <summary>
        /// Starts the licence client unless the program has already started one; its log is the
        /// diagnostics page's log.
        /// </summary>
        private ClientProxy()
        {
            // The new object is not stored; it is built only so that it registers its interfaces
            // in LicenseManager, after which this check sees a non-null LicenseAdministration.
            if (LicenseManager.LicenseAdministration == null)
            {
                new LicensePlusClientProxy(Guid.NewGuid(), string.Empty);
            }
            // Runs whether or not the client was started just above, so the diagnostics log also
            // follows a client the program started itself.
            DiagnosticsViewModel.Logger = LicensePlusClientProxy.Logger;
        }

        public static ClientProxy Instance
        {
            get
            {
                // Every read of Instance takes the lock, so two threads asking at the same moment
                // still get one ClientProxy and one constructor run.
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new ClientProxy();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Read on each call instead of cached, so each operation uses whatever administration
        /// LicenseManager holds at that moment.
        /// </summary>
        private static ILicenseAdministration Administration
        {
            get { return LicenseManager.LicenseAdministration; }
        }

        /// <summary>
        /// FormattedError is cleared on success even if the response carried one, while
        /// licenseContent is passed through either way. For example, a failed activation gives
        /// Operation "Activate License", Status false, the server's error and an empty
        /// LicenseContent.
        /// </summary>
        private static OperationResult toResult(string operation, bool status, FormattedServerError error, string licenseContent)
        {
            return new OperationResult()
            {
                Operation = operation,
                Status = status,
                FormattedError = status ? null : error,
                LicenseContent = licenseContent
            };
        }

        #region License operations
        public OperationResult ActivateLicense(string server, IEnumerable<FulfillInfo> requests)
        {
            // Direct operations return no license content, so an empty string is stored.
            ServerResponse response = Administration.ActivateLicenses(server, requests);
            return toResult(ACTIVATE_LICENSE, response.Status, response.FormattedError, string.Empty);
        }

        public OperationResult DeactivateLicense(string server, IEnumerable<FulfillInfo> requests)
        {
            ServerResponse response = Administration.DeactivateLicenses(server, requests);
            return toResult(DEACTIVATE_LICENSE, response.Status, response.FormattedError, string.Empty);
        }

        public OperationResult SynchronizeLicenses(string server)
        {
            ServerResponse response = Administration.SynchronizeLicenses(server);
            return toResult(SYNCHRONIZE_LICENSES, response.Status, response.FormattedError, string.Empty);
        }

        public OperationResult ActivateProxyLicenses(string proxyServer, IEnumerable<FulfillInfo> requests, LicenseServerInfo remoteServer)
        {
            // Proxy operations also return LicenseContent, which a caller can later hand to
            // ImportProxyLicense together with this result's Operation name.
            ServerProxyResponse response = Administration.ActivateProxyLicenses(proxyServer, requests, remoteServer);
            return toResult(ACTIVATE_LICENSE, response.Status, response.FormattedError, response.LicenseContent);
        }

        public OperationResult DeactivateProxyLicenses(string proxyServer, IEnumerable<FulfillInfo> requests, LicenseServerInfo remoteServer)
        {
            ServerProxyResponse response = Administration.DeactivateProxyLicenses(proxyServer, requests, remoteServer);
            return toResult(DEACTIVATE_LICENSE, response.Status, response.FormattedError, response.LicenseContent);
        }

        public OperationResult SynchronizeProxyLicenses(string proxyServer, LicenseServerInfo remoteServer)
        {
            ServerProxyResponse response = Administration.SynchronizeProxyLicenses(proxyServer, remoteServer);
            return toResult(SYNCHRONIZE_LICENSES, response.Status, response.FormattedError, response.LicenseContent);
        }

        /// <summary>
        /// Imports the license content that a proxy operation returned; the result is named after
        /// that operation.
        /// </summary>
        public OperationResult ImportProxyLicense(string server, string licenseContent, string operation)
        {
            // The Operation name is whatever string the caller passes in, not one of this class's
            // constants.
            ServerResponse response = Administration.ImportProxyLicense(server, licenseContent);
            return toResult(operation, response.Status, response.FormattedError, string.Empty);
        }

        public OperationResult DiagnoseServer(string server, eDiagnoseOption option)
        {
            DiagnoseResponse response = Administration.DiagnoseServer(server, option);
            return toResult(DIAGNOSE_SERVER, response.Status, response.FormattedError, string.Empty);
        }
        #endregion

        #region Queries
        public ServerVersionResponse GetVersion(string server)
        {
            return Administration.GetVersion(server);
        }

        public LicenseServerInfoResponse GetLicenseServerInfo(string server)
        {
            return Administration.GetLicenseServerInfo(server);
        }

        /// <summary>
        /// The windows match the answer to their row by its code; a refusal carries none, so it is
        /// given the code that was asked.
        /// </summary>
        public ActivationCodeInfoResponse GetActivationCodeInfo(string server, string activationCode)
        {
            ActivationCodeInfoResponse response = Administration.GetActivationCodeInfo(server, activationCode);
            // Null and empty codes are treated alike. The response object is changed in place:
            // asking for "AC-1" and getting an empty code back returns the same response with
            // ActivationCode "AC-1".
            if (string.IsNullOrEmpty(response.ActivationCode))
            {
                response.ActivationCode = activationCode;
            }
            return response;
        }

        public EntitlementCodeResponse GetEntitlementCodeInfo(string server, string entitlementCode)
        {
            return Administration.GetEntitltmentCodeInfo(server, entitlementCode);
        }

        public CollectLogsResponse CollectDiagnostics(string server)
        {
            return Administration.CollectDiagnostics(server);
        }

        /// <summary>
        /// The floating license usage of the server, or null when the server did not give it.
        /// </summary>
        public List<FloatingLicenseStat> GetFloatingStats(string server)
        {
            FeatureUsageResponse response = Administration.GetFeatureUsage(server);
            // A failed call gives null, so a caller can tell it apart from a successful call that
            // returned no stats.
            return response.Status ? response.Stats : null;
        }

        /// <summary>
        /// The licenses installed on the server, or null when the server did not give them.
        /// </summary>
        public List<LicenseInfo> GetInstalledLicenses(string server)
        {
            LicenseResponse response = Administration.GetLicenseList(server);
            return response.Status ? response.Licenses : null;
        }
        #endregion

        #region Settings
        public ProxySettingsResponse GetProxySettings(string server)
        {
            // The settings calls return the response unchanged, including its Status, so callers
            // have to check the status themselves.
            return Administration.GetProxySettings(server);
        }

        public ProxySettingsResponse SetProxySettings(string server, ProxySettings settings)
        {
            return Administration.SetProxySettings(server, settings);
        }

        public ProxySettingsResponse GetCloudCentralStatus(string server)
        {
            return Administration.GetCloudCentralStatus(server);
        }

        public ProxySettingsResponse SetCloudCentralStatus(string server, ProxySettings settings)
        {
            return Administration.SetCloudCentralStatus(server, settings);
        }

        public ProxySettingsResponse GetLicenseStatsServerSettings(string server)
        {
            return Administration.GetLicenseStatsServerSettings(server);
        }

        public ProxySettingsResponse SetLicenseStatsServerSettings(string server, ProxySettings settings)
        {
            return Administration.SetLicenseStatsServerSettings(server, settings);
        }

        public UserAuthSettingsResponse GetUserAuthSettings(string server)
        {
            // User authentication goes through LicenseManager.UserAuth, a separate interface from
            // Administration, which is also read on each call.
            return LicenseManager.UserAuth.GetUserAuthSettings(server);
        }

        public UserAuthSettingsResponse SetUserAuthSettings(string server, UserAuthSettings settings)
        {
            return LicenseManager.UserAuth.SetUserAuthSettings(server, settings);
        }
        #endregion
    }
}
