using LoginApi.Interfaces;
using LoginApi.Utils;
using LoginGui.Interfaces;
using LoginGui.Models;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.ViewModels
{
    /// <summary>
    /// Offline activation: logs in against the saved credentials with e-mail, password and the
    /// verification code; PerformLoginCommand logs in.
    /// </summary>
    internal class OfflineAccountActivationViewModel : LoginInfoProviderViewModel
    {
        private readonly OfflineAccountActivationModel m_model;

        public OfflineAccountActivationViewModel(OfflineAccountActivationModel model, OfflineType detailedMessageType)
        {
            m_model = model;
            OfflineHandlerType = detailedMessageType;
        }

        public string Email
        {
            get { return m_model.Email; }
            set
            {
                m_model.Email = value;
                InputValidation.SetError(m_validationErrors, "Email", Validation.IsValidEmail(value));
                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Set by the view from its password box, which has no binding.
        /// </summary>
        public string Password
        {
            get { return m_model.Password; }
            set { m_model.Password = value; }
        }

        public string Token
        {
            get { return m_model.Token; }
            set
            {
                m_model.Token = value;
                InputValidation.SetError(m_validationErrors, "Token", InputValidation.IsValidToken(value));
                OnPropertyChanged("Token");
            }
        }

        public override ILoginInfo GetLoginInfo()
        {
            return m_model;
        }
    }
}
