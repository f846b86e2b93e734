using System;
using System.Windows.Input;

namespace LoginGui.ViewModels.Helpers
{
    /// <summary>
    /// A command that runs an action with the command parameter, on the calling (UI) thread.
    /// </summary>
    internal class CommandHandler<T> : ICommand
    {
        private readonly Action<T> m_action;
        private readonly bool m_canExecute;

        public CommandHandler(Action<T> action, bool canExecute)
        {
            m_action = action;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return m_canExecute;
        }

        public void Execute(object parameter)
        {
            m_action((T)parameter);
        }
    }
}
