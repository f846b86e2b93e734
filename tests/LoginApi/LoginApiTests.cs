/*
 * Drives the login library through the provider from LoginApiFactory, against a local Python
 * sign-in server started by LoginStandIn. LoginApiUmTests point the per-machine UM address at that
 * server on a free port. LoginApiAuthServerTests leave the address unset, so the library takes its
 * AuthUtils path to the server on port 443. LoginApiSettingsTests check values kept in the
 * per-user registry. All three classes share the "LoginRegistry" collection so they do not run in
 * parallel, because they change the same registry values and the library's cached saved
 * credentials; each server-backed test clears those credentials on entry and on exit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LoginApi;
using LoginApi.DataStructures;
using LoginApi.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace Tests.LoginApi
{
    class AppInfo : IApplicationInfo
    {
        /// <summary>
        /// The application name and version passed with every login and password call.
        /// </summary>
        public string ApplicationName => "IxLoginTest";
        public Version ApplicationVersion => new Version(1, 0);
    }

    class LoginInfo : ILoginInfo
    {
        public LoginInfo(string email, string password, bool remember = false, bool offline = false)
        {
            Email = email; Password = password; RememberCredentials = remember; UseOfflineLogin = offline;
        }
        public IApplicationInfo ApplicationInfo { get; } = new AppInfo();
        public string Email { get; }
        public string Password { get; }
        /// <summary>
        /// No token is offered, so every login goes by e-mail and password.
        /// </summary>
        public string Token => string.Empty;
        public bool RememberCredentials { get; }
        public bool UseOfflineLogin { get; }
    }

    /// <summary>
    /// Serves both password interfaces; forgot-password calls pass null for both passwords.
    /// </summary>
    class PasswordInfo : IChangePasswordInfo, IForgotPasswordInfo
    {
        public PasswordInfo(string email, string oldPassword, string newPassword)
        {
            Email = email; OldPassword = oldPassword; NewPassword = newPassword;
        }
        public IApplicationInfo ApplicationInfo { get; } = new AppInfo();
        public string Email { get; }
        public string OldPassword { get; }
        public string NewPassword { get; }
    }

    /// <summary>Logins through the UM path, on a stand-in at a free port named by the registry.</summary>
    [Collection("LoginRegistry")]
    public class LoginApiUmTests : IDisposable
    {
        const string Email = "ann@example.com", Password = "Secret1";
        /// <summary>
        /// As a field initialiser, the server is already running when the constructor points the UM
        /// address at it; it knows one user with this password.
        /// </summary>
        readonly LoginStandIn server = new LoginStandIn(0, Email + ":" + Password);

        public LoginApiUmTests()
        {
            // Cleared first so that credentials saved by an earlier test cannot log in.
            LoginStandIn.ResetSavedCredentials();
            LoginStandIn.SetUmAddress(server.Address);
        }

        public void Dispose()
        {
            server.Dispose();
            // Removing the address sends later tests back to the AuthUtils path.
            LoginStandIn.SetUmAddress(null);
            LoginStandIn.ResetSavedCredentials();
        }

        static ILoginApiProvider NewProvider() => LoginApiFactory.GetLoginApiProvider();

        [Fact]
        public void LoginGivesTheUserWithItsApiKeyAndLogs()
        {
            var logged = new List<string>();
            // Kept in a variable so the finally block removes the same delegate even when Login
            // throws, which leaves the shared LogProvider without it.
            LogProvider.LogMessageDelegate log = logged.Add;
            LogProvider.Instance.OnDebugMessage += log;
            var api = NewProvider();
            try { Assert.True(api.Login(new LoginInfo(Email, Password))); }
            finally { LogProvider.Instance.OnDebugMessage -= log; }

            Assert.Equal(Email, api.GetCurrentUser().Email);
            // The API key the server issues is 32 characters long.
            Assert.Equal(32, api.GetCurrentUser().ApiKey.Length);
            Assert.Equal(string.Empty, api.GetLastError());
            Assert.Contains("Using Ixlevik UM to authenticate", logged);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheServersMessage()
        {
            var api = NewProvider();
            Assert.False(api.Login(new LoginInfo(Email, "wrong")));
            Assert.False(api.IsLoggedIn());
            // The server's refusal text is passed on through GetLastError.
            Assert.Contains("Invalid username or password", api.GetLastError());
        }

        [Fact]
        public void InvalidEmailIsRefusedBeforeAnyCall()
        {
            var api = NewProvider();
            // The e-mail check throws before any request is sent, and its message is kept as the
            // last error.
            Assert.Throws<ArgumentException>(() => api.Login(new LoginInfo("ann.example.com", Password)));
            Assert.Equal("ann.example.com is not a valid e-mail address.", api.GetLastError());
            // Requests is filled from the server's error output on another thread, hence the lock;
            // an empty list means no request reached the server.
            lock (server.Requests) Assert.Empty(server.Requests);
        }

        [Fact]
        public void AddressWithNoServerRefusesCredentialsSavedWithoutAToken()
        {
            Assert.True(NewProvider().Login(new LoginInfo(Email, Password)));
            // A free port has nothing listening on it, so the UM server becomes unreachable after
            // one successful login has saved credentials.
            LoginStandIn.SetUmAddress("127.0.0.1:" + LoopbackPort.Free());

            // the UM server gives no token: the saved credentials hold nothing to match a password against
            Assert.Throws<OfflineException>(() => NewProvider().Login(new LoginInfo(Email, "wrong")));
            Assert.Throws<OfflineException>(() => NewProvider().Login(new LoginInfo(Email, Password)));
            // nobody saved: the offline state reaches the caller
            Assert.Throws<OfflineException>(() => NewProvider().Login(new LoginInfo("bob@example.com", Password)));
        }

        [Fact]
        public void RememberMeLogsInAgainWithoutTheServer()
        {
            Assert.True(NewProvider().Login(new LoginInfo(Email, Password, remember: true)));
            // Stopping the server shows that remember-me relies only on the saved credentials.
            server.Dispose();

            var api = NewProvider();
            Assert.True(api.LogWithRememberMe());
            Assert.Equal(Email, api.GetCurrentUser().Email);
        }

        [Fact]
        public void RememberMeExpiresAfter30Days()
        {
            Assert.True(NewProvider().Login(new LoginInfo(Email, Password, remember: true)));
            // SavedCredentials is reached through reflection; its cached instance gets a private
            // LastLogin set 31 days back, one day past the limit the test name gives.
            var saved = typeof(LoginApiFactory).Assembly.GetType("LoginApi.DataStructures.SavedCredentials");
            var instance = saved.GetProperty("Instance").GetValue(null);
            saved.GetField("LastLogin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(instance, DateTime.Now.AddDays(-31));

            Assert.False(NewProvider().LogWithRememberMe());
        }

        [Fact]
        public void LogoutEndsTheSessionAndRememberMe()
        {
            var api = NewProvider();
            Assert.True(api.Login(new LoginInfo(Email, Password, remember: true)));
            // Logging out ends this session and also clears what remember-me would use.
            api.Logout(new AppInfo());

            Assert.False(api.IsLoggedIn());
            Assert.False(NewProvider().LogWithRememberMe());
        }

        [Fact]
        public void ChangedPasswordIsTheOneThatLogsIn()
        {
            // On the UM path a successful change returns null instead of a message; after it only
            // the new password logs in, and a wrong old password gets a ServerException.
            Assert.Null(NewProvider().ChangePassword(new PasswordInfo(Email, Password, "Secret2")));

            Assert.False(NewProvider().Login(new LoginInfo(Email, Password)));
            Assert.True(NewProvider().Login(new LoginInfo(Email, "Secret2")));
            Assert.Throws<ServerException>(() => NewProvider().ChangePassword(new PasswordInfo(Email, "wrong", "Secret3")));
        }

        [Fact]
        public void GetApiKeyGivesTheKeyOfTheLogin()
        {
            var api = NewProvider();
            Assert.True(api.Login(new LoginInfo(Email, Password)));
            // GetApiKey takes the password from the third argument, NewPassword, with the old
            // password null.
            Assert.Equal(api.GetCurrentUser().ApiKey, NewProvider().GetApiKey(new PasswordInfo(Email, null, Password)));
        }

        [Fact]
        public void PasswordCallsWithNoServerAreOffline()
        {
            // Nothing listens on this port, so both calls throw OfflineException, and
            // ChangePassword leaves an error text behind.
            LoginStandIn.SetUmAddress("127.0.0.1:" + LoopbackPort.Free());
            var api = NewProvider();
            Assert.Throws<OfflineException>(() => api.ChangePassword(new PasswordInfo(Email, Password, "Secret2")));
            Assert.NotEmpty(api.GetLastError());
            Assert.Throws<OfflineException>(() => api.GetApiKey(new PasswordInfo(Email, null, Password)));
        }
    }

    /// <summary>
    /// Logins through AuthUtils to the constant server name, which the run maps to 127.0.0.1; the stand-in
    /// listens on 443.
    /// </summary>
    [Collection("LoginRegistry")]
    public class LoginApiAuthServerTests : IDisposable
    {
        const string Email = "cy@example.com", Password = "Secret1";
        /// <summary>
        /// Listens on the fixed port 443, where the AuthUtils path connects.
        /// </summary>
        readonly LoginStandIn server = new LoginStandIn(443, Email + ":" + Password);

        public LoginApiAuthServerTests()
        {
            // Removing the UM address makes the library take the AuthUtils path.
            LoginStandIn.SetUmAddress(null);
            LoginStandIn.ResetSavedCredentials();
        }

        public void Dispose()
        {
            server.Dispose();
            LoginStandIn.ResetSavedCredentials();
        }

        static ILoginApiProvider NewProvider() => LoginApiFactory.GetLoginApiProvider();

        [Fact]
        public void LoginGivesTheUserOfTheServer()
        {
            var api = NewProvider();
            // The last error is the assertion's message, so a failed login shows its reason.
            Assert.True(api.Login(new LoginInfo(Email, Password)), api.GetLastError());
            // The first name comes from the server's answer for this user.
            Assert.Equal("cy", api.GetCurrentUser().FirstName);
            Assert.Equal(32, api.GetCurrentUser().ApiKey.Length);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheServersMessage()
        {
            var api = NewProvider();
            Assert.False(api.Login(new LoginInfo(Email, "wrong")));
            // Unlike on the UM path, the whole error text equals the server's message.
            Assert.Equal("Invalid e-mail or password.", api.GetLastError());
        }

        [Fact]
        public void OfflineLoginChecksThePasswordAgainstTheSavedToken()
        {
            // An online login on this path saves a token, and the offline logins below check the
            // password against it.
            Assert.True(NewProvider().Login(new LoginInfo(Email, Password)));
            server.Dispose();

            // With offline set, the right password passes while the server is stopped, and a wrong
            // one fails with "Invalid credentials!".
            Assert.True(NewProvider().Login(new LoginInfo(Email, Password, offline: true)));
            var api = NewProvider();
            Assert.False(api.Login(new LoginInfo(Email, "wrong", offline: true)));
            Assert.Equal("Invalid credentials!", api.GetLastError());
            // the fallback of an online login checks the token too
            Assert.Throws<OfflineException>(() => NewProvider().Login(new LoginInfo(Email, "wrong")));
        }

        [Fact]
        public void ChangePasswordAndForgotPasswordGiveTheServersMessage()
        {
            // On this path ChangePassword and ForgotPassword return the server's message, and an
            // unknown e-mail throws ServerException.
            Assert.Equal("Your password was changed.", NewProvider().ChangePassword(new PasswordInfo(Email, Password, "Secret2")));
            Assert.True(NewProvider().Login(new LoginInfo(Email, "Secret2")));
            Assert.Equal("A reset link was sent to cy@example.com.", NewProvider().ForgotPassword(new PasswordInfo(Email, null, null)));
            Assert.Throws<ServerException>(() => NewProvider().ForgotPassword(new PasswordInfo("nobody@example.com", null, null)));
        }
    }

    /// <summary>Settings the library keeps in the per-user registry.</summary>
    [Collection("LoginRegistry")]
    public class LoginApiSettingsTests
    {
        /// <summary>
        /// An empty subclass, constructed anew for each check below.
        /// </summary>
        class FreshEnvironmentSelection : EnvironmentSelection { }

        [Fact]
        public void OfflineModeIsKeptInTheRegistry()
        {
            var api = LoginApiFactory.GetLoginApiProvider();
            // Writes "True" to OfflineMode under the per-user key; the finally block turns it off
            // again so other tests see online mode.
            api.SetOfflineMode(true);
            try
            {
                Assert.True(api.IsOfflineMode());
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Ixlevik Communications"))
                    Assert.Equal("True", key.GetValue("OfflineMode").ToString());
            }
            finally { api.SetOfflineMode(false); }
        }

        [Fact]
        public void EnvironmentIsReadFromTheRegistry()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Ixlevik Communications"))
            {
                // The DWORD 1 selects kTest; once the value is deleted, the selection falls back
                // to kProduction.
                key.SetValue("LoginEnvironment", 1, RegistryValueKind.DWord);
                try { Assert.Equal(ePortalEnvironment.kTest, new FreshEnvironmentSelection().SelectedEnvironment); }
                finally { key.DeleteValue("LoginEnvironment"); }
            }
            Assert.Equal(ePortalEnvironment.kProduction, new FreshEnvironmentSelection().SelectedEnvironment);
        }
    }
}
