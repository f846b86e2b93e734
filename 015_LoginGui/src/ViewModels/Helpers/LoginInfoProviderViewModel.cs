/*
 * Base for view models that supply login info and run the login command. PerformLoginCommand runs
 * PerformLoginWorker between BeforeAsyncCommandStart and AfterAsyncCommandEnd, and then
 * PerformLoginWorkerCompleted reads the login manager's state to decide whether to close the whole
 * view stack. Subclasses implement GetLoginInfo, and the view model itself is handed to
 * GuiLoginManager.PerformLogin as the provider.
 */
using System.Linq;
using System.Windows;
using LoginGui.Interfaces;
using LoginApi.Interfaces;
using LoginApi.DataStructures;

namespace LoginGui.ViewModels.Helpers
{
    internal abstract class LoginInfoProviderViewModel : CommandProviderViewModel,
        ILoginInfoProvider, IApiErrorHandler
    {

        #region Constructor

        protected LoginInfoProviderViewModel()
        {
            PerformLoginCommand = new AsyncCommandHandler<Window>(
                PerformLoginWorker, PerformLoginWorkerCompleted,
                BeforeAsyncCommandStart, AfterAsyncCommandEnd, 
                canExecute: true);
        }

        #endregion

        #region ILoginInfoProvider Implementation

        public abstract ILoginInfo GetLoginInfo();

        #endregion

        #region Properties

        #region Commands

        public AsyncCommandHandler<Window> PerformLoginCommand { get; protected set; }

        protected virtual void PerformLoginWorker(Window loginWindow)
        {
            // Only the first validation error is reported: with entries Token then Email, the
            // token message is shown and the login is skipped. A first entry other than Email or
            // Token falls through, and the login still runs.
            if (m_validationErrors.Any())
            {
                switch (m_validationErrors.First())
                {
                    case "Email":
                        ErrorMessage = LoginGui.Properties.Resources.ErrorMessage_InvalidEmail;
                        return;

                    case "Token":
                        ErrorMessage = LoginGui.Properties.Resources.ErrorMessage_InvalidToken;
                        return;
                }
            }

            // Clears any earlier message before calling the manager, so only errors from this
            // attempt remain on screen.
            ErrorMessage = null;
            GuiLoginManager.Instance.PerformLogin(this);
        }

        protected virtual void PerformLoginWorkerCompleted(Window loginWindow)
        {
            // Logged in gives DialogResult true, and offline mode gives false. In any other case,
            // such as a failed online login, the window stays open so the error can be seen.
            // Setting DialogResult applies to a window shown with ShowDialog.
            if (GuiLoginManager.Instance.LoginApiProvider.IsLoggedIn())
            {
                loginWindow.DialogResult = true;
                PerformCloseCommand(loginWindow);
            }
            // Load is aborted due to either offline mode selected or unable to connect (with feedback in Offline form)
            else if (GuiLoginManager.Instance.IsOfflineMode)
            {
                loginWindow.DialogResult = false;
                PerformCloseCommand(loginWindow);
            }
        }

        // Close the entire call stack of views
        protected override void PerformCloseCommand(Window targetWindow)
        {
            // CloseCommand routes here too, so closing any login screen raises CloseAllViews
            // instead of CloseView.
            OnCloseAllViews(targetWindow);
        }

        // Do not close this dialog on Esc, it will abort the Login Request.
        protected override void PerformCloseOnEscCommand(Window targetWindow)
        {
        }

        #endregion

        #endregion
    }
}
