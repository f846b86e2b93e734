using System;
using System.ComponentModel;
using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.GUI
{
    /// <summary>
    /// Where a license stands in a bundle; the licenses grid sorts in this order: licenses outside
    /// bundles first, then bundle parents, then their children.
    /// </summary>
    public enum eLicenseInfoBundleType
    {
        kNotBundle = 0,
        kBundleParent,
        kBundleChild
    }

    /// <summary>
    /// An installed license as the windows show it: the license, its place in a bundle, whether it
    /// is ticked and the quantity chosen for an operation.
    /// </summary>
    public class LicenseInfoGui : LicenseInfo, ICloneable, INotifyPropertyChanged
    {
        private bool _isChecked;
        private string _selectedQty;

        public event PropertyChangedEventHandler PropertyChanged;

        public eLicenseInfoBundleType BundleType { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string SelectedQty
        {
            get { return _selectedQty; }
            set
            {
                _selectedQty = value;
                OnPropertyChanged("SelectedQty");
            }
        }

        public object Clone()
        {
            LicenseInfoGui clone = (LicenseInfoGui)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
