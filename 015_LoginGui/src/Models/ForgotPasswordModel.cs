/*
 * Carries the application info and the account email for a forgotten-password request behind
 * IForgotPasswordInfo. Email starts as an empty string, and the application info cannot change
 * after construction.
 */
using LoginApi.Interfaces;

namespace LoginGui.Models
{
    internal class ForgotPasswordModel : IForgotPasswordInfo
    {
        #region Constructor

        public ForgotPasswordModel(IApplicationInfo appInfo)
        {
            ApplicationInfo = appInfo;
            Email = string.Empty;
        }

        #endregion

        #region Properties

        #region IForgotPasswordInfo

        public IApplicationInfo ApplicationInfo { get; private set; }

        public string Email { get; set; }

        #endregion

        #endregion
    }
}
