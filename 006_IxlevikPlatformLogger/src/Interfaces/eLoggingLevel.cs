/*
 * Orders the logging levels from most verbose (kDebug) to kNothing, each with a readable
 * description.
 */
using System.ComponentModel;

namespace Ixlevik.Platform.Logger.Interfaces
{
  public enum eLoggingLevel
  {
    [Description("Debug Level")]
    kDebug,
    [Description("Info Level")]
    kInfo,
    [Description("Warn Level")]
    kWarn,
    [Description("Error Level")]
    kError, 
    [Description("Fatal Level")]
    kFatal, 
    /// <summary>
    /// The level past kFatal, described as "Nothing Level".
    /// </summary>
    [Description("Nothing Level")]
    kNothing
  }
}
