using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LoginGui.Interfaces;

namespace LoginGui.ViewModels.Helpers
{
    /// <summary>
    /// Base view model that supplies the commands shared by the login screens and reports
    /// navigation through events instead of acting on windows itself. Requests to close, to show
    /// another view or to close all views go out as CloseView, ShowView and CloseAllViews for
    /// whatever owns the window to carry out. Each command is created in the constructor and routed
    /// to a Perform method, and the close methods are virtual so subclasses can change what closing
    /// means. BeforeAsyncCommandStart and AfterAsyncCommandEnd surround long operations by
    /// disabling the window and setting IsBusy, so they must be called as a pair or the window
    /// stays disabled.
    /// </summary>
    internal abstract class CommandProviderViewModel : HandleApiErrorViewModel, IApiErrorHandler, INotifyPropertyChanged
    {
        #region Events

        public event Action<Window> CloseView;
        public event Action<UserControl> ShowView;
        public event Action<Window> CloseAllViews;

        protected void OnCloseView(Window parentWindow)
        {
            // The null check lets this run with no subscriber; raising the event without one would
            // throw NullReferenceException.
            if (CloseView != null)
            {
                CloseView(parentWindow);
            }
        }

        protected void OnShowView(UserControl newView)
        {
            if (ShowView != null)
            {
                ShowView(newView);
            }
        }

        protected void OnCloseAllViews(Window parentWindow)
        {
            if (CloseAllViews != null)
            {
                CloseAllViews(parentWindow);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Marked volatile so reads through IsBusy see writes made on other threads; in this class
        /// it is written only by IsBusy's setter.
        /// </summary>
        protected volatile bool m_commandInProgress;
        /// <summary>
        /// Holds the names of fields that failed validation, and LoginInfoProviderViewModel reads
        /// its first entry to choose an error message. Nothing in this class adds entries to it.
        /// </summary>
        protected readonly ObservableCollection<string> m_validationErrors;

        #endregion

        #region Constructor

        protected CommandProviderViewModel()
        {
            m_validationErrors = new ObservableCollection<string>();

            // Create the command objects here
            CloseCommand = new CommandHandler<Window>(PerformCloseCommand, true);
            CloseOnEscCommand = new CommandHandler<Window>(PerformCloseOnEscCommand, true);
            OpenHyperlinkCommand = new CommandHandler<string>(PerformOpenHyperlinkCommand, true);
            ShowForgotPasswordCommand = new CommandHandler<Window>(PerformShowForgotPasswordCommand, true);
            ShowResetPasswordCommand = new CommandHandler<Window>(PerformShowResetPasswordCommand, true);
            ShowOfflineActivationCommand = new CommandHandler<Window>(PerformShowOfflineActivationCommand, true);
            MinimizeWindowCommand = new CommandHandler<Window>(PerformMinimizeWindowCommand, true);
        }

        #endregion

        #region Properties

        #region Commands

        public ICommand CloseCommand { get; protected set; }

        protected virtual void PerformCloseCommand(Window targetWindow)
        {
            OnCloseView(targetWindow);
        }

        public ICommand CloseOnEscCommand { get; protected set; }

        /// <summary>
        /// Closes the same way as CloseCommand; LoginInfoProviderViewModel overrides this with an
        /// empty body so Esc does nothing on login screens.
        /// </summary>
        protected virtual void PerformCloseOnEscCommand(Window targetWindow)
        {
            OnCloseView(targetWindow);
        }

        public ICommand OpenHyperlinkCommand { get; protected set; }

        protected void PerformOpenHyperlinkCommand(string hyperlink)
        {
            try
            {
                // Process.Start with a URL string hands it to the shell to open. Any failure is
                // logged and shown through HandleError as ErrorMessage instead of being thrown.
                Process.Start(hyperlink);
            }
            catch (Exception e)
            {
                GuiLoginManager.Instance.LogProvider.Exception(e);
                HandleError(string.Format("Unable to navigate to {0}", hyperlink));
            }
        }

        public ICommand ShowForgotPasswordCommand { get; protected set; }
        protected void PerformShowForgotPasswordCommand(Window parentWindow)
        {
            // Builds a new forgot-password view from the current application info and hands it to
            // the ShowView subscribers.
            OnShowView(ViewFactory.GetForgotPasswordView(GuiLoginManager.Instance.CurrentApplicationInfo));
        }

        public ICommand ShowResetPasswordCommand { get; protected set; }
        protected void PerformShowResetPasswordCommand(Window parentWindow)
        {
            // Goes through GetChangePasswordView, which reads the current user's email, so this
            // needs a known user.
            OnShowView(ViewFactory.GetChangePasswordView(GuiLoginManager.Instance.CurrentApplicationInfo));
        }

        public ICommand ShowOfflineActivationCommand { get; protected set; }
        protected virtual void PerformShowOfflineActivationCommand(Window parentWindow)
        {
            // Opens the offline activation view with the generic message type; subclasses can
            // override this to choose another type.
            OnShowView(ViewFactory.GetOfflineActivationView(GuiLoginManager.Instance.CurrentApplicationInfo, OfflineType.kGeneric));
        }

        public ICommand MinimizeWindowCommand { get; protected set; }

        protected void PerformMinimizeWindowCommand(Window targetWidow)
        {
            targetWidow.WindowState = WindowState.Minimized;
        }

        #endregion

        /// <summary>
        /// Backed by m_commandInProgress, and raises a change notification on each set so bound
        /// controls can show the busy state.
        /// </summary>
        public bool IsBusy
        {
            get { return m_commandInProgress; }
            set
            {
                m_commandInProgress = value;
                OnPropertyChanged("IsBusy");
            }
        }

        #endregion

        #region Methods

        protected virtual void BeforeAsyncCommandStart(Window targetWindow)
        {
            // The window is disabled before IsBusy is set, and AfterAsyncCommandEnd undoes these
            // steps in reverse order.
            targetWindow.IsEnabled = false;
            IsBusy = true;
        }

        protected virtual void AfterAsyncCommandEnd(Window targetWindow)
        {
            IsBusy = false;
            targetWindow.IsEnabled = true;
        }

        #endregion
    }
}
