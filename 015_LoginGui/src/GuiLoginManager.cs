using System;
using LoginApi;
using LoginApi.DataStructures;
using LoginApi.Interfaces;
using LoginGui.DataStructures;
using LoginGui.Interfaces;

namespace LoginGui
{
    /// <summary>
    /// The entry of the login window: a program calls ShowLoginWindow (and, where it needs them,
    /// ShowOfflineWarningWindow and ShowChangePasswordWindow); the views log in through PerformLogin.
    /// </summary>
    public class GuiLoginManager
    {
        #region Variables

        private static readonly GuiLoginManager m_instance = new GuiLoginManager();

        #endregion

        #region Constructor

        private GuiLoginManager()
        {
            LoginApiProvider = LoginApiFactory.GetLoginApiProvider();
        }

        #endregion

        #region Properties

        public static GuiLoginManager Instance { get { return m_instance; } }

        public LogProvider LogProvider { get { return LogProvider.Instance; } }

        /// <summary>
        /// The application that the windows were last shown for.
        /// </summary>
        public ApplicationInfo CurrentApplicationInfo { get; internal set; }

        public IUserInfo CurrentUserDetails { get { return LoginApiProvider.GetCurrentUser(); } }

        public ILoginApiProvider LoginApiProvider { get; private set; }

        /// <summary>
        /// True when the last login could not reach the server and no saved credentials stood in.
        /// </summary>
        public bool IsOfflineMode { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Logs in with remember-me, else shows the login window. Gives true when logged in, false when
        /// the window closed without a login (IsOfflineMode then tells whether the server was unreachable).
        /// </summary>
        public bool ShowLoginWindow(ApplicationInfo applicationInfo)
        {
            CurrentApplicationInfo = applicationInfo;
            if (LoginApiProvider.LogWithRememberMe())
            {
                return true;
            }
            return ViewFactory.GetMainLoginWindow(applicationInfo).ShowDialog() == true;
        }

        /// <summary>
        /// Tells the user that the program works offline; gives true when the user activated offline.
        /// </summary>
        public bool ShowOfflineWarningWindow(bool isUserSelectedOfflineMode)
        {
            return ViewFactory.GetOfflineWarningWindow(CurrentApplicationInfo, isUserSelectedOfflineMode).ShowDialog() == true;
        }

        /// <summary>
        /// Lets the logged-in user change the password.
        /// </summary>
        public void ShowChangePasswordWindow()
        {
            ViewFactory.GetChangePasswordWindow(CurrentApplicationInfo).ShowDialog();
        }

        /// <summary>
        /// Logs in with the provider's credentials. A refusal goes to the provider as IApiErrorHandler;
        /// an unreachable server sets IsOfflineMode and goes to it as IOfflineErrorHandler.
        /// </summary>
        public void PerformLogin(ILoginInfoProvider loginInfoProvider)
        {
            IsOfflineMode = false;
            try
            {
                if (!LoginApiProvider.Login(loginInfoProvider.GetLoginInfo()))
                {
                    (loginInfoProvider as IApiErrorHandler)?.HandleError(LoginApiProvider.GetLastError());
                }
            }
            catch (OfflineException e)
            {
                LogProvider.Exception(e);
                IsOfflineMode = true;
                (loginInfoProvider as IOfflineErrorHandler)?.HandleOfflineError(e.Message);
            }
            catch (Exception e)
            {
                LogProvider.Exception(e);
                (loginInfoProvider as IApiErrorHandler)?.HandleError(e.Message);
            }
        }

        #endregion
    }
}
