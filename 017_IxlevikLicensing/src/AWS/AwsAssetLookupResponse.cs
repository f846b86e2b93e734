/*
 * Holds an asset lookup reply with a success string and an asset list that starts empty rather
 * than null.
 */
namespace Ixlevik.Licensing.AWS
{
    using System.Collections.Generic;

    internal class AwsAssetLookupResponse
    {
        public AwsAssetLookupResponse()
        {
            assets = new List<AwsAssetLookupResponseData>();
        }

        [AwsJson(ChildType = typeof(AwsAssetLookupResponseData))]
        public List<AwsAssetLookupResponseData> assets { get; set; }
        public string success { get; set; }
    }
}
