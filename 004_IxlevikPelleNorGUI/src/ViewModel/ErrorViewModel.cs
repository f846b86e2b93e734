/*
 * Holds the title, message and suggestion shown in an error window, and closes the window through
 * the messenger. The setters raise no change notifications, so values assigned after construction
 * are not announced.
 */
using System.Windows;


using Ixlevik.PelleNor.Interfaces;

using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.GUI.ViewModel;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class ErrorViewModel : ViewModelBase
    {
        private string m_title;
        private string m_message;
        private string m_suggestion;

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        public string Message
        {
            get
            {
                return m_message;
            }
            set
            {
                m_message = value;
            }
        }

        public string Suggestion
        {
            get
            {
                return m_suggestion;
            }
            set
            {
                m_suggestion = value;
            }
        }

        public RelayCommand OKCommand { get; set; }

        public ErrorViewModel(string title, string message, string suggestion)
        {
            // The title always gets a prefix, so "diagnostics" becomes "Error - diagnostics".
            m_title = "Error - " + title;
            m_message = message;
            m_suggestion = suggestion;

            OKCommand = new RelayCommand(
                e =>
                {
                    // Only posts the close message; the window is closed by whichever colleague
                    // handles it.
                    Messenger.NotifyColleagues("CloseErrorWindow");	
                }
               );
        }
    }//class Error
}
