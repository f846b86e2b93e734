using System;
using System.Collections.Generic;

namespace Ixlevik.PelleNor.Interfaces
{
    /// <summary>
    /// Process-wide registry from a requested type to one registered object; all access goes
    /// through a single lock.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Guards m_instances, since GetInstance writes to the dictionary as well as reading it.
        /// </summary>
        private static object Sync = new object();
        private static Dictionary<Type, object> m_instances = new Dictionary<Type, object>();

        /// <summary>
        /// Provides access to license administration methods.
        /// A license administration COM object is returned if registered; otherwise null is returned
        /// </summary>
        /// <returns>COM object that implements the ILicenseAdministration methods</returns>
        public static ILicenseAdministration LicenseAdministration
        {
            get
            {
                // Returns null when nothing assignable to ILicenseAdministration has been
                // registered.
                return GetInstance<ILicenseAdministration>();
            }
        }

        /// <summary>
        /// Provides access to license migration methods.
        /// A license migration COM object is returned if present
        /// </summary>
        /// <returns>COM object that implements the ILicenseMigration methods</returns>
        public static ILicenseMigration LicenseMigration
        {
            get
            {
                return GetInstance<ILicenseMigration>();
            }
        }
        /// <summary>
        /// Provides access to license user auth methods.
        /// A license user auth COM object is returned if present
        /// </summary>
        /// <returns>COM object that implements the ILicenseUserAuth methods</returns>
        public static ILicenseUserAuth UserAuth 
        {
            get 
            {
                return GetInstance<ILicenseUserAuth>();
            }
        }

        /// <summary>
        /// Registers a COM object that implements one or more of license interfaces.
        /// The registered object is used internally to implement the callback methods of this API
        /// </summary>
        /// <typeparam name="T">Type of the COM object. Instance it associated with the specified type</typeparam>
        /// <param name="instance">Instance of the COM object that implements one or more of license interfaces; must not be null</param>
        public static void Register<T>(T instance) where T : class
        {
            // The null check sits inside the lock, so a null argument throws before the dictionary
            // is touched.
            lock (Sync)
            {
                if (instance == null)
                {
                    // A null instance raises NullReferenceException rather than
                    // ArgumentNullException, so callers catching argument exceptions will not see
                    // it.
                    throw new NullReferenceException("Cannot register null instance");
                }

                // The indexer overwrites, so registering again under the same T replaces the
                // earlier object; entries added by GetInstance under other types still point at
                // the old one.
                m_instances[typeof(T)] = instance;
            }
        }

        /// <summary>
        /// Gets registered instance of the COM object that implements the specified interface.
        /// If the type parameter matches the actual instance type registered, the method returns that instance
        /// If the type is not known, but the registered instance matches, the method assigns the lookup
        /// table so that it is associated with the type parameter, until a different instance is registered
        /// </summary>
        /// <typeparam name="T">Interface type</typeparam>
        /// <returns>Instance of the registered type if one matches or null</returns>
        public static T GetInstance<T>() where T : class
        {
            // The lock covers both the lookup and the cache write below, so two threads cannot
            // both try to add the same key.
            lock (Sync)
            {
                object instance = null;
                // First try an exact match on the requested type.
                m_instances.TryGetValue(typeof(T), out instance);

                if (instance != null)
                {
                    return instance as T;
                }

                // No exact entry: scan registrations for any object assignable to T; with several
                // matches the first one met in dictionary order wins, and that order is not
                // defined.
                foreach (var v in m_instances.Values)
                {
                    if (v is T)
                    {
                        instance = v;
                        break;
                    }
                }

                if (instance != null)
                {
                    // Caches the match under T; Add cannot collide here because the exact lookup
                    // above already missed under this lock. The cached entry stays until
                    // Register<T> overwrites that same key.
                    m_instances.Add(typeof(T), instance);
                }
                
                // Null when no registered object implements T.
                return instance as T;
            }
        }
    }
}
