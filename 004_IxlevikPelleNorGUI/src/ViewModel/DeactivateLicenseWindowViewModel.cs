/*
 * Backs the license-deactivation window. The constructor copies the given licenses into an
 * observable list, stores the server and proxy settings, subscribes the private completion event
 * and builds the commands. The deactivate command runs deactivateLicense on a BackgroundWorker
 * through ExecuteLicenseOperation. That method disables the button for the run and raises
 * DeactivationCompleted once it ends. The completion handler then sends messenger notifications
 * that close the window and open a receipt, offline-request or error window.
 * DeactivateButtonEnabled is the shared busy flag that CanClose, BlockingOperationInProgress and
 * every command's can-execute test read.
 */
using Ixlevik.PelleNor.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class DeactivateLicenseWindowViewModel : ViewModelBase, ICanClose
    {
        #region Private Members
        /// <summary>
        /// Private event that carries the OperationResult of a finished background run to
        /// DeactivationViewModel_deactivationCompleted, which the constructor subscribes.
        /// </summary>
        private delegate void DeactivationCompletedHandler(OperationResult result);
        private event DeactivationCompletedHandler DeactivationCompleted;

        ObservableCollection<LicenseInfoGui> _activationCodeList;
        bool _deactivationEnabled = true;
        #endregion Private Members
        #region Public Properties

        /// <summary>
        /// The caller's list is copied item by item, so later adds or removes on
        /// i_listOfActivations do not reach the grid. The LicenseInfoGui objects themselves are
        /// shared.
        /// </summary>
        public DeactivateLicenseWindowViewModel(string i_serverName, string i_proxyServerName, bool i_useProxy, List<LicenseInfoGui> i_listOfActivations)
        {
            ActivationCodeList = new ObservableCollection<LicenseInfoGui>();

            i_listOfActivations.ForEach((item) =>
            {
                ActivationCodeList.Add(item);
            });

            Server = i_serverName;
            ProxyServer = i_proxyServerName;
            UseProxy = i_useProxy;

            //subscribe events
            DeactivationCompleted+=new DeactivationCompletedHandler(DeactivationViewModel_deactivationCompleted);

            setupCommands();
        }

        /// <summary>
        /// The window may only close while no deactivation is running, because this mirrors the
        /// busy flag.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return DeactivateButtonEnabled;
            }
        }

        /// <summary>
        /// The setter also raises the notice for BlockingOperationInProgress, because that property
        /// is derived from this one and would otherwise not refresh.
        /// </summary>
        public bool DeactivateButtonEnabled
        {
            get
            {
                return _deactivationEnabled;
            }
            set
            {
                _deactivationEnabled = value;
                this.OnPropertyChanged("DeactivateButtonEnabled");
                this.OnPropertyChanged("BlockingOperationInProgress");
            }
        }

        public bool BlockingOperationInProgress
        {
            get { return !DeactivateButtonEnabled; }
        }

        public ObservableCollection<LicenseInfoGui> ActivationCodeList
        {
            get
            {
                return _activationCodeList;
            }
            set
            {
                _activationCodeList = value;
                this.OnPropertyChanged("ActivationCodeList");
            }
        }

        private string Server { get; set; }
        private string ProxyServer { get; set; }
        private bool UseProxy { get; set; }

        public RelayCommand DeactivateLicenseCommand { get; set; }
        public RelayCommand CancelDeactivateCommand { get; set; }
        public RelayCommand MaxQtyToDeactivate { get; set; }

        #endregion
        #region Private subroutines

        /// <summary>
        /// Runs i_licenseOperation on a new BackgroundWorker. The button is disabled at the start
        /// of DoWork and re-enabled in RunWorkerCompleted before DeactivationCompleted is raised,
        /// so handlers see an idle view model. The delegate must return an OperationResult, since
        /// e.Result is cast to that type.
        /// </summary>
        private void ExecuteLicenseOperation(Func<object> i_licenseOperation)
        {
            BackgroundWorker _licenseOperationBW = new BackgroundWorker();

            _licenseOperationBW.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                DeactivateButtonEnabled = false;
                e.Result = i_licenseOperation();
            });

            _licenseOperationBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {
                OperationResult result = (OperationResult)e.Result;
                DeactivateButtonEnabled = true;

                if (DeactivationCompleted != null)
                    DeactivationCompleted((OperationResult)e.Result);
            });

            _licenseOperationBW.RunWorkerAsync();        
        }
        // Deactivate License Operation
        void DeactivationViewModel_deactivationCompleted(OperationResult result)
        {
            // On success the list is copied into a plain List before it is sent with
            // ShowReceiptWindow, so the receipt does not hold this view model's observable
            // collection. LoadFeatures then asks listeners to refresh.
            if (result.Status)
            {
                ViewModelBase.Messenger.NotifyColleagues("CloseDeactivateLicenseWindow");
                List<LicenseInfoGui> activationCodeList = new List<LicenseInfoGui>();
                foreach (LicenseInfoGui activationCode in ActivationCodeList)
                {
                    activationCodeList.Add(activationCode);
                }
                ViewModelBase.Messenger.NotifyColleagues("ShowReceiptWindow", "Deactivate License", activationCodeList);
                ViewModelBase.Messenger.NotifyColleagues("LoadFeatures");
            }
            else
            {
                // "Diagnostics" is the marker deactivateLicense returns when the license server
                // info cannot be read on the proxy path. That case switches to the offline request
                // flow instead of showing an error.
                if (!result.Status && string.Equals(result.Operation, "Diagnostics"))
                {
                    ViewModelBase.Messenger.NotifyColleagues("CloseDeactivateLicenseWindow");
                    ViewModelBase.Messenger.NotifyColleagues("ShowOfflineRequestWindow", "Deactivate License");
                }
                else
                {
                    ViewModelBase.Messenger.NotifyColleagues("ShowErrorWindow", result);
                }
            }
        }

        /// <summary>
        /// Builds one FulfillInfo for each row in the list, taking the code and the selected
        /// quantity, so each listed license is sent, not just checked ones.
        /// </summary>
        private object deactivateLicense()
        {
            List<FulfillInfo> activationCodes = new List<FulfillInfo>();
            foreach (var license in ActivationCodeList)
            {
                activationCodes.Add(new FulfillInfo { ActivationCode = license.ActivationCode, Quantity = Convert.ToInt32(license.SelectedQty) });
            }

            // Without a proxy, a single call deactivates directly on Server and its result is
            // returned as is.
            if (!UseProxy)
                return ClientProxy.Instance.DeactivateLicense(Server, activationCodes);
            else
            {
                // The proxy path has three steps in a fixed order. It reads server info from
                // Server, deactivates on ProxyServer using that info, and then imports the
                // returned LicenseContent into Server. The first failing step's result is returned
                // and the later steps are skipped.
                LicenseServerInfoResponse serverInfoResponse = ClientProxy.Instance.GetLicenseServerInfo(Server);
                if (!serverInfoResponse.Status)
                    return new OperationResult() { Status = false, Operation = "Diagnostics" };

                OperationResult result = ClientProxy.Instance.DeactivateProxyLicenses(ProxyServer, activationCodes, serverInfoResponse.ServerInfo);
                if (!result.Status)
                    return result;

                return ClientProxy.Instance.ImportProxyLicense(Server, result.LicenseContent, "Deactivate License");
            }
        }

        /// <summary>
        /// Rebuilds the list from clones of the unchecked rows and assigns it through the property,
        /// so the grid gets one change notice for the whole new collection.
        /// </summary>
        private void removeCheckedLicenses()
        {
            ObservableCollection<LicenseInfoGui> temp = new ObservableCollection<LicenseInfoGui>();

            foreach (LicenseInfoGui license in ActivationCodeList)
            {
                if (!license.IsChecked)
                    temp.Add((LicenseInfoGui)license.Clone());
            }

            ActivationCodeList = temp;
        }

        #endregion
        #region Commands Setup

        private void setupCommands()
        {
            // Deactivation is offered only with at least one row and no run in progress.
            this.DeactivateLicenseCommand = new RelayCommand((param) => this.ExecuteLicenseOperation(this.deactivateLicense),
                                                (param) => (this.ActivationCodeList != null) &&
                                                        (this.ActivationCodeList.Count > 0) &&
                                                        (this.DeactivateButtonEnabled == true));
            this.CancelDeactivateCommand = new RelayCommand(
                        (param) => ViewModelBase.Messenger.NotifyColleagues("CloseDeactivateLicenseWindow"),
                        (param) => this.DeactivateButtonEnabled);
            // Sets SelectedQty to the full Quantity for every row in the list, checked or not.
            this.MaxQtyToDeactivate = new RelayCommand((param) =>
            {
                foreach(LicenseInfoGui license in this.ActivationCodeList)
                {
                    license.SelectedQty = license.Quantity;
                }

            },
            (param) =>
            {
                // The can-execute test returns true only when some row is checked and no run is
                // busy. At the first checked row it returns the busy state, and with none checked
                // it returns false.
                if (this.ActivationCodeList == null || this.ActivationCodeList.Count == 0)
                {
                    return false;
                }

                foreach (LicenseInfoGui license in this.ActivationCodeList)
                {
                    if (license.IsChecked == true)
                    {
                        return (license.IsChecked && this.DeactivateButtonEnabled);
                    }
                }

                return false;
            });
        }

        #endregion
    }
}
