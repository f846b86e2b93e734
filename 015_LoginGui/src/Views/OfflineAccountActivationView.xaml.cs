using System.Windows;
using System.Windows.Controls;
using LoginGui.ViewModels;

namespace LoginGui.Views
{
    /// <summary>
    /// Interaction logic for OfflineAccountActivationView.xaml; the password box has no binding, so its
    /// password is handed to the view model here.
    /// </summary>
    public partial class OfflineAccountActivationView : UserControl
    {
        public OfflineAccountActivationView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is OfflineAccountActivationViewModel viewModel)
            {
                viewModel.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
