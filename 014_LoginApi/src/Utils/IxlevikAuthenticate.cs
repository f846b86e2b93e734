/*
 * Routes login and password requests to one of two backends, using AuthIxlevikUM whenever its
 * IsEnabled reports true and AuthUtils otherwise. A login either goes straight to offline
 * authentication or tries a backend and, on OfflineException, falls back to credentials held by
 * SavedCredentials.Instance, which also stores results and the last online login time. A static
 * timer can be started to fire every four hours.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using LoginApi.Interfaces;
using LoginApi.DataStructures;
using LoginApi.Utils;

namespace LoginApi.Utils
{
    public class IxlevikAuthenticate
    {
        /// <summary>
        /// 4 * 3600 = 14400 seconds between checks; StartPeriodicLoginCheck converts this to
        /// 14,400,000 ms for the timer.
        /// </summary>
        const int intervalCheckSeconds = 4 * 3600; //check every 4 hours
        /// <summary>
        /// Static, so a single timer reference is shared by all callers and is replaced on each
        /// start.
        /// </summary>
        static PeriodicLoginChecker LoginChecker;

        internal static ApiUserInfo Authenticate(ILoginInfo loginInfo)
        {
            ApiUserInfo userInfo = null;

            if (!loginInfo.UseOfflineLogin)
            {
                userInfo = PerformAutenthication(loginInfo);
                // Only the online path saves credentials; the offline branch returns its result
                // without storing it.
                SavedCredentials.Instance.SaveCredentials(userInfo, loginInfo.RememberCredentials);        
            }
            else
            {
                userInfo = AuthUtils.OfflineAuthenticate(loginInfo);
            }
            
            return userInfo;
        }

        static void StartPeriodicLoginCheck(ILoginInfo loginInfo)
        {
            LoginChecker = new PeriodicLoginChecker(loginInfo, intervalCheckSeconds * 1000);
            // The handler is attached before Enabled is set, so the first tick cannot be raised
            // without it.
            LoginChecker.Elapsed += PeriodicCheck;
            // True makes Elapsed fire on every interval instead of only once.
            LoginChecker.AutoReset = true;
            LoginChecker.Enabled = true; //start checking
        }

        static void PeriodicCheck(Object Source, System.Timers.ElapsedEventArgs e)
        {
            // Source is the checker that raised Elapsed, which carries the login info it was built
            // with.
            var loginChecker = Source as PeriodicLoginChecker;
            var userInfo = SavedCredentials.Instance.GetUser(loginChecker.LoginInfo);
        }

        static ApiUserInfo PerformAutenthication(ILoginInfo loginInfo)
        {
            ApiUserInfo userInfo = null;
           
            try
            {
                if (AuthIxlevikUM.IsEnabled())
                {
                    LogProvider.Instance.Debug("Using Ixlevik UM to authenticate");
                    userInfo = AuthIxlevikUM.Authenticate(loginInfo);
                }
                else
                {
                    userInfo = AuthUtils.Authenticate(loginInfo);
                }  
                
                // Reached only when the backend call returns; any exception skips the timestamp.
                SavedCredentials.Instance.RefreshLastOnlineLoginTime();
                return userInfo;
            }
            catch (OfflineException)
            {
                userInfo = SavedCredentials.Instance.OfflineAuthenticate(loginInfo);
                if (userInfo == null)
                {
                    // Rethrows the original OfflineException unchanged when no stored credentials
                    // match.
                    throw;
                }
                else
                {
                    // A successful fallback is saved and timestamped the same way as a backend
                    // login.
                    SavedCredentials.Instance.SaveCredentials(userInfo, loginInfo.RememberCredentials);
                    SavedCredentials.Instance.RefreshLastOnlineLoginTime();
                }                               
            }
           
            return userInfo;
        }

        internal static string ChangePassword(IChangePasswordInfo changePasswordInfo)
        {
            if (AuthIxlevikUM.IsEnabled())
            {
                return AuthIxlevikUM.ChangePassword(changePasswordInfo);
            }
            else
            {
                return AuthUtils.ChangePassword(changePasswordInfo);
            }
        }

        internal static string GetApiKey(IChangePasswordInfo changePasswordInfo)
        {
            if (AuthIxlevikUM.IsEnabled())
            {
                return AuthIxlevikUM.GetApiKey(changePasswordInfo);
            }
            // There is no AuthUtils counterpart for keys, so a disabled backend yields null.
            return null;
        }

        internal static string ForgotPassword(IForgotPasswordInfo forgotPasswordInfo)
        {
            if (AuthIxlevikUM.IsEnabled())
            {
                return AuthIxlevikUM.ForgotPassword(forgotPasswordInfo);
            }
            else
            {
                return AuthUtils.ForgotPassword(forgotPasswordInfo);
            }
        }        
    }
}
