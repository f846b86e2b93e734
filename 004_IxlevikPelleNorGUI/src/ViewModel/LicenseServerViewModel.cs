namespace Ixlevik.PelleNor.GUI.ViewModel
{
    /// <summary>
    /// A license server as the windows show it; the statistics window reads its host.
    /// </summary>
    public class LicenseServerViewModel : ViewModelBase
    {
        public LicenseServerViewModel(LicenseServer licenseServer)
        {
            LicenseServer = licenseServer;
        }

        public LicenseServer LicenseServer { get; private set; }
    }
}
