using System;
using System.Collections.Generic;

namespace Ixlevik.Licensing
{
    /// <summary>
    /// Provides collection of details on features.
    /// </summary>
    public interface IFeatureInfo
    {
        /// <summary>
        /// NodeLocked
        /// </summary>
        bool IsNodeLocked
        {
            get; 
        }

        /// <summary>
        /// Uncounted
        /// </summary>
        bool IsUncounted
        {
            get; 
        }

        /// <summary>
        /// Permanent (expiration = 0)
        /// </summary>
        bool IsPermanent
        {
            // True when the expiration is 0; such features are listed together with expiring ones.
            get;
        }

        /// <summary>
        /// Feature name.
        /// </summary>
        string FeatureName
        {
            get; 
        }

        /// <summary>
        ///  Feature version.
        /// </summary>
        string Version
        {
            get; 
        }

        /// <summary>
        /// Key for grouping features per machine; a null value throws when used as a dictionary
        /// key.
        /// </summary>
        string HostID
        {
            get;
        }

        /// <summary>
        /// Kept as text; no format is enforced here.
        /// </summary>
        string ExpirationDate
        {
            get; 
        }

        /// <summary>
        /// For uncounted features these counts do not limit use.
        /// </summary>
        int InstalledCount
        {
            get; 
        }

        int AvailableCount
        {
            get; 
        }

        /// <summary>
        /// List of Floating pools.
        /// </summary>
        IFeaturePoolInfo[] Pools
        {
            get; 
        }

        /// <summary>
        /// List of users holding floating pools.
        /// </summary>
        IFeatureUserInfo[] Users
        {
            get; 
        }

    }
}
