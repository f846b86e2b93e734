/*
 * Turns pasted license text into grid rows of activation codes and entitlement codes, looks up
 * details for each row in the background, and sends the checked rows for activation. loadData
 * splits the input into lines and finds codes with two regexes. Each new code goes through
 * addIfUnique, which sets RetrievingNotReady and queues a lookup on the shared
 * AsyncLicenseManager; each answer comes back through OnActivationCodeInfoRetrieved into
 * updateActivationCodeInfo. Entitlement codes are listed first on their own, then expanded by a
 * BackgroundWorker into one row per activation code. The safe* helpers, applyAllQuantity and
 * updateActivationCodeInfo edit the list under _activationCodesListMutex, and activation results
 * are sent to other windows through Messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Controls;

using Ixlevik.PelleNor.ClientProxy;
using DevExpress.Xpf.Grid;
using Ixlevik.PelleNor.Interfaces;
using System.Linq;


namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class ActivateLicenseWindowViewModel: ViewModelBase
	{
        private const string REGEX_PATTERN_ACTIVATION_CODE = @"\w{4}-\w{4}-\w{4}-\w{4}";
        private const string REGEX_PATTERN_ENTITLEMENT_CODE = @"\w{8}-\S*";
        /// <summary>
        /// Quantity used when no quantity follows an activation code, and the starting value of
        /// NewQuantity.
        /// </summary>
        private const int DEFAULT_QUANTITY = 1;

        /// <summary>
        /// The default equals the line-by-line option, so the grid starts ungrouped, which matches
        /// both group indexes starting at -1.
        /// </summary>
        private const string GROUPBY_DEFAULT_VALUE = "Line by Line";
        private const string GROUBY_BY_PROD = "Product";
        private const string GROUBY_BY_ENTCODE = "Entitlement Code";
        private const string GROUBY_BY_PROD_ENTCODE = "Product and Entitlement Code";
        private const string GROUBY_BY_ENTCODE_PROD = "Entitlement Code and Product";
        private const string GROUBY_BY_NONE = "Line by Line";

        /// <summary>
        /// Shown whenever the input box is cleared. It shows the two accepted forms: an activation
        /// code with an optional comma and quantity, and an entitlement code.
        /// </summary>
        private const string DEFAULT_ACTIVATION_CODES_HINT_TEXT = "\r\nExample:\r\n889D-0CB0-BC3D-3179, 10\r\nF5A5-CA75-1AED-C0AC , 5" +
                                                                  "\r\n23a9798736-347903a1-b1ad4788-cfa78bb7-b17c98d7-90232753\r\n";
        /// <summary>
        /// Set by loadData when a code was pasted twice or was already listed.
        /// </summary>
        private const string DUPLICATE_ACTIVATION_CODES_HINT_TEXT = "\r\n*** It looks like we detected duplicated activation codes. Only one instance of each activation code will be kept below.\r\n";
        private const string NO_VALID_ENTITLEMENTS_FOUND_HINT_TEXT = "\r\n*** No valid activation codes/entitlements codes were found in the license data that you've entered.\r\n\r\nExample:\r\n" +
                                                                     "889D-0CB0-BC3D-3179, 10\r\nF5A5-CA75-1AED-C0AC , 5\r\n23a9798736-347903a1-b1ad4788-cfa78bb7-b17c98d7-90232753\r\n";

        /// <summary>
        /// Signature of the lookup tasks queued on AsyncLicenseManager: the response is written
        /// through the ref parameter and then passed to the callback.
        /// </summary>
        public delegate void GetActivationCodeInfoDelegate(string ActivationCode, ref ActivationCodeInfoResponse param, NotifyActivationCodeInfoResult notifyCompletedDelegate);
        public delegate void NotifyActivationCodeInfoResult(ActivationCodeInfoResponse response);

        /// <summary>
        /// Matches four groups of four word characters (letters, digits or underscore) joined by
        /// dashes. The match can occur anywhere in a line, and a line may hold several codes.
        /// </summary>
        static Regex m_activationCodeRegex = new Regex(@"\w{4}-\w{4}-\w{4}-\w{4}");
        /// <summary>
        /// Matches eight word characters, a dash, then any run of non-space characters. It runs on
        /// every line as well as the activation-code regex, so one line can yield rows of both
        /// kinds.
        /// </summary>
        static Regex m_entitlementCodeRegex = new Regex(@"\w{8}-\S*");

        /// <summary>
        /// True while at least one row still waits for its lookup. addIfUnique sets it, and
        /// updateActivationCodeInfo clears it once every row has InfoRetrieved.
        /// </summary>
        private bool _retrievingNotReady;
        private string _activationCodesHintText = DEFAULT_ACTIVATION_CODES_HINT_TEXT;
        private string _activationCodesText = string.Empty;
        private string _newQuantity = DEFAULT_QUANTITY.ToString();
        private bool _activationEnabled = true;
        private bool _reviewSectionVisible;
        private bool _activationRunning;
        /// <summary>
        /// Kept up to date by the row check and uncheck callbacks rather than by counting rows.
        /// removeSelectedRows resets it to 0.
        /// </summary>
        private int _selectedRowsCount;
        private string m_licServer;
        private string m_proxyServer;
        private bool m_useProxy;
        private string _applyQuantityText = string.Empty;

        /// <summary>
        /// Taken by safeAddFulfillInfo, both safeRemoveFulfillInfo overloads, applyAllQuantity and
        /// updateActivationCodeInfo around their work on _activationCodesList.
        /// </summary>
        private object _activationCodesListMutex = new object();
        private ObservableCollection<FulfillInfoViewModel> _activationCodesList = new ObservableCollection<FulfillInfoViewModel>();
        private ObservableCollection<string> _gridGroupByOptions = new ObservableCollection<string>() { GROUBY_BY_PROD, GROUBY_BY_ENTCODE, GROUBY_BY_PROD_ENTCODE, GROUBY_BY_ENTCODE_PROD, GROUBY_BY_NONE};
        private string _gridGroupBySelectedItem = GROUPBY_DEFAULT_VALUE;
        /// <summary>
        /// -1 means the grid is not grouped by that column. 0 or 1 gives the column's place in the
        /// grouping order. Both are set together in GridGroupBySelectedItem.
        /// </summary>
        private int _productGroupIndex = -1;
        private int _entitlementCodeGroupIndex = -1;

        /// <summary>
        /// Shared instance that runs the queued activation-code lookups and calls back with each
        /// result.
        /// </summary>
        AsyncLicenseManager _asyncLicManager = AsyncLicenseManager.GetInstance();

        #region Constructors

        /// <summary>
        /// server is the license server. proxyServer replaces it for lookups when usesproxy is
        /// true, and in that case activation goes through the proxy and is then imported into
        /// server. The commands are created here so they exist before the view binds to them.
        /// </summary>
        public ActivateLicenseWindowViewModel(string server, string proxyServer, bool usesproxy)
        {
            m_licServer = server;
            m_proxyServer = proxyServer;
            m_useProxy = usesproxy;
            setupCommands();
        }

        #endregion

        #region Bindings

        public string ActivationCodesHintText
        {
            get { return _activationCodesHintText; }
            set
            {
                _activationCodesHintText = value;
                OnPropertyChanged("ActivationCodesHintText");
            }
        }

        public string ActivationCodesText
        {
            get
            {
                return _activationCodesText;
            }
            set
            {
                // Clearing the text also restores the example hint. loadData relies on this order:
                // it clears the text first, then writes any duplicate or no-valid hint over the
                // default.
                if (string.IsNullOrEmpty(value))
                {
                    ActivationCodesHintText = DEFAULT_ACTIVATION_CODES_HINT_TEXT;
                }
                _activationCodesText = value;
                OnPropertyChanged("ActivationCodesText");
            }
        }

        public string NewQuantity
        {
            get
            {
                return _newQuantity;
            }
            set
            {
                _newQuantity = value;
                OnPropertyChanged("NewQuantity");
            }
        }

        public bool ActivationEnabled
        {
            get
            {
                return _activationEnabled;
            }
            set
            {
                _activationEnabled = value;
                OnPropertyChanged("ActivationEnabled");
            }
        }

        /// <summary>
        /// Also raises ApplyQtyBtnEnabled, because that property depends on this text being
        /// non-empty.
        /// </summary>
        public string ApplyQuantityText
        {
            get { return _applyQuantityText; }
            set
            {
                _applyQuantityText = value;
                OnPropertyChanged("ApplyQuantityText");
                OnPropertyChanged("ApplyQtyBtnEnabled");
            }
        }

        /// <summary>
        /// The setter does not raise GroupByIsEnabled, so addIfUnique and updateActivationCodeInfo
        /// raise it themselves after changing this value.
        /// </summary>
        public bool RetrievingNotReady
        {
            get
            {
                return _retrievingNotReady;
            }
            set
            {
                _retrievingNotReady = value;
                OnPropertyChanged("RetrievingNotReady");
            }
        }

        /// <summary>
        /// Control the visibility of Review&Activate section
        /// </summary>
        public bool ReviewSectionVisible
        {
            get
            {
                return _reviewSectionVisible;
            }
            set
            {
                _reviewSectionVisible = value;
                OnPropertyChanged("ReviewSectionVisible");
            }
        }

        /// <summary>
        /// Pass as ItemSource to the grid view
        /// </summary>
        public ObservableCollection<FulfillInfoViewModel> ActivationCodesList
        {
            get
            {
                return _activationCodesList;
            }
        }

        public ObservableCollection<string> GridGroupBy
        {
            get { return _gridGroupByOptions; }
        }

        /// <summary>
        /// Maps the chosen option to the two group indexes. For example, "Entitlement Code and
        /// Product" gives EntitlementCodeGroupIndex 0 and ProductGroupIndex 1. A value matching no
        /// option leaves both indexes as they were.
        /// </summary>
        public string GridGroupBySelectedItem
        {
            get { return _gridGroupBySelectedItem; }
            set
            {
                _gridGroupBySelectedItem = value;

                switch(_gridGroupBySelectedItem)
                {
                    case GROUBY_BY_PROD:
                        ProductGroupIndex = 0;
                        EntitlementCodeGroupIndex = -1;
                        break;
                    case GROUBY_BY_ENTCODE:
                        ProductGroupIndex = -1;
                        EntitlementCodeGroupIndex = 0;
                        break;
                    case GROUBY_BY_PROD_ENTCODE:
                        ProductGroupIndex = 0;
                        EntitlementCodeGroupIndex = 1;
                        break;
                    case GROUBY_BY_ENTCODE_PROD:
                        ProductGroupIndex = 1;
                        EntitlementCodeGroupIndex = 0;
                        break;
                    case GROUBY_BY_NONE:
                        ProductGroupIndex = -1;
                        EntitlementCodeGroupIndex = -1;
                        break;
                    default:
                        break;
                }
            }
        }

        public int ProductGroupIndex
        {
            get { return _productGroupIndex; }
            set
            {
                _productGroupIndex = value;
                OnPropertyChanged("ProductGroupIndex");
            }
        }

        public int EntitlementCodeGroupIndex
        {
            get { return _entitlementCodeGroupIndex; }
            set
            {
                _entitlementCodeGroupIndex = value;
                OnPropertyChanged("EntitlementCodeGroupIndex");
            }
        }

        /// <summary>
        /// Also raises ActivationNotRunning and ActivationGridButtonsEnabled, which are computed
        /// from this flag.
        /// </summary>
        public bool ActivationRunning
        {
            get { return _activationRunning; }
            set
            {
                _activationRunning = value;
                OnPropertyChanged("ActivationRunning");
                OnPropertyChanged("ActivationNotRunning");
                OnPropertyChanged("ActivationGridButtonsEnabled");
            }
        }

        public bool ActivationNotRunning
        {
            get { return !_activationRunning; }
        }

        /// <summary>
        /// Has no setter. Its change notices come from addIfUnique and updateActivationCodeInfo,
        /// which are the code that changes RetrievingNotReady.
        /// </summary>
        public bool GroupByIsEnabled
        {
            get { return !_activationRunning && !RetrievingNotReady; }
        }

        public bool ActivationGridButtonsEnabled
        {
            get { return !_activationRunning && _selectedRowsCount > 0; }
        }

        public bool ApplyQtyBtnEnabled
        {
            get { return !_activationRunning && !string.IsNullOrEmpty(_applyQuantityText); }
        }

        /// <summary>
        /// Notifies only at 0 or 1, because ActivationGridButtonsEnabled can only flip when the
        /// count moves between 0 and 1. Going from 1 to 2 keeps the buttons enabled; going from 1
        /// to 0 disables them.
        /// </summary>
        private int SelectedRowsCount
        {
            get { return _selectedRowsCount; }
            set
            {
                _selectedRowsCount = value;
                if (_selectedRowsCount == 0 || _selectedRowsCount == 1)
                {
                    OnPropertyChanged("ActivationGridButtonsEnabled");
                }
            }
        }

        public RelayCommand LoadDataCommand { get; set; }

        public RelayCommand ApplyQuantityCommand { get; set; }

        public RelayCommand RemoveSelectedRowsCommand { get; set; }

        public RelayCommand ActivateLicensesCommand { get; set; }

        public RelayCommand CloseWindowCommand { get; set; }

        public RelayCommand ShowActivationHelpCommand { get; set; }

        public RelayCommand ImportReceiptCommand { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Every command's canExecute returns true, so enabling and disabling is left to the bound
        /// properties such as ActivationGridButtonsEnabled.
        /// </summary>
        private void setupCommands()
        {
            LoadDataCommand = new RelayCommand((e) =>
            {
                loadData();
            },
                (e) =>
                {
                    return true;
                }
            );

            ApplyQuantityCommand = new RelayCommand((e) =>
            {
                applyAllQuantity();
            },
                (e) =>
                {
                    return true;
                }
            );

            RemoveSelectedRowsCommand = new RelayCommand((e) =>
            {
                removeSelectedRows();
            },
                (e) =>
                {
                    return true;
                }
            );

            ActivateLicensesCommand = new RelayCommand((e) =>
            {
                activateLicenses();
            },
                (e) =>
                {
                    return true;
                }
            );

            CloseWindowCommand = new RelayCommand((e) =>
            {
                // Messenger delivers the close request to the view that owns the window.
                Messenger.NotifyColleagues("CloseActivateLicenseWindow");
            },
                (e) =>
                {
                    return true;
                }
            );

            ShowActivationHelpCommand = new RelayCommand((e) =>
            {
                Messenger.NotifyColleagues("ShowActivationHelpWindow",true);
            },
                (e) =>
                {
                    return true;
                }
            );

            ImportReceiptCommand = new RelayCommand((e) => {
                importReceipt();
            },
                (e) =>
                {
                    return true;
                }
            );
        }

        /// <summary>
        /// This method should be invoked when click LoadData button,
        /// which parse the text input and load # of lines in ActivationCodesList
        /// </summary>
        private void loadData()
        {
            // Split the input into lines
            string[] lines = _activationCodesText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // dupFound records codes that were repeated in the paste or already listed.
            // foundValidItems records whether at least one new row was added.
            bool dupFound = false;
            bool foundValidItems = false;

            // Entitlement codes from every line are gathered here first, with repeats removed, and
            // only added to the grid after all lines are scanned.
            List<FulfillInfoViewModel> EntitlementCodes = new List<FulfillInfoViewModel>();
            // Lines come from splitting on Environment.NewLine, and empty lines are dropped.
            foreach (string line in lines)
            {
                // for Manual input lines, remove continous delimiter
                string trimline = string.Join(" ", line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

                // Regular Expression to find Activation Codes
                foreach (Match ac in m_activationCodeRegex.Matches(trimline))
                {
                    // Upper-casing makes duplicate checks case-insensitive, since addIfUnique
                    // compares with ordinal Equals.
                    string activationCode = ac.Value.ToUpper();
                    int quantity = DEFAULT_QUANTITY;

                    // The start index points at the first character after the code. Because runs
                    // of spaces were collapsed, "ABCD-1234-EFGH-5678   ,  10" arrives as
                    // "ABCD-1234-EFGH-5678 , 10" and yields 10.
                    tryParseQuantity(trimline, ac.Index + activationCode.Length, out quantity);

                    FulfillInfoViewModel fulfillInfo = new FulfillInfoViewModel(activationCode, quantity.ToString());

                    // Add new fulfill code to list if not found already
                    if (addIfUnique(fulfillInfo))
                    {
                        foundValidItems = true;
                    }
                    else
                    {
                        dupFound = true;
                    }
                }
                // Only repeats within this paste are caught here. Codes already in the grid are
                // caught later by addIfUnique.
                foreach (Match ec in m_entitlementCodeRegex.Matches(trimline))
                {
                    string entitlementCode = ec.Value.ToUpper();
                    bool found = false;
                    foreach (FulfillInfoViewModel item in EntitlementCodes)
                    {
                        if (string.Equals(item.EntitlementCode, entitlementCode))
                        {
                            found = true;
                            dupFound = true;
                            break;
                        }
                    }
                    if (!found)
                        EntitlementCodes.Add(new FulfillInfoViewModel(entitlementCode));
                }
            }
            // An entitlement code that is already in the grid is skipped here without setting
            // dupFound.
            foreach (FulfillInfoViewModel item in EntitlementCodes)
            {
                if (addIfUnique(item))
                {
                    // Starts the background expansion of this entitlement code into its activation
                    // codes. Its row stays in the grid until that answer arrives.
                    addEntitlementCode(item.EntitlementCode);
                    foundValidItems = true;
                }
            }
            // Clear input area;
            ActivationCodesText = string.Empty;
            // The input was cleared just before this, which put back the default hint. The
            // branches below replace it when there is something to report.
            if (foundValidItems)
            {
                ReviewSectionVisible = true;
                if (dupFound)
                    this.ActivationCodesHintText = DUPLICATE_ACTIVATION_CODES_HINT_TEXT;
            }
            else
            {
                
                // Nothing new was added: if repeats were seen, show the duplicate hint; otherwise
                // say that no valid codes were found.
                if (dupFound)
                {
                    this.ActivationCodesHintText = DUPLICATE_ACTIVATION_CODES_HINT_TEXT;
                }
                else
                {
                    this.ActivationCodesHintText = NO_VALID_ENTITLEMENTS_FOUND_HINT_TEXT;
                }

            }
        }


        private void addEntitlementCode(string entitlementCode)
        {
            // Uses one worker per entitlement code. DoWork runs the server call off the UI thread,
            // and RunWorkerCompleted updates the list. When the worker is started from the UI
            // thread, that completion runs on the UI thread.
            BackgroundWorker getEntInfoWorker = new BackgroundWorker();
            getEntInfoWorker.DoWork += addEntitlementCodeDoWork;
            getEntInfoWorker.RunWorkerCompleted += addEntitlementCodeCompleted;
            getEntInfoWorker.RunWorkerAsync( entitlementCode );
        }

        private void addEntitlementCodeDoWork(object sender, DoWorkEventArgs e)
        {
            string entitlementCode = (string)e.Argument;
            // Lookups go to the proxy when one is configured, otherwise to the license server.
            if (m_useProxy)
            {
                e.Result = ClientProxy.Instance.GetEntitlementCodeInfo(m_proxyServer, entitlementCode);
            }
            else
            {
                e.Result = ClientProxy.Instance.GetEntitlementCodeInfo(m_licServer, entitlementCode);
            }
        }

        private void addEntitlementCodeCompleted(object sender, RunWorkerCompletedEventArgs e) {

            EntitlementCodeResponse response = (EntitlementCodeResponse)e.Result;

            // First remove Fulfill Info fields with just the entitlement code and no activation code.
            safeRemoveFulfillInfo(response.EntitlementCode);

            if (response.Status)
            {
                // Each activation code under the entitlement becomes its own row, carrying the
                // entitlement code and the total quantity. addIfUnique skips codes that are
                // already listed, for example ones pasted directly, and queues a details lookup
                // for each new one.
                for (int i = 0; i < response.ActivationInfoList.Count; ++i)                
                {
                    FulfillInfoViewModel tmpInfo = new FulfillInfoViewModel();
                    tmpInfo.EntitlementCode = response.EntitlementCode;
                    tmpInfo.ActivationCode = response.ActivationInfoList[i].ActivationCode;
                    tmpInfo.TotalQuantity = response.ActivationInfoList[i].TotalQuantity.ToString();

                    addIfUnique(tmpInfo);
                }
                
            }
        }

        /// <summary>
        /// This method should be invoked when click ActivateButton, which should send those lines
        /// to server and do license request, then update License Info Table on Manage License page
        /// </summary>
        private void activateLicenses()
        {
 
            // All the work happens in activateLicensesDoWork, and activateLicensesCompleted turns
            // the OperationResult into window messages.
            BackgroundWorker activateWorker = new BackgroundWorker();
            activateWorker.DoWork += activateLicensesDoWork;
            activateWorker.RunWorkerCompleted += activateLicensesCompleted;
            activateWorker.RunWorkerAsync();
            
        }

        private void activateLicensesDoWork(object sender, DoWorkEventArgs e)
        {
            // Rows are sent only when checked and when QuantityToActivate parses to a positive
            // integer. Non-numeric or zero quantities are left out.
            ActivationRunning = true;
            List<FulfillInfo> fulfillInfoList = new List<FulfillInfo>();
            
            // Counts checked rows whose quantity text is exactly "0". If that equals the number of
            // checked rows, an error is returned without contacting any server. With no rows
            // checked both counts are 0, so the same error comes back. For example, checked
            // quantities "0", "abc" and "2" give 1 against 3, so activation goes ahead with only
            // the "2" row.
            int qtyNotValid = 0;

            foreach (FulfillInfoViewModel item in _activationCodesList)
            {
                if (item.IsChecked)
                {
                    if (string.Equals(item.QuantityToActivate, "0"))
                    {
                        ++qtyNotValid;
                    }

                    int qtyInt = 0;
                    int.TryParse(item.QuantityToActivate, out qtyInt);

                    if (qtyInt > 0)
                    {
                        FulfillInfo info = new FulfillInfo();
                        info.ActivationCode = item.ActivationCode;
                        info.Quantity = qtyInt;

                        fulfillInfoList.Add(info);
                    }
                }
            }

            if (qtyNotValid == _activationCodesList.Where(item => item.IsChecked).Count())
            {
                e.Result = new OperationResult()
                {
                    Status = false,
                    FormattedError = new FormattedServerError()
                    {
                        Message = "There are no more quantities available for all selected activation codes.",
                        Suggestions = "Verify that at least one activation code has available quantities in order to perform activation. (i.e 'To Activate' column has value greater than 0 for checked code)"
                    },
                    Operation = "Activate License"
                };
                return;
            }

            // Proxy path: fetch server info from the license server, activate on the proxy using
            // that info, then import the returned license content into the license server. Each
            // failing step returns its own result.
            if (m_useProxy)
            {
                LicenseServerInfoResponse serverInfoResponse = ClientProxy.Instance.GetLicenseServerInfo(m_licServer);
                // The result is preset to a failed "Diagnostics" operation, so a failed
                // server-info call leads activateLicensesCompleted to open the offline request
                // window instead of the error window.
                e.Result = new OperationResult()
                {
                    Status = false,
                    Operation = "Diagnostics"
                };
                if (!serverInfoResponse.Status)
                {
                    return;
                }

                OperationResult proxyResult = ClientProxy.Instance.ActivateProxyLicenses(m_proxyServer, fulfillInfoList, serverInfoResponse.ServerInfo);
                e.Result = proxyResult;
                if (!proxyResult.Status)
                {
                    return;
                }

                e.Result = ClientProxy.Instance.ImportProxyLicense(m_licServer, proxyResult.LicenseContent, "Activate License");
            }
            else
            {
                e.Result = ClientProxy.Instance.ActivateLicense(m_licServer, fulfillInfoList);
                return;
            }
        }

        /// <summary>
        /// Runs after the worker finishes and sets ActivationRunning back to false before reading
        /// the result.
        /// </summary>
        private void activateLicensesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ActivationRunning = false;
            OperationResult result = (OperationResult)e.Result;
            if (result.Status)
            {
                // Rebuilds the activated rows from the live list with the same filter as
                // activateLicensesDoWork: checked, with a positive quantity. The receipt window
                // receives these rows.
                List<FulfillInfoViewModel> fulfillInfoList = new List<FulfillInfoViewModel>();
                foreach (FulfillInfoViewModel item in _activationCodesList)
                {
                    if (item.IsChecked)
                    {
                        int qtyInt = 0;
                        int.TryParse(item.QuantityToActivate, out qtyInt);

                        if (qtyInt > 0)
                        {
                            fulfillInfoList.Add(item);
                        }
                    }
                }
                Messenger.NotifyColleagues("CloseActivateLicenseWindow");
                Messenger.NotifyColleagues("ShowReceiptWindow", "Activate License", fulfillInfoList);
                Messenger.NotifyColleagues("LoadFeatures");
            }
            else if (!result.Status && string.Equals(result.Operation, "Diagnostics"))
            {
                Messenger.NotifyColleagues("CloseActivateLicenseWindow");
                Messenger.NotifyColleagues("ShowOfflineRequestWindow", "Activate License");
            }
            else if (!result.Status)
            {
                Messenger.NotifyColleagues("ShowErrorWindow", result);
            }
        }

        /// <summary>
        /// Runs as an AsyncLicenseManager task. It writes the response into param and then hands it
        /// to the callback, which is OnActivationCodeInfoRetrieved when queued by
        /// safeAddFulfillInfo.
        /// </summary>
        private void GetActivationCodeInfo(string activationCode, ref ActivationCodeInfoResponse param, NotifyActivationCodeInfoResult notifyCompletedDelegate)
        {
            if (m_useProxy)
            {
                param = ClientProxy.Instance.GetActivationCodeInfo(m_proxyServer, activationCode);
            }
            else
            {
                param = ClientProxy.Instance.GetActivationCodeInfo(m_licServer, activationCode);
            }
            if (notifyCompletedDelegate != null)
            {
                notifyCompletedDelegate(param);
            }
        }

        private void OnActivationCodeInfoRetrieved(ActivationCodeInfoResponse param)
        {
            updateActivationCodeInfo(param);
        }

        /// <summary>
        /// Applies the typed quantity to every row, checked or not, capped at each row's available
        /// quantity. Text that does not parse, or parses to 0 or less, changes nothing.
        /// </summary>
        private void applyAllQuantity()
        {
            int quantity = 0;
            int.TryParse(this.ApplyQuantityText, out quantity);
            if (quantity > 0)
            {
                lock (_activationCodesListMutex)
                {
                    foreach (FulfillInfoViewModel item in _activationCodesList)
                    {
                        try
                        {
                            int availableQty = 0;
                            // If AvailableQuantity is not a number, such as "Unavailable" or a
                            // value not yet retrieved, Parse throws and the typed text is applied
                            // uncapped. Applying 10 gives "4" when "4" is available, and "10" when
                            // the available quantity is "Unavailable".
                            availableQty = Int32.Parse(item.AvailableQuantity);
                            if (quantity>availableQty)
                            {
                                item.QuantityToActivate = item.AvailableQuantity;
                            }
                            else
                            {
                                item.QuantityToActivate = this.ApplyQuantityText;
                            }
                        }
                        catch { item.QuantityToActivate = this.ApplyQuantityText; }
                        
                    }
                }
            }
        }

        /// <summary>
        /// This method should be invoked when click remove button, remove the selected rows
        /// in ActivationCodesList
        /// </summary>
        private void removeSelectedRows()
        {
            
            // Checked rows are collected first because removing items from an ObservableCollection
            // while enumerating it throws.
            List<FulfillInfoViewModel> removeItems = new List<FulfillInfoViewModel>();
            foreach(FulfillInfoViewModel item in _activationCodesList)
            {
                if (item.IsChecked)
                {
                    removeItems.Add(item);
                }
            }
            foreach(FulfillInfoViewModel fulfillInfo in removeItems)
            {
                safeRemoveFulfillInfo(fulfillInfo);
            }
            // Setting the count to 0 also raises ActivationGridButtonsEnabled, which disables the
            // grid buttons.
            this.SelectedRowsCount = 0;
          
        }

        /// <summary>
        /// Registered on each row in safeAddFulfillInfo, so SelectedRowsCount follows the row
        /// checkboxes one event at a time.
        /// </summary>
        private void onFulfillInfoChecked()
        {
            this.SelectedRowsCount += 1;
        }

        private void onFulfillInfoUnchecked()
        {
            this.SelectedRowsCount -= 1;
        }

        private void importReceipt()
        {

            // Opens a file picker limited to .txt receipt files and reads the chosen path only
            // when the dialog returns true.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "ILU Receipt files (*.txt)|*.txt"; // Filter files by extension
            
            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            string filename = "";
            if ( result == true )
            {
                // Open document 
                filename = dlg.FileName;
            }
        }


        /// <summary>
        /// startPos is the index just after an activation code. Because spaces were collapsed, it
        /// accepts ",N", ", N", " ,N" and " , N", then reads the digits that follow. With no comma
        /// the quantity stays 1. A comma with no digits, or digits that overflow int, leaves
        /// TryParse setting 0. A code at the very end of the line indexes past the string, and the
        /// catch restores 1.
        /// </summary>
        private void tryParseQuantity (string inputLine, int startPos, out int quantity)
        {
            quantity = DEFAULT_QUANTITY;
            try
            {
                bool ValidSymbolFound = false;
                // first try to parse the two basic combination with ", ", " , ", then with ","
                if (inputLine[startPos] == ',')
                {
                    if (inputLine[startPos + 1] == ' ')
                    {
                        // Example: "ABCD-1234-EFGH-5678, 7": the comma is followed by a space, so
                        // the start moves by 2 and "7" is read.
                        startPos = startPos + 2;
                    }
                    else
                    {
                        startPos = startPos + 1;
                    }
                    ValidSymbolFound = true;
                }
                else if (inputLine[startPos] == ' ' && inputLine[startPos + 1] == ',')
                {
                    // Example: " , 5": space, comma, space, so the start moves by 3 and lands on
                    // "5".
                    if (inputLine[startPos + 2] == ' ')
                    {
                        startPos = startPos + 3;
                    }
                    else
                    {
                        startPos = startPos + 2;
                    }
                    ValidSymbolFound = true;
                }
                if (ValidSymbolFound)
                {
                    string quantityStr = string.Empty;
                    while (startPos < inputLine.Length && char.IsDigit(inputLine[startPos]) == true)
                    {
                        quantityStr += inputLine[startPos].ToString();
                        ++startPos;
                    }
                    int.TryParse(quantityStr, out quantity);
                }
                   
            }
            catch
            {
                quantity = DEFAULT_QUANTITY;
            }

        }

        /// <summary>
        /// Applies one lookup result to the row with the same activation code, then works out
        /// whether every row is now retrieved. A failed lookup marks the row "Unavailable" and
        /// unchecks it. A successful one fills in the details, caps QuantityToActivate at the
        /// available quantity, and unchecks the row when none is available.
        /// </summary>
        private void updateActivationCodeInfo(ActivationCodeInfoResponse info)
        {
            lock (_activationCodesListMutex)
            {
                // Total number of rows whose info has been retrieved
                int RetrievingCount = 0;
                // Counting stops at the first row without info after the matching row, since the
                // list cannot be complete. For example, rows A done, B pending, C matching give a
                // count of 2 of 3, so RetrievingNotReady stays true; rows A matching, B done give
                // 2 of 2 and clear it.
                bool activationCodeFound = false;

                foreach (FulfillInfoViewModel fulfillInfo in _activationCodesList)
                {
                    if (fulfillInfo.ActivationCode.Equals(info.ActivationCode))
                    {
                        activationCodeFound = true;
                        if (!info.Status)
                        {
                            fulfillInfo.AvailableQuantity = "Unavailable";
                            fulfillInfo.TotalQuantity = "Unavailable";
                            fulfillInfo.Product = "Unavailable";
                            fulfillInfo.Description = "Unavailable";
                            fulfillInfo.IsChecked = false;
                        }
                        else
                        {
                            fulfillInfo.AvailableQuantity = info.AvailableQuantity.ToString();
                            fulfillInfo.TotalQuantity = info.TotalQuantity.ToString();
                            fulfillInfo.Product = info.Product;
                            fulfillInfo.Description = info.Description;
                            int availableQuantityInt = 0;
                            int qtyToActivateInt = 0;
                            try
                            {
                                Int32.TryParse(fulfillInfo.AvailableQuantity, out availableQuantityInt);
                                Int32.TryParse(fulfillInfo.QuantityToActivate, out qtyToActivateInt);
                                if (qtyToActivateInt>availableQuantityInt)
                                {
                                    fulfillInfo.QuantityToActivate=fulfillInfo.AvailableQuantity;
                                }
                                if (availableQuantityInt == 0)
                                {
                                    fulfillInfo.IsChecked = false;
                                }    
                            }
                            catch{}         
                        }
                        fulfillInfo.InfoRetrieved = true;
                    }
                    if (fulfillInfo.InfoRetrieved)
                    {
                        RetrievingCount++;
                    }
                    else if (activationCodeFound) // stop the loop once the code was updated and a row is still retrieving
                    {
                        break;
                    }
                }
                // Only when every row has InfoRetrieved is the retrieving flag cleared and
                // GroupByIsEnabled raised.
                if (RetrievingCount == _activationCodesList.Count)
                {
                    RetrievingNotReady = false;
                    OnPropertyChanged("GroupByIsEnabled");
                }             
            }

        }



        /// <summary>
        /// Check whether fulfillInfo is already in the activationCodesList, if not, add it
        /// </summary>
        /// <param name="fulfillInfo">The new FulfillInfo to added</param>
        /// <returns>True, the fulfill info was added successfully, otherwise false</returns>
        private bool addIfUnique(FulfillInfoViewModel fulfillInfo)
        {
            // A new row whose ActivationCode is "Retrieving..." is matched by entitlement code;
            // any other row is matched by activation code. Any match returns false and adds
            // nothing. Otherwise the retrieving flag is raised before the row is added and its
            // lookup is queued.
            foreach (FulfillInfoViewModel item in _activationCodesList)
            {
                
                // If the EC already retrieved get its AC to check the fulfillInfo, otherwise use EC.
                if (!fulfillInfo.ActivationCode.Equals("Retrieving..."))
                {
                    if (item.ActivationCode.Equals(fulfillInfo.ActivationCode))
                        return false;
                }
                else
                {
                    if (item.EntitlementCode.Equals(fulfillInfo.EntitlementCode))
                        return false;
                }
 
            }
            
            RetrievingNotReady = true;
            OnPropertyChanged("GroupByIsEnabled");

            safeAddFulfillInfo(fulfillInfo);

            return true;
        }

        #region Functions to safely manage activation code list (Thread Safe Mechanics)
        /// <summary>
        /// The check and uncheck callbacks are attached before the row is added, so ticks on it
        /// update SelectedRowsCount. Each added row also gets a lookup queued under its
        /// ActivationCode, and the result reaches updateActivationCodeInfo.
        /// </summary>
        private void safeAddFulfillInfo(FulfillInfoViewModel fulfillInfo)
        {
            lock (_activationCodesListMutex)
            {
                fulfillInfo.SetOnFulfillCheckedDelegate(onFulfillInfoChecked);
                fulfillInfo.SetOnFulfillUncheckedDelegate(onFulfillInfoUnchecked);
                
                _activationCodesList.Add(fulfillInfo);


                GetActivationCodeInfoDelegate GetActivationCodeInfoDelegateCall = GetActivationCodeInfo;
                NotifyActivationCodeInfoResult NotifyActivationCodeInfoResultDelegateCall = OnActivationCodeInfoRetrieved;
                ActivationCodeInfoResponse param = new ActivationCodeInfoResponse();

                _asyncLicManager.AddTask(GetActivationCodeInfoDelegateCall, fulfillInfo.ActivationCode, param, NotifyActivationCodeInfoResultDelegateCall);
            }
            
        }

        /// <summary>
        /// Removes every row whose entitlement code or activation code equals the given string.
        /// Matches are collected first so the collection is not changed while it is being
        /// enumerated.
        /// </summary>
        private void safeRemoveFulfillInfo(string entitlemenOrActivationCode)
        {
            lock (_activationCodesListMutex)
            {
                List<FulfillInfoViewModel> removeItems = new List<FulfillInfoViewModel>();

                foreach (FulfillInfoViewModel item in _activationCodesList)
                {
                    if (item.EntitlementCode.Equals(entitlemenOrActivationCode) || item.ActivationCode.Equals(entitlemenOrActivationCode))
                    {
                        removeItems.Add(item);
                    }
                }
                foreach (FulfillInfoViewModel item in removeItems)
                {
                    _activationCodesList.Remove(item);
                }
            }
        }

        /// <summary>
        /// Removes this exact row object, under the same lock as the other list edits.
        /// </summary>
        private void safeRemoveFulfillInfo(FulfillInfoViewModel fulfillInfo)
        {
            lock (_activationCodesListMutex)
            {
                _activationCodesList.Remove(fulfillInfo);
            }
        }

        #endregion


        #endregion
    }
}
