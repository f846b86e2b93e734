using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    /// <summary>
    /// Base of every view model: property change notification, and the Messenger through which view
    /// models ask the windows that host them to open, close or reload.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private static readonly Messenger _messenger = new Messenger();

        public static Messenger Messenger
        {
            get { return _messenger; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Hands a message by name, with its arguments, to every callback registered for that name.
    /// </summary>
    public class Messenger
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, List<Action<object[]>>> _callbacks = new Dictionary<string, List<Action<object[]>>>();

        public void Register(string message, Action<object[]> callback)
        {
            lock (_sync)
            {
                List<Action<object[]>> callbacks;
                if (!_callbacks.TryGetValue(message, out callbacks))
                {
                    callbacks = new List<Action<object[]>>();
                    _callbacks.Add(message, callbacks);
                }
                callbacks.Add(callback);
            }
        }

        public void NotifyColleagues(string message, params object[] args)
        {
            List<Action<object[]>> callbacks;
            lock (_sync)
            {
                if (!_callbacks.TryGetValue(message, out callbacks))
                {
                    return;
                }
                callbacks = new List<Action<object[]>>(callbacks);
            }
            foreach (Action<object[]> callback in callbacks)
            {
                callback(args);
            }
        }
    }
}
