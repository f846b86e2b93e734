/*
 * Pairs one floating license feature statistic with one user holding it; both are fixed at
 * construction because their setters are private.
 */
using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.GUI.ViewModel
{
    public class FloatingFeatureViewModel : ViewModelBase
    {
        #region Properties
        public FloatingLicenseStat FloatingFeature { get; private set; }
        public FloatingLicenseUserInfo LicensedUser { get; private set; }
        #endregion//Properties

        #region Constructor
        public FloatingFeatureViewModel(FloatingLicenseStat i_feature, FloatingLicenseUserInfo i_user)
        {
            this.FloatingFeature = i_feature;
            this.LicensedUser = i_user;
        }//constructor
        #endregion//Constructor
    }
}
