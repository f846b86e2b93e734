/*
 * Defines the user authentication contract. ILicenseUserAuth methods take the service address and
 * return responses that pair a Status flag and a FormattedServerError with either UserAuthSettings
 * or LoggedUserInfo. The constructors fill each nested object, so a fresh response has Status
 * false and non-null payloads.
 */
using System;

namespace Ixlevik.PelleNor.Interfaces
{
    public class UserAuthSettings 
    {
        public System.Boolean AuthRequired { get; set; }
        public UserAuthSettings() 
        {
            // Authentication defaults to not required until a caller sets it.
            AuthRequired = false;
        }
    }

    public class UserAuthSettingsResponse 
    {
        public bool Status { get; set; }
        public UserAuthSettings AuthSettings { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public UserAuthSettingsResponse() 
        {
            Status = false;
            AuthSettings = new UserAuthSettings();
            FormattedError = new FormattedServerError();
        }
    }

    public class LoggedUserInfo 
    {
        public System.String Name { get; set; }
        public System.String Email { get; set; }
        public LoggedUserInfo()
        {
            Name = string.Empty;
            Email = string.Empty;
        }
    }
    public class LoggedUserResponse 
    {
        public bool Status { get; set; }
        public LoggedUserInfo User { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public LoggedUserResponse() 
        {
            Status = false;
            User = new LoggedUserInfo();
            FormattedError = new FormattedServerError();
        }
    }


    /// <summary>
    /// LicenseManager.UserAuth returns the registered object implementing this interface, or null
    /// when none is registered.
    /// </summary>
    public interface ILicenseUserAuth
    {
        UserAuthSettingsResponse SetUserAuthSettings(string dns, UserAuthSettings settings);
        UserAuthSettingsResponse GetUserAuthSettings(string dns);
        LoggedUserResponse SetLoggedUserInfo(string dns, LoggedUserInfo userinfo);
        LoggedUserResponse GetLoggedUserInfo(string dns);
    }
}
