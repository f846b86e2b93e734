namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Floating-licence use pushed to the DSS gateway: per part number and user.
    /// </summary>
    internal class AwsFloatingData
    {
        public AwsFloatingData(string assetId, string utc)
        {
            this.assetId = assetId;
            this.timestamp = utc;
            licenses = new List<AwsFloatingStat>();
        }

        public string assetId { get; set; }
        public string timestamp { get; set; }
        public List<AwsFloatingStat> licenses { get; set; }

        /// <summary>
        /// The entry of this part number and user (compared without case), or null.
        /// </summary>
        public AwsFloatingStat GetFloatingStatByUserAndPartNumber(string partNumber, string user)
        {
            return licenses.FirstOrDefault(l => string.Compare(l.partNumber, partNumber, true) == 0
                && string.Compare(l.user, user, true) == 0);
        }

        /// <summary>
        /// The users that are e-mail addresses, once each.
        /// </summary>
        public List<string> GetUserEmails()
        {
            return licenses.Select(l => l.user).Where(u => !string.IsNullOrEmpty(u) && u.Contains("@"))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
