/*
 * Carries the credentials for an offline account activation in the same ILoginInfo shape as
 * LoginModel. Email, password and token start empty, and the application info is fixed at
 * construction.
 */
using LoginApi.Interfaces;

namespace LoginGui.Models
{
    internal class OfflineAccountActivationModel : ILoginInfo
    {
        #region Constructor

        internal OfflineAccountActivationModel(IApplicationInfo applicationInfo)
        {
            ApplicationInfo = applicationInfo;
            Email = string.Empty;
            Password = string.Empty;
            Token = string.Empty;
        }

        #endregion

        #region Properties

        #region ILoginInfo Implementation

        public IApplicationInfo ApplicationInfo { get; private set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Always false and has no setter, so credentials are never remembered on this path, unlike
        /// LoginModel.
        /// </summary>
        public bool RememberCredentials { get { return false; } }

        /// <summary>
        /// Always true, and this is what marks the login info as an offline login.
        /// </summary>
        public bool UseOfflineLogin { get { return true; } }

        #endregion

        #endregion
    }
}
