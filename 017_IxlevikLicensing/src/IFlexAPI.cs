using System.Collections.Generic;
using System.Runtime.InteropServices; // dll support
using static Ixlevik.Licensing.FlexAPI;
using System.Reflection; // manifest resources config file (traceConfigFile)

namespace Ixlevik.Licensing
{
    public interface IFlexAPI
    {
        void EnableNativeLogging();
        string GetHostId();
        /// <summary>
        /// Returns an int handle that every call below takes; it must be freed with ReleaseHandle.
        /// </summary>
        int CreateHandle();
        void ReleaseHandle(int handle);
        /// <summary>
        /// Calls return an eResult code instead of throwing; GetLastErrMsg reports the text for the
        /// same handle.
        /// </summary>
        eResult SetVendorID(int handle);
        eResult SetAttribute(int handle, eAttribute attr, string value);
        eResult SetAttribute(int handle, eAttribute attr, int value);
        IList<FlexAPI.IFNPConfig> GetConfigs(int handle, string featureName);
        eResult Checkout(int handle, string featureName, string featureVersion, int count);
        eResult Checkin(int handle);
        /// <summary>
        /// The one-argument overload checks in everything on the handle, this one a single feature.
        /// </summary>
        eResult Checkin(int handle, string featureName);
        HashSet<string> FullFeatureList(int handle);
        string GetLastErrMsg(int handle);
        List<FNPUserInfo> GetUserInfos(int handle, string featureName);
        /// <summary>
        /// Checks whether the license manager daemon can be reached.
        /// </summary>
        bool CheckLMGRDConnection();

        /// <summary>
        /// Allows the setting of a search string to restrict the feature name when sending a commuter license request
        /// </summary>
        /// <param name="value"></param>
        void SetVendorString(string value);

        eResult SetCheckoutData(int handle, string value);

        /// <summary>
        /// Days left before the config expires.
        /// </summary>
        int GetExpireDays(int handle, FlexAPI.IFNPConfig config);
    }
}
