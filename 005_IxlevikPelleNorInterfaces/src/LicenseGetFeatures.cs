/*
 * Data classes for floating-license usage reports. Each FloatingLicenseStat describes one feature
 * and holds a list of FloatingLicenseUserInfo entries for the users taking it, and
 * FeatureUsageResponse carries a list of these stats. LicenseFeatureInfo describes one installed
 * feature. All values, counts and dates included, are kept as strings.
 */
using System.Collections.Generic;

namespace Ixlevik.PelleNor.Interfaces
{
    public class FloatingLicenseUserInfo
    {
        public string User { get; set; }
        public string Host { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// Counts, hours and days are strings, so callers must parse them before doing arithmetic.
        /// </summary>
        public string CountTaken { get; set; }
        public string Borrowed { get; set; }
        public string Duration { get; set; }
        public string HoursUsed { get; set; }
        public string DaysLeftToExpire { get; set; }

        public FloatingLicenseUserInfo()
        {
            User = string.Empty;
            Host = string.Empty;
            IP = string.Empty;
            CountTaken = string.Empty;
            Borrowed = string.Empty;
            Duration = string.Empty;
            HoursUsed = string.Empty;
            DaysLeftToExpire = string.Empty;
        }
    }

    public class LicenseFeatureInfo
    {
        public string ProductName { get; set; }
        public string ActivationCode { get; set; }
        public string PartNumber { get; set; }
        public string PartNumberDescription { get; set; }
        public string FeatureName { get; set; }
        public string FeatureType { get; set; }
        public string ExpiryDate { get; set; }
        public string MaintenanceEndDate { get; set; }
        public string Count { get; set; }

        /// <summary>
        /// ProductName, PartNumber and PartNumberDescription are not set here and stay null until
        /// assigned, unlike the other properties.
        /// </summary>
        public LicenseFeatureInfo()
        {
            ActivationCode = string.Empty;
            FeatureName = string.Empty;
            FeatureType = string.Empty;
            ExpiryDate = string.Empty;
            MaintenanceEndDate = string.Empty;
            Count = string.Empty;
        }
    }

    public class FloatingLicenseStat
    {
        public string FeatureName { get; set; }
        public string FeatureVersion { get; set; }
        public string InstalledCount { get; set; }
        public string AvailableCount { get; set; }
        public string Borrowable { get; set; }
        public List<FloatingLicenseUserInfo> Users { get; set; }

        public FloatingLicenseStat()
        {
            FeatureName = string.Empty;
            FeatureVersion = string.Empty;
            InstalledCount = string.Empty;
            AvailableCount = string.Empty;
            Borrowable = string.Empty;
            // Users starts as an empty list, so callers can add entries or iterate without a null
            // check.
            Users = new List<FloatingLicenseUserInfo>();
        }
    }
}
