/*
 * Persists a Settings object as an XML file beside the executing assembly. The constructor loads
 * the file once and falls back to defaults when it is absent or unreadable. After that, getters
 * answer from memory, and each setter rewrites the whole file straight away, as do the add methods
 * whenever they save. Write errors are swallowed, so the value in memory changes even when saving
 * fails. The file and memory can then differ until the next successful write.
 */
namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using System.Reflection;

    internal class SettingsReader
    {
        private Settings m_settings;
        /// <summary>
        /// One serializer is built per reader and reused for every load and save.
        /// </summary>
        private XmlSerializer m_serializer = new XmlSerializer(typeof(Settings));

        public SettingsReader()
        {
            m_settings = Deserialize();
            // Null means the file was missing or failed to deserialize. The defaults set here
            // match a fresh Settings, whose lists start empty.
            if (m_settings == null)
            {
                m_settings = new Settings()
                {
                    LastPushOfInstalledLicenses = DateTime.MinValue,
                    LastMetaVersionForAllocation = 0,
                    LastMetaVersionForRegister = 0
                };
            }
        }

        public DateTime LastPushOfInstalledLicenses
        {
            get
            {
                return m_settings.LastPushOfInstalledLicenses;
            }
            // Every setter in this class follows this pattern: change the field, then save the
            // full object. Setting several values therefore costs one file write each.
            set
            {
                m_settings.LastPushOfInstalledLicenses = value;
                Serialize(m_settings);
            }
        }

        public int LastMetaVersionForRegister
        {
            get
            {
                return m_settings.LastMetaVersionForRegister;
            }
            set
            {
                m_settings.LastMetaVersionForRegister = value;
                Serialize(m_settings);
            }
        }

        public int LastMetaVersionForAllocation
        {
            get
            {
                return m_settings.LastMetaVersionForAllocation;
            }
            set
            {
                m_settings.LastMetaVersionForAllocation = value;
                Serialize(m_settings);
            }
        }

        public virtual string AssetId
        {

            get
            {
                return m_settings.AssetId;
            }
            set
            {
                m_settings.AssetId = value;
                Serialize(m_settings);
            }
        }

        public bool AssetIsRegistered
        {
            get
            {
                return m_settings.AssetIsRegistered;
            }
            set
            {
                m_settings.AssetIsRegistered = value;
                Serialize(m_settings);
            }
        }

        public string CompanyName
        {
            get
            {
                return m_settings.CompanyName;
            }
            set
            {
                m_settings.CompanyName = value;
                Serialize(m_settings);
            }
        }

        public string OracleCustomerId
        {
            get
            {
                return m_settings.OracleCustomerId;
            }
            set
            {
                m_settings.OracleCustomerId = value;
                Serialize(m_settings);
            }
        }

        public string MachineIp
        {
            get
            {
                return m_settings.MachineIp;
            }
            set
            {
                m_settings.MachineIp = value;
                Serialize(m_settings);
            }
        }

        public string MachineHostName
        {
            get
            {
                return m_settings.MachineHostName;
            }
            set
            {
                m_settings.MachineHostName = value;
                Serialize(m_settings);
            }
        }

        /// <summary>
        /// Every entry with this code gets the new email, not only the first. A new entry is added
        /// only when none matched, and the file is saved either way, even when nothing changed.
        /// </summary>
        public void AddActivationCode(string activationCode, string ownerEmail)
        {
            bool found = false;
            foreach (var item in m_settings.ActivationCodeToOwnerEmail)
            {
                if (item.ActivationCode == activationCode)
                {
                    item.OwnerEmail = ownerEmail;
                    found = true;
                }
            }

            if (!found)
            {
                m_settings.ActivationCodeToOwnerEmail.Add(new ActivationCodeSetting() { ActivationCode = activationCode, OwnerEmail = ownerEmail });
            }
            Serialize(m_settings);
        }

        /// <summary>
        /// Returns the email of the first entry whose code matches exactly, or null when none
        /// matches.
        /// </summary>
        public string GetActivationCodeEmail(string activationCode)
        {
            foreach (var item in m_settings.ActivationCodeToOwnerEmail)
            {
                if (item.ActivationCode == activationCode)
                {
                    return item.OwnerEmail;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the emails not already stored, matching them exactly and case-sensitively, and
        /// saves only when at least one is new. ConainsAssetRegisteredEmail compares without regard
        /// to case. So storing "A@x" and then adding "a@x" keeps both, and looking up "A@X" still
        /// returns true.
        /// </summary>
        public void AddAssetRegisteredEmails(List<string> emails)
        {
            bool found = false;
            foreach (string email in emails)
            {
                if (!m_settings.AssetRegisteredEmails.Contains(email))
                {
                    m_settings.AssetRegisteredEmails.Add(email);
                    found = true;
                }
            }
            if (found)
            {
                Serialize(m_settings);
            }
        }

        public bool ConainsAssetRegisteredEmail(string email)
        {
            foreach (string item in m_settings.AssetRegisteredEmails)
            {
                if (String.Compare(item, email, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The path comes from the executing assembly's location, so the file sits beside that
        /// assembly rather than in the working directory.
        /// </summary>
        private string SettingsPath
        {
            get
            {
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(appPath, "nodedv2settings.config");
            }
        }

        private Settings Deserialize()
        {
            if (File.Exists(SettingsPath))
            {
                // A corrupt or unreadable file is treated like a missing one, so the next save
                // replaces its contents with the defaults plus any changes.
                try
                {
                    using (StreamReader sr = new StreamReader(SettingsPath))
                    {
                        return (Settings)m_serializer.Deserialize(sr);
                    }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        private void Serialize(Settings model)
        {
            try
            {
                // StreamWriter opens the path for overwriting, so each save replaces the earlier
                // contents of the file.
                using (StreamWriter writer = new StreamWriter(SettingsPath))
                {
                    m_serializer.Serialize(writer, model);
                }
            }
            catch { }
        }



    }

}
