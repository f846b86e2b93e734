using System.ComponentModel;

using LoginGui.Interfaces;

namespace LoginGui.ViewModels.Helpers
{
    /// <summary>
    /// Holds the error text a screen displays, plus an offline error text and link, and raises a
    /// property change on each set so bindings refresh. HandleError only stores its message in
    /// ErrorMessage. HandleOfflineError picks its text from OfflineHandlerType, which subclasses
    /// set. Only kChangePassword fills in a message and the change-password link; every other type
    /// leaves both properties as they were.
    /// </summary>
    internal abstract class HandleApiErrorViewModel :
        UriProviderViewModel, IApiErrorHandler, IOfflineErrorHandler, INotifyPropertyChanged
    {
        #region IApiErrorHandler implementation

        #region Variables

        protected string m_errorMessage;
        protected string m_offlineErrorMessage;
        protected string m_offlineLinkUri;

        #endregion

        #region Properties

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set
            {
                m_errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public string OfflineErrorMessage
        {
            get { return m_offlineErrorMessage; }
            set
            {
                m_offlineErrorMessage = value;
                OnPropertyChanged("OfflineErrorMessage");
            }
        }

        public string OfflineLink
        {
            get { return m_offlineLinkUri; }
            set
            {
                m_offlineLinkUri = value;
                OnPropertyChanged("OfflineLink");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Virtual so a screen can do more than store the text; CommandProviderViewModel sends
        /// hyperlink failures here.
        /// </summary>
        public virtual void HandleError(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        #endregion

        #endregion

        #region IOfflineErrorHandler implementation

        #region Properties

        public OfflineType OfflineHandlerType { get; protected set; }

        #endregion

        #region Methods

        public void HandleOfflineError(string message)
        {
            switch (OfflineHandlerType)
            {
                case OfflineType.kChangePassword:
                    // The link comes from UriProviderViewModel.ChangePasswordUri, so it follows
                    // the selected test or production environment.
                    OfflineErrorMessage = LoginGui.Properties.Resources.ErrorMessage_ChangePasswordOffline;
                    OfflineLink = ChangePasswordUri;
                    break;
            }
        }

        #endregion

        #endregion
    }
}
