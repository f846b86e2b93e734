/*
 * Exposes one uncounted license feature as a plain settable property without change notifications.
 */
using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class UncountedFeatureViewModel : ViewModelBase
    {
        #region Properties
        public LicenseFeatureInfo UncountedFeature { get; set; }
        #endregion//Properties
    }
}
