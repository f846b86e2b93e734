using Ixlevik.Licensingplus.stubs;
using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.ClientProxy
{
    internal static class DiagnoseOptions
    {
        /// <summary>
        /// The server's component for a diagnose option, by meaning (the two enums number them
        /// differently). kActivationService is the check of the licence service itself, which the
        /// client answers while connected; otherwise it names the licence server.
        /// </summary>
        internal static IxLicManagementSession.eDiagnoseComponent ToDiagnoseComponent(this eDiagnoseOption option)
        {
            switch (option)
            {
                case eDiagnoseOption.kNoded:
                    return IxLicManagementSession.eDiagnoseComponent.kNoded;
                case eDiagnoseOption.kFRConnection:
                    return IxLicManagementSession.eDiagnoseComponent.kFRConnection;
                default:
                    return IxLicManagementSession.eDiagnoseComponent.kFneServer;
            }
        }
    }
}
