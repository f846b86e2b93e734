/*
 * Holds a confirmation code for display and offers two commands. OK closes the confirmation window
 * through Messenger and asks for the features to be reloaded. The other command opens the
 * deactivation page, whose address is built on first read from a base address and a path.
 */
using System;
using System.Windows.Input;
using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.Interfaces;
using System.Diagnostics;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class ConfirmationCodeViewModel : ViewModelBase
    {
        public ConfirmationCodeViewModel(string confirmationCode)
        {
            m_confirmationCode = confirmationCode;
            OKCommand = new RelayCommand((e) =>
            {  
                Messenger.NotifyColleagues("CloseConfirmationCodeWindow");
                Messenger.NotifyColleagues("LoadFeatures");
            });
        }
        private string m_confirmationCode;
        public string ConfirmationCode
        {
            get
            {
                return m_confirmationCode;
            }
            set
            {
                m_confirmationCode = value;
            }
        }
        public RelayCommand OKCommand { get; set; }

        private const string DEACTIVATION = "/deactivation";

        private RelayCommand m_openRedOfflinePage;
        /// <summary>
        /// Created on first access and reused afterward, so the view always binds to the same
        /// command instance.
        /// </summary>
        public ICommand OpenRedOfflinePageCommand
        {
            get
            {
                if (m_openRedOfflinePage == null)
                    m_openRedOfflinePage = new RelayCommand(OpenRedOfflinePage);
                return m_openRedOfflinePage;
            }
        }

        /// <summary>
        /// Passes the address to Process.Start to open it with the system's default handler. Any
        /// launch error is swallowed, and nothing is shown to the user.
        /// </summary>
        private void OpenRedOfflinePage(object obj)
        {
            try
            {
                Process.Start(RedOfflinePage);
            }
            catch (Exception)
            { }
        }

        private const string URL = "https://fulfillment.vendor.example";
        private string _redOfflinePage;
        /// <summary>
        /// Built once on first read by adding the deactivation path to the base address, then
        /// cached in _redOfflinePage.
        /// </summary>
        public string RedOfflinePage
        {
            get
            {
                if (string.IsNullOrEmpty(_redOfflinePage))
                {
                    _redOfflinePage = URL + DEACTIVATION;
                }
                return _redOfflinePage;
            }
        }
    }
}
