using System;


namespace Ixlevik.Licensing
{
    /// <summary>
    /// Provides collection of details on floating pools of features.
    /// </summary>
    public interface IFeaturePoolInfo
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

        string HostID
        {
            get;
        }

        /// <summary>
        /// Expiration date in mm-dd-yyyy format.
        /// </summary>
        string ExpirationDate
        {
            get;
        }

        /// <summary>
        /// current value of process count. 
        /// </summary>
        int InstalledCount
        {
            // Current count in use, so at most AvailableCount.
            get;
        }

        /// <summary>
        /// Maximum process count.
        /// </summary>
        int AvailableCount
        {
            get;
        }
    }
}
