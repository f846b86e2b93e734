/*
 * Holds a registration reply with a version, a pending-registration flag and an id.
 */
namespace Ixlevik.Licensing.AWS
{
    internal class AwsAssetRegistrationResponse
    {
        public int version { get; set; }
        public bool isPendingRegistration { get; set; }
        public string id { get; set; }
    }
}
