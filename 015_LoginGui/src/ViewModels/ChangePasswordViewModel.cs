/*
 * Runs the password change as an asynchronous command. The worker first checks that the new
 * password and its confirmation match. It then calls the login provider on a background thread and
 * records success in m_succeeded, which the completed step reads back on the calling thread to
 * decide whether to close. Provider errors are logged and passed to the base view model's
 * handlers, with OfflineException kept apart so the offline message can show.
 */
using System;
using System.Windows;
using LoginApi.DataStructures;
using LoginGui.Interfaces;
using LoginGui.Models;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.ViewModels
{
    /// <summary>
    /// Changes the logged-in user's password; on success the view closes. With the server unreachable it
    /// shows the offline message and the web page for changing the password.
    /// </summary>
    internal class ChangePasswordViewModel : CommandProviderViewModel
    {
        /// <summary>
        /// The same object goes to ChangePassword as the request, so the e-mail and passwords set
        /// through the properties below are what the server receives.
        /// </summary>
        private readonly ChangePasswordModel m_model;
        /// <summary>
        /// Written by the worker on the background thread and read by the completed step. It is
        /// reset at the start of every run so that an earlier success cannot close the view.
        /// </summary>
        private bool m_succeeded;

        public ChangePasswordViewModel(ChangePasswordModel model)
        {
            m_model = model;
            // Lets the offline handler know that the failure came while changing the password, not
            // from a generic call.
            OfflineHandlerType = OfflineType.kChangePassword;
            PerformChangePasswordCommand = new AsyncCommandHandler<Window>(
                PerformChangePasswordWorker, PerformChangePasswordWorkerCompleted,
                BeforeAsyncCommandStart, AfterAsyncCommandEnd,
                canExecute: true);
        }

        public string Email { get { return m_model.Email; } }

        /// <summary>
        /// The three passwords are set by the view from its password boxes, which have no binding.
        /// </summary>
        public string OldPassword
        {
            get { return m_model.OldPassword; }
            set { m_model.OldPassword = value; }
        }

        public string NewPassword
        {
            get { return m_model.NewPassword; }
            set { m_model.NewPassword = value; }
        }

        public string PasswordConfirmation
        {
            get { return m_model.PasswordConfirmation; }
            set { m_model.PasswordConfirmation = value; }
        }

        public AsyncCommandHandler<Window> PerformChangePasswordCommand { get; protected set; }

        private void PerformChangePasswordWorker(Window parentWindow)
        {
            m_succeeded = false;
            // A mismatch stops before any server call. For example, new "abc1" with confirmation
            // "abc2" sets the match error, and m_succeeded stays false, so the view stays open.
            if (m_model.NewPassword != m_model.PasswordConfirmation)
            {
                ErrorMessage = LoginGui.Properties.Resources.ErrorMessage_PasswordMatch;
                return;
            }

            // An earlier message is cleared only once the input has passed the match check.
            ErrorMessage = null;
            try
            {
                GuiLoginManager.Instance.LoginApiProvider.ChangePassword(m_model);
                // Reached only when ChangePassword did not throw.
                m_succeeded = true;
            }
            catch (OfflineException e)
            {
                GuiLoginManager.Instance.LogProvider.Exception(e);
                HandleOfflineError(e.Message);
            }
            catch (Exception e)
            {
                GuiLoginManager.Instance.LogProvider.Exception(e);
                HandleError(e.Message);
            }
        }

        private void PerformChangePasswordWorkerCompleted(Window parentWindow)
        {
            // Completed runs before the after step, so the close happens while the command is
            // still finishing.
            if (m_succeeded)
            {
                PerformCloseCommand(parentWindow);
            }
        }
    }
}
