/*
 * Describes one feature of an installed license; ToString gives the name and count, such as
 * "featX: 5".
 */
namespace Ixlevik.Licensing.AWS
{
    internal class InstalledLicenseFeature
    {
        public int Count;
        public string Name;
        public string ExpiryDate;

        public override string ToString()
        {
            return Name + ": " + Count;
        }
    }
}
