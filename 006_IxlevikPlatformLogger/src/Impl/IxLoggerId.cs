/*
 * Builds a child logger id by joining the parent id and the child name with "."; for example,
 * ("App", "Net") gives "App.Net".
 */
namespace Ixlevik.Platform.Logger.Impl
{
  class IxLoggerId
  {
    private const string LoggersSepararor = ".";
    public static string GetLoggerId(string i_parentLogger, string i_logger)
    {
      return string.Format("{0}{1}{2}",
                            i_parentLogger,
                            LoggersSepararor,
                            i_logger);
    }
  }
}
