/*
 * Loads and shows two views of one license server on background workers. One is per-user floating
 * license usage, merged by feature name. The other is a flat list of installed license features,
 * and that list can also be exported to CSV. LoadFloatingLicenses stores the server view model and
 * runs ReloadCommand, which starts both workers. The workers read that stored server, so it must
 * be set first. Each completion handler drops cancelled runs, swaps in a new observable collection
 * through its property, and posts InvalidateRequerySuggested to the captured context. This makes
 * the commands' can-execute tests, which depend on FeaturesLoading, run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.PelleNor.Interfaces;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using System.Threading;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class FloatingLicenseStatisticsViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor from the creating thread. It is later used to post command
        /// requery calls back to that thread.
        /// </summary>
        private SynchronizationContext m_syncCtx;

        #region Private members

        private ObservableCollection<FloatingFeatureViewModel> m_floatingFeatures = null;
        private ObservableCollection<UncountedFeatureViewModel> m_uncountedFeatures = null;

        private bool _featuresLoading = false;
        private bool _exportButtonVisibility = false;
        private RelayCommand m_closeCommand = null;
        private LicenseServerViewModel m_licenseServerVM;

        /// <summary>
        /// Only the latest worker of each kind is kept here, so that loadFeatures and
        /// loadUncountedFeatures can cancel a run that is still pending before starting a new one.
        /// </summary>
        private BackgroundWorker _loadFeaturesBW = null;
        private BackgroundWorker _loadUncountedFeaturesBW = null;

        private int _groupingIndex = 0;
        #endregion
        #region Public members
        /// <summary>
        /// The getter creates an empty collection lazily, so bindings never get null. The setter
        /// replaces the whole collection and raises a change notice.
        /// </summary>
        public ObservableCollection<FloatingFeatureViewModel> FloatingFeatures
        {
            get 
            {
                if (m_floatingFeatures == null)
                    m_floatingFeatures = new ObservableCollection<FloatingFeatureViewModel>();

                return m_floatingFeatures;
            }

            private set
            {
                m_floatingFeatures = value;
                OnPropertyChanged("FloatingFeatures");
            }
        }

        public ObservableCollection<UncountedFeatureViewModel> UncountedFeature
        {
            get
            {
                if (m_uncountedFeatures == null)
                    m_uncountedFeatures = new ObservableCollection<UncountedFeatureViewModel>();

                return m_uncountedFeatures;
            }

            private set
            {
                m_uncountedFeatures = value;
                OnPropertyChanged("UncountedFeature");
            }
        }

        /// <summary>
        /// The two labels the grouping choice offers. GridGroupBySelectedItem maps them to
        /// GroupIndex.
        /// </summary>
        private ObservableCollection<string> _gridGroupByOptions = new ObservableCollection<string>() { GROUP_BY_PROD, GROUP_BY_NONE };
        public ObservableCollection<string> GridGroupBy { get { return _gridGroupByOptions; } }
        
        private string _gridGroupBySelectedItem = GROUP_BY_PROD;
        public string GridGroupBySelectedItem
        {
            get { return _gridGroupBySelectedItem; }
            set {
                _gridGroupBySelectedItem = value;
                // "By Product" gives GroupIndex 0, and "Line by Line" gives ~0, which is -1. Any
                // other string leaves GroupIndex unchanged.
                switch (_gridGroupBySelectedItem)
                {
                    case GROUP_BY_PROD:
                        GroupIndex = 0;
                        break;

                    case GROUP_BY_NONE:
                        GroupIndex = ~0;
                        break;
                }
            }
        }

        private const string GROUP_BY_PROD = "By Product";
        private const string GROUP_BY_NONE = "Line by Line";

        public int GroupIndex
        {
            get { return _groupingIndex; }
            set { _groupingIndex = value;
                OnPropertyChanged("GroupIndex");
            }
        }

        public bool FeaturesLoading
        {
            get { return _featuresLoading; }
            private set 
            { 
                _featuresLoading = value;
                OnPropertyChanged("FeaturesLoading");
            }
        }

        public bool ExportButtonVisibility
        {
            get { return _exportButtonVisibility; }
            private set
            {
                _exportButtonVisibility = value;
                OnPropertyChanged("ExportButtonVisibility");
            }
        }

        public ICommand ReloadCommand { get; set; }
        /// <summary>
        /// Built on first access. Closing sends the close notification and cancels only the
        /// floating-stats worker. A run of the installed-features worker is not cancelled here.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (m_closeCommand == null)
                {
                    m_closeCommand = new RelayCommand((param) =>
                    {
                        Messenger.NotifyColleagues("CloseFloatingLicenseStatisticsWindow");
                        if (_loadFeaturesBW != null)
                            _loadFeaturesBW.CancelAsync();                        
                    });
                }

                return m_closeCommand;
            }
        }

        public RelayCommand ExportGrid { get; set; }
        #endregion

        public FloatingLicenseStatisticsViewModel()
        {
            // The argument passed to Reload is ignored. Both loads read m_licenseServerVM, and the
            // command is offered only while FeaturesLoading is false.
            ReloadCommand = new RelayCommand(
                (obj) =>
            {
                loadFeatures();
                loadUncountedFeatures();
            },
                (obj) => FeaturesLoading == false);
            m_syncCtx = SynchronizationContext.Current;
            // Export shares the same FeaturesLoading gate as Reload.
            ExportGrid = new RelayCommand((e) =>
                {
                    saveUncountedFeature();
                }, (obj) => FeaturesLoading == false);
        }

        /// <summary>
        /// Starts the CSV export on its own worker. RunWorkerAsync is called with no argument.
        /// </summary>
        private void saveUncountedFeature()
        {
            BackgroundWorker saveExportGrid = new BackgroundWorker();
            saveExportGrid.DoWork += new DoWorkEventHandler(uncountedFeaturesDoWork);
            saveExportGrid.RunWorkerCompleted += new RunWorkerCompletedEventHandler(uncountedFeaturesCompleted);
            saveExportGrid.RunWorkerAsync();
        }
        /// <summary>
        /// The server is taken from m_licenseServerVM rather than from e.Argument. After the user
        /// picks a file, a header row is written, and then one row per feature of each installed
        /// license, in the same nine-column order as the header.
        /// </summary>
        private void uncountedFeaturesDoWork(object sender, DoWorkEventArgs e)
        {
            LicenseServerViewModel licenseServer;
            try
            {
                licenseServer = (LicenseServerViewModel)e.Argument;
            }
            catch (InvalidCastException)
            {
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            // The default file name carries a timestamp, for example
            // "LicenseFeatures-03-07-2024_14-05-09" for 14:05:09 on 7 March 2024, with the ".csv"
            // extension added as the default.
            dlg.FileName = "LicenseFeatures-" + DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss");
            dlg.DefaultExt = ".csv";

            if (dlg.ShowDialog() == true)
            {
                List<string> rowDataList = new List<string> { "Product", "Part Number", "PartNumber Description", "Activation Code", "Feature Name", "Type", "Expiry Date", "Maintenance End Date", "Count" };
                
                CsvFileWriter writer = new CsvFileWriter(dlg.FileName);
                writer.WriteRow(rowDataList); 
                // The same list is reused for every row and cleared after each WriteRow, so each
                // row starts empty.
                rowDataList.Clear();

                // The fetched list is also stored as e.Result and passed on to the completion
                // handler.
                e.Result = ClientProxy.Instance.GetInstalledLicenses(m_licenseServerVM.LicenseServer.Host);

                List<LicenseInfo> listOfLicenses = ((List<LicenseInfo>)e.Result);
                if (listOfLicenses != null && listOfLicenses.Count > 0)
                {
                    foreach (LicenseInfo license in listOfLicenses)
                    {
                        // Licenses with an empty feature list produce no CSV rows.
                        if(license.LicenseFeatureList.Count > 0)
                        {
                            foreach (LicenseFeature liFeature in license.LicenseFeatureList)
                            {
                                    rowDataList.Add(license.Product);
                                    rowDataList.Add(license.PartNumber);
                                    rowDataList.Add(license.Description);
                                    rowDataList.Add(license.ActivationCode);
                                    rowDataList.Add(liFeature.Name);
                                    rowDataList.Add(liFeature.Type);
                                    rowDataList.Add(license.LicenseExpiration);
                                    rowDataList.Add(license.MaintenanceExpiration);
                                    rowDataList.Add(liFeature.Count);
                                    writer.WriteRow(rowDataList);
                                    rowDataList.Clear();
                            }
                        }
                    }
                }
            }      
        }
        private void uncountedFeaturesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Requeries the commands once the export ends.
            CommandManager.InvalidateRequerySuggested();
            List<LicenseInfo> licenseInfo = (List<LicenseInfo>)e.Result;
        }
        private void onStartedLoadingFeatures()
        {
            FeaturesLoading = true;
        }

        private void onFinishedLoadingFeatures()
        {
            FeaturesLoading = false;
        }

        #region Public methods
        /// <summary>
        /// The server must be stored before Execute is called, because the load methods read
        /// m_licenseServerVM and not the command argument.
        /// </summary>
        public void LoadFloatingLicenses(LicenseServerViewModel i_server)
        {
            m_licenseServerVM = i_server;
            ReloadCommand.Execute(i_server);
        }
        #endregion
        #region Private methods

        /// <summary>
        /// With no server set, the grid is cleared to an empty collection. Otherwise any pending
        /// worker is cancelled and a new one is started with the server as its argument.
        /// </summary>
        private void loadFeatures()
        {
            if (m_licenseServerVM == null)
            {                
                FloatingFeatures = new ObservableCollection<FloatingFeatureViewModel>();
                return;
            }

            if (_loadFeaturesBW != null)
                _loadFeaturesBW.CancelAsync();

            _loadFeaturesBW = new BackgroundWorker();
            _loadFeaturesBW.DoWork += new DoWorkEventHandler(loadFeaturesBW_DoWork);
            _loadFeaturesBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loadFeaturesBW_RunWorkerCompleted);
            // Cancellation support must be set, because CancelAsync on a worker without it throws
            // InvalidOperationException. A later loadFeatures or CloseCommand calls CancelAsync on
            // this worker.
            _loadFeaturesBW.WorkerSupportsCancellation = true;

            _loadFeaturesBW.RunWorkerAsync(m_licenseServerVM);
        }

        /// <summary>
        /// Follows the same pattern as loadFeatures, for the installed-license list.
        /// </summary>
        private void loadUncountedFeatures()
        {
            if (m_licenseServerVM == null)
            {
                UncountedFeature = new ObservableCollection<UncountedFeatureViewModel>();
                return;
            }

            if (_loadUncountedFeaturesBW != null)
                _loadUncountedFeaturesBW.CancelAsync();

            _loadUncountedFeaturesBW = new BackgroundWorker();
            _loadUncountedFeaturesBW.DoWork += new DoWorkEventHandler(_loadUncountedFeaturesBW_DoWork);
            _loadUncountedFeaturesBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_loadUncountedFeaturesBW_RunWorkerCompleted);
            _loadUncountedFeaturesBW.WorkerSupportsCancellation = true;

            _loadUncountedFeaturesBW.RunWorkerAsync(m_licenseServerVM);
        }
        void loadFeaturesBW_DoWork(object sender, DoWorkEventArgs e)
        {
            LicenseServerViewModel licenseServer;
            try
            {
                licenseServer = (LicenseServerViewModel)e.Argument;
            }
            catch (InvalidCastException)
            {
                // this usually happens when we already released the bw
                return;
            }
            // Fetches floating stats and merges entries that share a FeatureName into new objects.
            // Because of this, the source objects are never changed, and each feature shows up
            // once with all of its users.
            FeaturesLoading = true;
            bool found = true;
            e.Result = ClientProxy.Instance.GetFloatingStats(licenseServer.LicenseServer.Host);
            List<FloatingLicenseStat> combinedList = new List<FloatingLicenseStat>();
            // If the fetch returns something other than a list, the raw value stays in e.Result,
            // and the completion handler ignores it because of its type check.
            if (!(e.Result is List<FloatingLicenseStat>))
                return;
            List<FloatingLicenseStat> statList = e.Result as List<FloatingLicenseStat>;
            if (statList == null)
                return;
            // For each incoming stat, combinedList is scanned by exact name. Every match is
            // updated and flags it as found. A stat with no match is copied in as a new entry.
            foreach (FloatingLicenseStat stat in statList)
            {
                found = false;

                foreach (FloatingLicenseStat combinedStat in combinedList)
                {
                    if (string.Compare(combinedStat.FeatureName, stat.FeatureName) == 0)
                    {
                        // An empty InstalledCount counts as unknown. An empty existing count is
                        // replaced by the incoming one, two non-empty counts are added, and an
                        // empty incoming count leaves the existing value. For example, "5" and "3"
                        // become "8", and "" and "4" become "4".
                        if (string.Compare(combinedStat.InstalledCount, "", true) == 0 && string.Compare(stat.InstalledCount, "", true) != 0)
                            combinedStat.InstalledCount = stat.InstalledCount;
                        else if (string.Compare(combinedStat.InstalledCount, "", true) != 0 && string.Compare(stat.InstalledCount, "", true) != 0)
                            combinedStat.InstalledCount = Convert.ToString(Convert.ToInt32(stat.InstalledCount) + Convert.ToInt32(combinedStat.InstalledCount));
                        // "uncounted", compared case-insensitively, acts as the non-numeric marker
                        // for AvailableCount. Two numeric values are summed, for example "2" and
                        // "1" give "3". An "uncounted" existing value takes the incoming number,
                        // and an incoming "uncounted" is ignored.
                        if (string.Compare(combinedStat.AvailableCount, "uncounted", true) == 0 && string.Compare(stat.AvailableCount, "uncounted", true) != 0)
                            combinedStat.AvailableCount = stat.AvailableCount;
                        else if (string.Compare(combinedStat.AvailableCount, "uncounted", true) != 0 && string.Compare(stat.AvailableCount, "uncounted", true) != 0)
                            combinedStat.AvailableCount = Convert.ToString(Convert.ToInt32(combinedStat.AvailableCount) + Convert.ToInt32(stat.AvailableCount));

                        // Users are copied field by field into new objects that are appended to
                        // the merged entry, so its list holds the users of every stat with that
                        // name.
                        foreach (FloatingLicenseUserInfo user in stat.Users)
                        {
                            FloatingLicenseUserInfo tempUserInfo = new FloatingLicenseUserInfo();
                            tempUserInfo.User = user.User;
                            tempUserInfo.Host = user.Host;
                            tempUserInfo.IP = user.IP;
                            tempUserInfo.Borrowed = user.Borrowed;
                            tempUserInfo.CountTaken = user.CountTaken;
                            tempUserInfo.DaysLeftToExpire = user.DaysLeftToExpire;
                            tempUserInfo.Duration = user.Duration;
                            tempUserInfo.HoursUsed = user.HoursUsed;
                            combinedStat.Users.Add(tempUserInfo);
                        }
                        found = true;

                    } 
                }

                if (!found)
                { 
                    FloatingLicenseStat tempStat = new FloatingLicenseStat();
                    tempStat.FeatureName = stat.FeatureName;
                    tempStat.FeatureVersion = stat.FeatureVersion;
                    tempStat.AvailableCount = stat.AvailableCount;
                    tempStat.Borrowable = stat.Borrowable;
                    tempStat.InstalledCount = stat.InstalledCount;
                    foreach (FloatingLicenseUserInfo user in stat.Users)
                    {
                        FloatingLicenseUserInfo tempUserInfo = new FloatingLicenseUserInfo();
                        tempUserInfo.User = user.User;
                        tempUserInfo.Host = user.Host;
                        tempUserInfo.IP = user.IP;
                        tempUserInfo.Borrowed = user.Borrowed;
                        tempUserInfo.CountTaken = user.CountTaken;
                        tempUserInfo.DaysLeftToExpire = user.DaysLeftToExpire;
                        tempUserInfo.Duration = user.Duration;
                        tempUserInfo.HoursUsed = user.HoursUsed;
                        tempStat.Users.Add(tempUserInfo);
                    }
                    combinedList.Add(tempStat);
                }
            }
            e.Result = combinedList;
            // Setting e.Cancel from CancellationPending marks a superseded run as cancelled. The
            // completion handler then discards it instead of overwriting newer data.
            e.Cancel = ((BackgroundWorker)sender).CancellationPending;
        }
        void _loadUncountedFeaturesBW_DoWork(object sender, DoWorkEventArgs e)
        {
            LicenseServerViewModel licenseServer;
            try
            {
                licenseServer = (LicenseServerViewModel)e.Argument;
            }
            catch (InvalidCastException)
            {
                // this usually happens when we already released the bw
                return;
            }           
             // Hides the export button while the list reloads. The completion handler shows it
             // again only when there are features.
             ExportButtonVisibility = false;
             e.Result = ClientProxy.Instance.GetInstalledLicenses(licenseServer.LicenseServer.Host);
             e.Cancel = ((BackgroundWorker)sender).CancellationPending;          
        }
        /// <summary>
        /// Cancelled is checked before reading e.Result, because BackgroundWorker throws on reading
        /// Result from a cancelled run.
        /// </summary>
        void _loadUncountedFeaturesBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;

            List<LicenseInfo> licenseInfo;
            try
            {
                licenseInfo = (List<LicenseInfo>)e.Result;
            }
            catch (InvalidCastException)
            {
                // this usually happens when we already released the bw
                return;
            }

            // Flattens the licenses into one row per feature. Each row copies the license-level
            // product, part number, description, code and dates, plus that feature's name, type
            // and count.
            ObservableCollection<UncountedFeatureViewModel> UncountedFeaturesVMList = new ObservableCollection<UncountedFeatureViewModel>();
            if (licenseInfo != null && licenseInfo.Count > 0)
            {
                foreach (LicenseInfo la in licenseInfo)
                {
                    if (la.LicenseFeatureList.Count > 0)
                    {
                        foreach (LicenseFeature licenseFeature in la.LicenseFeatureList)
                        { 
                            LicenseFeatureInfo uncountedFeature = new LicenseFeatureInfo();

                            uncountedFeature.ActivationCode = la.ActivationCode;
                            uncountedFeature.PartNumber = la.PartNumber;
                            uncountedFeature.PartNumberDescription = la.Description;
                            uncountedFeature.ProductName = la.Product;
                            uncountedFeature.FeatureName = licenseFeature.Name;
                            uncountedFeature.FeatureType = licenseFeature.Type;
                            uncountedFeature.ExpiryDate = la.LicenseExpiration;
                            uncountedFeature.MaintenanceEndDate = la.MaintenanceExpiration;
                            uncountedFeature.Count = licenseFeature.Count;

                            UncountedFeaturesVMList.Add(new UncountedFeatureViewModel { UncountedFeature = uncountedFeature });
                        }

                    }
                }
                
            }
            // The export button becomes visible only when at least one feature row was built. An
            // empty result leaves it hidden.
            if (UncountedFeaturesVMList.Count > 0)
            {
                ExportButtonVisibility = true;
            }
            // The new collection is assigned at once, so the grid is swapped in a single change
            // notice rather than filled row by row.
            UncountedFeature = UncountedFeaturesVMList;

            m_syncCtx.Post(s => CommandManager.InvalidateRequerySuggested(), null);
        }

        void loadFeaturesBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is checked before e.Result, for the same reason as in the
            // installed-features handler. Results that are not a stat list are ignored.
            if (e.Cancelled)
                return;

            if (!(e.Result is List<FloatingLicenseStat>))
                return;

            ObservableCollection<FloatingFeatureViewModel> featuresVMList = new ObservableCollection<FloatingFeatureViewModel>();
            List<FloatingLicenseStat> featureStatList = e.Result as List<FloatingLicenseStat>;
            if (featureStatList == null)
                return;

            // Builds one grid row for each user of each merged stat. A stat with no users still
            // gets one row, paired with an empty user object, so that features nobody is using
            // stay visible.
            foreach (FloatingLicenseStat stat in featureStatList)
            {
                if (stat.Users == null || stat.Users.Count == 0)
                {
                    // add dummy user object to display available count
                    featuresVMList.Add(new FloatingFeatureViewModel(
                                            new FloatingLicenseStat() {
                                                FeatureName = stat.FeatureName + " Available: " + stat.AvailableCount, 
                                                FeatureVersion = stat.FeatureVersion, InstalledCount = stat.InstalledCount,
                                                AvailableCount = stat.AvailableCount ,
                                                Borrowable = stat.Borrowable
                                                },
                                            new FloatingLicenseUserInfo { }));
                } 
                else
                {
                    for (int i = 0; i < stat.Users.Count; ++i)
                    {
                        FloatingLicenseUserInfo user = stat.Users[i];

                        var row = new FloatingFeatureViewModel(
                                                new FloatingLicenseStat()
                                                {
                                                    FeatureName = stat.FeatureName + " Available: " + stat.AvailableCount,
                                                    FeatureVersion = stat.FeatureVersion,
                                                    InstalledCount = stat.InstalledCount,
                                                    AvailableCount = stat.AvailableCount,
                                                    Borrowable = stat.Borrowable
                                                },
                                                user);

                        featuresVMList.Add(row);
                    }
                }
            }
            // FeaturesLoading is cleared only here, after a completed run, so Reload and Export
            // stay disabled until a load finishes. The requery is posted through the captured
            // context so that the commands refresh on that thread.
            FloatingFeatures = featuresVMList;
            FeaturesLoading = false;

            m_syncCtx.Post(s => CommandManager.InvalidateRequerySuggested(), null);
        }      

        #endregion
    }
}
