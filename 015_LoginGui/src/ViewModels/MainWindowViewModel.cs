/*
 * Keeps the window's current view and a stack of the views below it, and wires each view model's
 * navigation events to itself. Setting CurrentControl detaches the old view model's events and
 * attaches the new one's, so views waiting in the stack no longer drive navigation. ShowView
 * pushes the current view before replacing it. CloseView pops back, or closes the window when the
 * stack is empty. CloseAllViews closes the window whatever the stack holds.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.ViewModels
{
    /// <summary>
    /// The main window shows CurrentControl. A view that its view model shows goes on top of a stack;
    /// closing it goes back to the view below, and closing the last view, or all of them, closes the
    /// window.
    /// </summary>
    internal class MainWindowViewModel : NotifyPropertyChangedViewModel
    {
        #region Variables

        /// <summary>
        /// Views under the current one, with the most recent on top. CloseAllViews leaves it
        /// untouched, since the window closes anyway.
        /// </summary>
        private readonly Stack<UserControl> m_previousControls = new Stack<UserControl>();
        private UserControl m_currentControl;

        #endregion

        #region Properties

        public UserControl CurrentControl
        {
            get { return m_currentControl; }
            set
            {
                Attach(m_currentControl, false);
                m_currentControl = value;
                Attach(m_currentControl, true);
                OnPropertyChanged("CurrentControl");
            }
        }

        #endregion

        #region Methods

        private void Attach(UserControl control, bool attach)
        {
            // A null control, or one whose DataContext is not a CommandProviderViewModel, is shown
            // without any navigation wiring.
            var viewModel = control != null ? control.DataContext as CommandProviderViewModel : null;
            if (viewModel == null)
            {
                return;
            }

            if (attach)
            {
                viewModel.ShowView += ShowView;
                viewModel.CloseView += CloseView;
                viewModel.CloseAllViews += CloseAllViews;
            }
            else
            {
                viewModel.ShowView -= ShowView;
                viewModel.CloseView -= CloseView;
                viewModel.CloseAllViews -= CloseAllViews;
            }
        }

        private void ShowView(UserControl newView)
        {
            // Pushing before the set keeps the order: with C shown, showing A and then B leaves A
            // above C, so closing B returns to A.
            m_previousControls.Push(CurrentControl);
            CurrentControl = newView;
        }

        private void CloseView(Window parentWindow)
        {
            // With views below, the window stays open and the previous view returns; the setter
            // attaches its events again.
            if (m_previousControls.Count > 0)
            {
                CurrentControl = m_previousControls.Pop();
            }
            else
            {
                parentWindow.Close();
            }
        }

        private void CloseAllViews(Window parentWindow)
        {
            parentWindow.Close();
        }

        #endregion
    }
}
