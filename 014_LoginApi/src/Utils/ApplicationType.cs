/*
 * Numbers each known application kind with a fixed integer, starting at zero.
 */
using System.Web;
using System.Web.Script.Serialization;

namespace LoginApi.Utils
{
    enum ApplicationType : int
    {
        IxLoad = 0,
        IxNetwork = 1,
        IxLoginTest = 2,
        ILU = 3,
        IxlevikIoT = 4,
    }
}
