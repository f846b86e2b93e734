/*
 * Runs a license operation on a BackgroundWorker, turning SyncEnabled off during the run and back
 * on after it, then raises SyncCompleted with the OperationResult. The constructor subscribes a
 * handler that sends failed "Diagnostics" results to the offline request window and other failures
 * to the error window. syncLicenseServer is the built-in operation. Without a proxy it
 * synchronizes the license server directly. With a proxy it fetches server info, synchronizes on
 * the proxy, and imports the returned content unless the proxy returned "{}".
 */
using System;
using DevExpress.Xpf.Grid;
using Ixlevik.PelleNor.Interfaces;
using System.ComponentModel;
using Ixlevik.PelleNor.ClientProxy;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class SyncViewModel : ViewModelBase
    {
        private bool _syncEnabled = true;

        public delegate void SyncCompletedHandler(OperationResult result);

        public SyncViewModel()
        {
            this.SyncCompleted += this.SyncViewModel_SyncCompleted;
        }

        public bool SyncEnabled
        {
            get
            {
                return _syncEnabled;
            }
            // Also raises BlockingOperationInProgress, which is the inverse of this flag.
            set
            {
                _syncEnabled = value;
                OnPropertyChanged("SyncEnabled");
                OnPropertyChanged("BlockingOperationInProgress");
            }
        }

        public bool BlockingOperationInProgress
        {
            get
            {
                return !SyncEnabled;
            }
        }

        /// <summary>
        /// Must be set before SyncLicenseServer runs, because every server call in
        /// syncLicenseServer uses it.
        /// </summary>
        public string ActiveServerName { get; set; }

        public event SyncCompletedHandler SyncCompleted;

        /// <summary>
        /// Successful results need nothing here. Failures are routed by their Operation name.
        /// </summary>
        private void SyncViewModel_SyncCompleted(OperationResult result)
        {
            if (!result.Status && string.Equals(result.Operation, "Diagnostics"))
            {
                Messenger.NotifyColleagues("ShowOfflineRequestWindow", "Synchronize licenses");
            }
            else if (!result.Status)
            {
                Messenger.NotifyColleagues("ShowErrorWindow", result);
            }
        }

        private OperationResult syncLicenseServer(string proxyServer, bool usesProxy)
        {
            if (!usesProxy)
            {
                return ClientProxy.Instance.SynchronizeLicenses(this.ActiveServerName);
            }

            LicenseServerInfoResponse serverInfoResponse = ClientProxy.Instance.GetLicenseServerInfo(this.ActiveServerName);
            // This failure is labelled "Synchronize licenses" and carries the server's error, so
            // SyncViewModel_SyncCompleted shows the error window rather than the offline request
            // window.
            if (!serverInfoResponse.Status)
            {
                return new OperationResult()
                {
                    Status = false,
                    FormattedError = serverInfoResponse.FormattedError,
                    Operation = "Synchronize licenses"
                };
            }

            OperationResult proxyResult = ClientProxy.Instance.SynchronizeProxyLicenses(proxyServer, serverInfoResponse.ServerInfo);
            if (!proxyResult.Status)
            {
                return proxyResult;
            }

            // "{}" means the proxy has nothing to import, so success is reported without calling
            // the license server again.
            if (String.Equals(proxyResult.LicenseContent, "{}") )
            {
                return new OperationResult() { Status = true };
            }
            else
            {
                return ClientProxy.Instance.ImportProxyLicense(this.ActiveServerName, proxyResult.LicenseContent, "Synchronize licenses");
            }
        }

        public void SyncLicenseServer(string proxyServer, bool usesProxy)
        {
            ExecuteLicenseOperation(proxyServer, usesProxy, syncLicenseServer);
        }

        /// <summary>
        /// Accepts any operation with the same signature, called with proxyServer and usesProxy.
        /// SyncEnabled is set to false inside DoWork, on the worker thread. It is set back to true
        /// before SyncCompleted is raised, so handlers see the UI unblocked.
        /// </summary>
        public void ExecuteLicenseOperation(string proxyServer, bool usesProxy, Func<string, bool, OperationResult> i_licenseOperation)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                this.SyncEnabled = false;
                e.Result = i_licenseOperation(proxyServer, usesProxy);
            };

            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                OperationResult result = (OperationResult)e.Result;

                this.SyncEnabled = true;
                if (this.SyncCompleted != null)
                {
                    this.SyncCompleted(result);
                }
            };

            worker.RunWorkerAsync();
        }
    }
}
