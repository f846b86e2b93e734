/*
 * Holds the application info and whether the offline warning should show an error; ViewFactory
 * sets ShowOfflineError to true only when the user did not pick offline mode.
 */
using LoginApi.Interfaces;

namespace LoginGui.Models
{
    internal class OfflineWarningModel
    {
        #region Constructor

        internal OfflineWarningModel(IApplicationInfo applicationInfo)
        {
            ApplicationInfo = applicationInfo;
        }

        #endregion

        #region Properties

        public IApplicationInfo ApplicationInfo { get; private set; }

        public bool ShowOfflineError { get; set; }

        #endregion
    }
}
