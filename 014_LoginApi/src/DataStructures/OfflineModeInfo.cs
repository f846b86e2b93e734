using Microsoft.Win32;

namespace LoginApi.DataStructures
{
    /// <summary>
    /// Stores offline mode relating information behind a generic interface.
    /// </summary>
    /// <remarks>
    /// Since offline mode check is called often this class exists primarily to minimize the number of registry
    /// key accesses needed.  Encapsulation also provides a convenience.
    /// </remarks>
    internal class OfflineModeInfo
    {
        #region Member fields

        private static readonly object m_instanceLock = new object();
        private const string PerUserIxlevikKey = @"Software\Ixlevik Communications";
        private const string ValueName = "OfflineMode";
        private static OfflineModeInfo m_instance;
        private bool m_isOffline;

        #endregion

        #region Constructor

        /// <summary>
        /// Protected so callers go through Instance. The registry is read only here, so later
        /// changes written by other processes are not picked up.
        /// </summary>
        protected OfflineModeInfo()
        {
            // get the initial offline mode state at startup, to avoid excessive registry accesses later
            m_isOffline = GetCachedOfflineModeValue();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Singleton pattern ensures only one instance can exist.
        /// </summary>
        public static OfflineModeInfo Instance
        {
            get
            {
                // Double-checked lock: once the instance exists, the outer test avoids taking the
                // lock on every read.
                if (m_instance == null)
                {
                    lock (m_instanceLock)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new OfflineModeInfo();
                        }
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user desires to be offline.
        /// </summary>
        /// <value>
        /// <c>true</c> if offline; otherwise, <c>false</c>.
        /// </value>
        public bool IsOffline
        {
            get
            {
                return m_isOffline;
            }
            set
            {
                // Writes only on a change. The registry must be updated before the field, because
                // CacheOfflineModeValue compares against the old field value and returns early
                // when they match.
                if (m_isOffline != value)
                {
                    CacheOfflineModeValue(value);
                    m_isOffline = value;
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Get the existing cached value for offline mode, if such a cached value exists.
        /// </summary>
        /// <remarks>
        /// The value is assumed to be stored in a per-user registry key.
        /// </remarks>
        /// <returns>enableOfflineMode</returns>
        private bool GetCachedOfflineModeValue()
        {
            using (RegistryKey perUserIxlevikKey = Registry.CurrentUser.OpenSubKey(PerUserIxlevikKey))
            {
                if (perUserIxlevikKey != null)
                {
                    var value = perUserIxlevikKey.GetValue(ValueName);
                    // A stored bool object is used directly; anything else is parsed from its
                    // text. Missing or unparseable values fall through to false.
                    if (value is bool)
                    {
                        return (bool)value;
                    }
                    bool persistedEnableOfflineMode;
                    // SetValue with a bool writes its text ("True" or "False"), so values written
                    // by this class are read back through this parse.
                    if ((value != null) && bool.TryParse(value.ToString(), out persistedEnableOfflineMode))
                    {
                        return persistedEnableOfflineMode;
                    }
                }
            }

            // default case
            return false;
        }

        /// <summary>
        /// Caches the offline mode value into the Windows Registry.
        /// </summary>
        /// <remarks>
        /// The value is stored in a per-user registry key.  Writing the value is conditional on whether the
        /// new value is different from the existing cached value.
        /// </remarks>
        /// <param name="enableOfflineMode">if set to <c>true</c> [enable offline mode].</param>
        private void CacheOfflineModeValue(bool enableOfflineMode)
        {
            if (m_isOffline == enableOfflineMode)
            {
                return;
            }

            // Opened writable; null means the per-user key does not exist yet.
            using (RegistryKey perUserIxlevikKey = Registry.CurrentUser.OpenSubKey(PerUserIxlevikKey, true))
            {
                if (perUserIxlevikKey != null)
                {
                    if (perUserIxlevikKey.GetValue(ValueName) == null)
                    {
                        // need to create the key if one does not already exist
                        perUserIxlevikKey.CreateSubKey(ValueName);
                    }
                    perUserIxlevikKey.SetValue(ValueName, enableOfflineMode);
                }
                else if (enableOfflineMode)
                {
                    // special case where IXLogin is initialized for the first time with Online as a non-default state
                    // this is very improbable so it's only one registry access instead of two
                    using (RegistryKey newPerUserIxlevikKey = Registry.CurrentUser.CreateSubKey(PerUserIxlevikKey))
                    {
                        // The key is created only when switching to offline. A missing key already
                        // reads as false, so turning offline mode off needs no write.
                        newPerUserIxlevikKey.SetValue(ValueName, enableOfflineMode);
                    }
                }
            }
        }
        #endregion
    }
}
