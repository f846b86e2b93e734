using System.Windows.Controls;

namespace LoginGui.Views
{
    /// <summary>
    /// Interaction logic for OfflineWarningView.xaml
    /// </summary>
    public partial class OfflineWarningView : UserControl
    {
        public OfflineWarningView()
        {
            InitializeComponent();
        }
    }
}
