/*
 * Holds a reply carrying a string success flag and an epoch number.
 */
namespace Ixlevik.Licensing.AWS
{
    internal class AlfredTimeResponse
    {
        public string success { get; set; }
        public long epoch { get; set; }
    }
}
