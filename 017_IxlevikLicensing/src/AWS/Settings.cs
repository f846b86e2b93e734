/*
 * Defines the state that SettingsReader persists as XML, including the pairs of activation code
 * and owner email.
 */
namespace Ixlevik.Licensing.AWS
{
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// A serializable settings file class
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// Both lists start empty, so a new instance can be serialized and iterated without null
        /// checks.
        /// </summary>
        public Settings()
        {
            ActivationCodeToOwnerEmail = new List<ActivationCodeSetting>();
            AssetRegisteredEmails = new List<string>();
        }

        /// <summary>
        /// SettingsReader starts this at DateTime.MinValue when no settings file exists.
        /// </summary>
        public DateTime LastPushOfInstalledLicenses { get; set; }
        public int LastMetaVersionForRegister { get; set; }
        public int LastMetaVersionForAllocation { get; set; }
        public string AssetId { get; set; }
        public bool AssetIsRegistered { get; set; }
        public List<ActivationCodeSetting> ActivationCodeToOwnerEmail { get; set; }
        public List<string> AssetRegisteredEmails { get; set; }
        public string CompanyName { get; set; }
        public string OracleCustomerId { get; set; }
        public string MachineIp { get; set; }
        public string MachineHostName { get; set; }
    }


    /// <summary>
    /// Holds one activation code and its owner email; the public parameterless constructor lets
    /// XmlSerializer create instances.
    /// </summary>
    public class ActivationCodeSetting
    {
        public ActivationCodeSetting()
        {
        }

        public string ActivationCode { get; set; }
        public string OwnerEmail { get; set; }
    }


}
