using System.Windows.Controls;
using System.Windows.Navigation;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.Views.CustomControls
{
    /// <summary>
    /// Shows the view model's ErrorMessage; the https addresses in it are links that open in the browser.
    /// </summary>
    public partial class ErrorMessageControl : UserControl
    {
        public ErrorMessageControl()
        {
            InitializeComponent();
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            (DataContext as CommandProviderViewModel)?.OpenHyperlinkCommand.Execute(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
