/*
 * Names the two portal environments, each carrying its text in a Description attribute.
 */
using System.Web.Script.Serialization;
using System.ComponentModel;

namespace LoginApi
{
    public enum ePortalEnvironment : int
    {
        [Description("PRODUCTION")]
        kProduction,
        
        [Description("UAT")]
        kTest,
    }
}
