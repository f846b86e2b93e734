/*
 * Declares the contracts the login layer works through: a provider for login, logout, password
 * change and reset, API key lookup, error text and an offline-mode switch; the input records those
 * calls take; the user record a login yields; and a logging sink whose methods take a format
 * string plus arguments.
 */
using System;

namespace LoginApi.Interfaces
{
    public interface IApplicationInfo
    {
        string ApplicationName { get; }
        Version ApplicationVersion { get; }
    }

    public interface IChangePasswordInfo
    {
        IApplicationInfo ApplicationInfo { get; }
        String Email { get; }
        String OldPassword { get; }
        String NewPassword { get; }
    }

    public interface IForgotPasswordInfo
    {
        IApplicationInfo ApplicationInfo { get; }
        String Email { get; }
    }

    public interface ILogProvider
    {
        void Debug(string formatString, params object[] args);
        void Info(string formatString, params object[] args);
        void Warning(string formatString, params object[] args);
        void Error(string formatString, params object[] args);
        void Exception(Exception error);
    }

    public interface ILoginApiProvider
    {
        bool IsLoggedIn();
        bool LogWithRememberMe();
        IUserInfo GetCurrentUser();
        bool Login(ILoginInfo loginInfo);
        void Logout(IApplicationInfo appInfo);
        string ForgotPassword(IForgotPasswordInfo forgotPasswordInfo);
        string ChangePassword(IChangePasswordInfo changePasswordInfo);
        /// <summary>
        /// Takes the same record as a password change, so a caller supplies email and passwords to
        /// fetch a key.
        /// </summary>
        string GetApiKey(IChangePasswordInfo changePasswordInfo);
        string GetLastError();        
        void SetOfflineMode(bool enableOfflineMode);
        bool IsOfflineMode();
        
    }

    public interface ILoginInfo
    {
        IApplicationInfo ApplicationInfo { get; }
        string Email { get; }
        string Password { get; }
        string Token { get; }
        /// <summary>
        /// After an online login this flag is passed to SaveCredentials along with the user record.
        /// </summary>
        bool RememberCredentials { get; }
        /// <summary>
        /// When true, authentication skips the online backends entirely and goes straight to
        /// offline checking.
        /// </summary>
        bool UseOfflineLogin { get; }
    }

    public interface IUserInfo
    {
        string FirstName { get; }
        string LastName { get; } 

        string Email { get; } 
        string Company { get; }
        string ApiKey { get; }    
    }
}
