/*
 * Drives the login GUI's view models without showing a window. Each test builds a window through
 * ViewFactory, reaches the view model behind its current control, sets fields and runs commands,
 * then checks DialogResult, error messages and the state of GuiLoginManager. The constructor and
 * Dispose clear saved credentials, point the UM address at this class's LoginStandIn and log the
 * application out. That keeps each test from seeing a login left by another test, since
 * GuiLoginManager is a single shared instance. Async commands go through Run, which blocks until
 * the view model's IsBusy falls back to false.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LoginGui;
using LoginGui.DataStructures;
using LoginApi.Interfaces;
using LoginGui.Interfaces;
using LoginGui.Models;
using LoginGui.ViewModels;
using LoginGui.ViewModels.Helpers;
using Tests.LoginApi;
using Xunit;
using Resources = LoginGui.Properties.Resources;

namespace Tests.LoginGui
{
    /// <summary>
    /// The login window's view models, run without a window: under Mono the WPF types come from the
    /// stand-ins in stubs/Wpf (XAML is not loaded, nothing shows). Logins go through GuiLoginManager to the
    /// sign-in stand-in on the UM path, at a free port named by the registry.
    /// </summary>
    [Collection("LoginRegistry")]
    public class LoginGuiTests : IDisposable
    {
        const string Email = "dee@example.com", Password = "Secret1";
        static readonly ApplicationInfo App = new ApplicationInfo("IxLoginGuiTest", new Version(1, 0));
        /// <summary>
        /// Built with the one credential pair Email:Password; the tests that send another password
        /// expect a refusal. Its Address is what the constructor registers as the UM address.
        /// </summary>
        readonly LoginStandIn server = new LoginStandIn(0, Email + ":" + Password);

        /// <summary>
        /// One instance shared by every test, so any state a test leaves on it carries into the
        /// next test unless the constructor and Dispose reset it.
        /// </summary>
        static GuiLoginManager Manager => GuiLoginManager.Instance;

        public LoginGuiTests()
        {
            // Saved credentials are cleared first, so no remembered login from an earlier test can
            // log this one in.
            LoginStandIn.ResetSavedCredentials();
            LoginStandIn.SetUmAddress(server.Address);
            Manager.LoginApiProvider.Logout(App);
            Manager.CurrentApplicationInfo = App;
        }

        public void Dispose()
        {
            // Logout runs while the server still listens; only then is the server closed and the
            // UM address cleared, so no later code is left pointing at a closed port.
            Manager.LoginApiProvider.Logout(App);
            server.Dispose();
            LoginStandIn.SetUmAddress(null);
            LoginStandIn.ResetSavedCredentials();
        }

        /// <summary>
        /// Assert.IsType both checks and casts: the test fails here if the window's DataContext is
        /// not a MainWindowViewModel.
        /// </summary>
        static MainWindowViewModel MainOf(Window window) => Assert.IsType<MainWindowViewModel>(window.DataContext);

        /// <summary>
        /// Returns the view model of the control shown now. Commands that switch views replace
        /// CurrentControl, so call this again after each switch rather than keeping an old result.
        /// </summary>
        static T Current<T>(Window window) => Assert.IsType<T>(MainOf(window).CurrentControl.DataContext);

        /// <summary>Runs an async command with the window, as its button does, and waits for its end.</summary>
        static void Run(CommandProviderViewModel viewModel, ICommand command, Window window)
        {
            var context = SynchronizationContext.Current;
            // With no context, await continuations inside the command do not post back to this
            // thread, which is blocked in done.Wait below; otherwise the wait could never end.
            SynchronizationContext.SetSynchronizationContext(null);   // completion on the thread pool
            using (var done = new ManualResetEventSlim())
            {
                // Only the change of IsBusy to false marks the end; the change to true when the
                // command starts is ignored.
                PropertyChangedEventHandler ended = (s, e) => { if (e.PropertyName == "IsBusy" && !viewModel.IsBusy) done.Set(); };
                viewModel.PropertyChanged += ended;
                try
                {
                    // The window is the command parameter, as it is for the button that runs this
                    // command.
                    command.Execute(window);
                    // A command that never ends becomes a test failure after 60 seconds instead of
                    // a hung run.
                    Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the command did not end");
                }
                finally
                {
                    // The finally block unhooks the handler and restores the caller's context even
                    // when the assertion throws.
                    viewModel.PropertyChanged -= ended;
                    SynchronizationContext.SetSynchronizationContext(context);
                }
            }
        }

        /// <summary>
        /// Builds login data for calling the provider directly, without going through any window.
        /// </summary>
        static ILoginInfo Credentials(string email, string password) =>
            new LoginModel(App) { Email = email, Password = password };

        static Window LoginWindow(string email, string password, out LoginViewModel login)
        {
            var window = ViewFactory.GetMainLoginWindow(App);
            login = Current<LoginViewModel>(window);
            login.Email = email;
            login.Password = password;
            return window;
        }

        [Fact]
        public void LoginCommandLogsInAndClosesTheWindowWithTrue()
        {
            var window = LoginWindow(Email, Password, out var login);
            Run(login, login.PerformLoginCommand, window);

            // A successful login closes the dialog with true.
            Assert.True(window.DialogResult);
            Assert.Null(login.ErrorMessage);
            Assert.Equal(Email, Manager.CurrentUserDetails.Email);
            Assert.False(Manager.IsOfflineMode);
        }

        [Fact]
        public void WrongPasswordShowsTheErrorAndKeepsTheWindowOpen()
        {
            var window = LoginWindow(Email, "wrong", out var login);
            Run(login, login.PerformLoginCommand, window);

            Assert.Null(window.DialogResult);
            Assert.Contains("Invalid username or password", login.ErrorMessage);
            Assert.False(Manager.LoginApiProvider.IsLoggedIn());
            Assert.False(Manager.IsOfflineMode);

            // the next try clears the error
            login.Password = Password;
            // Same window and view model, now with the right password.
            Run(login, login.PerformLoginCommand, window);
            Assert.True(window.DialogResult);
            Assert.Null(login.ErrorMessage);
        }

        [Fact]
        public void UnreachableServerSetsOfflineModeAndClosesTheWindowWithFalse()
        {
            // Points the UM address at a loopback port with no listener, so the login cannot
            // connect at all. Because of that the manager switches to offline mode, and the dialog
            // closes with false.
            LoginStandIn.SetUmAddress("127.0.0.1:" + LoopbackPort.Free());
            var window = LoginWindow(Email, Password, out var login);
            Run(login, login.PerformLoginCommand, window);

            Assert.True(Manager.IsOfflineMode);
            Assert.False(window.DialogResult);
            Assert.False(Manager.LoginApiProvider.IsLoggedIn());
        }

        [Fact]
        public void InvalidEmailOrCodeIsReportedBeforeAnyCall()
        {
            // An email without '@' fails validation in the view model, before any request is sent.
            var window = LoginWindow("dee.example.com", Password, out var login);
            Run(login, login.PerformLoginCommand, window);
            Assert.Equal(Resources.ErrorMessage_InvalidEmail, login.ErrorMessage);

            login.ShowOfflineActivationCommand.Execute(window);
            var activation = Current<OfflineAccountActivationViewModel>(window);
            activation.Email = Email;
            activation.Password = Password;
            // This token is rejected by validation as well. The empty request list checked below
            // shows that neither view reached the server.
            activation.Token = "12ab";
            Run(activation, activation.PerformLoginCommand, window);
            Assert.Equal(Resources.ErrorMessage_InvalidToken, activation.ErrorMessage);

            Assert.Null(window.DialogResult);
            Assert.False(Manager.LoginApiProvider.IsLoggedIn());
            lock (server.Requests) Assert.Empty(server.Requests);
        }

        [Fact]
        public void CommandsMoveTheCurrentControlToTheirViews()
        {
            // Logged in first, so the change-password view below can take its Email from the
            // current user; this window's login fields are never set.
            Assert.True(Manager.LoginApiProvider.Login(Credentials(Email, Password)));
            var window = ViewFactory.GetMainLoginWindow(App);
            var closed = 0;
            // Counts Closing events, to tell the Esc command, which leaves the window open, from
            // Close, which closes it.
            window.Closing += (s, e) => closed++;
            var login = Current<LoginViewModel>(window);

            login.ShowForgotPasswordCommand.Execute(window);
            Current<ForgotPasswordViewModel>(window).CloseCommand.Execute(window);
            Assert.Same(login, Current<LoginViewModel>(window));

            login.ShowResetPasswordCommand.Execute(window);
            var change = Current<ChangePasswordViewModel>(window);
            Assert.Equal(Email, change.Email);
            change.CloseOnEscCommand.Execute(window);
            Assert.Same(login, Current<LoginViewModel>(window));

            login.ShowOfflineActivationCommand.Execute(window);
            var activation = Current<OfflineAccountActivationViewModel>(window);
            Assert.Equal(OfflineType.kGeneric, activation.OfflineHandlerType);
            activation.CloseOnEscCommand.Execute(window);   // Esc does not close a login view
            Assert.Equal(0, closed);
            activation.CloseCommand.Execute(window);        // Close closes every view and the window
            Assert.Equal(1, closed);
        }

        [Fact]
        public void ForgotPasswordReturnsToTheLogin()
        {
            var window = LoginWindow(Email, Password, out var login);
            login.ShowForgotPasswordCommand.Execute(window);
            var forgot = Current<ForgotPasswordViewModel>(window);
            forgot.Email = Email;
            // On success the view returns to the same LoginViewModel instance that opened it.
            Run(forgot, forgot.PerformForgotPasswordCommand, window);

            Assert.Null(forgot.ErrorMessage);
            Assert.Same(login, Current<LoginViewModel>(window));
        }

        [Fact]
        public void ChangePasswordChangesItOrTellsWhyNot()
        {
            // The change-password window works on the logged-in user, so a login comes first.
            Assert.True(Manager.LoginApiProvider.Login(Credentials(Email, Password)));
            var window = ViewFactory.GetChangePasswordWindow(App);
            var change = Current<ChangePasswordViewModel>(window);
            change.OldPassword = Password;
            change.NewPassword = "Secret2";
            change.PasswordConfirmation = "Secret3";
            Run(change, change.PerformChangePasswordCommand, window);
            // The mismatch between the new password and its confirmation is caught in the view
            // model, before any call.
            Assert.Equal(Resources.ErrorMessage_PasswordMatch, change.ErrorMessage);

            // With the server unreachable, the failure goes into OfflineErrorMessage and
            // OfflineLink, not ErrorMessage.
            LoginStandIn.SetUmAddress("127.0.0.1:" + LoopbackPort.Free());
            change.PasswordConfirmation = "Secret2";
            Run(change, change.PerformChangePasswordCommand, window);
            Assert.Equal(Resources.ErrorMessage_ChangePasswordOffline, change.OfflineErrorMessage);
            Assert.Equal(Resources.LinkUri_Production_ChangePassword, change.OfflineLink);

            LoginStandIn.SetUmAddress(server.Address);
            var closed = false;
            window.Closing += (s, e) => closed = true;
            Run(change, change.PerformChangePasswordCommand, window);
            Assert.Null(change.ErrorMessage);
            Assert.True(closed);
            // A fresh provider from LoginApiFactory logs in with the new password, which shows the
            // change reached the server.
            Assert.True(global::LoginApi.LoginApiFactory.GetLoginApiProvider().Login(Credentials(Email, "Secret2")));
        }

        [Fact]
        public void OfflineActivationLogsInWithTheSavedCredentials()
        {
            // AuthUtils (no UM address) saves a token with the credentials, on the constant server name
            LoginStandIn.SetUmAddress(null);
            using (new LoginStandIn(443, Email + ":" + Password))
                Assert.True(Manager.LoginApiProvider.Login(Credentials(Email, Password)));
            Manager.LoginApiProvider.Logout(App);

            var window = ViewFactory.GetOfflineWarningWindow(App, true);
            Assert.False(Current<OfflineWarningViewModel>(window).ShowOfflineError);
            Current<OfflineWarningViewModel>(window).ShowOfflineActivationCommand.Execute(window);
            var activation = Current<OfflineAccountActivationViewModel>(window);
            activation.Email = Email;
            activation.Password = "wrong";
            // A wrong password with this token is refused: the window stays open and nobody is
            // logged in.
            activation.Token = "123456";
            Run(activation, activation.PerformLoginCommand, window);
            Assert.Null(window.DialogResult);
            Assert.False(Manager.LoginApiProvider.IsLoggedIn());

            activation.Password = Password;
            Run(activation, activation.PerformLoginCommand, window);
            Assert.True(window.DialogResult);
            Assert.Equal(Email, Manager.CurrentUserDetails.Email);
        }

        [Fact]
        public void ShowLoginWindowLogsInWithRememberMeElseShowsTheWindow()
        {
            // With nothing remembered, ShowLoginWindow falls through to opening a window, which
            // throws here.
            Assert.Throws<NotSupportedException>(() => Manager.ShowLoginWindow(App));   // the stand-in shows no window

            var window = LoginWindow(Email, Password, out var login);
            // RememberCredentials saves the login, so the second ShowLoginWindow returns true
            // without opening any window.
            login.RememberCredentials = true;
            Run(login, login.PerformLoginCommand, window);
            Assert.True(Manager.ShowLoginWindow(App));
            Assert.Same(App, Manager.CurrentApplicationInfo);
        }
    }
}
