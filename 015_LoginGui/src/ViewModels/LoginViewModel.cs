using LoginApi.Interfaces;
using LoginApi.Utils;
using LoginGui.Models;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.ViewModels
{
    /// <summary>
    /// The login view: e-mail, password and remember-me; PerformLoginCommand logs in.
    /// </summary>
    internal class LoginViewModel : LoginInfoProviderViewModel
    {
        private readonly LoginModel m_model;

        public LoginViewModel(LoginModel model)
        {
            m_model = model;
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

        public bool RememberCredentials
        {
            get { return m_model.RememberCredentials; }
            set
            {
                m_model.RememberCredentials = value;
                OnPropertyChanged("RememberCredentials");
            }
        }

        public override ILoginInfo GetLoginInfo()
        {
            return m_model;
        }
    }
}
