using System.Windows.Controls;

namespace LoginGui.Views.CustomControls
{
    /// <summary>
    /// Shows the view model's OfflineErrorMessage and OfflineLink.
    /// </summary>
    public partial class OfflineErrorControl : UserControl
    {
        public OfflineErrorControl()
        {
            InitializeComponent();
        }
    }
}
