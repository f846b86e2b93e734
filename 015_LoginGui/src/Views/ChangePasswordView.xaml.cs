/*
 * Copies each of the three password boxes into the matching property of a ChangePasswordViewModel
 * whenever its password changes. Each handler does nothing while the DataContext is some other
 * object or null, so a password typed then is not passed on until that box changes again.
 */
using System.Windows;
using System.Windows.Controls;
using LoginGui.ViewModels;

namespace LoginGui.Views
{
    /// <summary>
    /// Interaction logic for ChangePasswordView.xaml; the password boxes have no binding, so their
    /// passwords are handed to the view model here.
    /// </summary>
    public partial class ChangePasswordView : UserControl
    {
        public ChangePasswordView()
        {
            InitializeComponent();
        }

        private void OnOldPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The sender is cast to PasswordBox, so these handlers only work when attached to a
            // PasswordBox's change event.
            if (DataContext is ChangePasswordViewModel viewModel)
            {
                viewModel.OldPassword = ((PasswordBox)sender).Password;
            }
        }

        private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChangePasswordViewModel viewModel)
            {
                viewModel.NewPassword = ((PasswordBox)sender).Password;
            }
        }

        private void OnPasswordConfirmationChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChangePasswordViewModel viewModel)
            {
                viewModel.PasswordConfirmation = ((PasswordBox)sender).Password;
            }
        }
    }
}
