/*
 * Exposes the offline warning model's application name and error flag to the offline warning view,
 * and takes the shared close, link and minimize commands from CommandProviderViewModel.
 */
using LoginGui.Models;
using LoginGui.ViewModels.Helpers;

namespace LoginGui.ViewModels
{
    internal class OfflineWarningViewModel : CommandProviderViewModel 
    {
        private readonly OfflineWarningModel m_model;

        public OfflineWarningViewModel(OfflineWarningModel model)
        {
            m_model = model;
        }

        public string HostingApplicationName { get { return m_model.ApplicationInfo.ApplicationName; } }
        public bool ShowOfflineError { get { return m_model.ShowOfflineError; } }
    }
}
