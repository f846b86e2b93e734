namespace Ixlevik.Licensing.AWS
{
    /// <summary>
    /// Body of an asset lookup: the activation code(s) to look up, comma separated.
    /// </summary>
    internal class AwsAssetLookupData
    {
        public string id { get; set; }
    }
}
