/*
 * Code-behind for a WPF login view that copies the password box's text into a LoginViewModel and
 * moves focus to the clicked login control.
 */
using System.Windows;
using System.Windows.Controls;

namespace LoginGui.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl, Interfaces.ISupressCloseOnEsc
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void OnLoginButtonClick(object sender, RoutedEventArgs e)
        {
            var control = sender as Control;
            // Moving focus to the clicked control takes it away from any input being edited.
            control?.Focus();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // With any other data context, or none, password changes are ignored.
            if (DataContext is ViewModels.LoginViewModel viewModel)
            {
                // Runs on every change because PasswordBox.Password is not a dependency property
                // and cannot be bound.
                viewModel.Password = PasswordTextBox.Password;
            }
        }
    }
}
