/*
 * Holds the data for a password change request behind IChangePasswordInfo: the application info,
 * fixed at construction, plus the account email and the old, new and confirmation passwords. Email
 * starts empty, while the three password properties stay null until set.
 */
using LoginApi.Interfaces;

namespace LoginGui.Models
{
    internal class ChangePasswordModel : IChangePasswordInfo
    {
        #region Constructor

        public ChangePasswordModel(IApplicationInfo appInfo)
        {
            ApplicationInfo = appInfo;
            Email = string.Empty;
        }

        #endregion

        #region Properties

        #region IChangePasswordInfo Implementation

        public IApplicationInfo ApplicationInfo { get; private set; }

        public string Email { get; set; }

        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string PasswordConfirmation { get; set; }

        #endregion

        #endregion
    }
}
