/*
 * Authenticates users and changes passwords against a UM server whose host is read from the 32-bit
 * view of the local machine registry. Each operation builds a set of named fields, encodes them
 * with AuthUtils.EncodeRequestData and sends them through HttpPut. HttpPut performs an HTTPS PUT
 * via AuthRestApi.AuthPut while a temporary certificate callback accepts certificate errors from
 * that server. Missing responses and statuses other than 200 or 204 become ServerException, and a
 * successful call returns the "apiKey" value from the JSON body. IsEnabled only reports whether a
 * server address is configured.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using LoginApi.DataStructures;
using LoginApi.Interfaces;


namespace LoginApi.Utils
{
    public class AuthIxlevikUM
    {
        #region Private Fields

        private const string kAuthenticateURI = @"/api/v1/auth";
        private const string kPasswordURI = @"/api/v1/password";

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// Returns null when the key or its Address value is missing, or when the value is not a
        /// string. Opening the 32-bit registry view explicitly makes 32-bit and 64-bit processes
        /// read the same entry.
        /// </summary>
        private static string GetServerAddress()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (baseKey != null)
                {
                    using (var key = baseKey.OpenSubKey(@"Software\Ixlevik Communications\Ixlevik UM", false))
                    {
                        if (key != null)
                        {
                            return key.GetValue("Address") as string;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This checks configuration only and does not contact the server.
        /// </summary>
        public static bool IsEnabled()
        {
            return GetServerAddress() != null;
        }
        #endregion Private Methods

        #region Internal Methods

        internal static ApiUserInfo Authenticate(ILoginInfo loginInfo)
        {
            return AuthenticateUser(loginInfo.Email, loginInfo.Password, loginInfo.ApplicationInfo.ApplicationName);
        }

        /// <summary>
        /// A null username or password is sent as an empty string, but appName is passed unchanged.
        /// The result has the username in two positions, an empty dictionary, and the server's key,
        /// which is null when the response has no "apiKey" field; failures arrive as exceptions
        /// from HttpPut.
        /// </summary>
        private static ApiUserInfo AuthenticateUser(string username, string password, string appName)
        {
            string data = AuthUtils.EncodeRequestData(new Dictionary<string, string>
            {
                { "username", username ?? string.Empty },
                { "password", password ?? string.Empty },
                { "type", "application" },
                { "resource", appName }
            });

            string apiKey = HttpPut(kAuthenticateURI, data);

            var ret = new Dictionary<string, object>();
            return new ApiUserInfo(username, null, null, username, ret, null, apiKey);
        }

        /// <summary>
        /// Server errors are thrown by HttpPut; on success any key in the response is ignored and
        /// null is returned.
        /// </summary>
        public static string ChangePassword(IChangePasswordInfo changePasswordInfo)
        {
            string data = AuthUtils.EncodeRequestData(new Dictionary<string, string>
            {
                { "username", changePasswordInfo.Email ?? string.Empty },
                { "old", changePasswordInfo.OldPassword ?? string.Empty },
                { "new", changePasswordInfo.NewPassword ?? string.Empty }
            });

            HttpPut(kPasswordURI, data);

            return null;
        }

        /// <summary>
        /// Signs in with NewPassword rather than OldPassword, so it succeeds only once the server
        /// accepts the new password.
        /// </summary>
        public static string GetApiKey(IChangePasswordInfo changePasswordInfo)
        {
            ApiUserInfo apiUserInfo = AuthenticateUser(
                changePasswordInfo.Email, changePasswordInfo.NewPassword,
                changePasswordInfo.ApplicationInfo.ApplicationName);
            return apiUserInfo.ApiKey;
        }

        public static string ForgotPassword(IForgotPasswordInfo forgotPasswordInfo)
        {
            return null;
        }

        private static Dictionary<string, object> DeserializeJson(string response)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            return json.Deserialize<Dictionary<string, object>>(response);
        }

        /// <summary>
        /// The constructor adds Callback to the process-wide ServicePointManager callback and
        /// Dispose removes it, so the validator belongs in a using block around the request. While
        /// registered it sees every certificate check in the process, but it relaxes only those for
        /// requests whose URI authority matches the server.
        /// </summary>
        private class ServerCertificateValidator : IDisposable
        {
            private readonly string m_serverAuthority;

            public ServerCertificateValidator(string serverAddress)
            {
                m_serverAuthority = new Uri($"https://{serverAddress}").Authority;
                ServicePointManager.ServerCertificateValidationCallback += Callback;
            }

            private bool Callback(object sender, X509Certificate certificate,
                X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                // Certificate errors are bypassed only for the requests to the UM server.
                return sslPolicyErrors == SslPolicyErrors.None
                    || (sender is HttpWebRequest request && request.RequestUri.Authority == m_serverAuthority);
            }

            public void Dispose()
            {
                ServicePointManager.ServerCertificateValidationCallback -= Callback;
            }
        }

        private static string HttpPut(string uri, string payload)
        {
            string apiKey = null;

            string serverAddress = GetServerAddress();
            if (serverAddress == null)
            {
                throw new ServerException("Ixlevik User Management server address is not configured.");
            }

            HttpWebResponse response = null;
            // AuthPut passes back only a string, so the handler stores the response in the
            // captured variable instead. A protocol error such as a 4xx or 5xx keeps its response
            // so the body can be reported. Any other failure goes to HandleWebException, which
            // always throws.
            Func<HttpWebRequest, string> handler = request =>
            {
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                }
                catch (WebException webException)
                {
                    if (webException.Status != WebExceptionStatus.ProtocolError)
                    {
                        AuthRestApi.HandleWebException(webException);
                    }
                    response = webException.Response as HttpWebResponse;
                }
                return null;
            };

            // Bypass invalid certificate errors of the UM server
            using (new ServerCertificateValidator(serverAddress))
            {
                // The request is sent and its response obtained inside the validator's scope. The
                // response stream is read below, after the callback has been removed.
                AuthRestApi.AuthPut($"https://{serverAddress}{uri}", payload, null, handler);
            }

            // Reached when GetResponse gave no HTTP response or a protocol error carried none.
            if (response == null)
            {
                throw new ServerException("An unknown error has occurred.");
            }
            // Only 200 and 204 count as success. For example, a 401 whose body is "invalid
            // credentials\n" becomes "The server returned the following error:\ninvalid
            // credentials."
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
            {
                using (var respStream = response.GetResponseStream())
                {
                    using (var reader = new StreamReader(respStream))
                    {
                        string error = reader.ReadToEnd().TrimEnd('\n');
                        throw new ServerException($"The server returned the following error:\n{error}.");
                    }
                }
            }
            using (var responseStream = response.GetResponseStream())
            {
                using (var streamReader = new StreamReader(responseStream))
                {
                    string jsonResponse = streamReader.ReadToEnd().TrimEnd('\n');
                    Dictionary<string, object> responseDict = null;
                    try
                    {
                        responseDict = DeserializeJson(jsonResponse);
                    }
                    catch (Exception exp)
                    {
                        LogProvider.Instance.Debug(@"Error on deserializing the token: {0}", exp.Message);
                        // The parse error is logged and replaced by a plain Exception with a
                        // generic message.
                        throw new Exception("Bad or corrupted token provided.");
                    }
                    const string resp = "apiKey";
                    if ((responseDict != null) && responseDict.ContainsKey(resp))
                    {
                        // The cast throws InvalidCastException if "apiKey" holds a non-string JSON
                        // value such as a number.
                        apiKey = (string)responseDict[resp];
                    }

                }
            }
            return apiKey;
        }
        #endregion Internal Methods
    }
}
