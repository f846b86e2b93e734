/*
 * Holds one asset entry from a lookup reply; AwsAssetRegistration.FromLookupResponse merges these
 * entries.
 */
namespace Ixlevik.Licensing.AWS
{
    internal class AwsAssetLookupResponseData
    {
        public string id { get; set; }
        public string companyName { get; set; }
        public string oracleCustomerId { get; set; }
        public string ownerEmail { get; set; }
        public string errorMessage { get; set; }
    }
}
