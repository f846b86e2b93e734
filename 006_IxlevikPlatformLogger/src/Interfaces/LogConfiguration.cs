/*
 * Public static access to the internal LogConfig singleton, as ILogConfiguration.
 */
using Ixlevik.Platform.Logger.Impl;

namespace Ixlevik.Platform.Logger.Interfaces
{
    public class LogConfiguration
    {
        public static ILogConfiguration Configuration
        {
            get { return LogConfig.Instance; }
        }
    }
}
