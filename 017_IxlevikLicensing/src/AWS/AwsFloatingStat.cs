namespace Ixlevik.Licensing.AWS
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Floating-licence use of one user: by feature while it is gathered, by part number when it
    /// is sent.
    /// </summary>
    internal class AwsFloatingStat
    {
        public string feature { get; set; }
        public string user { get; set; }
        public string partNumber { get; set; }
        public int count { get; set; }
        public int deniedCount { get; set; }

        /// <summary>
        /// The installed licences that hold the feature; not sent.
        /// </summary>
        [ScriptIgnore]
        public List<InstalledLicense> possibleInstalledLicenses { get; set; }

        /// <summary>
        /// The possible licences that hold the fewest features, in their order; empty when there
        /// are none.
        /// </summary>
        public List<InstalledLicense> GetMostRestrictedLicenses()
        {
            if (possibleInstalledLicenses == null || possibleInstalledLicenses.Count == 0)
            {
                return new List<InstalledLicense>();
            }
            int fewest = possibleInstalledLicenses.Min(l => l.Features.Count);
            return possibleInstalledLicenses.Where(l => l.Features.Count == fewest).ToList();
        }
    }
}
