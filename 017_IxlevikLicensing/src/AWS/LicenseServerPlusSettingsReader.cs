/*
 * Holds license server settings loaded from a JSON file and reloads them only when the file has
 * been written since the last load. Every read of LicenseServerPlusSettings checks the file's
 * timestamp first. Callers therefore get the latest parsed contents, and an unchanged file is not
 * read again.
 */
namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.IO;
    using System.Web.Script.Serialization;
    using static InstalledLicensesReader;

    public class LicenseServerPlusSettingsReader
    {
        private DateTime m_lastWrite = DateTime.MinValue;
        private LicenseServerPlusSettings m_licenseServerPlusSettings = new LicenseServerPlusSettings();

        public virtual LicenseServerPlusSettings LicenseServerPlusSettings
        {
            get
            {
                ReadSettings();

                return m_licenseServerPlusSettings;
            }
        }

        private bool ReadSettings()
        {
            string path = Utils.getLicenseSettingsDirectory();
            string settingsFile = Path.Combine(path, "licenseserver.settings");

            // When the file is absent, the settings loaded earlier stay in use, or the initial
            // default instance if nothing was ever loaded.
            if (File.Exists(settingsFile))
            {
                FileInfo info = new FileInfo(settingsFile);
                if (info.LastWriteTime > m_lastWrite)
                {
                    // The timestamp is stored before parsing, so a file that fails to parse is not
                    // read again until it is rewritten.
                    m_lastWrite = info.LastWriteTime;

                    string json = File.ReadAllText(settingsFile);

                    m_licenseServerPlusSettings = new JavaScriptSerializer().Deserialize<LicenseServerPlusSettings>(json);
                    return true;
                }
                return false;
            }

            return false;
        }
    }
}
