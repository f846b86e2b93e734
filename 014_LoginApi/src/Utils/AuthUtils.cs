using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using LoginApi.DataStructures;
using LoginApi.Interfaces;

namespace LoginApi.Utils
{
    /// <summary>
    /// Signs in through the authentication server of AuthRestApi, and keeps the token that lets saved
    /// credentials be checked offline.
    /// </summary>
    /// <remarks>
    /// The token saved with the credentials holds the e-mail and a hash of the password, protected for the
    /// current user (ProtectedData); the password itself is never saved.
    /// </remarks>
    internal static class AuthUtils
    {
        #region Private Fields

        private const string kEpochURI = "epoch";
        private const string kAuthenticateURI = "auth";
        private const string kUserURI = "user";
        private const string kPasswordURI = "password";
        private const string kForgotPasswordURI = "forgot";
        private const string kTokenKey = "token";

        #endregion Private Fields

        #region Internal Methods

        internal static string EncodeRequestData(Dictionary<string, string> data)
        {
            return new JavaScriptSerializer().Serialize(data);
        }

        internal static string GetValueFromResponse(string response, string key)
        {
            var values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response);
            object value;
            return (values != null && values.TryGetValue(key, out value) && value != null) ? Convert.ToString(value) : null;
        }

        internal static ApiUserInfo Authenticate(ILoginInfo loginInfo)
        {
            var application = new Application(loginInfo.ApplicationInfo);
            string response = AuthRestApi.AuthPut(kAuthenticateURI, EncodeRequestData(new Dictionary<string, string>
            {
                { "email", loginInfo.Email },
                { "password", loginInfo.Password },
                { "token", loginInfo.Token ?? string.Empty },
                { "clientId", application.ClientId },
                { "clientVersion", Convert.ToString(application.ClientVersion) },
                { "epoch", AuthRestApi.SimpleGet(kEpochURI) }
            }), null);
            string token = GetValueFromResponse(response, "token");

            string user = AuthRestApi.AuthGet(kUserURI, "?email=" + Uri.EscapeDataString(loginInfo.Email),
                new Dictionary<string, string> { { "Authorization", "Bearer " + token } });

            var credentials = new Dictionary<string, object>
            {
                { kTokenKey, EncryptToken(MakeToken(loginInfo.Email, loginInfo.Password)) }
            };
            return new ApiUserInfo(GetValueFromResponse(user, "firstName"), GetValueFromResponse(user, "lastName"),
                GetValueFromResponse(user, "company"), loginInfo.Email, credentials, token,
                GetValueFromResponse(user, "apiKey"));
        }

        /// <summary>
        /// Signs in with the saved credentials alone, without the server; nothing is saved.
        /// </summary>
        internal static ApiUserInfo OfflineAuthenticate(ILoginInfo loginInfo)
        {
            return SavedCredentials.Instance.OfflineAuthenticate(loginInfo);
        }

        internal static string ChangePassword(IChangePasswordInfo changePasswordInfo)
        {
            string response = AuthRestApi.AuthPut(kPasswordURI, EncodeRequestData(new Dictionary<string, string>
            {
                { "email", changePasswordInfo.Email ?? string.Empty },
                { "oldPassword", changePasswordInfo.OldPassword ?? string.Empty },
                { "newPassword", changePasswordInfo.NewPassword ?? string.Empty }
            }), null);
            return GetValueFromResponse(response, "message");
        }

        internal static string ForgotPassword(IForgotPasswordInfo forgotPasswordInfo)
        {
            string response = AuthRestApi.AuthPut(kForgotPasswordURI, EncodeRequestData(new Dictionary<string, string>
            {
                { "email", forgotPasswordInfo.Email ?? string.Empty }
            }), null);
            return GetValueFromResponse(response, "message");
        }

        /// <summary>
        /// Gives the token saved with the credentials in plain text, or null where none was saved.
        /// </summary>
        internal static string DecryptToken(Dictionary<string, object> credentials)
        {
            object token;
            if (credentials == null || !credentials.TryGetValue(kTokenKey, out token) || !(token is string))
            {
                return null;
            }

            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String((string)token), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception exception)
            {
                LogProvider.Instance.Debug("Cannot read the saved token: {0}", exception.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Tells whether the e-mail and password typed match the saved token. Credentials saved without a
        /// token (the UM server gives none) have nothing to match the password against, and are refused.
        /// </summary>
        internal static bool CheckUserInfoWithToken(ILoginInfo loginInfo, string token)
        {
            return token != null && token == MakeToken(loginInfo.Email, loginInfo.Password);
        }

        #endregion Internal Methods

        #region Private Methods

        private static string MakeToken(string email, string password)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(email + "\n" + ApiUserInfo.Salt + "\n" + password));
                return email + "\n" + Convert.ToBase64String(hash);
            }
        }

        private static string EncryptToken(string token)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(token), null, DataProtectionScope.CurrentUser));
        }

        #endregion Private Methods
    }
}
