using LoginApi.Interfaces;
using Microsoft.Win32;
using System;
using System.Reflection;

namespace LoginApi
{
    /// <summary>
    /// Stores environment selection information behind a generic interface.
    /// </summary>
    public class EnvironmentSelection
    {
        #region Member fields

        private static readonly object m_instanceLock = new object();
        private const string PerUserIxlevikKey = @"Software\Ixlevik Communications";
        private const string ValueName = "LoginEnvironment";
        private static EnvironmentSelection m_instance;

        #endregion

        #region Constructor

        /// <summary>
        /// Read once here, so registry changes made after first use are not seen by
        /// SelectedEnvironment.
        /// </summary>
        protected EnvironmentSelection()
        {
            // get the initial environment setting at startup, to avoid excessive registry accesses later
            GetSelectedEnvironment();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Singleton pattern ensures only one instance can exist.
        /// </summary>
        public static EnvironmentSelection Instance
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
                            m_instance = new EnvironmentSelection();
                        }
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Return the opaque enum corresponding to the ePortalEnvironment currently selected.
        /// </summary>
        public ePortalEnvironment SelectedEnvironment { get; private set; }

        /// <summary>
        /// Return the named corresponding to the ePortalEnvironment currently selected.
        /// <remarks>
        /// Handy for making error messages seem less confused or bland.
        /// </remarks>
        /// </summary>
        internal string SelectedEnvironmentName
        {
            get
            {
                return GetEnumDescription(SelectedEnvironment);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Get the existing cached value for environment selection, if such a cached value exists.
        /// </summary>
        /// <remarks>
        /// The value is assumed to be stored in a per-user registry key.
        /// </remarks>
        /// <returns>environment</returns>
        private void GetSelectedEnvironment()
        {
            // default to production
            SelectedEnvironment = ePortalEnvironment.kProduction;

            using (RegistryKey perUserIxlevikKey = Registry.CurrentUser.OpenSubKey(PerUserIxlevikKey))
            {
                if (perUserIxlevikKey != null)
                {
                    var value = perUserIxlevikKey.GetValue(ValueName);
                    // only override default if ValueName exists and is of type int
                    if (value is int)
                    {
                        // Any positive DWORD selects test, and zero or negative selects
                        // production. Values of other kinds, such as strings, leave the production
                        // default.
                        SelectedEnvironment = ((int)value <= 0) ? ePortalEnvironment.kProduction : ePortalEnvironment.kTest;
                    }
                }
            }
        }

        private static string GetEnumDescription(Enum value)
        {
            // ToString of a defined enum member is its field name, so GetField finds the field
            // carrying the attribute.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            var attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            // Members without a Description attribute fall back to their name.
            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }
        #endregion
    }
}
