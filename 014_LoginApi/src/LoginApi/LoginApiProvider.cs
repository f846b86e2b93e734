/*
 * Tracks one logged-in user per provider instance, plus the last error message for display. Login
 * validates input, throwing on bad state or fields, then asks IxlevikAuthenticate for a user.
 * Remember-me login and logout go through SavedCredentials. Password and API key calls pass
 * straight to IxlevikAuthenticate, recording the message of an offline or server exception before
 * rethrowing it. Offline mode reads and writes the shared OfflineModeInfo flag.
 */
using System;
using LoginApi.DataStructures;
using LoginApi.Interfaces;
using LoginApi.Utils;

namespace LoginApi.LoginApi
{
    public class LoginApiProvider : ILoginApiProvider
    {
        /// <summary>
        /// Null means logged out; IsLoggedIn and ValidateLoginInfo both rely on this.
        /// </summary>
        private ApiUserInfo m_currentUser;
        private string m_lastError;

        public bool IsLoggedIn()
        {
            return m_currentUser != null;
        }

        public IUserInfo GetCurrentUser()
        {
            return m_currentUser;
        }

        /// <summary>
        /// Replaces any current user, with null if no remembered login is valid.
        /// </summary>
        bool ILoginApiProvider.LogWithRememberMe()
        {
            m_currentUser = SavedCredentials.Instance.AuthenticateWithRememberMe();
            return this.IsLoggedIn();
        }

        bool ILoginApiProvider.Login(ILoginInfo loginInfo)
        {
            // Cleared first so that a successful login leaves no old message behind.
            m_lastError = string.Empty;

            // Throws instead of returning false; the message is also stored in m_lastError.
            ValidateLoginInfo(loginInfo);

            try
            {
                m_currentUser = IxlevikAuthenticate.Authenticate(loginInfo);
            }
            catch (OfflineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                m_lastError = exception.Message;
                return false;
            }

            // A null user with no exception means the credentials were rejected.
            if (m_currentUser == null)
            {
                m_lastError = "Invalid credentials!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// appInfo is not used. The remember-me flag is cleared in the registry for every saved
        /// entry, not just this user's.
        /// </summary>
        public void Logout(IApplicationInfo appInfo)
        {
            /// Store false value in RememberMe radio button
            SavedCredentials.DisableRememberMe();

            m_lastError = string.Empty;
            m_currentUser = null;
        }

        string ILoginApiProvider.GetLastError()
        {
            return m_lastError;
        }

        private void ValidateLoginInfo(ILoginInfo loginInfo)
        {
            /// Status can only be logged-out
            if (m_currentUser != null)
            {
                // Formats the user object through its ToString.
                m_lastError = string.Format("{0} is already logged in. Please log out before trying to login again.", m_currentUser);
                throw new InvalidOperationException(m_lastError);
            }

            /// Validate Application Info
            if (loginInfo.ApplicationInfo == null)
            {
                m_lastError = "No application information was provided!";
                throw new ArgumentException(m_lastError);
            }

            /// Validate Login Info
            if (Validation.IsValidEmail(loginInfo.Email) == false)
            {
                m_lastError = string.IsNullOrWhiteSpace(loginInfo.Email) ? "Please enter an e-mail address." : string.Format("{0} is not a valid e-mail address.", loginInfo.Email);
                throw new ArgumentException(m_lastError);
            }

            if (string.IsNullOrEmpty(loginInfo.Password))
            {
                m_lastError = "Please provide a password";
                throw new ArgumentException(m_lastError);
            }
        }

        /// <summary>
        /// Exceptions of other types propagate without changing m_lastError.
        /// </summary>
        public string ForgotPassword(IForgotPasswordInfo forgotPasswordInfo)
        {
            try
            {
                return IxlevikAuthenticate.ForgotPassword(forgotPasswordInfo);
            }
            catch (OfflineException offlineException)
            {
                m_lastError = offlineException.Message;
                throw;
            }
            catch (ServerException serverException)
            {
                m_lastError = serverException.Message;
                throw;
            }
        }

        public string ChangePassword(IChangePasswordInfo changePasswordInfo)
        {
            try
            {
                return IxlevikAuthenticate.ChangePassword(changePasswordInfo);
            }
            catch (OfflineException offlineException)
            {
                m_lastError = offlineException.Message;
                throw;
            }
            catch (ServerException serverException)
            {
                m_lastError = serverException.Message;
                throw;
            }
        }

        public string GetApiKey(IChangePasswordInfo changePasswordInfo)
        {
            try
            {
                return IxlevikAuthenticate.GetApiKey(changePasswordInfo);
            }
            catch (OfflineException offlineException)
            {
                m_lastError = offlineException.Message;
                throw;
            }
            catch (ServerException serverException)
            {
                m_lastError = serverException.Message;
                throw;
            }
        }

        /// <summary>
        /// Changes the process-wide flag, which also writes to the registry when the value differs.
        /// </summary>
        public void SetOfflineMode(bool enableOfflineMode)
        {
            OfflineModeInfo.Instance.IsOffline = enableOfflineMode;
        }

        public bool IsOfflineMode()
        {
            return OfflineModeInfo.Instance.IsOffline;
        }
    }
}
