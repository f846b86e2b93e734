using System.ComponentModel;

namespace LoginGui.ViewModels.Helpers
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bindings of its view.
    /// </summary>
    internal abstract class NotifyPropertyChangedViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
