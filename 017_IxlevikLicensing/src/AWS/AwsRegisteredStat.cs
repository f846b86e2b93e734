namespace Ixlevik.Licensing.AWS
{
    /// <summary>
    /// One installed licence as it is pushed to the DSS gateway.
    /// </summary>
    internal class AwsRegisteredStat
    {
        public string product { get; set; }
        public string partNumber { get; set; }
        public string partDescription { get; set; }
        public string expirationDate { get; set; }
        public int count { get; set; }
        public string activationCode { get; set; }
        public string owner { get; set; }
    }
}
