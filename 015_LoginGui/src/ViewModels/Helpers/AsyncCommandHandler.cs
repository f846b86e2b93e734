using System;
using System.ComponentModel;
using System.Windows.Input;

namespace LoginGui.ViewModels.Helpers
{
    /// <summary>
    /// A command whose work runs on a background thread: before runs first on the calling (UI) thread,
    /// then the worker in the background, then completed and after back on the calling thread's
    /// synchronization context (the thread pool where there is none).
    /// </summary>
    internal class AsyncCommandHandler<T> : ICommand
    {
        private readonly Action<T> m_worker;
        private readonly Action<T> m_completed;
        private readonly Action<T> m_before;
        private readonly Action<T> m_after;
        private readonly bool m_canExecute;

        public AsyncCommandHandler(Action<T> worker, Action<T> completed, Action<T> before, Action<T> after, bool canExecute)
        {
            m_worker = worker;
            m_completed = completed;
            m_before = before;
            m_after = after;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return m_canExecute;
        }

        public void Execute(object parameter)
        {
            var argument = (T)parameter;
            m_before(argument);

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (sender, e) => m_worker(argument);
            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    GuiLoginManager.Instance.LogProvider.Exception(e.Error);
                }
                m_completed(argument);
                m_after(argument);
            };
            backgroundWorker.RunWorkerAsync();
        }
    }
}
