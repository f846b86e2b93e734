using System;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    /// <summary>
    /// One row of the activate window: an activation code (or, until its codes are known, an
    /// entitlement code) with the quantity to activate and what the license server tells of it.
    /// Rows start unchecked; checking or unchecking a row calls the handlers set by the window's view
    /// model.
    /// </summary>
    public class FulfillInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The activation code of an entitlement row whose activation codes are still looked up.
        /// </summary>
        private const string RETRIEVING = "Retrieving...";

        private string _activationCode = string.Empty;
        private string _entitlementCode = string.Empty;
        private string _quantityToActivate = string.Empty;
        private string _availableQuantity = string.Empty;
        private string _totalQuantity = string.Empty;
        private string _product = string.Empty;
        private string _description = string.Empty;
        private bool _isChecked;
        private bool _infoRetrieved;
        private Action _onChecked;
        private Action _onUnchecked;

        public FulfillInfoViewModel()
        {
        }

        public FulfillInfoViewModel(string activationCode, string quantity)
        {
            _activationCode = activationCode;
            _quantityToActivate = quantity;
        }

        public FulfillInfoViewModel(string entitlementCode)
        {
            _entitlementCode = entitlementCode;
            _activationCode = RETRIEVING;
        }

        public string ActivationCode
        {
            get { return _activationCode; }
            set
            {
                _activationCode = value;
                OnPropertyChanged("ActivationCode");
            }
        }

        public string EntitlementCode
        {
            get { return _entitlementCode; }
            set
            {
                _entitlementCode = value;
                OnPropertyChanged("EntitlementCode");
            }
        }

        public string QuantityToActivate
        {
            get { return _quantityToActivate; }
            set
            {
                _quantityToActivate = value;
                OnPropertyChanged("QuantityToActivate");
            }
        }

        public string AvailableQuantity
        {
            get { return _availableQuantity; }
            set
            {
                _availableQuantity = value;
                OnPropertyChanged("AvailableQuantity");
            }
        }

        public string TotalQuantity
        {
            get { return _totalQuantity; }
            set
            {
                _totalQuantity = value;
                OnPropertyChanged("TotalQuantity");
            }
        }

        public string Product
        {
            get { return _product; }
            set
            {
                _product = value;
                OnPropertyChanged("Product");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                OnPropertyChanged("IsChecked");

                Action handler = _isChecked ? _onChecked : _onUnchecked;
                if (handler != null)
                {
                    handler();
                }
            }
        }

        /// <summary>
        /// Set once the license server has answered the lookup of this row's code.
        /// </summary>
        public bool InfoRetrieved
        {
            get { return _infoRetrieved; }
            set
            {
                _infoRetrieved = value;
                OnPropertyChanged("InfoRetrieved");
            }
        }

        public void SetOnFulfillCheckedDelegate(Action onChecked)
        {
            _onChecked = onChecked;
        }

        public void SetOnFulfillUncheckedDelegate(Action onUnchecked)
        {
            _onUnchecked = onUnchecked;
        }
    }
}
