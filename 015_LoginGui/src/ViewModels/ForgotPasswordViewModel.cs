/*
 * Sends the password-reset request from a background worker and closes the view from the completed
 * step when it succeeded. Every exception, OfflineException included, is logged and shown through
 * HandleError; there is no separate offline path here.
 */
using System;
using System.Windows;
using LoginGui.Models;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.ViewModels
{
    /// <summary>
    /// Asks the server to reset the password of an e-mail; on success the view closes, back to the login.
    /// </summary>
    internal class ForgotPasswordViewModel : CommandProviderViewModel
    {
        private readonly ForgotPasswordModel m_model;
        /// <summary>
        /// Reset and set by the worker on the background thread, then read by the completed step on
        /// the calling thread.
        /// </summary>
        private bool m_succeeded;

        public ForgotPasswordViewModel(ForgotPasswordModel model)
        {
            m_model = model;
            PerformForgotPasswordCommand = new AsyncCommandHandler<Window>(
                PerformForgotPasswordWorker, PerformForgotPasswordWorkerCompleted,
                BeforeAsyncCommandStart, AfterAsyncCommandEnd,
                canExecute: true);
        }

        public string Email
        {
            get { return m_model.Email; }
            set
            {
                m_model.Email = value;
                OnPropertyChanged("Email");
            }
        }

        public AsyncCommandHandler<Window> PerformForgotPasswordCommand { get; protected set; }

        private void PerformForgotPasswordWorker(Window parentWindow)
        {
            // Cleared first, so a message from an earlier attempt does not stay while this one
            // runs.
            ErrorMessage = null;
            m_succeeded = false;
            try
            {
                GuiLoginManager.Instance.LoginApiProvider.ForgotPassword(m_model);
                // Reached only when the request did not throw; any value the call gives back is
                // not kept.
                m_succeeded = true;
            }
            catch (Exception e)
            {
                GuiLoginManager.Instance.LogProvider.Exception(e);
                HandleError(e.Message);
            }
        }

        private void PerformForgotPasswordWorkerCompleted(Window parentWindow)
        {
            // On failure the view stays open with the error, so the user can correct the e-mail
            // and try again.
            if (m_succeeded)
            {
                PerformCloseCommand(parentWindow);
            }
        }
    }
}
