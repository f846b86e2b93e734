namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The licences installed on this machine, pushed to the DSS gateway.
    /// </summary>
    internal class AwsRegisteredData
    {
        public AwsRegisteredData(string assetId, string utc)
        {
            this.assetId = assetId;
            this.timestamp = utc;
            licenses = new List<AwsRegisteredStat>();
        }

        public string assetId { get; set; }
        public string timestamp { get; set; }
        public List<AwsRegisteredStat> licenses { get; set; }

        /// <summary>
        /// The owners that are e-mail addresses, once each.
        /// </summary>
        public List<string> GetUserEmails()
        {
            return licenses.Select(l => l.owner).Where(o => !string.IsNullOrEmpty(o) && o.Contains("@"))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
