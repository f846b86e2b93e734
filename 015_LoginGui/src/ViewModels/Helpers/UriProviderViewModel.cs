/*
 * Maps the selected portal environment to the web addresses used by the screens' links: change
 * password, create account, forgot password and token. Each property reads the shared
 * EnvironmentSelection singleton on every get instead of caching the value, so a later environment
 * change appears on the next read. These properties raise no change notification of their own when
 * that happens.
 */
using System.ComponentModel;

namespace LoginGui.ViewModels.Helpers
{
    internal abstract class UriProviderViewModel : NotifyPropertyChangedViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// HandleApiErrorViewModel.HandleOfflineError uses this as the link for the change-password
        /// offline error.
        /// </summary>
        public string ChangePasswordUri
        {
            get
            {
                // Only kTest gives the test link; kProduction and any other value fall through to
                // default and give the production link.
                switch (LoginApi.EnvironmentSelection.Instance.SelectedEnvironment)
                {
                    case LoginApi.ePortalEnvironment.kTest:
                        return Properties.Resources.LinkUri_Test_ChangePassword;
                    case LoginApi.ePortalEnvironment.kProduction:
                    default:
                        return Properties.Resources.LinkUri_Production_ChangePassword;
                }
            }
        }

        public string CreateAccountUri
        {
            get
            {
                switch (LoginApi.EnvironmentSelection.Instance.SelectedEnvironment)
                {
                    case LoginApi.ePortalEnvironment.kTest:
                        return Properties.Resources.LinkUri_Test_CreateAccount;
                    case LoginApi.ePortalEnvironment.kProduction:
                    default:
                        return Properties.Resources.LinkUri_Production_CreateAccount;
                }
            }
        }

        public string ForgotPasswordUri
        {
            get
            {
                switch (LoginApi.EnvironmentSelection.Instance.SelectedEnvironment)
                {
                    case LoginApi.ePortalEnvironment.kTest:
                        return Properties.Resources.LinkUri_Test_ForgotPassword;
                    case LoginApi.ePortalEnvironment.kProduction:
                    default:
                        return Properties.Resources.LinkUri_Production_ForgotPassword;
                }
            }
        }

        public string TokenUri
        {
            get
            {
                // Same rule here: only kTest gives the test link, and every other value gives the
                // production link.
                switch (LoginApi.EnvironmentSelection.Instance.SelectedEnvironment)
                {
                    case LoginApi.ePortalEnvironment.kTest:
                        return Properties.Resources.LinkUri_Test_Token;
                    case LoginApi.ePortalEnvironment.kProduction:
                    default:
                        return Properties.Resources.LinkUri_Production_Token;
                }
            }
        }

        protected UriProviderViewModel()
        {

        }
    }
}
