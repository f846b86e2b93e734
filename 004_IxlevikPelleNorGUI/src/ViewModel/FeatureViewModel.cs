namespace Ixlevik.PelleNor.GUI.ViewModel
{
    /// <summary>
    /// One row of the licenses grid: an installed license and whether it is ticked for an operation.
    /// </summary>
    public class FeatureViewModel : ViewModelBase
    {
        private bool _isChecked;

        public FeatureViewModel(LicenseInfoGui feature)
        {
            Feature = feature;
        }

        public LicenseInfoGui Feature { get; private set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
    }
}
