/*
 * Runs the diagnostics page for one license server as a WPF view model. It either runs connection
 * checks against the server or collects the server's diagnostic logs into a zip file, each on a
 * BackgroundWorker. It also loads and saves the server's proxy, statistics server, user
 * authentication and data collection settings through the ClientProxy singleton. Each Refresh
 * method reads one group of settings from the server named at construction and pushes it into
 * bindable properties, and the Edit, Save and Cancel commands turn on an edit flag, write the
 * values back, or reload them. Some setters call the server directly when their value changes, so
 * assigning them is not a local-only step. Two busy flags feed derived properties that the setters
 * re-announce by name.
 */
using System;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;  

using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.GUI.ViewModel;
using Ixlevik.PelleNor.Interfaces;
using System.Collections.ObjectModel;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class DiagnosticsViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Appearance constants
        /// <summary>
        /// Each description is a format template whose {0} receives the step number. The template
        /// length also sizes the dotted padding, so every template must stay shorter than
        /// LOG_LINE_LENGTH, or the padding gets a negative count and the String constructor throws.
        /// </summary>
        private const string IXIACTIVATION_SERVICE_DESCRIPTION   = "{0}. Checking 'Ixlevik nodedv3' service connection (port 8890)";
        private const string NODED_DIAG_DESCRIPTION = "{0}. Checking 'noded' service connection (port 4501)";
        private const string FR_DIAG_DESCRIPTION    = "{0}. Checking 'Ixlevik Licensing Web Server' connection (port 443)";

        /// <summary>
        /// Status words appended after the dots of a step line; the two newlines leave a blank line
        /// before the next step.
        /// </summary>
        private const string DIAG_OK = "SUCCESS\n\n";
        private const string DIAG_ERR = "FAILED\n\n";
        private const string DIAG_SKIPPED = "SKIPPED\n\n";

        private const int    LOG_LINE_LENGTH = 90;
        private const string USERAUTHTEXT = "The below option enables User Authentication on the license server.\n" +
                                            "Enabling this option will require authentication prior to performing any license operation (activation, deactivation, sync, etc.).\n";

        #endregion

        #region Command properties
        public RelayCommand StartDiagnosticsCommand { get; set; }
        public RelayCommand DiagIsRunning { get; set; }

        public RelayCommand BrowseZipFileLocationCommand { get; set; }
        public RelayCommand CancelCollectLogsCommand { get; set; }

        public RelayCommand EditProxySettingsCommand { get; set; }
        public RelayCommand SaveProxySettingsCommand { get; set; }
        public RelayCommand CancelProxySettingsCommand { get; set; }

        public RelayCommand EditStatsServerSettingsCommand { get; set; }
        public RelayCommand SaveStatsServerSettingsCommand { get; set; }
        public RelayCommand CancelStatsServerSettingsCommand { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// Turns ServerError codes into the FormattedError objects carried by the error window
        /// messages.
        /// </summary>
        private Ixlevik.PelleNor.ClientProxy.ErrorFormatting errorFormatter = new Ixlevik.PelleNor.ClientProxy.ErrorFormatting();

        private object _settingsFileMutex = new object();

        /// <summary>
        /// The server every ClientProxy call in this class targets; the constructor replaces it,
        /// and InitCheck derives IsLocalhost from it.
        /// </summary>
        private string _licServer = "localhost";
        public bool _isLocalhost = true;
         
        #region UI PROXY SETTINGS
        /// <summary>
        /// Proxy form state, filled by RefreshProxySettings and sent back as it stands by
        /// onSaveProxySettings.
        /// </summary>
        private string _proxyServer              = string.Empty;
        private string _proxyPort                = string.Empty;
        private bool _isEditVisible              = true;
        private bool _isEditVisible2             = true;
        private bool _canEditProxySettings;
        private bool _isProxySettingsViewEnabled;
        #endregion

        #region UI STATS SERVER SETTINGS
        public bool _canEditStatsServerSettings;
        private bool _isStatsServerSettingsViewEnabled;
        private string _statsServer         = string.Empty;
        #endregion

        #region UI USER AUTH SETTINGS
        private bool _userAuthControlEnable;
        private bool _isUserAuthRequired;
        #endregion

        // UI PROXY and STATS SERVER SETTINGS PROPERTIES
        private bool _noProxySelected            = true;
        /// <summary>
        /// Radio pair for the statistics server; RefreshStatsServerSettings always sets the two as
        /// opposites.
        /// </summary>
        private bool _noStatsServerSelected      = true;
        private bool _userDefinedProxySelected;
        private bool _userDefinedStatsServerSelected;
        private bool _userProxyEnabled;
        private bool _userStatsServerEnabled;
        /// <summary>
        /// Text shown before any run; a troubleshooting run clears it and rebuilds it step by step
        /// through AppendLogText.
        /// </summary>
        private string _diagnosticsLog           = "Press the 'Run' button in order to start the diagnostics process.";
        /// <summary>
        /// A new worker is created by each RunDiagnostics call, and closeCollectLogs cancels the
        /// most recent one.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Busy flags for the two background tasks; DiagGuiEnabled, CanStartDiagnostics and the
        /// other derived properties are computed from them.
        /// </summary>
        private bool _troubleshootingRunning      = false;
        private bool _collectLogsRunning           = false;

        /// <summary>
        /// Holds the chosen path or an empty string. The property getter substitutes prompt text
        /// for empty, so code that tests for emptiness reads this field.
        /// </summary>
        private string _zipFileArchiveLocation    = String.Empty;
        /// <summary>
        /// Decides which task RunDiagnostics starts: true collects logs, false runs the connection
        /// checks.
        /// </summary>
        private bool _collectDebugSelected        = false;
        private bool _troubleshootingSelected     = true;
        private bool _sendDiagnostics             = false;

        #endregion

        #region Proxy Methods
        /// <summary>
        /// Writes the data collection switch straight to the server without touching
        /// _sendDiagnostics or raising SendDiagnostics. The on/off flag travels as a ProxySettings
        /// whose type is kUserDefined for on and kNoProxy for off, with an empty server and port.
        /// Logger must be assigned first, since it is used without a check.
        /// </summary>
        public void SetCloudcentralStatus(bool newStatus)
        {
            Logger.WriteLine("Setting Data Collection Status to '{0}'", newStatus);
            ClientProxy.Instance.SetCloudCentralStatus(_licServer, new ProxySettings()
            {
                Enabled = newStatus ? eProxySettingType.kUserDefined : eProxySettingType.kNoProxy,
                UserDefined = new UserDefinedProxySetting() { Port = "", Server = "" }
            });
        }
        #endregion

        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        public static Ixlevik.PelleNor.ClientProxy.ILMLogger Logger { get; set; }

        public string UserAuthIntroText
        {
            get { return USERAUTHTEXT; }
        }

        /// <summary>
        /// Read-only view of _licServer that the Refresh methods and the server-writing setters
        /// pass to ClientProxy.
        /// </summary>
        public string SelectedServer
        {
            get
            {
                return _licServer;
            }
        }

        /// <summary>
        /// Cleared by each Refresh method after its server call; nothing in this class sets it to
        /// true.
        /// </summary>
        public bool IsDataLoading { get; private set; }

        #region Constructor
        /// <summary>
        /// _licServer must be set before InitCheck runs, because InitCheck reads it through
        /// SelectedServer.
        /// </summary>
        public DiagnosticsViewModel(string i_licenseserver)
        {
            IsDataLoading = false;
           _licServer = i_licenseserver;

            InitCheck();

            // All CanExecute delegates return true, so these commands never disable themselves;
            // whether a run may start is exposed separately through CanStartDiagnostics and the
            // other derived properties.
            StartDiagnosticsCommand = new RelayCommand(
                   e =>
                   {
                       this.RunDiagnostics();
                   },
                   e =>
                   {
                       return true;
                   }
                  );

            BrowseZipFileLocationCommand = new RelayCommand(
                    e =>
                    {
                        this.openZipArchiveFileDialog();
                    },
                    e =>
                    {
                        return true;
                    }
                    );

            CancelCollectLogsCommand = new RelayCommand(
                   e =>
                   {
                       this.closeCollectLogs();
                   },
                   e =>
                   {
                       return true;
                   }
                  );

            SaveProxySettingsCommand = new RelayCommand(
                e =>
                {
                    this.onSaveProxySettings();
                },
                e =>
                {
                    return true;
                }
                );

            EditProxySettingsCommand = new RelayCommand(
               e =>
               {
                   this.onEditProxySettings();
               },
               e =>
               {
                   return true;
               }
               );

            CancelProxySettingsCommand = new RelayCommand(
                e =>
                {
                    this.onCancelProxySettings();
                },
                e =>
                {
                    return true;
                }
                );

            SaveStatsServerSettingsCommand = new RelayCommand(
                e =>
                {
                    this.onSaveStatsServerSettings();
                },
                e =>
                {
                    return true;
                }
                );

            EditStatsServerSettingsCommand = new RelayCommand(
               e =>
               {
                   this.onEditStatsServerSettings();
               },
               e =>
               {
                   return true;
               }
               );

            CancelStatsServerSettingsCommand = new RelayCommand(
                e =>
                {
                    this.onCancelStatsServerSettings();
                },
                e =>
                {
                    return true;
                }
                );

        }//constructor

        /// <summary>
        /// A case-sensitive substring test: any name containing "localhost" yields true, while
        /// "LocalHost" or a numeric loopback address yields false.
        /// </summary>
        public void InitCheck()
        {
            if (SelectedServer.Contains("localhost") == true)
            {
                IsLocalhost = true;
            }
            else
            {
                IsLocalhost = false;
            }
        }//InitCheck

        #endregion

        #region Data loading implementation
        /// <summary>
        /// Reads the proxy settings synchronously on the calling thread. On a failed read the proxy
        /// view is disabled, and the previous server, port and radio values stay as they were.
        /// </summary>
        public void RefreshProxySettings()
        {
            ProxySettingsResponse proxySettingsResponse = ClientProxy.Instance.GetProxySettings(SelectedServer);

            IsDataLoading = false;

            if (!proxySettingsResponse.Status)
            {
                IsProxySettingsViewEnabled = false;
                return;
            }

            // Must be set before UserDefinedProxySelected below, because that setter derives
            // UserProxyEnabled from this flag.
            IsProxySettingsViewEnabled = true;

            // Server and port are copied even when the type is kNoProxy, so the form still shows
            // the stored values.
            ProxyServer = proxySettingsResponse.Settings.UserDefined.Server;
            ProxyPort   = proxySettingsResponse.Settings.UserDefined.Port;

            // Leaving edit mode also turns off the ProxyPort check in the indexer.
            CanEditProxySettings = false;

            // The two radio flags are always set as opposites: kNoProxy selects "no proxy", and
            // any other type selects the user-defined entry.
            if (proxySettingsResponse.Settings.Enabled == eProxySettingType.kNoProxy)
            {
                NoProxySelected          = true;
                UserDefinedProxySelected = false;
            }
            else
            {
                NoProxySelected          = false;
                UserDefinedProxySelected = true;
            }
        }

        public void RefreshUserAuth()
        {
            var AuthSettings = ClientProxy.Instance.GetUserAuthSettings(SelectedServer);

            if(!AuthSettings.Status)
            {
                // The field is set directly, so a failed read sends nothing to the server.
                _isUserAuthRequired = false;
                OnPropertyChanged("IsUserAuthRequired");
                UserAuthControlEnable = false;
            }
            else
            {
                // Assigning through the property calls SetUserAuthSettings whenever the value read
                // differs from the cached field.
                IsUserAuthRequired = AuthSettings.AuthSettings.AuthRequired;
                UserAuthControlEnable = true;
            }

            IsDataLoading = false;
        }

        /// <summary>
        /// Assigning SendDiagnostics writes back to the server when the value read differs from the
        /// cached one. kNoProxy means collection is off, and any other type means on.
        /// </summary>
        public void RefreshCloudCentralSettings()
        {
            ProxySettingsResponse cloudCentralStatus = ClientProxy.Instance.GetCloudCentralStatus(SelectedServer);

            IsDataLoading = false;
            
            if (cloudCentralStatus.Settings.Enabled == eProxySettingType.kNoProxy)
                SendDiagnostics = false;
            else
                SendDiagnostics = true;
        }

        /// <summary>
        /// Same flow as RefreshProxySettings, but only a server name is read, because the
        /// statistics server has no port here.
        /// </summary>
        public void RefreshStatsServerSettings()
        {
            ProxySettingsResponse statsServerSettingsResponse = ClientProxy.Instance.GetLicenseStatsServerSettings(SelectedServer);

            IsDataLoading = false;

            if (!statsServerSettingsResponse.Status)
            {
                IsStatsServerSettingsViewEnabled = false;
                return;
            }

            // Must precede UserDefinedStatsServerSelected below, whose setter reads it to derive
            // UserStatsServerEnabled.
            IsStatsServerSettingsViewEnabled = true;

            StatsServer = statsServerSettingsResponse.Settings.UserDefined.Server;
            CanEditStatsServerSettings = false;

            if (statsServerSettingsResponse.Settings.Enabled == eProxySettingType.kNoProxy)
            {
               NoStatsServerSelected          = true;
               UserDefinedStatsServerSelected = false;
            }
            else
            {
               NoStatsServerSelected          = false;
               UserDefinedStatsServerSelected = true;
            }

        }
        #endregion

        /// <summary>
        /// Only posts the message; opening the window is left to whichever colleague is registered
        /// for that name.
        /// </summary>
        public void ShowAuthenticationWindow()
        {
            Messenger.NotifyColleagues("ShouldShowUserAuthentificationWindow");
        }

        #region ViewModel presentation and data validation logic 

        public bool IsLocalhost
        {
            get { return _isLocalhost; }
            set
            {
                _isLocalhost = value;
                OnPropertyChanged("IsLocalhost");
            }
        }

        public string ProxyServer
        {
            get
            {
                return _proxyServer;
            }
            set
            {
                _proxyServer = value;
                OnPropertyChanged("ProxyServer");
            }
        }

        public string ProxyPort
        {
            get
            {
                return _proxyPort;
            }
            set
            {
                _proxyPort = value;
                OnPropertyChanged("ProxyPort");
            }
        }

        public bool IsEditVisible
        {
            get
            {
                return _isEditVisible;
            }
            set
            {
                _isEditVisible = value;
                OnPropertyChanged("IsEditVisible");
            }
        }

        public bool IsEditVisible2
        {
            get
            {
                return _isEditVisible2;
            }
            set
            {
                _isEditVisible2 = value;
                OnPropertyChanged("IsEditVisible2");
            }
        }

        public bool CanEditProxySettings
        {
            get
            {
                return _canEditProxySettings;
            }
            set
            {
                _canEditProxySettings = value;
                OnPropertyChanged("CanEditProxySettings");
            }
        }

        public string StatsServer
        {
            get
            {
                return _statsServer;
            }
            set
            {
                _statsServer = value;
                OnPropertyChanged("StatsServer");
            }
        }

        public bool IsProxySettingsViewEnabled
        {
            get
            {
                return _isProxySettingsViewEnabled;
            }
            set
            {
                _isProxySettingsViewEnabled = value;
                OnPropertyChanged("IsProxySettingsViewEnabled");
            }
        }

        public bool CanEditStatsServerSettings
        {
            get
            {
                return _canEditStatsServerSettings;
            }
            set
            {
                _canEditStatsServerSettings = value;
                OnPropertyChanged("CanEditStatsServerSettings");
            }
        }

        public bool IsStatsServerSettingsViewEnabled
        {
            get
            {
                return _isStatsServerSettingsViewEnabled;
            }
            set
            {
                _isStatsServerSettingsViewEnabled = value;
                OnPropertyChanged("IsStatsServerSettingsViewEnabled");
            }
        }

        public bool UserAuthControlEnable
        {
            get
            {
               return _userAuthControlEnable;
            }
            set
            {
                _userAuthControlEnable = value;
                OnPropertyChanged("UserAuthControlEnable");
            }
        }

        /// <summary>
        /// Unlike the plain setters, this one writes the new value to the server before announcing
        /// it. Assigning the current value returns early, so nothing is sent twice.
        /// </summary>
        public bool IsUserAuthRequired
        {
            get
            {
                return _isUserAuthRequired;
            }
            set
            {
                if (_isUserAuthRequired == value)
                    return;

                _isUserAuthRequired = value;
                ClientProxy.Instance.SetUserAuthSettings(this.SelectedServer, new UserAuthSettings() { AuthRequired = _isUserAuthRequired });

                OnPropertyChanged("IsUserAuthRequired");
            }
        }

        public bool NoProxySelected
        {
            get
            {
                return _noProxySelected;
            }
            set
            {
                _noProxySelected = value;
                OnPropertyChanged("NoProxySelected");
            }
        }

        public bool UserDefinedProxySelected
        {
            get
            {
                return _userDefinedProxySelected;
            }
            set
            {
                _userDefinedProxySelected = value;
                OnPropertyChanged("UserDefinedProxySelected");

                // UserProxyEnabled's own setter raises no notification, so it is raised here. It
                // is true only when the proxy view loaded successfully and the user-defined option
                // is chosen.
                if (IsProxySettingsViewEnabled && _userDefinedProxySelected)
                    UserProxyEnabled = true;
                else
                    UserProxyEnabled = false;
                OnPropertyChanged("UserProxyEnabled");
            }
        }

        public bool NoStatsServerSelected
        {
            get
            {
                return _noStatsServerSelected;
            }
            set
            {
                _noStatsServerSelected = value;
                OnPropertyChanged("NoStatsServerSelected");
            }
        }

        public bool UserDefinedStatsServerSelected
        {
            get
            {
                return _userDefinedStatsServerSelected;
            }
            set
            {
                _userDefinedStatsServerSelected = value;
                OnPropertyChanged("UserDefinedStatsServerSelected");

                // Same derivation for the statistics server: true only when its view is enabled
                // and a user-defined server is chosen.
                if (IsStatsServerSettingsViewEnabled && _userDefinedStatsServerSelected)
                    UserStatsServerEnabled = true;
                else
                    UserStatsServerEnabled = false;
                OnPropertyChanged("UserStatsServerEnabled");
            }
        }

        /// <summary>
        /// Written only from UserDefinedProxySelected, which raises its change notification for it.
        /// </summary>
        public bool UserProxyEnabled
        {
            get { return _userProxyEnabled; }
            set
            {
                _userProxyEnabled = value;
            }
        }

        public bool UserStatsServerEnabled
        {
            get { return _userStatsServerEnabled; }
            set
            {
                _userStatsServerEnabled = value;
            }
        }


        /// <summary>
        /// IDataErrorInfo object-level error; always null, so only the per-property messages from
        /// the indexer apply.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Validates only while proxy editing is on, and only ProxyPort. "8080" passes; "abc" fails
        /// parsing, and "0" or "-5" fail the positive check, all with the same message. Every other
        /// property name returns an empty string.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (!CanEditProxySettings)
                    return string.Empty;

                if (propertyName == "ProxyPort")
                {
                    int port;
                    if (!int.TryParse(this.ProxyPort, out port))
                        return "The proxy port value should be a positive integer.";

                    if (port <= 0)
                        return "The proxy port value should be a positive integer.";
                }

                return string.Empty;
            }
        }

        public string DiagnosticsLog
        {
            get
            {
                return _diagnosticsLog;
            }
            set
            {
                _diagnosticsLog = value;
                OnPropertyChanged("DiagnosticsLog");
            }
        }

        public bool TroubleshootingRunning
        {
            get
            {
                return !_troubleshootingRunning;
            }
            set
            {
                    _troubleshootingRunning = value;
                    OnPropertyChanged("TroubleshootingRunning");
                    OnPropertyChanged("DiagGuiEnabled");
                    OnPropertyChanged("CollectLogsEnabled");
                    OnPropertyChanged("TroubleShootingEnabled");
                    OnPropertyChanged("CanStartDiagnostics");
            }
        }

        /// <summary>
        /// Setting the flag re-announces each derived property computed from it, because
        /// DiagGuiEnabled and the others have no setters to raise their own changes.
        /// </summary>
        public bool CollectLogsRunning
        {
            get
            {
                return _collectLogsRunning;
            }
            set
            {
                    _collectLogsRunning  = value;
                    OnPropertyChanged("CollectLogsRunning");
                    OnPropertyChanged("CollectLogsNotRunning");
                    OnPropertyChanged("DiagGuiEnabled");
                    OnPropertyChanged("TroubleShootingEnabled");
                    OnPropertyChanged("CollectLogsEnabled");
                    OnPropertyChanged("CanStartDiagnostics");
            }
        }

        public bool CollectLogsNotRunning
        {
            get
            {
                return !_collectLogsRunning;
            }
        }

        /// <summary>
        /// True only when neither a log collection nor a troubleshooting run is in progress.
        /// </summary>
        public bool DiagGuiEnabled
        {
            get
            {
                return !_collectLogsRunning && !_troubleshootingRunning;
            }
        }

        public bool TroubleShootingEnabled
        {
            get
            {
                return this.DiagGuiEnabled && this.TroubleshootingSelected;
            }
        }

        public bool CollectLogsEnabled
        {
            get
            {
                return this.DiagGuiEnabled && this.CollectLogsSelected;
            }
        }

        public string ZipFileArchiveLocation
        {
            get
            {
               // An empty location reads back as this prompt text, so RunDiagnostics sees the
               // prompt rather than an empty string when it checks and validates the path.
               if (String.IsNullOrEmpty(_zipFileArchiveLocation))
               {
                  return "Click \"Browse\" to select a .zip file location ...";
               }
               else
               {
                    return _zipFileArchiveLocation;
               }
            }
            // Example: "C:\logs\out" is stored as "C:\logs\out.zip", while "C:\logs\out.txt" is
            // kept as given because it already has an extension. Null or empty clears the
            // location.
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    if (Path.HasExtension(value))
                    {
                        _zipFileArchiveLocation = value;
                    }
                    else
                    {
                        _zipFileArchiveLocation = value + ".zip";
                    }
                }
                else
                {
                    _zipFileArchiveLocation = value;
                }

                OnPropertyChanged("ZipFileArchiveLocation");
                // The start condition depends on whether a location is set, so it is re-announced
                // here.
                OnPropertyChanged("CanStartDiagnostics");
            }
        }

        public bool CollectLogsSelected
        {
            get
            {
                return _collectDebugSelected;
            }
            set
            {
                _collectDebugSelected = value;
                OnPropertyChanged("CollectLogsSelected");
                // Selecting this option changes both derived enable flags and the start condition,
                // so all of them are re-announced.
                OnPropertyChanged("TroubleShootingEnabled");
                OnPropertyChanged("CollectLogsEnabled");
                OnPropertyChanged("CanStartDiagnostics");
             }
        }
        
        public bool TroubleshootingSelected
        {
            get
            {
                return _troubleshootingSelected;
            }
            set
            {
                _troubleshootingSelected = value;
                OnPropertyChanged("TroubleshootingSelected");
                OnPropertyChanged("TroubleShootingEnabled");
                OnPropertyChanged("CollectLogsEnabled");
                OnPropertyChanged("CanStartDiagnostics");
            }
        }

        /// <summary>
        /// Reads _zipFileArchiveLocation rather than the property, because the getter never returns
        /// empty. Example: with log collection selected and no location chosen it returns false;
        /// with log collection off, the location is ignored.
        /// </summary>
        public bool CanStartDiagnostics
        {
            get
            {
                if (DiagGuiEnabled == false)
                {
                    return false;
                }
                if (_collectDebugSelected == true && string.IsNullOrEmpty(_zipFileArchiveLocation) == true)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Like IsUserAuthRequired, a changed value is written to the server first: true sends
        /// kUserDefined and false sends kNoProxy, each with an empty server and port. An unchanged
        /// value returns early, so a refresh that reads the cached value sends nothing.
        /// </summary>
        public bool SendDiagnostics
        {
            get
            {
                return _sendDiagnostics;
            }
            set
            {
                if (_sendDiagnostics == value)
                    return;

                _sendDiagnostics = value;

                ClientProxy.Instance.SetCloudCentralStatus(SelectedServer, new ProxySettings()
                {
                    Enabled = _sendDiagnostics ? eProxySettingType.kUserDefined : eProxySettingType.kNoProxy,
                    UserDefined = new UserDefinedProxySetting() {Port = "", Server = ""}
                });

                OnPropertyChanged("SendDiagnostics");
            }
        }

        #endregion

        #region Commands implementations
        /// <summary>
        /// Appends through the property, so each piece of text raises a DiagnosticsLog change as
        /// soon as it is added.
        /// </summary>
        private void AppendLogText(string text)
        {
            DiagnosticsLog += text;
        }

        /// <summary>
        /// Starts one of two background tasks, chosen only by _collectDebugSelected. Log collection
        /// first asks before replacing an existing file, then validates the path, and marks itself
        /// running and starts the worker only if validation succeeds. Troubleshooting starts at
        /// once.
        /// </summary>
        private void RunDiagnostics()
        {
            backgroundWorker = new BackgroundWorker();

            if (this._collectDebugSelected  == true)
            {
                if (File.Exists(this.ZipFileArchiveLocation) == true)
                {
                    string warningMessage = this.ZipFileArchiveLocation + " already exists.\n Do you want to replace it?";
                    string warningCaption = "Save As";
                    MessageBoxButton buttons = MessageBoxButton.YesNo;
                    MessageBoxImage icon = MessageBoxImage.Warning;

                    // Yes falls through to validation; No stops before any work starts.
                    MessageBoxResult result = MessageBox.Show(warningMessage, warningCaption, buttons, icon);
                    switch (result)
                    {
                        case MessageBoxResult.No:
                            return;
                        case MessageBoxResult.Cancel:
                            return;
                    }
                }
                OperationResult operationResult = new OperationResult();
                // validateZipFileLocation may also create a missing parent folder as a side
                // effect.
                this.validateZipFileLocation(this.ZipFileArchiveLocation, out operationResult);

                if (operationResult.Status == true)
                {
                    backgroundWorker.DoWork += new DoWorkEventHandler(bw_CollectLogsDoWork);
                    backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_CollectLogsCompleted);
                    // The worker passes itself as the argument so bw_CollectLogsDoWork can read
                    // CancellationPending; the troubleshooting worker below is not set up for
                    // cancellation.
                    backgroundWorker.WorkerSupportsCancellation = true;
                    this.CollectLogsRunning = true;
                    backgroundWorker.RunWorkerAsync(backgroundWorker);
                }
                else
                {
                    // A failed validation reports its formatted error and leaves both busy flags
                    // untouched.
                    Messenger.NotifyColleagues("ShowErrorWindow", operationResult);
                }

            }
            else
            {
                backgroundWorker.DoWork += new DoWorkEventHandler(bw_TroubleshootingDoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_TroubleshootCompleted);
                // Set before the worker starts, so DiagGuiEnabled stays false for the whole run.
                this.TroubleshootingRunning = true;
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread and rebuilds DiagnosticsLog from scratch. Step 1 checks the
        /// activation service, and if that fails the web server check is logged as skipped.
        /// Otherwise the version is fetched, the noded check runs only for versions not starting
        /// with "5.", and the web server check runs last. Each check's failure text is kept for the
        /// summary.
        /// </summary>
        private void bw_TroubleshootingDoWork(object sender, DoWorkEventArgs e)
        {
            OperationResult ixlevikActivationServiceResponse;

            bool issuesFound = false;
            string nodedIssues = string.Empty;
            string frIssues    = string.Empty;
            string ixlevikActivationServiceIssue = string.Empty;

            DiagnosticsLog        = string.Empty;

            ServerVersionResponse serverVersion = new ServerVersionResponse();

            this.AppendLogText("Performing diagnostics check on server: " + this._licServer + "\n\n");

            int stepNo = 0;
            this.AppendLogText(string.Format(IXIACTIVATION_SERVICE_DESCRIPTION, ++stepNo));
            // The padding uses the template length including the placeholder: the activation
            // template has 62 characters, so 28 dots follow, although the formatted step 1 text is
            // 60 characters long.
            this.AppendLogText(new String('.', LOG_LINE_LENGTH - IXIACTIVATION_SERVICE_DESCRIPTION.Length));

            ixlevikActivationServiceResponse = ClientProxy.Instance.DiagnoseServer(this._licServer, eDiagnoseOption.kActivationService);
            if (ixlevikActivationServiceResponse.Status == false)
            {
                issuesFound = true;
                ixlevikActivationServiceIssue = (string.Format("{0}{1}", ixlevikActivationServiceResponse.FormattedError.Message
                                                                          , ixlevikActivationServiceResponse.FormattedError.Suggestions));
                this.AppendLogText(DIAG_ERR);
                this.AppendLogText(string.Format(FR_DIAG_DESCRIPTION, ++stepNo));
                this.AppendLogText(new String('.', LOG_LINE_LENGTH - FR_DIAG_DESCRIPTION.Length));
                // The web server step number is still used up here, so that check appears as step
                // 2 when the activation service fails.
                this.AppendLogText(DIAG_SKIPPED);
            }
            else
            {
                this.AppendLogText(DIAG_OK);
                serverVersion = ClientProxy.Instance.GetVersion(this._licServer);

                // Servers whose version starts with "5." skip the noded check, so the web server
                // check becomes step 2 instead of 3.
                if (!serverVersion.Version.StartsWith("5."))
                {
                    this.AppendLogText(string.Format(NODED_DIAG_DESCRIPTION, ++stepNo));
                    this.AppendLogText(new String('.', LOG_LINE_LENGTH - NODED_DIAG_DESCRIPTION.Length));

                    ixlevikActivationServiceResponse = ClientProxy.Instance.DiagnoseServer(this._licServer, eDiagnoseOption.kNoded);
                    if (ixlevikActivationServiceResponse.Status == true)
                    {
                        this.AppendLogText(DIAG_OK);
                    }
                    else
                    {
                        issuesFound = true;
                        this.AppendLogText(DIAG_ERR);
                        nodedIssues = (string.Format("{0}{1}", ixlevikActivationServiceResponse.FormattedError.Message,
                                                               ixlevikActivationServiceResponse.FormattedError.Suggestions));
                    }    
                }

                this.AppendLogText(string.Format(FR_DIAG_DESCRIPTION, ++stepNo));
                this.AppendLogText(new String('.', LOG_LINE_LENGTH - FR_DIAG_DESCRIPTION.Length));

                ixlevikActivationServiceResponse = ClientProxy.Instance.DiagnoseServer(this._licServer, eDiagnoseOption.kFRConnection);
                if (ixlevikActivationServiceResponse.Status == true)
                {
                    this.AppendLogText(DIAG_OK);
                }
                else
                {
                    issuesFound = true;
                    frIssues = (string.Format("{0}{1}", ixlevikActivationServiceResponse.FormattedError.Message,
                                                        ixlevikActivationServiceResponse.FormattedError.Suggestions));
                    this.AppendLogText(DIAG_ERR);
                }
            }

            // A summary entry is written only for a failed check; each entry is the error message
            // followed directly by its suggestions.
            this.AppendLogText("Summary:\n\n");
            if (issuesFound == false)
            {
                this.AppendLogText("No issues found");
                return;
            }

            // Example for a server with version "4.2" where noded and the web server fail: stepNo
            // goes from 1 to 2 for the noded entry, then to 3 for the web server entry, matching
            // the step numbers logged above.
            stepNo = 1;
            if (!string.IsNullOrEmpty(ixlevikActivationServiceIssue))
                this.AppendLogText(string.Format("{0}. {1}\n", stepNo, ixlevikActivationServiceIssue));

            if (!serverVersion.Version.StartsWith("5.0"))
                stepNo++;
            if (!serverVersion.Version.StartsWith("5.") && !string.IsNullOrEmpty(nodedIssues))
                this.AppendLogText(string.Format("{0}. {1}\n", stepNo, nodedIssues));

            if (!string.IsNullOrEmpty(frIssues))
                this.AppendLogText(string.Format("{0}. {1}\n", ++stepNo, frIssues));
        }

        /// <summary>
        /// Cancellation does not interrupt the server call. CancellationPending is checked only
        /// after CollectDiagnostics returns, and a cancelled run discards the response.
        /// </summary>
        private void bw_CollectLogsDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = e.Argument as BackgroundWorker;

            CollectLogsResponse collectLogsResponse = ClientProxy.Instance.CollectDiagnostics(this._licServer);

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
            }
            else
            {
                e.Result  = collectLogsResponse;
            }
        }

        /// <summary>
        /// Clears the busy flag whether the checks passed or failed.
        /// </summary>
        private void bw_TroubleshootCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.TroubleshootingRunning = false;
        }

        /// <summary>
        /// A cancelled run does nothing here, since closeCollectLogs already cleared
        /// CollectLogsRunning. Otherwise the flag is cleared, a failed response goes to the error
        /// window, and a successful archive is copied to the chosen location.
        /// </summary>
        private void bw_CollectLogsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                this.CollectLogsRunning = false;
                CollectLogsResponse response = e.Result as CollectLogsResponse;
                if(response.Status==false)
                {
                    OperationResult response2=new OperationResult();
                    response2.Status = response.Status;
                    response2.FormattedError = response.FormattedError;
                    Messenger.NotifyColleagues("ShowErrorWindow", response2);
                }
                else
                {
                    try
                    {
                        // Overwrites any existing file, which RunDiagnostics already confirmed
                        // with the user, then opens Explorer with the new archive selected.
                        File.Copy(response.TempZipPath, ZipFileArchiveLocation, true);
                        if (File.Exists(ZipFileArchiveLocation))
                        {
                            Process.Start(Environment.GetEnvironmentVariable("SystemRoot") + "\\explorer.exe", "/s, /select, " + @ZipFileArchiveLocation);
                        }
                    }
                    catch
                    {
                      // A failure of the copy or of starting Explorer is reported as an invalid
                      // output folder for the chosen location.
                      OperationResult operationResult = new OperationResult() { 
                                                                     Operation = "diagnostics",
                                                                     Status    = false,
                                                                     FormattedError = errorFormatter.Format(new Ixlevik.PelleNor.ClientProxy.ServerError(Ixlevik.PelleNor.ClientProxy.ServerError.eErrorCode.INVALID_OUTPUT_FOLDER) { ZipFileLocation = ZipFileArchiveLocation }) };
                      Messenger.NotifyColleagues("ShowErrorWindow", operationResult);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrite prompting is off here because RunDiagnostics asks about replacing an existing
        /// file when the run starts. A cancelled dialog or an empty name leaves the previous
        /// location in place.
        /// </summary>
        private void openZipArchiveFileDialog()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".zip";
            dialog.OverwritePrompt = false;
            dialog.Filter = "Archive files (*.zip)|*.zip";
            var result = dialog.ShowDialog();
            string branchDir = "";
            if (result == true)
            {
                branchDir = dialog.FileName;
            }

            if (!String.IsNullOrEmpty(branchDir))
            {
                this.ZipFileArchiveLocation = branchDir;
            }
        }

        /// <summary>
        /// Clears the busy flag at once and requests cancellation. The worker still finishes its
        /// pending server call, and the completed handler then skips its work.
        /// </summary>
        private void closeCollectLogs()
        {
            this.CollectLogsRunning = false;
            backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Checks, in order, that the path is rooted, is not an existing folder, has a parent
        /// folder that exists or can be created, and, if the file exists, can be opened; each
        /// failure sets Status false with an error code. Example: "logs\out.zip" fails the first
        /// check with INVALID_OUTPUT_PATH.
        /// </summary>
        private void validateZipFileLocation(string pathToValidate, out OperationResult result)
        {
            OperationResult operationResult = new OperationResult();
            operationResult.Operation = "diagnostics";
            operationResult.Status    = true;

            try
            {
                if (!Path.IsPathRooted(pathToValidate))
                {
                    operationResult.Status = false;
                    operationResult.FormattedError = errorFormatter.Format(new Ixlevik.PelleNor.ClientProxy.ServerError(Ixlevik.PelleNor.ClientProxy.ServerError.eErrorCode.INVALID_OUTPUT_PATH) { ZipFileLocation = pathToValidate });
                    result = operationResult;
                    return;
                }

                // File.GetAttributes works for folders as well as files, so one call tells them
                // apart.
                if (Directory.Exists(pathToValidate) || File.Exists(pathToValidate))
                {
                    FileAttributes attr = File.GetAttributes(pathToValidate);
                    if (attr.HasFlag(FileAttributes.Directory))
                    {
                        operationResult.Status = false;
                        operationResult.FormattedError = errorFormatter.Format(new Ixlevik.PelleNor.ClientProxy.ServerError(Ixlevik.PelleNor.ClientProxy.ServerError.eErrorCode.INVALID_OUTPUT_ARCHIVE) { ZipFileLocation = pathToValidate });
                        result = operationResult;
                        return;
                    }
                }

                string directoryLocation = string.Empty;
                directoryLocation = Path.GetDirectoryName(pathToValidate);

                // A failure here is recorded on the shared result object and the later checks
                // still run. The final assignment returns that same object, so a false Status is
                // kept.
                if (!Directory.Exists(directoryLocation))
                {
                    try
                    {
                        Directory.CreateDirectory(directoryLocation);
                    }
                    catch
                    {
                        operationResult.Status = false;
                        operationResult.FormattedError = errorFormatter.Format(new Ixlevik.PelleNor.ClientProxy.ServerError(Ixlevik.PelleNor.ClientProxy.ServerError.eErrorCode.INVALID_OUTPUT_FOLDER) { ZipFileLocation = pathToValidate }); 
                        result = operationResult;
                    }
                }

                if (File.Exists(pathToValidate))
                {
                    FileStream fileStream = null;
                    try
                    {
                        // FileMode.Open without an access argument asks for read and write access.
                        // A file locked by another process raises IOException and is reported as
                        // INVALID_OUTPUT_FOLDER, while a read-only file raises
                        // UnauthorizedAccessException, which reaches the outer catch as
                        // INVALID_OUTPUT_PATH.
                        fileStream = new FileStream(pathToValidate, FileMode.Open);
                    }
                    catch (IOException)
                    {
                        operationResult.Status = false;
                        operationResult.FormattedError = errorFormatter.Format(new Ixlevik.PelleNor.ClientProxy.ServerError(Ixlevik.PelleNor.ClientProxy.ServerError.eErrorCode.INVALID_OUTPUT_FOLDER) { ZipFileLocation = pathToValidate });
                        result = operationResult;
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            // The stream is only a probe and is closed right away.
                            fileStream.Close();
                        }
                    }

                }
            }
            catch (Exception )
            {
                // Any other exception during the checks is reported as an invalid output path.
                operationResult.Status = false;
                operationResult.FormattedError = errorFormatter.Format(new Ixlevik.PelleNor.ClientProxy.ServerError(Ixlevik.PelleNor.ClientProxy.ServerError.eErrorCode.INVALID_OUTPUT_PATH) { ZipFileLocation = pathToValidate });
                result = operationResult;
                return;
            }

            result = operationResult;
        }

        /// <summary>
        /// Sends the form values as they stand. NoProxySelected decides the type, and the server
        /// and port are sent even when no proxy is chosen. Leaving edit mode afterwards turns off
        /// the port check.
        /// </summary>
        private void onSaveProxySettings()
        {
            ClientProxy.Instance.SetProxySettings(_licServer, new ProxySettings()
            {
                Enabled = this.NoProxySelected ?
                            eProxySettingType.kNoProxy :
                            eProxySettingType.kUserDefined,
               UserDefined = new UserDefinedProxySetting()
               {
                   Port   = this.ProxyPort,
                   Server = this.ProxyServer
               }
            });

            this.CanEditProxySettings = false;
        }

        private void onEditProxySettings()
        {
            // Edit mode also activates the ProxyPort check in the indexer.
            this.CanEditProxySettings = true;
        }

        private void onCancelProxySettings()
        {
            // Discards edits by reloading the server's values, which also leaves edit mode.
            this.RefreshProxySettings();
        }

        /// <summary>
        /// Only the server name is sent; the port of the user-defined setting is not assigned.
        /// </summary>
        private void onSaveStatsServerSettings()
        {
            ClientProxy.Instance.SetLicenseStatsServerSettings(_licServer, new ProxySettings()
            {
                Enabled = this.NoStatsServerSelected ?
                            eProxySettingType.kNoProxy :
                            eProxySettingType.kUserDefined,
                UserDefined = new UserDefinedProxySetting()
                {
                    Server = this.StatsServer
                }
            });

            this.CanEditStatsServerSettings = false;
        }

        private void onEditStatsServerSettings()
        {
            this.CanEditStatsServerSettings = true;
        }

        private void onCancelStatsServerSettings()
        {
            // Discards edits by reloading from the server; RefreshStatsServerSettings also clears
            // CanEditStatsServerSettings.
            this.RefreshStatsServerSettings();
        }

        #endregion

        #region Specific settings for filie manipulation
        private const string settingsFileName = "licenseserver.settings";
        private const string exeName = "IxlevikLicensingUtility.exe";
        #endregion
    }//DiagnosticsViewModel
}
