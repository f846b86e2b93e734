/*
 * Models a settings document as nested classes: the settings hold proxy settings, and the proxy
 * settings hold a user-defined server and port. Each constructor creates its child object, so a
 * newly built instance has no null links.
 */
namespace Ixlevik.Licensing.AWS
{
    public class LicenseServerPlusSettings
    {
        /// <summary>
        ///  Constructor
        /// </summary>
        public LicenseServerPlusSettings()
        {   
            proxySettings = new LicenseServerPlusProxySettings();
        }
        /// <summary>
        /// The AwsJson attribute names the property's type through ChildType.
        /// </summary>
        [AwsJson(ChildType=typeof(LicenseServerPlusProxySettings))]
        public LicenseServerPlusProxySettings proxySettings { get; set; }
    }

    public class LicenseServerPlusProxySettings
    {
        /// <summary>
        ///  Constructor
        /// </summary>
        public LicenseServerPlusProxySettings()
        {
            UserDefined = new LicenseServerPlusUserDefinedSettings();
        }
        
        [AwsJson(ChildType = typeof(LicenseServerPlusUserDefinedSettings))]
        public LicenseServerPlusUserDefinedSettings UserDefined { get; set; }

        /// <summary>
        /// Enabled is an integer, not a bool.
        /// </summary>
        public int Enabled { get; set; }
    }


    public class LicenseServerPlusUserDefinedSettings
    {
        public string Server { get; set; }
        public string Port { get; set; }
    }

}
