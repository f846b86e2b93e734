/*
 * Points the login library at a server by writing the address into a machine-wide 32-bit registry
 * value, then runs one account through a plain login, a remember-me login on a fresh provider, a
 * password change, an API-key check with the changed details and a logout. Results go to the
 * console. Any exception ends the run with exit code 1, and the registry value is removed in
 * finally on both paths.
 */
using System;
using LoginApi;
using LoginApi.Interfaces;
using Microsoft.Win32;

// Logs in against the UM server at host:port (the stand-in stubs/LoginServer, see README), logs in again
// with remember-me, changes the password and logs out, printing each result.
// Usage: LoginApiExample.exe [host:port] [email] [password]
class Program
{
    /// <summary>
    /// One object serves as the application, login and change-password info, so every call in Main
    /// gets the same email and password.
    /// </summary>
    class Info : IApplicationInfo, ILoginInfo, IChangePasswordInfo
    {
        public string ApplicationName => "IxLoginTest";
        public Version ApplicationVersion => new Version(1, 0);
        public IApplicationInfo ApplicationInfo => this;
        public string Email { get; set; }
        public string Password { get; set; }
        public string Token => string.Empty;
        public bool RememberCredentials => true;
        public bool UseOfflineLogin => false;
        /// <summary>
        /// OldPassword reads Password, which is never reassigned, so ChangePassword gets the
        /// password used to log in.
        /// </summary>
        public string OldPassword => Password;
        public string NewPassword { get; set; }
    }

    static int Main(string[] args)
    {
        string address = args.Length > 0 ? args[0] : "127.0.0.1:8443";
        var info = new Info { Email = args.Length > 1 ? args[1] : "demo@example.com", Password = args.Length > 2 ? args[2] : "Secret1" };
        // The new password is the old one with "x" appended; the default "Secret1" becomes
        // "Secret1x".
        info.NewPassword = info.Password + "x";

        // The library finds the UM server through this registry value (Mono keeps its registry in files).
        using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"Software\Ixlevik Communications\Ixlevik UM"))
            key.SetValue("Address", address);
        try
        {
            ILoginApiProvider api = LoginApiFactory.GetLoginApiProvider();
            bool ok = api.Login(info);
            // GetCurrentUser is read only when Login returned true; otherwise the provider's last
            // error is printed.
            Console.WriteLine("Login {0}: {1} {2}", info.Email, ok, ok ? "api key " + api.GetCurrentUser().ApiKey : api.GetLastError());

            // A second provider logs in without being given credentials, so it relies on what the
            // first login kept (RememberCredentials is true).
            ILoginApiProvider again = LoginApiFactory.GetLoginApiProvider();
            ok = again.LogWithRememberMe();
            Console.WriteLine("Login with remember-me: {0} {1}", ok, ok ? again.GetCurrentUser().Email : string.Empty);

            again.ChangePassword(info);
            // A third provider asks for a key with the same info object, and the result is
            // compared with the key from the first login.
            Console.WriteLine("Password changed; new password accepted: {0}", LoginApiFactory.GetLoginApiProvider().GetApiKey(info) == api.GetCurrentUser().ApiKey);

            again.Logout(info);
            Console.WriteLine("Logged out: {0}", !again.IsLoggedIn());
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("Failed: {0}", e.Message);
            return 1;
        }
        finally
        {
            // With write access requested, OpenSubKey gives null when the key is absent, hence ?.;
            // DeleteValue with false does not throw if the value is already gone.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"Software\Ixlevik Communications\Ixlevik UM", true))
                key?.DeleteValue("Address", false);
        }
    }
}
