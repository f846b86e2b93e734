/*
 * Groups a host, a user, a denied count and a feature list. ToString shows the full host name and
 * the count, such as "hostA 3".
 */
namespace Ixlevik.Licensing.AWS
{
    using System.Collections.Generic;

    internal class FailedLicenseData
    {
        public string Host;
        public string User;
        public string FullHostName;
        public int DeniedCount;
        public List<string> Features;

        public override string ToString()
        {
            return FullHostName + " " + DeniedCount;
        }
    }
}
