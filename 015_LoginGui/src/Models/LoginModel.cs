/*
 * Carries the credentials for an online login behind ILoginInfo: email, password, token and the
 * remember-credentials choice. All of them start empty or false, and the application info cannot
 * change after construction.
 */
using System.Security;

using LoginApi.Interfaces;

namespace LoginGui.Models
{
    internal class LoginModel : ILoginInfo
    {
        #region Constructor

        internal LoginModel(IApplicationInfo applicationInfo)
        {
            ApplicationInfo = applicationInfo;
            Email = string.Empty;
            Password = string.Empty;
            Token = string.Empty;

            RememberCredentials = false;
        }

        #endregion

        #region Properties

        #region ILoginInfo Implementation

        public IApplicationInfo ApplicationInfo { get; private set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }

        public bool RememberCredentials { get; set; }

        /// <summary>
        /// Always false, which is what sets this model apart from OfflineAccountActivationModel,
        /// whose value is always true.
        /// </summary>
        public bool UseOfflineLogin { get { return false; } }

        #endregion

        #endregion
    }
}
