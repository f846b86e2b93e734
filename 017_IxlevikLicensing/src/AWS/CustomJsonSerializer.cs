namespace Ixlevik.Licensing.AWS
{
    using System.Web.Script.Serialization;

    /// <summary>
    /// The JSON the gateways are sent, and that the log shows.
    /// </summary>
    internal static class CustomJsonSerializer
    {
        public static string Serialize(object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }
    }
}
