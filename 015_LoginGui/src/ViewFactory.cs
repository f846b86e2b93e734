/*
 * Builds each login screen by pairing a model, a view model and a view. Each Get...View method
 * creates a model from the ApplicationInfo, wraps it in its view model and returns a UserControl
 * with that view model as its DataContext. Each Get...Window method puts one of those controls
 * into a new MainWindow as the CurrentControl of a fresh MainWindowViewModel.
 * CommandProviderViewModel calls the view methods again whenever it swaps one screen for another.
 */
using LoginGui.DataStructures;
using LoginGui.Interfaces;
using System.Windows.Controls;
using LoginGui.Models;
using LoginGui.ViewModels;
using LoginGui.Views;
using System.Windows;

namespace LoginGui
{
    internal static class ViewFactory 
    {
        internal static Window GetMainLoginWindow(ApplicationInfo appInfo)
        {
            var viewModel = new MainWindowViewModel { CurrentControl = GetLoginView(appInfo) };
            return new LoginGui.Views.MainWindow
            {
                DataContext = viewModel
            };
        }

        internal static Window GetChangePasswordWindow(ApplicationInfo appInfo)
        {
            var viewModel = new MainWindowViewModel { CurrentControl = GetChangePasswordView(appInfo) };
            return new LoginGui.Views.MainWindow
            {
                DataContext = viewModel
            };
        }

        /// <summary>
        /// isUserSelectedOfflineMode is only passed on to GetOfflineWarningView, which inverts it
        /// into ShowOfflineError.
        /// </summary>
        internal static Window GetOfflineWarningWindow(ApplicationInfo appInfo, bool isUserSelectedOfflineMode)
        {
            var viewModel = new MainWindowViewModel { CurrentControl = GetOfflineWarningView(appInfo, isUserSelectedOfflineMode) };
            return new LoginGui.Views.MainWindow
            {
                DataContext = viewModel
            };
        }

        internal static UserControl GetLoginView(ApplicationInfo appInfo)
        {            
            var loginModel = new LoginModel(appInfo);
            var viewModel = new LoginViewModel(loginModel);
            return new LoginGui.Views.LoginView { DataContext = viewModel };
        }

        internal static UserControl GetForgotPasswordView(ApplicationInfo appInfo)
        {
            var forgotPasswordModel = new ForgotPasswordModel(appInfo);
            var viewModel = new ForgotPasswordViewModel(forgotPasswordModel);
            return new LoginGui.Views.ForgotPasswordView { DataContext = viewModel };
        }

        internal static UserControl GetChangePasswordView(ApplicationInfo appInfo)
        {
            // Email is prefilled from GuiLoginManager's CurrentUserDetails, so those details must
            // be set before this is called; the password fields are left for the user to fill in.
            var changePasswordModel = new ChangePasswordModel(appInfo) 
                                          {
                                              Email = GuiLoginManager.Instance.CurrentUserDetails.Email
                                          };

            var viewModel = new ChangePasswordViewModel(changePasswordModel);
            return new LoginGui.Views.ChangePasswordView { DataContext = viewModel };
        }

        internal static UserControl GetOfflineActivationView(ApplicationInfo appInfo, OfflineType detailedMessageType)
        {
            var loginModel = new OfflineAccountActivationModel(appInfo);
            // detailedMessageType is passed on to the view model unchanged, and the shared
            // offline-activation command passes OfflineType.kGeneric.
            var viewModel = new OfflineAccountActivationViewModel(loginModel, detailedMessageType);
            return new LoginGui.Views.OfflineAccountActivationView { DataContext = viewModel };
        }

        internal static UserControl GetOfflineWarningView(ApplicationInfo appInfo, bool userSelectedOfflineMode)
        {
            // The flag is inverted: userSelectedOfflineMode false gives ShowOfflineError true, so
            // an error is shown only when offline mode was not the user's choice.
            var offlineWarningModel = new OfflineWarningModel(appInfo) { ShowOfflineError = !userSelectedOfflineMode };
            var viewModel = new OfflineWarningViewModel(offlineWarningModel);
            return new LoginGui.Views.OfflineWarningView { DataContext = viewModel };
        }
    }
}
