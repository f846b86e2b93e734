/*
 * Turns the license-administration, migration and user-auth interface calls into remote calls on a
 * license server. Each public method gets a server handle from
 * LicensePlusClientProxy.Servers.OpenConnection and makes one server call. The handle is for the
 * dns it is given, or for the fixed loopback address when the method takes no dns. It then copies
 * the Rpf-typed reply into the interface's response object. Outbound, FulfillInfo and
 * LicenseServerInfo values are rebuilt as Rpf lists. Inbound, a reply's status, error message and
 * suggestions become Status and a FormattedServerError, and its payload becomes plain client
 * objects. The methods share no per-call state, so this class requires no call order. Errors are
 * passed through from the server, except in GetVersion, which builds its error on the client.
 */
using System;
using System.Collections.Generic;

using static Ixlevik.Licensingplus.stubs.IxLicManagementSession;
using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.ClientProxy
{
    /// <summary>
    /// One instance serves all three interfaces. All routing goes through the static
    /// LicensePlusClientProxy, so the instance holds no connection of its own. Depending on the Rpf
    /// response type, the reply's error member is named either error or errorInfo, and each method
    /// reads the one its type has. No method checks that member for null, so a reply without it
    /// throws NullReferenceException while the response is being built.
    /// </summary>
    internal class LicenseManagement : ILicenseAdministration, ILicenseMigration, ILicenseUserAuth
    {
        /// <summary>
        /// IPv4 loopback address. The methods that take no dns pass it to OpenConnection, so they
        /// reach only the server on this machine.
        /// </summary>
        private const string LOCALHOST = "127.0.0.1";

        private ILMLogger Logger
        {
            get;
            set;
        }

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        internal LicenseManagement()
        {
            // Initialize logger
            Logger = LicensePlusClientProxy.Logger;
        }

        #endregion

        #region IIxlevikLicenseServices
        #region IIxlevikLicenseAdministration

        /// <summary>
        /// Returns the server's version. Unlike every other method here, it builds its error text
        /// through LicensePlusClientProxy.ErrorFormatter instead of copying it from the reply.
        /// </summary>
        public ServerVersionResponse GetVersion(string dns)
        {
            string version;
            // The out value is copied into the response whether or not the call succeeded, so on
            // failure Version holds whatever GetVersion assigned to it.
            bool success = LicensePlusClientProxy.Servers.OpenConnection(dns).GetVersion(out version);

            ServerVersionResponse response = new ServerVersionResponse();
            response.Status = success;
            response.Version = version;

            // The error is always the connect error, with LicLocation set to the dns that was
            // tried. On success FormattedError is not assigned.
            if (!success)
            {
                // in case of an error, formatted error will be ready to be shown directly to the user
                response.FormattedError = LicensePlusClientProxy.ErrorFormatter.Format(new ServerError(ServerError.eErrorCode.IxLicensingServiceConnectError) { LicLocation = dns });
            }

            return response;
        }

        /// <summary>
        /// Status, hostId and the error pair are copied as they arrive. HostId is filled even when
        /// Status reports failure, so callers must check Status before using it.
        /// </summary>
        public HostIdResponse GetHostID(string dns)
        {
            RpfHostIdResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetHostId();

            return new HostIdResponse()
            {
                Status = serverResponse.status,
                HostId = serverResponse.hostId,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// loggedUser is read without a null check, so the server reply must carry it even when
        /// status is false.
        /// </summary>
        public LoggedUserResponse GetLoggedUserInfo(string dns)
        {
            RpfLoggedUserResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetUserLoggedInfo();

            return new LoggedUserResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                },
                User = new LoggedUserInfo()
                {
                    Name = serverResponse.loggedUser.name,
                    Email = serverResponse.loggedUser.email
                }
            };
        }

        /// <summary>
        /// userinfo goes to the server call as passed, with no conversion to an Rpf type. The
        /// returned User is rebuilt from the loggedUser the server sent back, so it shows the
        /// server's answer rather than echoing the argument.
        /// </summary>
        public LoggedUserResponse SetLoggedUserInfo(string dns, LoggedUserInfo userinfo)
        {
            RpfLoggedUserResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).SetUserLoggedInfo(userinfo);

            return new LoggedUserResponse()
            {
                Status = serverResponse.status,
                User = new LoggedUserInfo()
                {
                    Email = serverResponse.loggedUser.email,
                    Name = serverResponse.loggedUser.name
                },
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// settings is handed to the server object as is. On the returned AuthSettings, only
        /// AuthRequired is taken from the reply.
        /// </summary>
        public UserAuthSettingsResponse SetUserAuthSettings(string dns, UserAuthSettings settings)
        {
            RpfUserAuthSettingsResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).SetUserAuthSettings(settings);

            return new UserAuthSettingsResponse()
            {
                Status = serverResponse.status,
                AuthSettings = new UserAuthSettings()
                {
                    AuthRequired = serverResponse.userAuthSettings.authRequired
                },
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Uses the same reply mapping as SetUserAuthSettings, so a change to how UserAuthSettings
        /// is read back belongs in both.
        /// </summary>
        public UserAuthSettingsResponse GetUserAuthSettings(string dns)
        {
            RpfUserAuthSettingsResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetUserAuthSettings();

            return new UserAuthSettingsResponse()
            {
                Status = serverResponse.status,
                AuthSettings = new UserAuthSettings()
                {
                    AuthRequired = serverResponse.userAuthSettings.authRequired
                },
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// The connection is opened before i_requests is enumerated, so a failure in OpenConnection
        /// happens first. A null i_requests then throws in the loop below.
        /// </summary>
        public ServerResponse ActivateLicenses(string dns, IEnumerable<FulfillInfo> i_requests)
        {
            var server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            RpfFulfillRequestList requests = new RpfFulfillRequestList();
            // Each FulfillInfo becomes one RpfFulfillRequestInfo, in input order, carrying only
            // ActivationCode and Quantity. Duplicates are not merged. For example, entries (A, 2)
            // and (A, 1) go out as two separate items, not as (A, 3). An empty sequence still
            // makes the server call with an empty list.
            foreach (var req in i_requests)
                requests.Add(new RpfFulfillRequestInfo() { activationCode = req.ActivationCode, quantity = req.Quantity });

            RpfFulfillResponse serverResponse = server.ActivateLicenses(requests);

            return new ServerResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Mirror of ActivateLicenses with the same request mapping; only the server call differs.
        /// A change to how FulfillInfo is converted belongs in both, and in the two proxy methods
        /// that build the same list.
        /// </summary>
        public ServerResponse DeactivateLicenses(string dns, IEnumerable<FulfillInfo> i_requests)
        {
            var server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            RpfFulfillRequestList requests = new RpfFulfillRequestList();
            foreach (var req in i_requests)
                requests.Add(new RpfFulfillRequestInfo() { activationCode = req.ActivationCode, quantity = req.Quantity });

            RpfFulfillResponse serverResponse = server.DeactivateLicenses(requests);

            return new ServerResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Sends nothing beyond the connection itself. The reply carries only status and error, so
        /// no license data comes back through this method.
        /// </summary>
        public ServerResponse SynchronizeLicenses(string dns)
        {
            RpfFulfillResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).SyncLicenses();

            return new ServerResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Works on behalf of a remote server. The caller's snapshot of that server and the
        /// requested fulfillments are both sent to the server at dns, and the reply's
        /// licenseContent is returned.
        /// </summary>
        public ServerProxyResponse ActivateProxyLicenses(string dns, IEnumerable<FulfillInfo> i_requests, LicenseServerInfo remoteServer)
        {
            var server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            RpfLicenseInfoList licenses = new RpfLicenseInfoList();

            // Each installed license of remoteServer is rebuilt as an RpfLicenseInfo with its own
            // part-number and feature lists. This nested mapping is repeated word for word in
            // DeactivateProxyLicenses and SynchronizeProxyLicenses. It is the reverse of the
            // mapping in GetLicenseServerInfo, so a field added to one needs adding to all four.
            // InstalledLicenses, PartNumberList and LicenseFeatureList must all be non-null, or
            // the loops throw. IsExpired is not part of this mapping.
            foreach (var l in remoteServer.InstalledLicenses)
            {
                RpfPartNumberList partNumbers = new RpfPartNumberList();

                foreach (var pn in l.PartNumberList)
                    partNumbers.Add(new RpfPartNumberInfo() { partNumber = pn.PartNumber, description = pn.Description });

                RpfLicenseFeatureList features = new RpfLicenseFeatureList();

                foreach (var f in l.LicenseFeatureList)
                    features.Add(new RpfLicenseFeature() { type = f.Type, count = f.Count, name = f.Name });

                licenses.Add(new RpfLicenseInfo()
                {
                    activationCode = l.ActivationCode,
                    description = l.Description,
                    expirationDate = l.LicenseExpiration,
                    maintenanceEndDate = l.MaintenanceExpiration,
                    partNumber = l.PartNumber,
                    product = l.Product,
                    quantity = l.Quantity,
                    serialNumber = l.SerialNumber,
                    partNumberList = partNumbers,
                    featureList = features
                });
            }

            // hostDetailsJson is passed on as the string the caller holds; it is not parsed or
            // checked here.
            RpfLicenseServerInfo serverInfo = new RpfLicenseServerInfo()
            {
                hostDetailsJson = remoteServer.HostDetailsJson,
                hostId = remoteServer.HostId,
                installedLicenses = licenses,
                serverName = remoteServer.ServerName
            };

            // Built after the license snapshot, with the same per-item mapping as
            // ActivateLicenses: one entry per FulfillInfo, in order, duplicates kept.
            RpfFulfillRequestList requests = new RpfFulfillRequestList();
            foreach (var req in i_requests)
                requests.Add(new RpfFulfillRequestInfo() { activationCode = req.ActivationCode, quantity = req.Quantity });

            // The snapshot and the requests go out together in one call. licenseContent from the
            // reply reaches the caller unchanged in LicenseContent, even when status is false.
            RpfProxyFulfillResponse serverResponse = server.ActivateProxyLicenses(serverInfo, requests);

            return new ServerProxyResponse()
            {
                Status = serverResponse.status,
                LicenseContent = serverResponse.licenseContent,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Same snapshot and request conversion as ActivateProxyLicenses, followed by the
        /// deactivate call. The two methods differ only in which server method receives the data.
        /// </summary>
        public ServerProxyResponse DeactivateProxyLicenses(string dns, IEnumerable<FulfillInfo> i_requests, LicenseServerInfo remoteServer)
        {
            var server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            RpfLicenseInfoList licenses = new RpfLicenseInfoList();

            foreach (var l in remoteServer.InstalledLicenses)
            {
                RpfPartNumberList partNumbers = new RpfPartNumberList();

                foreach (var pn in l.PartNumberList)
                    partNumbers.Add(new RpfPartNumberInfo() { partNumber = pn.PartNumber, description = pn.Description });

                RpfLicenseFeatureList features = new RpfLicenseFeatureList();

                foreach (var f in l.LicenseFeatureList)
                    features.Add(new RpfLicenseFeature() { type = f.Type, count = f.Count, name = f.Name });

                licenses.Add(new RpfLicenseInfo()
                {
                    activationCode = l.ActivationCode,
                    description = l.Description,
                    expirationDate = l.LicenseExpiration,
                    maintenanceEndDate = l.MaintenanceExpiration,
                    partNumber = l.PartNumber,
                    product = l.Product,
                    quantity = l.Quantity,
                    serialNumber = l.SerialNumber,
                    partNumberList = partNumbers,
                    featureList = features
                });
            }

            RpfLicenseServerInfo serverInfo = new RpfLicenseServerInfo()
            {
                hostDetailsJson = remoteServer.HostDetailsJson,
                hostId = remoteServer.HostId,
                installedLicenses = licenses,
                serverName = remoteServer.ServerName
            };

            RpfFulfillRequestList requests = new RpfFulfillRequestList();
            foreach (var req in i_requests)
                requests.Add(new RpfFulfillRequestInfo() { activationCode = req.ActivationCode, quantity = req.Quantity });

            RpfProxyFulfillResponse serverResponse = server.DeactivateProxyLicenses(serverInfo, requests);

            return new ServerProxyResponse()
            {
                Status = serverResponse.status,
                LicenseContent = serverResponse.licenseContent,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Sends the remote server's snapshot with no request list. The explicit LicensePlusServer
        /// type here is the type OpenConnection returns, which var hides in the other methods.
        /// </summary>
        public ServerProxyResponse SynchronizeProxyLicenses(string dns, LicenseServerInfo remoteServer)
        {
            LicensePlusServer server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            RpfLicenseInfoList licenses = new RpfLicenseInfoList();

            foreach (var l in remoteServer.InstalledLicenses)
            {
                RpfPartNumberList partNumbers = new RpfPartNumberList();

                foreach (var pn in l.PartNumberList)
                    partNumbers.Add(new RpfPartNumberInfo() { partNumber = pn.PartNumber, description = pn.Description });

                RpfLicenseFeatureList features = new RpfLicenseFeatureList();

                foreach (var f in l.LicenseFeatureList)
                    features.Add(new RpfLicenseFeature() { type = f.Type, count = f.Count, name = f.Name });

                licenses.Add(new RpfLicenseInfo()
                {
                    activationCode = l.ActivationCode,
                    description = l.Description,
                    expirationDate = l.LicenseExpiration,
                    maintenanceEndDate = l.MaintenanceExpiration,
                    partNumber = l.PartNumber,
                    product = l.Product,
                    quantity = l.Quantity,
                    serialNumber = l.SerialNumber,
                    partNumberList = partNumbers,
                    featureList = features
                });
            }

            RpfLicenseServerInfo serverInfo = new RpfLicenseServerInfo()
            {
                hostDetailsJson = remoteServer.HostDetailsJson,
                hostId = remoteServer.HostId,
                installedLicenses = licenses,
                serverName = remoteServer.ServerName
            };

            RpfProxyFulfillResponse serverResponse = server.SyncProxyLicenses(serverInfo);

            return new ServerProxyResponse()
            {
                Status = serverResponse.status,
                LicenseContent = serverResponse.licenseContent,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// licenseContent is passed through as given, without reading or checking it. The reply has
        /// no payload beyond status and error.
        /// </summary>
        public ServerResponse ImportProxyLicense(string dns, string licenseContent)
        {
            RpfImportProxyLicenseResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).ImportProxyLicense(licenseContent);

            return new ServerResponse()
            {
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                },
                Status = serverResponse.status
            };
        }

        /// <summary>
        /// Inbound counterpart of the proxy snapshot: the server's own name, host id, host details
        /// and installed licenses are rebuilt as client objects.
        /// </summary>
        public LicenseServerInfoResponse GetLicenseServerInfo(string dns)
        {
            RpfLicenseServerInfoResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetLicenseServerInfo();

            List<LicenseInfo> licenses = new List<LicenseInfo>();

            // serverInfo, installedLicenses, partNumberList and featureList are all enumerated
            // without null checks. A failed reply must therefore still carry these members, empty
            // if need be, or this method throws.
            foreach (var l in serverResponse.serverInfo.installedLicenses)
            {
                List<PartNumberInfo> partNumbers = new List<PartNumberInfo>();

                foreach (var pn in l.partNumberList)
                    partNumbers.Add(new PartNumberInfo() { Description = pn.description, PartNumber = pn.partNumber });

                List<LicenseFeature> features = new List<LicenseFeature>();

                foreach (var f in l.featureList)
                    features.Add(new LicenseFeature() { Count = f.count, Name = f.name, Type = f.type });

                licenses.Add(new LicenseInfo()
                {
                    ActivationCode = l.activationCode,
                    Quantity = l.quantity,
                    Product = l.product,
                    PartNumber = l.partNumber,
                    MaintenanceExpiration = l.maintenanceEndDate,
                    LicenseExpiration = l.expirationDate,
                    Description = l.description,
                    SerialNumber = l.serialNumber,
                    PartNumberList = partNumbers,
                    LicenseFeatureList = features
                });
            }

            // ServerInfo is filled even when status is false, from whatever the reply holds, so
            // callers must check Status before trusting it.
            return new LicenseServerInfoResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                },
                ServerInfo = new LicenseServerInfo()
                {
                    HostDetailsJson = serverResponse.serverInfo.hostDetailsJson,
                    HostId = serverResponse.serverInfo.hostId,
                    ServerName = serverResponse.serverInfo.serverName,
                    InstalledLicenses = licenses
                }
            };
        }

        /// <summary>
        /// The response is created before the loop with an empty list, so Licenses is never null,
        /// even when the server returns no licenses.
        /// </summary>
        public LicenseResponse GetLicenseList(string dns)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetInstalledLicenseInfoList();
            var response = new LicenseResponse() { Status = serverResponse.status, Licenses = new List<LicenseInfo>() };

            foreach (var l in serverResponse.licenseInfoList)
            {
                List<PartNumberInfo> partNumbers = new List<PartNumberInfo>();

                foreach (var pn in l.partNumberList)
                    partNumbers.Add(new PartNumberInfo() { Description = pn.description, PartNumber = pn.partNumber });

                List<LicenseFeature> features = new List<LicenseFeature>();

                foreach (var f in l.featureList)
                    features.Add(new LicenseFeature() { Count = f.count, Name = f.name, Type = f.type });

                // Unlike the mapping in GetLicenseServerInfo, this one also copies isExpired. A
                // license read here therefore carries IsExpired, while one read there leaves it at
                // its default.
                response.Licenses.Add(new LicenseInfo()
                {
                    ActivationCode = l.activationCode,
                    Quantity = l.quantity,
                    Description = l.description,
                    LicenseExpiration = l.expirationDate,
                    MaintenanceExpiration = l.maintenanceEndDate,
                    PartNumber = l.partNumber,
                    Product = l.product,
                    SerialNumber = l.serialNumber,
                    IsExpired = l.isExpired,

                    PartNumberList = partNumbers,
                    LicenseFeatureList = features
                });
            }

            // Assigned only after every license has been mapped. If a mapping step throws, the
            // exception leaves the method and no partial response is returned.
            response.FormattedError = new FormattedServerError()
            {
                Message = serverResponse.errorInfo.message,
                Suggestions = serverResponse.errorInfo.suggestions
            };

            return response;
        }

        /// <summary>
        /// The path and the content both go to the server as given, and neither is read here.
        /// ConfirmationCode is copied whether or not status reports success.
        /// </summary>
        public ImportLicenseResponse ImportLicenseFile(string i_dns, string i_licensePath, string i_liccontent)
        {
            RpfImportLicenseFileResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(i_dns).ImportLicenseFile(i_licensePath, i_liccontent);

            return new ImportLicenseResponse()
            {
                Status = serverResponse.status,
                ConfirmationCode = serverResponse.confirmationCode,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.errorInfo.message,
                    Suggestions = serverResponse.errorInfo.suggestions
                }
            };
        }

        /// <summary>
        /// Rebuilds the floating-feature statistics: one FloatingLicenseStat per server stat, each
        /// holding one FloatingLicenseUserInfo per user that holds the feature.
        /// </summary>
        public FeatureUsageResponse GetFeatureUsage(string dns)
        {
            RpfFloatingFeatureInfoResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetFloatingStats();

            List<FloatingLicenseStat> stats = new List<FloatingLicenseStat>();

            // stats and each stat's users list are enumerated without null checks, so the reply
            // must carry both as lists, even if they are empty.
            foreach (var s in serverResponse.stats)
            {
                FloatingLicenseStat stat = new FloatingLicenseStat();
                stat.FeatureName = s.featureName;
                stat.FeatureVersion = s.featureVersion;
                stat.AvailableCount = s.availableCount;
                stat.Borrowable = s.borrowable;
                stat.InstalledCount = s.installedCount;

                // Per-user fields are copied one to one, with no unit or type conversion.
                // Borrowed, Duration, HoursUsed and DaysLeftToExpire mean whatever the server
                // reports.
                foreach (var u in s.users)
                {
                    FloatingLicenseUserInfo user = new FloatingLicenseUserInfo();
                    user.User = u.user;
                    user.Host = u.host;
                    user.IP = u.IP;
                    user.Borrowed = u.borrowed;
                    user.CountTaken = u.countTaken;
                    user.DaysLeftToExpire = u.daysLeftToExpire;
                    user.Duration = u.duration;
                    user.HoursUsed = u.hoursUsed;

                    // Adds to stat.Users rather than assigning a new list, so a new
                    // FloatingLicenseStat must already expose a non-null Users collection.
                    stat.Users.Add(user);
                }

                stats.Add(stat);
            }

            return new FeatureUsageResponse()
            {
                Status = serverResponse.status,
                Stats = stats,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// kActivationService is answered on the client side when the connection is already up. In that
        /// case the server is not asked, and FormattedError stays unset. Every other option, or a
        /// connection that is not up, goes to the server's Diagnose call.
        /// </summary>
        public DiagnoseResponse DiagnoseServer(string dns, eDiagnoseOption option)
        {
            // The connection is opened before the option is checked, so IsConnected reflects the
            // state after OpenConnection for this dns.
            var server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            if (option == eDiagnoseOption.kActivationService && server.IsConnected)
                return new DiagnoseResponse() { Status = true };

            // ToDiagnoseComponent converts the client-side option into the value the server's
            // Diagnose call takes. The error comes from errorInfo, not error.
            RpfDiagnoseResponse serverResponse = server.Diagnose(option.ToDiagnoseComponent());

            return new DiagnoseResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.errorInfo.message,
                    Suggestions = serverResponse.errorInfo.suggestions
                }
            };
        }

        /// <summary>
        /// Asks the server to collect diagnostics. The resulting file location comes back through
        /// the out parameter, not through the reply object.
        /// </summary>
        public CollectLogsResponse CollectDiagnostics(string dns)
        {
            string destPath = string.Empty;
            RpfDiagnoseResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).CollectDiagnostics(out destPath);

            // TempZipPath is copied whether or not status reports success.
            return new CollectLogsResponse()
            {
                Status = serverResponse.status,
                TempZipPath = destPath,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.errorInfo.message,
                    Suggestions = serverResponse.errorInfo.suggestions
                }
            };
        }

        /// <summary>
        /// FrUrl is copied even when status is false. The error pair comes from errorInfo.
        /// </summary>
        public ServerSettingsResponse GetServerSettings(string dns)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetServerSettings();

            return new ServerSettingsResponse()
            {
                Status = serverResponse.status,
                FrUrl = serverResponse.frUrl,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.errorInfo.message,
                    Suggestions = serverResponse.errorInfo.suggestions
                },
            };
        }

        /// <summary>
        /// FormattedError is not set on this response, so callers get only the status, the last
        /// confirmation code and the file name. The reply's lastImportedLicenseFile maps to
        /// LastImportedFileName.
        /// </summary>
        public ConfirmationCodeResponse GetLastConfirmationCode(string dns)
        {
            var response = LicensePlusClientProxy.Servers.OpenConnection(dns).GetLastConfirmationCodeInfo();

            return new ConfirmationCodeResponse
            {
                Status = response.status,
                LastConfirmationCode = response.lastConfirmationCode,
                LastImportedFileName = response.lastImportedLicenseFile
            };
        }

        /// <summary>
        /// offlineMigrationResponse goes to the server unchanged. Callers that omit it send the
        /// parameter's default value.
        /// </summary>
        public MigrationResponse MigrateHost(string dns, string offlineMigrationResponse = "")
        {
            var response = LicensePlusClientProxy.Servers.OpenConnection(dns).MigrateHost(offlineMigrationResponse);

            List<MigrationActivations> list = new List<MigrationActivations>();
            // Each RpfMigrationActivations becomes a MigrationActivations with its registration
            // number, and its activation codes are copied one by one. For example, a reply entry
            // holding two codes yields one MigrationActivations with those two codes in the same
            // order. ActivationCodesList must be non-null on a new MigrationActivations, because
            // the loop adds to it.
            foreach (RpfMigrationActivations ma in response.lastMigrationResult.migrationActivationsList)
            {
                MigrationActivations newMa = new MigrationActivations();
                newMa.RegistrationNumber = ma.registrationNumber;

                foreach (string ac in ma.activationCodesList)
                {
                    newMa.ActivationCodesList.Add(ac);
                }

                list.Add(newMa);
            }

            // The response has two levels of outcome. Status and FormattedError describe this
            // call, while LastMigrationResult carries the migration's own status and errorInfo.
            // The two can differ, so callers must read both.
            return new MigrationResponse()
            {
                Status = response.status,
                FormattedError = new FormattedServerError()
                {
                    Message = response.error.message,
                    Suggestions = response.error.suggestions
                },
                LastMigrationResult = new MigrationResult()
                {
                    FormattedError = new FormattedServerError()
                    {
                        Message = response.lastMigrationResult.errorInfo.message,
                        Suggestions = response.lastMigrationResult.errorInfo.suggestions
                    },
                    Status = response.lastMigrationResult.status,
                    Messages = response.lastMigrationResult.migrationMessages,
                    MigrationFileLocation = response.lastMigrationResult.migrationFile,
                    RegistrationList = list,
                    IsMigrated = response.lastMigrationResult.isMigrated,
                    IsRehosted = response.lastMigrationResult.isRehosted,
                    ShowMigrationReport = response.lastMigrationResult.showMigrationReport,
                    FailedToMigrateList = response.lastMigrationResult.failedToMigrateList
                }
            };
        }

        /// <summary>
        /// Takes no dns and works only against LOCALHOST. The reply is mapped by the same code as
        /// in MigrateHost and GetLastMigrationResponse, so a field added to MigrationResult needs
        /// all three methods updated.
        /// </summary>
        public MigrationResponse ForceCompleteMigration()
        {
            var connection = LicensePlusClientProxy.Servers.OpenConnection(LOCALHOST);
            // The connection is kept in a local variable here, but it is used only for this one
            // call, as in the other methods.
            var response = connection.ForceCompleteMigration();
            List<MigrationActivations> list = new List<MigrationActivations>();

            foreach (RpfMigrationActivations ma in response.lastMigrationResult.migrationActivationsList)
            {
                MigrationActivations newMa = new MigrationActivations();
                newMa.RegistrationNumber = ma.registrationNumber;

                foreach (string ac in ma.activationCodesList)
                {
                    newMa.ActivationCodesList.Add(ac);
                }

                list.Add(newMa);
            }

            return new MigrationResponse()
            {
                Status = response.status,
                FormattedError = new FormattedServerError()
                {
                    Message = response.error.message,
                    Suggestions = response.error.suggestions
                },
                LastMigrationResult = new MigrationResult()
                {
                    FormattedError = new FormattedServerError()
                    {
                        Message = response.lastMigrationResult.errorInfo.message,
                        Suggestions = response.lastMigrationResult.errorInfo.suggestions
                    },
                    Status = response.lastMigrationResult.status,
                    Messages = response.lastMigrationResult.migrationMessages,
                    MigrationFileLocation = response.lastMigrationResult.migrationFile,
                    RegistrationList = list,
                    IsMigrated = response.lastMigrationResult.isMigrated,
                    IsRehosted = response.lastMigrationResult.isRehosted,
                    ShowMigrationReport = response.lastMigrationResult.showMigrationReport,
                    FailedToMigrateList = response.lastMigrationResult.failedToMigrateList
                }
            };
        }

        /// <summary>
        /// Reads the latest migration response from the local server only. The mapping is identical
        /// to MigrateHost's, including the two-level status.
        /// </summary>
        public MigrationResponse GetLastMigrationResponse()
        {
            var response = LicensePlusClientProxy.Servers.OpenConnection(LOCALHOST).GetLatestMigrationResponse();
            List<MigrationActivations> list = new List<MigrationActivations>();

            foreach (RpfMigrationActivations ma in response.lastMigrationResult.migrationActivationsList)
            {
                MigrationActivations newMa = new MigrationActivations();
                newMa.RegistrationNumber = ma.registrationNumber;

                foreach (string ac in ma.activationCodesList)
                {
                    newMa.ActivationCodesList.Add(ac);
                }

                list.Add(newMa);
            }

            return new MigrationResponse()
            {
                Status = response.status,
                FormattedError = new FormattedServerError()
                {
                    Message = response.error.message,
                    Suggestions = response.error.suggestions
                },
                LastMigrationResult = new MigrationResult()
                {
                    FormattedError = new FormattedServerError()
                    {
                        Message = response.lastMigrationResult.errorInfo.message,
                        Suggestions = response.lastMigrationResult.errorInfo.suggestions
                    },
                    Status = response.lastMigrationResult.status,
                    Messages = response.lastMigrationResult.migrationMessages,
                    MigrationFileLocation = response.lastMigrationResult.migrationFile,
                    RegistrationList = list,
                    IsMigrated = response.lastMigrationResult.isMigrated,
                    IsRehosted = response.lastMigrationResult.isRehosted,
                    ShowMigrationReport = response.lastMigrationResult.showMigrationReport,
                    FailedToMigrateList = response.lastMigrationResult.failedToMigrateList
                }
            };
        }

        /// <summary>
        /// Whatever the local server call returns, if anything, is not read, so the caller gets no
        /// status or error from this method.
        /// </summary>
        public void DisableMigrationReport()
        {
            LicensePlusClientProxy.Servers.OpenConnection(LOCALHOST).DisableMigrationReport();
        }

        /// <summary>
        /// Same reply mapping as GetHostID, but with no dns parameter; the host id always comes
        /// from the server at LOCALHOST.
        /// </summary>
        public HostIdResponse GetIxlevikWinHostid()
        {
            RpfHostIdResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(LOCALHOST).GetIxlevikWinHostid();

            return new HostIdResponse()
            {
                Status = serverResponse.status,
                HostId = serverResponse.hostId,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Same as GetIxlevikWinHostid, but through the V2 endpoint of the local server. The two
        /// may return different ids.
        /// </summary>
        public HostIdResponse GetIxlevikWinHostidV2()
        {
            RpfHostIdResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(LOCALHOST).GetIxlevikWinHostidV2();

            return new HostIdResponse()
            {
                Status = serverResponse.status,
                HostId = serverResponse.hostId,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Data is returned exactly as the reply holds it, with no parsing. The error pair comes
        /// from errorInfo.
        /// </summary>
        public OfflineMigrationData GetOfflineMigrationData(string i_dns)
        {
            RpfMigrationOfflineDataResponse serverResponse = LicensePlusClientProxy.Servers.OpenConnection(i_dns).GetMigrationOfflineData();

            return new OfflineMigrationData()
            {
                Status = serverResponse.status,
                Data = serverResponse.data,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.errorInfo.message,
                    Suggestions = serverResponse.errorInfo.suggestions
                }
            };
        }

        public OfflineRequest GetOfflineRequest(string dns)
        {
            // OpenConnection is called before the request list is built, matching the order in the
            // other methods that send fulfill lists.
            var server = LicensePlusClientProxy.Servers.OpenConnection(dns);

            RpfFulfillRequestList requests = new RpfFulfillRequestList();
            // An empty list is passed, and the only other input is the operation type kActivation.
            // No FulfillInfo from the caller is involved, because this method takes none.
            RpfOfflineRequest serverResponse = server.GenerateOfflineRequest(requests, eRpfOperationType.kActivation);

            // The generated request text is copied into Request whether or not status reports
            // success.
            return new OfflineRequest()
            {
                Status = serverResponse.status,
                Request = serverResponse.generatedRequest,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.errorInfo.message,
                    Suggestions = serverResponse.errorInfo.suggestions
                }
            };
        }

        /// <summary>
        /// One of two methods that check the whole reply for null. A null reply gives a response
        /// that holds only the requested code, with Status at its default and with no list and no
        /// error.
        /// </summary>
        public EntitlementCodeResponse GetEntitltmentCodeInfo(string dns, string entitlementCode)
        {
            var response = LicensePlusClientProxy.Servers.OpenConnection(dns).GetEntitlementCodeInfo(entitlementCode);

            if (response != null)
            {
                var list = new List<EntCodeActivationInfo>();
                // Only activationCode and totalQuantity are kept for each activation.
                // activationInfoList must be non-null whenever the reply itself is.
                foreach (RpfEntCodeActivationInfo activation in response.activationInfoList)
                {
                    var info = new EntCodeActivationInfo();
                    info.ActivationCode = activation.activationCode;
                    info.TotalQuantity = activation.totalQuantity;
                    list.Add(info);
                }

                return new EntitlementCodeResponse
                {
                    EntitlementCode = entitlementCode,
                    ActivationInfoList = list,
                    Status = response.status,
                    FormattedError = new FormattedServerError()
                    {
                        Message = response.errorInfo.message,
                        Suggestions = response.errorInfo.suggestions
                    }
                };
            }

            return new EntitlementCodeResponse { EntitlementCode = entitlementCode };
        }

        /// <summary>
        /// For a non-null reply, activationCodeInfo is read without a check. Neither branch sets
        /// FormattedError, so the server's error detail does not reach the caller.
        /// </summary>
        public ActivationCodeInfoResponse GetActivationCodeInfo(string dns, string activationCode)
        {
            var response = LicensePlusClientProxy.Servers.OpenConnection(dns).GetActivationCodeInfo(activationCode);

            if (response != null)
            {
                return new ActivationCodeInfoResponse
                {
                    Status = response.status,
                    ActivationCode = response.activationCodeInfo.activationCode,
                    TotalQuantity = response.activationCodeInfo.totalQuantity,
                    AvailableQuantity = response.activationCodeInfo.availableQuantity,
                    Product = response.activationCodeInfo.product,
                    Description = response.activationCodeInfo.description
                };
            }

            // Null reply: only the requested code is echoed back, and every other field keeps its
            // default.
            return new ActivationCodeInfoResponse { ActivationCode = activationCode };
        }

        /// <summary>
        /// Writes proxy settings on the server at dns and returns only status and error, not the
        /// settings the server ended up with.
        /// </summary>
        public ProxySettingsResponse SetProxySettings(string dns, ProxySettings settings)
        {
            // dns is used twice, once to open the connection and once as an argument of the call.
            // The enum casts go by underlying number, so eProxySettingType and
            // eRpfProxySettingType must keep matching values: a member with value 2 on one side
            // becomes whichever member has value 2 on the other. settings.UserDefined must be
            // non-null.
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).SetProxySettings(
                dns,
                new RpfProxySettings() { enabledSetting = (eRpfProxySettingType)settings.Enabled, userdefined = new RpfUserProxySetting() { port = settings.UserDefined.Port, server = settings.UserDefined.Server } }
            );

            return new ProxySettingsResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Reverse of the cast in SetProxySettings. C# enum casts are not checked, so a server
        /// value with no named member on the client side still converts, into an unnamed value,
        /// without an error.
        /// </summary>
        public ProxySettingsResponse GetProxySettings(string dns)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetProxySettings(dns);

            return new ProxySettingsResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                },
                Settings = new ProxySettings()
                {
                    Enabled = (eProxySettingType)serverResponse.settings.enabledSetting,
                    UserDefined = new UserDefinedProxySetting()
                    {
                        Port = serverResponse.settings.userdefined.port,
                        Server = serverResponse.settings.userdefined.server
                    }
                }
            };
        }

        /// <summary>
        /// Reuses the ProxySettingsResponse shape and the same settings mapping as GetProxySettings
        /// and GetLicenseStatsServerSettings; only the server call differs. The reply's settings
        /// and userdefined members must both be non-null.
        /// </summary>
        public ProxySettingsResponse GetCloudCentralStatus(string dns)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetCloudCentralStatus(dns);

            return new ProxySettingsResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                },
                Settings = new ProxySettings()
                {
                    Enabled = (eProxySettingType)serverResponse.settings.enabledSetting,
                    UserDefined = new UserDefinedProxySetting()
                    {
                        Port = serverResponse.settings.userdefined.port,
                        Server = serverResponse.settings.userdefined.server
                    }
                }
            };
        }

        /// <summary>
        /// Same request building as SetProxySettings, including the numeric enum cast and the dns
        /// passed twice. Only status and error come back.
        /// </summary>
        public ProxySettingsResponse SetCloudCentralStatus(string dns, ProxySettings settings)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).SetCloudCentralStatus(
                dns,
                new RpfProxySettings() { enabledSetting = (eRpfProxySettingType)settings.Enabled, userdefined = new RpfUserProxySetting() { port = settings.UserDefined.Port, server = settings.UserDefined.Server } }
            );

            return new ProxySettingsResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        /// <summary>
        /// Same read mapping as GetProxySettings, so the numeric enum cast applies here too. A
        /// change to ProxySettings belongs in all three getters.
        /// </summary>
        public ProxySettingsResponse GetLicenseStatsServerSettings(string dns)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).GetLicenseStatsServerSettings(dns);

            return new ProxySettingsResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                },
                Settings = new ProxySettings()
                {
                    Enabled = (eProxySettingType)serverResponse.settings.enabledSetting,
                    UserDefined = new UserDefinedProxySetting()
                    {
                        Port = serverResponse.settings.userdefined.port,
                        Server = serverResponse.settings.userdefined.server
                    }
                }
            };
        }

        /// <summary>
        /// Same request building as SetProxySettings and SetCloudCentralStatus. A change to how
        /// ProxySettings is sent must be made in all three setters to keep them consistent.
        /// </summary>
        public ProxySettingsResponse SetLicenseStatsServerSettings(string dns, ProxySettings settings)
        {
            var serverResponse = LicensePlusClientProxy.Servers.OpenConnection(dns).SetLicenseStatsServerSettings(
                dns,
                new RpfProxySettings() { enabledSetting = (eRpfProxySettingType)settings.Enabled, userdefined = new RpfUserProxySetting() { port = settings.UserDefined.Port, server = settings.UserDefined.Server } }
            );

            return new ProxySettingsResponse()
            {
                Status = serverResponse.status,
                FormattedError = new FormattedServerError()
                {
                    Message = serverResponse.error.message,
                    Suggestions = serverResponse.error.suggestions
                }
            };
        }

        #endregion

        #endregion
    }
}
