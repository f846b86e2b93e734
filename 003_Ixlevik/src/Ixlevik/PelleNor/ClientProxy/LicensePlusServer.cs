/*
 * Connects to one licensing service host and forwards licensing requests to it. The requests go
 * through a management session, or through static calls that carry the transaction context. Open
 * pings the host, tries the TCP ports in order with a version call, tries a second address form,
 * subscribes to the context's close event, and finally creates the session. IsConnected is true
 * only once both Context and Session are set. Most request wrappers check IsConnected and, on a
 * missing connection or a thrown exception, return a reply built by GetError rather than throwing.
 * When the context reports it closed, the fields are cleared and a timer retries Open every ten
 * seconds; the Sync lock serializes connect, close and reconnect.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Net;
using System.Net.NetworkInformation;

using Ixlevik.RpFramework.Client;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client.XmlMarshaller;
using Ixlevik.PelleNor.Interfaces;
using Ixlevik.Licensingplus.stubs;

namespace Ixlevik.PelleNor.ClientProxy
{
    #region Internal classes

    /// <summary>
    /// Holds the connection state for one host. Id identifies this client when the session is
    /// created. Dns is the address used for the ping, for context setup and in error replies.
    /// Context and Session together form the live connection that every request wrapper needs.
    /// </summary>
    internal class LicensePlusServer
    {
        #region Private inner classes

        /// <summary>
        /// Tags each request family so GetError knows which reply type to build. Several requests
        /// share one tag: all proxy, cloud-central and stats settings calls use
        /// kSetGetIEProxySettings, and the migration calls use kMigration. The tag a wrapper passes
        /// must lead to the exact reply type that wrapper casts to, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private enum eOperation
        {
            kGetHostId = 0,
            kGetLoggedUser = 1,
            kActivate = 2,
            kDeactivate = 3,
            kSync = 4,
            kGetInstalledLicenses = 5,
            kImportLicense = 6,
            kFloatingStats = 7,
            kDiagnose = 8,
            kServerSettings = 9,
            kLastConfirmationCode = 10,
            kMigration = 11,
            kGetLastMigrationResponse = 12,
            kGetOfflineMigrationData = 13,
            kGetOfflineRequest = 14,
            kActivateThroughProxy = 15,
            kDeactivateThroughProxy = 16,
            kSyncThroughProxy = 17,
            kImportProxyLicense = 18,
            kGetLicenseServerInfo = 19,
            kSetGetIEProxySettings = 20,
            kUserAuthSettings = 21,
            kEntitlementCodeInfo = 22,
            kActivationCodeInfo = 23
        }

        #endregion

        #region ctor

        /// <summary>
        /// Creates an unconnected instance; no network work happens until Open. SelectedRpfPort
        /// stays 0 until a port answers, so DisplayId ends in ":0" before that.
        /// </summary>
        public LicensePlusServer(Guid clientId, string dns)
        {
            // The logger reference is copied from LicensePlusClientProxy.Logger at construction,
            // so reassigning that shared property later does not change the logger this instance
            // writes to.
            Logger = LicensePlusClientProxy.Logger;
            EnableTrace = true;

            this.Id = clientId;
            SelectedRpfPort = 0;
            Dns = dns;
            LoggedUser = new LoggedUserInfo();
        }
        #endregion

        #region Private constants

        /// <summary>
        /// Passed through a static call in the static constructor, so it is set once for
        /// SocksClientSocket rather than per instance.
        /// </summary>
        private const int SOCKS_TIMEOUT = 5000;

        #endregion

        #region static ctor

        /// <summary>
        /// Runs once before the class is first used. The shared TransactionFactory gets the
        /// assembly defining IxLicManagementSession before any instance can call
        /// CreateTransactionContext in Open.
        /// </summary>
        static LicensePlusServer()
        {
            // Both probe loops in Open try the ports in this order. The first port that answers
            // GetVersion becomes SelectedRpfPort, so 8890 wins whenever both answer.
            TCPPORT_ARRAY = new int[] { 8890, 4502 };

            // Left empty so that the first read of ApplicationName fills it from the current
            // process.
            sAppName = string.Empty;

            // PingServer converts this to milliseconds: 20 seconds becomes 20000 for Ping.Send.
            PING_TIMEOUT = 20; // seconds

            TransactionFactory.Factory.AddStubLibrary(typeof(IxLicManagementSession).Assembly);
            SocksClientSocket.SetConnectionTimeout(SOCKS_TIMEOUT);
        }

        #endregion

        #region Internal properties

        internal ITransactionContext UnitTestContext { get; set; }

        #endregion Internal properties

        #region private fields

        private LoggedUserInfo LoggedUser { get; set; }

        /// <summary>
        /// Set by Open before the port probes and cleared by Close, OnConnectionClosed and Open's
        /// failure paths. A non-null Context alone does not mean connected.
        /// </summary>
        private ITransactionContext Context { get; set; }

        /// <summary>
        /// Assigned only as the last step of Open, after IxLicManagementSession.Create succeeds.
        /// Session-bound wrappers call through it; the rest call static IxLicManagementSession
        /// methods with Context.
        /// </summary>
        private IxLicManagementSession Session { get; set; }

        private ILMLogger Logger { get; set; }

        /// <summary>
        /// Created on the first close event and reused after that. Its Elapsed handler,
        /// OnTimerCallback, runs on a thread-pool thread because no synchronizing object is set.
        /// </summary>
        private Timer m_reconnectTimer;
        /// <summary>
        /// Interval in milliseconds as System.Timers.Timer reads it, so 10000 gives one reconnect
        /// attempt every 10 seconds.
        /// </summary>
        private double m_reconnectTime = 10000;

        #endregion

        #region Internal methods and properties

        /// <summary>
        /// Set this to have extra log messages created by the proxy
        /// </summary>
        internal bool EnableTrace
        {
            get; set;
        }

        private bool ShouldTrace
        {
            get { return EnableTrace; }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Sent as the client identity to IxLicManagementSession.Create and to
        /// GetLicenseServerInfo. It is publicly settable, but Create reads it only when Open runs.
        /// </summary>
        public System.Guid Id { get; set; }

        /// <summary>
        /// Set only inside Open, to whichever entry of TCPPORT_ARRAY answered the GetVersion probe.
        /// </summary>
        public int SelectedRpfPort { get; private set; }

        /// <summary>
        /// Built for log and display text, quotes included. For example, Dns "lic01" with port 4502
        /// gives 'lic01:4502'.
        /// </summary>
        public string DisplayId { get { return "'" + Dns + ":" + SelectedRpfPort.ToString() + "'"; } }

        /// <summary>
        /// Fixed at construction. Used as the ping target, as the context address, and as
        /// LicLocation in every error reply GetError builds.
        /// </summary>
        public string Dns { get; private set; }

        public string NodeId { get; private set; }

        /// <summary>
        /// Open assigns Context early and Session last, so a half-opened connection with only a
        /// context still reads as not connected. Every wrapper checks this before touching Context
        /// or Session.
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                return Context != null && Session != null;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Guards Context, Session and the reconnect timer across Open, Close, OnConnectionClosed
        /// and OnTimerCallback. A C# lock can be re-entered on the same thread, which lets
        /// OnTimerCallback call Open and Open call Close while the lock is already held.
        /// </summary>
        private object Sync = new object();

        private static int[] TCPPORT_ARRAY;

        private static string sAppName;

        /// <summary>
        /// Read lazily and cached in the static sAppName, so every instance in the process passes
        /// the same name as the last argument of Context.Init.
        /// </summary>
        private static string ApplicationName
        {
            get
            {
                if (string.IsNullOrEmpty(sAppName))
                {
                    sAppName = Process.GetCurrentProcess().ProcessName;
                }
                return sAppName;
            }
        }

        private static int PING_TIMEOUT;

        /// <summary>
        /// Extracted from NetSocket
        /// </summary>
        private bool PingServer()
        {
            // Returns false only when a ping reply arrives with a status other than Success, which
            // makes Open give up without trying any port. Any exception from Ping, such as a
            // PingException when the name cannot be resolved, returns true instead, so Open still
            // tries the TCP ports.
            try
            {
                Ping pingTest = new Ping();
                // For an unreachable host, Ping.Send can wait up to the full 20000 ms. Open holds
                // the Sync lock during that wait, so other Open and Close callers wait as well.
                PingReply reply = pingTest.Send(this.Dns, (int)TimeSpan.FromSeconds(PING_TIMEOUT).TotalMilliseconds);
                if (reply.Status != IPStatus.Success)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception)
            {
                // A ping that could not be performed is treated as inconclusive, not as proof that
                // the host is down.
                return true;
            }
        }

        #endregion

        #region public methods
        public void Open()
        {
            lock (Sync)
            {
                if (this.IsConnected)
                {
                    return;
                }

                try
                {
                    // by pinging the server first the first try complete instantaneously
                    // instead of having a timeout of 5 seconds 
                    // this code prevents the app from freezing when the server goes down
                    if (!PingServer())
                    {
                        // ping failed, so do not continue
                        return;
                    }

                    // After a socket error, the same context is reused for the next port; it is
                    // replaced with a fresh one only after a RemoteException.
                    Context = TransactionFactory.Factory.CreateTransactionContext();

                    // Stays false unless a GetVersion probe returns; both probe passes and the
                    // final check read it.
                    bool bConnected = false;

                    int index;
                    for (index = 0; index < TCPPORT_ARRAY.Length; index++)
                    {
                        try
                        {
                            // Init targets a single port. The GetVersion call right after it is
                            // the probe that proves a server answers there; only once it returns
                            // is the port recorded and the loop left.
                            Context.Init(Dns, TCPPORT_ARRAY[index], "", "", "", LicensePlusServer.ApplicationName);

                            string version = null;
                            IxLicManagementSession.GetVersion(ref version, this.Context);

                            SelectedRpfPort = TCPPORT_ARRAY[index];
                            bConnected = true;
                            break;
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            // A socket error means nothing accepted the connection on this port,
                            // so the error is logged and the loop moves on to the next port.
                            Logger.Write(e);
                            bConnected = false;
                        }
                        catch (Ixlevik.RpFramework.Client.RemoteException)
                        {
                            // A RemoteException means the call reached something but failed there.
                            // The context is closed and replaced so the next port starts clean;
                            // this path writes nothing to the log.
                            Context.Close();
                            Context = TransactionFactory.Factory.CreateTransactionContext();
                        }
                    }

                    if (!bConnected)
                    {
                        if (!(string.Equals(Dns, "127.0.0.1") || string.Equals(Dns, "localhost")))
                        {
                            for (index = 0; index < TCPPORT_ARRAY.Length; index++)
                            {
                                string dns = Dns + "|127.0.0.1";
                                try
                                {
                                    this.Context.Init(dns, TCPPORT_ARRAY[index], "", "", "", LicensePlusServer.ApplicationName);

                                    string version = null;
                                    IxLicManagementSession.GetVersion(ref version, this.Context);

                                    SelectedRpfPort = TCPPORT_ARRAY[index];
                                    bConnected = true;
                                    break;
                                }
                                catch (System.Net.Sockets.SocketException e)
                                {
                                    bConnected = false;
                                    Logger.Write(e);
                                }
                                catch (Ixlevik.RpFramework.Client.RemoteException)
                                {
                                    Context.Close();
                                    Context = TransactionFactory.Factory.CreateTransactionContext();
                                }

                            }
                        }
                    }

                    // Neither pass found a port. Dropping Context keeps IsConnected false, and no
                    // close handler was attached, so no reconnect timer starts from here.
                    if (!bConnected)
                    {
                        // Unable to open a connection to the server failing
                        Context = null;
                        return;
                    }

                    // The close handler is attached only after a port answered, so failed probes
                    // never reach OnConnectionClosed. Close removes this same handler before it
                    // closes the context.
                    Context.OnClosedEvent += OnConnectionClosed;

                    // Describes the calling machine to the server: the local host name, the user
                    // name of the current process, and LicensePlusClientProxy.Version.
                    IxLicManagementSession.RpfHostInfo hostInfo = new IxLicManagementSession.RpfHostInfo();

                    hostInfo.hostDns = System.Net.Dns.GetHostName();               
                    hostInfo.hostUsername = Environment.UserName;
                    hostInfo.hostVersion = LicensePlusClientProxy.Version;

                    IxLicManagementSession session = null;
                    try
                    {
                        // Create sends this.Id with hostInfo over Context and fills session by
                        // reference.
                        IxLicManagementSession.Create(this.Id, hostInfo, ref session, this.Context);
                    }
                    catch (RemoteException)
                    {
                        // Close re-enters the lock already held here. It clears Context and
                        // removes the close handler before closing, so this failure schedules no
                        // reconnect.
                        this.Close();
                        return;
                    }
                    // Assigned last: from here on IsConnected is true and the session-bound
                    // wrappers can run.
                    this.Session = session;
                }
                catch (System.Exception e)
                {
                    // Any other failure, including one from ping setup or context creation, is
                    // logged and leaves both fields null, so the instance reads as disconnected.
                    Logger.Write(e);
                    this.Session = null;
                    this.Context = null;
                }
            }
        }

        /// <summary>
        /// Forgets the session and closes the current context. The fields are cleared inside the
        /// lock, but the context's Close runs after the lock is released, so threads waiting on
        /// Sync are not held up by it. Calling Close when Context is already null does nothing.
        /// </summary>
        public void Close()
        {
            ITransactionContext iOldContext = null;
            lock (Sync)
            {
                if (Context == null)
                {
                    return;
                }

                this.Session = null;
                iOldContext = Context;
                Context = null;

            }
            if (iOldContext != null)
            {
                try
                {
                    // The handler is removed first, so this deliberate close never reaches
                    // OnConnectionClosed; that handler would otherwise start the reconnect timer.
                    iOldContext.OnClosedEvent -= OnConnectionClosed;
                    iOldContext.Close();
                }
                catch (System.Exception e)
                {
                    // Errors while closing are only logged; by this point the instance already
                    // reads as disconnected.
                    Logger.Write(e);
                }
            }
        }

        /// <summary>
        /// Asks the server for its version over the current context. version is empty and the
        /// result is false when not connected or when the call throws; that exception is not
        /// logged.
        /// </summary>
        public bool GetVersion(out string version)
        {
            version = string.Empty;
            if (!IsConnected) return false;

            try
            {
                IxLicManagementSession.GetVersion(ref version, Context);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the pattern most wrappers below follow. When not connected, it returns a GetError
        /// reply with IxLicensingServiceConnectError. When the remote call throws, it logs and
        /// returns a reply built with eErrorCode.Exception. Callers inspect the reply's error
        /// fields rather than catching exceptions. This call is static and needs only Context, not
        /// Session.
        /// </summary>
        public IxLicManagementSession.RpfHostIdResponse GetHostId()
        {
            if (!IsConnected)
            {
                // The cast holds because GetError's kGetHostId case builds an RpfHostIdResponse;
                // changing the tag without matching GetError would throw InvalidCastException.
                return (IxLicManagementSession.RpfHostIdResponse)GetError(eOperation.kGetHostId, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfHostIdResponse response = null;

                IxLicManagementSession.GetHostId(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfHostIdResponse)GetError(eOperation.kGetHostId, ServerError.eErrorCode.Exception, excep);
            }
        }


        /// <summary>
        /// Session-bound: it calls through Session rather than a static method, so it depends on
        /// Create having succeeded in Open, which IsConnected confirms.
        /// </summary>
        public IxLicManagementSession.RpfLoggedUserResponse GetUserLoggedInfo()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfLoggedUserResponse)GetError(eOperation.kGetLoggedUser, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfLoggedUserResponse response = null;

                Session.GetUserLoggedInfo(ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfLoggedUserResponse)GetError(eOperation.kGetLoggedUser, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Only Name and Email from user are copied into the wire object. Errors reuse the getter's
        /// kGetLoggedUser tag, so they also come back as RpfLoggedUserResponse. A null user throws
        /// inside the try and ends as the Exception error reply.
        /// </summary>
        public IxLicManagementSession.RpfLoggedUserResponse SetUserLoggedInfo(LoggedUserInfo user)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfLoggedUserResponse)GetError(eOperation.kGetLoggedUser, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfLoggedUserInfo info = new IxLicManagementSession.RpfLoggedUserInfo();
                info.name = user.Name;
                info.email = user.Email;

                IxLicManagementSession.RpfLoggedUserResponse response = null;

                Session.SetUserLoggedInfo(info, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfLoggedUserResponse)GetError(eOperation.kGetLoggedUser, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Only AuthRequired is sent. A null settings argument throws inside the try and ends as
        /// the Exception error reply, like any other failure.
        /// </summary>
        public IxLicManagementSession.RpfUserAuthSettingsResponse SetUserAuthSettings(UserAuthSettings settings)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfUserAuthSettingsResponse)GetError(eOperation.kUserAuthSettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfUserAuthSettings info = new IxLicManagementSession.RpfUserAuthSettings();
                info.authRequired = settings.AuthRequired;

                IxLicManagementSession.RpfUserAuthSettingsResponse response = null;

                Session.SetUserAuthSettings(info, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfUserAuthSettingsResponse)GetError(eOperation.kUserAuthSettings, ServerError.eErrorCode.Exception, excep);
            }
        }


        /// <summary>
        /// Shares the kUserAuthSettings tag with the setter, so both give
        /// RpfUserAuthSettingsResponse errors.
        /// </summary>
        public IxLicManagementSession.RpfUserAuthSettingsResponse GetUserAuthSettings()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfUserAuthSettingsResponse)GetError(eOperation.kUserAuthSettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfUserAuthSettingsResponse response = null;

                Session.GetUserAuthSettings(ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfUserAuthSettingsResponse)GetError(eOperation.kUserAuthSettings, ServerError.eErrorCode.Exception, excep);
            }
        }


        /// <summary>
        /// Passes the request list unchanged through the session. On failure GetError returns an
        /// RpfFulfillResponse with status false plus the formatted message, the same shape
        /// deactivate and sync use.
        /// </summary>
        public IxLicManagementSession.RpfFulfillResponse ActivateLicenses(IxLicManagementSession.RpfFulfillRequestList requests)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfFulfillResponse)GetError(eOperation.kActivate, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfFulfillResponse response = null;

                Session.ActivateLicenses(requests, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfFulfillResponse)GetError(eOperation.kActivate, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Same flow as ActivateLicenses, tagged kDeactivate; the error reply shape is identical.
        /// </summary>
        public IxLicManagementSession.RpfFulfillResponse DeactivateLicenses(IxLicManagementSession.RpfFulfillRequestList requests)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfFulfillResponse)GetError(eOperation.kDeactivate, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfFulfillResponse response = null;

                Session.DeactivateLicenses(requests, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfFulfillResponse)GetError(eOperation.kDeactivate, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Same flow and error reply shape as activate and deactivate, with no request list passed.
        /// </summary>
        public IxLicManagementSession.RpfFulfillResponse SyncLicenses()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfFulfillResponse)GetError(eOperation.kSync, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfFulfillResponse response = null;

                Session.SyncLicenses(ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfFulfillResponse)GetError(eOperation.kSync, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Sends requests through this server's session together with the remoteServer description.
        /// Failures come back as an RpfProxyFulfillResponse, where GetError does not assign status,
        /// unlike the direct fulfil replies.
        /// </summary>
        public IxLicManagementSession.RpfProxyFulfillResponse ActivateProxyLicenses(IxLicManagementSession.RpfLicenseServerInfo remoteServer, IxLicManagementSession.RpfFulfillRequestList requests)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfProxyFulfillResponse)GetError(eOperation.kActivateThroughProxy, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxyFulfillResponse response = null;

                Session.ActivateProxyLicenses(remoteServer, requests, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfProxyFulfillResponse)GetError(eOperation.kActivateThroughProxy, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Proxied counterpart of DeactivateLicenses; failures share the proxied fulfil error
        /// shape.
        /// </summary>
        public IxLicManagementSession.RpfProxyFulfillResponse DeactivateProxyLicenses(IxLicManagementSession.RpfLicenseServerInfo remoteServer, IxLicManagementSession.RpfFulfillRequestList requests)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfProxyFulfillResponse)GetError(eOperation.kDeactivateThroughProxy, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxyFulfillResponse response = null;

                Session.DeactivateProxyLicenses(remoteServer, requests, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfProxyFulfillResponse)GetError(eOperation.kDeactivateThroughProxy, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Proxied counterpart of SyncLicenses, taking only the remoteServer description.
        /// </summary>
        public IxLicManagementSession.RpfProxyFulfillResponse SyncProxyLicenses(IxLicManagementSession.RpfLicenseServerInfo remoteServer)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfProxyFulfillResponse)GetError(eOperation.kSyncThroughProxy, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxyFulfillResponse response = null;

                Session.SyncProxyLicenses(remoteServer, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfProxyFulfillResponse)GetError(eOperation.kSyncThroughProxy, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// The license content string is sent through the session as given; this method does no
        /// local checking of it.
        /// </summary>
        public IxLicManagementSession.RpfImportProxyLicenseResponse ImportProxyLicense(string i_licenseContent)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfImportProxyLicenseResponse)GetError(eOperation.kImportProxyLicense, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfImportProxyLicenseResponse response = null;

                Session.ImportProxyLicense(i_licenseContent, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfImportProxyLicenseResponse)GetError(eOperation.kImportProxyLicense, ServerError.eErrorCode.Exception, excep);
            }
        }


        /// <summary>
        /// Static call that passes this client's Id explicitly along with Context, instead of going
        /// through Session.
        /// </summary>
        public IxLicManagementSession.RpfLicenseServerInfoResponse GetLicenseServerInfo()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfLicenseServerInfoResponse)GetError(eOperation.kGetLicenseServerInfo, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfLicenseServerInfoResponse response = null;

                IxLicManagementSession.GetLicenseServerInfo(Id, ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfLicenseServerInfoResponse)GetError(eOperation.kGetLicenseServerInfo, ServerError.eErrorCode.Exception, excep);
            }
        }


        /// <summary>
        /// Static call over Context; failures fill errorInfo of an RpfLicenseInfoResponse.
        /// </summary>
        public IxLicManagementSession.RpfLicenseInfoResponse GetInstalledLicenseInfoList()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfLicenseInfoResponse)GetError(eOperation.kGetInstalledLicenses, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfLicenseInfoResponse response = null;

                IxLicManagementSession.GetInstalledLicenseInfoList(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfLicenseInfoResponse)GetError(eOperation.kGetInstalledLicenses, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Both the path and the content strings go to the server through the session; this method
        /// reads no file itself.
        /// </summary>
        public IxLicManagementSession.RpfImportLicenseFileResponse ImportLicenseFile(string i_licensePath, string i_licenseContent)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfImportLicenseFileResponse)GetError(eOperation.kImportLicense, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfImportLicenseFileResponse response = null;

                Session.ImportLicenseFile(i_licensePath, i_licenseContent, ref response);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfImportLicenseFileResponse)GetError(eOperation.kImportLicense, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Static call over Context; error replies for it get status false as well as the formatted
        /// message.
        /// </summary>
        public IxLicManagementSession.RpfFloatingFeatureInfoResponse GetFloatingStats()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfFloatingFeatureInfoResponse)GetError(eOperation.kFloatingStats, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfFloatingFeatureInfoResponse response = null;

                IxLicManagementSession.GetFloatingStats(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfFloatingFeatureInfoResponse)GetError(eOperation.kFloatingStats, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// When not connected it reports DiagnosticActivServiceError rather than the connect error
        /// the other wrappers use; a thrown exception still maps to eErrorCode.Exception.
        /// </summary>
        public IxLicManagementSession.RpfDiagnoseResponse Diagnose(IxLicManagementSession.eDiagnoseComponent i_component)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfDiagnoseResponse)GetError(eOperation.kDiagnose, ServerError.eErrorCode.DiagnosticActivServiceError);
            }

            try
            {
                IxLicManagementSession.RpfDiagnoseResponse response = null;

                IxLicManagementSession.Diagnose(i_component, ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfDiagnoseResponse)GetError(eOperation.kDiagnose, ServerError.eErrorCode.Exception, excep);
            }
        }


        /// <summary>
        /// Receives the diagnostics output through a RemoteFile bound to Context, backed by a new
        /// local temporary file. It returns the file's path through zipFileLocation, which stays
        /// empty only when not connected.
        /// </summary>
        public IxLicManagementSession.RpfDiagnoseResponse CollectDiagnostics(out string zipFileLocation)
        {
            zipFileLocation = string.Empty;
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfDiagnoseResponse)GetError(eOperation.kDiagnose, ServerError.eErrorCode.DiagnosticActivServiceError);
            }

            try
            {
                IxLicManagementSession.RpfDiagnoseResponse response = null;

                // Path.GetTempFileName creates an empty, uniquely named file and returns its path.
                // Because the path is assigned before the request, a failure after this point
                // still hands it to the caller alongside the error reply.
                zipFileLocation = Path.GetTempFileName();
                // FileMode.Create opens the file just created for writing, truncating it; the
                // stream is then handed to RemoteFile.
                FileStream fs = new FileStream(zipFileLocation, FileMode.Create, FileAccess.Write);

                RemoteFile file = new RemoteFile(Context, fs);

                IxLicManagementSession.CollectDiagnostics(file, ref response, Context);

                // wait for the file ended event
                file.WaitOne();

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfDiagnoseResponse)GetError(eOperation.kDiagnose, ServerError.eErrorCode.Exception, excep);
            }
        }
        

        /// <summary>
        /// Static call over Context; a failure is reported through the kServerSettings case of
        /// GetError.
        /// </summary>
        public IxLicManagementSession.RpfServerSettingsResponse GetServerSettings()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfServerSettingsResponse)GetError(eOperation.kServerSettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfServerSettingsResponse response = null;

                IxLicManagementSession.GetServerSettings(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfServerSettingsResponse)GetError(eOperation.kServerSettings, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Calls GetLastConfirmationCode on the server; errors come back in errorInfo of an
        /// RpfConfirmationCodeResponse.
        /// </summary>
        public IxLicManagementSession.RpfConfirmationCodeResponse GetLastConfirmationCodeInfo()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfConfirmationCodeResponse)GetError(eOperation.kLastConfirmationCode, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfConfirmationCodeResponse response = null;

                IxLicManagementSession.GetLastConfirmationCode(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfConfirmationCodeResponse)GetError(eOperation.kLastConfirmationCode, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// The caller's offlineMigrationResponse text, or the parameter default when omitted, is
        /// forwarded to the server unchanged.
        /// </summary>
        public IxLicManagementSession.RpfServerMigrationResponse MigrateHost(string offlineMigrationResponse = "")
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfServerMigrationResponse)GetError(eOperation.kMigration, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfServerMigrationResponse response = null;

                IxLicManagementSession.MigrateHost(ref response, offlineMigrationResponse, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfServerMigrationResponse)GetError(eOperation.kMigration, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Shares the kMigration tag, so its error reply is an RpfServerMigrationResponse, like
        /// MigrateHost's.
        /// </summary>
        public IxLicManagementSession.RpfServerMigrationResponse ForceCompleteMigration()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfServerMigrationResponse)GetError(eOperation.kMigration, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfServerMigrationResponse response = null;

                IxLicManagementSession.ForceCompleteMigration(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfServerMigrationResponse)GetError(eOperation.kMigration, ServerError.eErrorCode.Exception, excep);
            }
        }



        /// <summary>
        /// Calls GetLastMigrationResponse on the server. It is tagged kMigration, which GetError
        /// handles in the same case as kGetLastMigrationResponse.
        /// </summary>
        public IxLicManagementSession.RpfServerMigrationResponse GetLatestMigrationResponse()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfServerMigrationResponse)GetError(eOperation.kMigration, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfServerMigrationResponse response = null;

                IxLicManagementSession.GetLastMigrationResponse(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfServerMigrationResponse)GetError(eOperation.kMigration, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Returns nothing: it does nothing when not connected and only logs a thrown exception, so
        /// the caller never learns whether the request took effect.
        /// </summary>
        public void DisableMigrationReport()
        {
            if (!IsConnected)
            {
                return;
            }

            try
            {
                IxLicManagementSession.DisableMigrationReport(Context);
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
            }
        }


        /// <summary>
        /// Same reply type and error tag as GetHostId, but it asks the server through the separate
        /// GetIxlevikWinHostid call.
        /// </summary>
        public IxLicManagementSession.RpfHostIdResponse GetIxlevikWinHostid()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfHostIdResponse)GetError(eOperation.kGetHostId, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfHostIdResponse response = null;

                IxLicManagementSession.GetIxlevikWinHostid(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfHostIdResponse)GetError(eOperation.kGetHostId, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Same shape as GetIxlevikWinHostid, calling the V2 server method instead.
        /// </summary>
        public IxLicManagementSession.RpfHostIdResponse GetIxlevikWinHostidV2()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfHostIdResponse)GetError(eOperation.kGetHostId, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfHostIdResponse response = null;

                IxLicManagementSession.GetIxlevikWinHostidV2(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfHostIdResponse)GetError(eOperation.kGetHostId, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Static call over Context; failures fill errorInfo of an RpfMigrationOfflineDataResponse.
        /// </summary>
        public IxLicManagementSession.RpfMigrationOfflineDataResponse GetMigrationOfflineData()
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfMigrationOfflineDataResponse)GetError(eOperation.kGetOfflineMigrationData, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfMigrationOfflineDataResponse response = null;

                IxLicManagementSession.GetMigrationOfflineData(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfMigrationOfflineDataResponse)GetError(eOperation.kGetOfflineMigrationData, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// The server builds an offline request from requests and opType. The returned type is the
        /// request object itself, and on failure GetError fills its errorInfo.
        /// </summary>
        public IxLicManagementSession.RpfOfflineRequest GenerateOfflineRequest(IxLicManagementSession.RpfFulfillRequestList requests, IxLicManagementSession.eRpfOperationType opType)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfOfflineRequest)GetError(eOperation.kGetOfflineRequest, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfOfflineRequest response = null;

                IxLicManagementSession.GenerateOfflineRequest(requests, opType, ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return (IxLicManagementSession.RpfOfflineRequest)GetError(eOperation.kGetOfflineRequest, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// When not connected this returns GetError's RpfEntitlementCodeResponse. A thrown
        /// exception is logged and null is returned instead, so callers must handle both a null and
        /// an error-filled reply.
        /// </summary>
        public IxLicManagementSession.RpfEntitlementCodeResponse GetEntitlementCodeInfo(string entitlementCode)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfEntitlementCodeResponse)GetError(eOperation.kEntitlementCodeInfo, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfEntitlementCodeResponse response = null;

                IxLicManagementSession.GetEntitlementCodeInfo(ref response, entitlementCode, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return null;
            }
        }

        /// <summary>
        /// Same split as GetEntitlementCodeInfo: not connected gives GetError's
        /// RpfActivationCodeInfoResponse, while a thrown exception is logged and gives null.
        /// </summary>
        public IxLicManagementSession.RpfActivationCodeInfoResponse GetActivationCodeInfo(string activationCode)
        {
            if (!IsConnected)
            {
                return (IxLicManagementSession.RpfActivationCodeInfoResponse)GetError(eOperation.kActivationCodeInfo, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfActivationCodeInfoResponse response = null;

                IxLicManagementSession.GetActivationCodeInfo(ref response, activationCode, Context);

                return response;
            }
            catch (Exception excep)
            {
                Logger.Write(excep);
                return null;
            }
        }

        /// <summary>
        /// Sends ieproxysettings to the server over Context. On the exception path it returns an
        /// error reply without writing to Logger, unlike the earlier wrappers.
        /// </summary>
        public IxLicManagementSession.RpfProxySettingsResponse SetProxySettings(string dns, IxLicManagementSession.RpfProxySettings ieproxysettings)
        {
            if (!IsConnected)

            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxySettingsResponse response = null;

                IxLicManagementSession.SetProxySettings(ieproxysettings, ref response, Context);
                return response;
            }
            catch (Exception excep)
            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Static read over Context; errors share the kSetGetIEProxySettings reply and, as in the
        /// setter, are not logged.
        /// </summary>
        public IxLicManagementSession.RpfProxySettingsResponse GetProxySettings(string dns)
        {
            if (!IsConnected)

            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxySettingsResponse response = null;

                IxLicManagementSession.GetProxySettings(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.Exception, excep);
            }
        }
        /// <summary>
        /// Carried in the same RpfProxySettings type and error tag as the proxy settings calls;
        /// exceptions are returned, not logged.
        /// </summary>
        public IxLicManagementSession.RpfProxySettingsResponse SetCloudCentralStatus(string dns, IxLicManagementSession.RpfProxySettings ieproxysettings)
        {
            if (!IsConnected)

            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxySettingsResponse response = null;

                IxLicManagementSession.SetCloudCentralStatus(ieproxysettings, ref response, Context);
                return response;
            }
            catch (Exception excep)
            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Reads the cloud central status back as an RpfProxySettingsResponse; not connected and
        /// exception replies share the proxy settings tag.
        /// </summary>
        public IxLicManagementSession.RpfProxySettingsResponse GetCloudCentralStatus(string dns)
        {
            if (!IsConnected)

            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxySettingsResponse response = null;

                IxLicManagementSession.GetCloudCentralStatus(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Another user of the RpfProxySettings type and the kSetGetIEProxySettings error tag;
        /// exceptions are not logged.
        /// </summary>
        public IxLicManagementSession.RpfProxySettingsResponse SetLicenseStatsServerSettings(string dns, IxLicManagementSession.RpfProxySettings ieproxysettings)
        {
            if (!IsConnected)

            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxySettingsResponse response = null;

                IxLicManagementSession.SetLicenseStatsServerSettings(ieproxysettings, ref response, Context);
                return response;
            }
            catch (Exception excep)
            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.Exception, excep);
            }
        }

        /// <summary>
        /// Getter paired with SetLicenseStatsServerSettings, with the same reply type and error
        /// handling.
        /// </summary>
        public IxLicManagementSession.RpfProxySettingsResponse GetLicenseStatsServerSettings(string dns)
        {
            if (!IsConnected)

            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.IxLicensingServiceConnectError);
            }

            try
            {
                IxLicManagementSession.RpfProxySettingsResponse response = null;

                IxLicManagementSession.GetLicenseStatsServerSettings(ref response, Context);

                return response;
            }
            catch (Exception excep)
            {
                return (IxLicManagementSession.RpfProxySettingsResponse)GetError(eOperation.kSetGetIEProxySettings, ServerError.eErrorCode.Exception, excep);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds a failure reply of the type the calling wrapper casts to. A ServerError carrying
        /// errorCode, with Dns as LicLocation, is formatted by
        /// LicensePlusClientProxy.ErrorFormatter into a message and suggestions. These are copied
        /// into the reply's error or errorInfo field, whichever that type has.
        /// </summary>
        private object GetError(eOperation operation, ServerError.eErrorCode errorCode, Exception caught = null)
        {
            switch (operation)
            {
                // All three fulfil operations share RpfFulfillResponse; status false marks the
                // reply as failed, in addition to the message.
                case eOperation.kActivate:
                case eOperation.kDeactivate:
                case eOperation.kSync:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };
                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var fulfError = new IxLicManagementSession.RpfFulfillResponse();

                        fulfError.status = false;
                        fulfError.error = new IxLicManagementSession.RpfOperationError();
                        fulfError.error.message = error.Message;
                        fulfError.error.suggestions = error.Suggestions;
                        return fulfError;
                    }
                // Used by GetHostId and by both GetIxlevikWinHostid variants.
                case eOperation.kGetHostId:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var result = new IxLicManagementSession.RpfHostIdResponse();

                        result.error = new IxLicManagementSession.RpfOperationError();
                        result.error.message = error.Message;
                        result.error.suggestions = error.Suggestions;

                        return result;
                    }
                // Used by both the getter and the setter of logged user info.
                case eOperation.kGetLoggedUser:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var result = new IxLicManagementSession.RpfLoggedUserResponse();

                        result.error = new IxLicManagementSession.RpfOperationError();
                        result.error.message = error.Message;
                        result.error.suggestions = error.Suggestions;

                        return result;
                    }
                // Like the fulfil case, this reply also gets status false.
                case eOperation.kFloatingStats:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var rslt = new IxLicManagementSession.RpfFloatingFeatureInfoResponse();

                        rslt.status = false;
                        rslt.error = new IxLicManagementSession.RpfOperationError();
                        rslt.error.message = error.Message;
                        rslt.error.suggestions = error.Suggestions;

                        return rslt;
                    }
                // RpfImportLicenseFileResponse keeps its error in errorInfo, not error.
                case eOperation.kImportLicense:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var result = new IxLicManagementSession.RpfImportLicenseFileResponse();
                        result.errorInfo = new IxLicManagementSession.RpfOperationError();
                        result.errorInfo.message = error.Message;
                        result.errorInfo.suggestions = error.Suggestions;

                        return result;
                    }
                // Shared by Diagnose and CollectDiagnostics; status false is set along with
                // errorInfo.
                case eOperation.kDiagnose:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfDiagnoseResponse();

                        response.status = false;

                        response.errorInfo = new IxLicManagementSession.RpfOperationError();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;

                        return response;
                    }
                // Used only by GetInstalledLicenseInfoList; the error goes into errorInfo.
                case eOperation.kGetInstalledLicenses:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfLicenseInfoResponse();

                        response.errorInfo = new IxLicManagementSession.RpfOperationError();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;

                        return response;
                    }
                case eOperation.kServerSettings:
                    {
                        var error = LicensePlusClientProxy.ErrorFormatter.Format(new ServerError(errorCode) { LicLocation = this.Dns });

                        var response = new IxLicManagementSession.RpfServerSettingsResponse();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;
                        return response;
                    }
                case eOperation.kEntitlementCodeInfo:
                    {
                        var error = LicensePlusClientProxy.ErrorFormatter.Format(new ServerError(errorCode) { LicLocation = this.Dns });

                        var response = new IxLicManagementSession.RpfEntitlementCodeResponse();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;
                        return response;
                    }
                case eOperation.kActivationCodeInfo:
                    // This reply has no error field: status false is all it tells.
                    return new IxLicManagementSession.RpfActivationCodeInfoResponse();
                // Used only by GetLastConfirmationCodeInfo; a fresh RpfOperationError is created
                // before the message is copied.
                case eOperation.kLastConfirmationCode:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfConfirmationCodeResponse();

                        response.errorInfo = new IxLicManagementSession.RpfOperationError();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;

                        return response;
                    }
                // kGetLastMigrationResponse falls through here too, so both tags produce an
                // RpfServerMigrationResponse with its error field filled.
                case eOperation.kMigration:
                case eOperation.kGetLastMigrationResponse:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfServerMigrationResponse();

                        response.error = new IxLicManagementSession.RpfOperationError();
                        response.error.message = error.Message;
                        response.error.suggestions = error.Suggestions;

                        return response;
                    }
                case eOperation.kGetOfflineMigrationData:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfMigrationOfflineDataResponse();

                        response.errorInfo = new IxLicManagementSession.RpfOperationError();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;

                        return response;
                    }
                // The reply here is the offline request object that GenerateOfflineRequest
                // returns, with errorInfo filled.
                case eOperation.kGetOfflineRequest:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfOfflineRequest();

                        response.errorInfo = new IxLicManagementSession.RpfOperationError();
                        response.errorInfo.message = error.Message;
                        response.errorInfo.suggestions = error.Suggestions;

                        return response;
                    }
                // The proxied fulfil operations share RpfProxyFulfillResponse. Unlike the direct
                // fulfil case, status is not assigned here.
                case eOperation.kActivateThroughProxy:
                case eOperation.kDeactivateThroughProxy:
                case eOperation.kSyncThroughProxy:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfProxyFulfillResponse();
                        
                        response.error = new IxLicManagementSession.RpfOperationError();
                        response.error.message = error.Message;
                        response.error.suggestions = error.Suggestions;

                        return response;
                    }
                // Only ImportProxyLicense uses this tag; the message goes into the reply's error
                // field.
                case eOperation.kImportProxyLicense:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfImportProxyLicenseResponse();
                        response.error = new IxLicManagementSession.RpfOperationError();
                        response.error.message = error.Message;
                        response.error.suggestions = error.Suggestions;

                        return response;
                    }
                // Only GetLicenseServerInfo uses this tag; the message goes into the reply's error
                // field.
                case eOperation.kGetLicenseServerInfo:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfLicenseServerInfoResponse();
                        response.error = new IxLicManagementSession.RpfOperationError();
                        response.error.message = error.Message;
                        response.error.suggestions = error.Suggestions;

                        return response;
                    }
                // Shared by all six proxy, cloud-central and license-stats settings wrappers.
                case eOperation.kSetGetIEProxySettings:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfProxySettingsResponse();
                        response.error = new IxLicManagementSession.RpfOperationError();
                        response.error.message = error.Message;
                        response.error.suggestions = error.Suggestions;

                        return response;
                    }
                // Shared by the getter and the setter of user auth settings.
                case eOperation.kUserAuthSettings:
                    {
                        var serverError = new ServerError(errorCode)
                        {
                            LicLocation = this.Dns
                        };

                        var error = LicensePlusClientProxy.ErrorFormatter.Format(serverError);

                        var response = new IxLicManagementSession.RpfUserAuthSettingsResponse();
                        response.error = new IxLicManagementSession.RpfOperationError();
                        response.error.message = error.Message;
                        response.error.suggestions = error.Suggestions;

                        return response;
                    }
                // Every current eOperation value has a case above. A new value added without one
                // lands here, and the calling wrapper's cast then yields null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles OnClosedEvent from the context. Clearing both fields makes IsConnected false at
        /// once, so wrappers return connect errors. It then starts the retry timer, creating it on
        /// first use.
        /// </summary>
        private void OnConnectionClosed(ITransactionContext context, Exception error)
        {
            lock (Sync)
            {
                Context = null;
                Session = null;
                if (m_reconnectTimer == null)
                {
                    m_reconnectTimer = new Timer();
                    m_reconnectTimer.Interval = m_reconnectTime;
                    m_reconnectTimer.Elapsed += new ElapsedEventHandler(OnTimerCallback);
                }

                // Only one timer object exists per instance, so repeated close events reuse it
                // rather than adding more timers.
                m_reconnectTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the interval elapses. The timer is stopped first, so
        /// no further ticks are raised while Open runs, which can take the full ping timeout. If
        /// another caller has already reconnected, it returns without trying.
        /// </summary>
        private void OnTimerCallback(object sender, ElapsedEventArgs e)
        {
            lock (Sync)
            {
                m_reconnectTimer.Stop();
                if (IsConnected)
                {
                    return;
                }

                // Open re-enters Sync on this same thread, which a C# lock allows.
                Open();

                if (IsConnected)
                {
                    return;
                }

                // Still disconnected, so the timer is restarted and another attempt follows after
                // m_reconnectTime, 10 seconds by default. Attempts repeat with no limit until one
                // of them connects.
                m_reconnectTimer.Start();
            }

        }    
	#endregion
}

    #endregion Internal classes
}
