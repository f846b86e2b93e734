/*
 * Describes one installed license and its features; the constructor starts the feature list empty.
 */
namespace Ixlevik.Licensing.AWS
{
    using System.Collections.Generic;

    internal class InstalledLicense
    {
        public InstalledLicense()
        {
            Features = new List<InstalledLicenseFeature>();
        }

        public int Count;
        public string Product;
        public string PartNumber;
        public string PartDescription;
        public string Version;
        public string ActivationCode;
        /// <summary>
        /// Expiry is kept in two separate string fields, and this class never relates one to the
        /// other.
        /// </summary>
        public string ExpirationDateAsString;
        public string ExpirationDate;

        public List<InstalledLicenseFeature> Features;

        public override string ToString()
        {
            return PartDescription;
        }
    }
}
