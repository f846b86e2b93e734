/*
 * Converts between the module's eLoggingLevel values and NLog levels, and derives a single NLog
 * level from the set of levels a LoggingRule has enabled. All three conversions fall back to Info
 * or kInfo for anything they do not recognize, so unexpected input never raises an error.
 */
using Ixlevik.Platform.Logger.Interfaces;
using NLog;
using NLog.Config;


namespace Ixlevik.Platform.Logger.Utils
{
    public class NLogLevelConvertor
    {
        /// <summary>
        /// Off stands for kNothing. Any eLoggingLevel outside the six handled cases, such as a
        /// value cast from an out-of-range integer, maps to Info.
        /// </summary>
        public static NLog.LogLevel GetNLogLevel(eLoggingLevel i_loggingLevel)
        {
            switch (i_loggingLevel)
            {
                case eLoggingLevel.kInfo: 
                    return LogLevel.Info; 
                case eLoggingLevel.kDebug: 
                    return LogLevel.Debug; 
                case eLoggingLevel.kError: 
                    return LogLevel.Error; 
                case eLoggingLevel.kWarn: 
                    return LogLevel.Warn; 
                case eLoggingLevel.kFatal: 
                    return LogLevel.Fatal; 
                case eLoggingLevel.kNothing: 
                    return LogLevel.Off;
                default: 
                    return LogLevel.Info;
            }
        }

        /// <summary>
        /// The inverse of the method above. Levels with no counterpart, notably Trace, come back as
        /// kInfo, so a round trip of Trace yields Info.
        /// </summary>
        public static eLoggingLevel GetIxLogLevel(LogLevel i_loggingLevel)
        {
            if (i_loggingLevel == LogLevel.Info)
            {
                return eLoggingLevel.kInfo;
            }
            else if (i_loggingLevel == LogLevel.Debug)
            {
                return eLoggingLevel.kDebug;
            }
            else if (i_loggingLevel == LogLevel.Warn)
            {
                return eLoggingLevel.kWarn;
            }
            else if (i_loggingLevel == LogLevel.Error)
            {
                return eLoggingLevel.kError;
            }
            else if (i_loggingLevel == LogLevel.Fatal)
            {
                return eLoggingLevel.kFatal;
            }
            else if (i_loggingLevel == LogLevel.Off)
            {
                return eLoggingLevel.kNothing;
            }
            else
            {
                return eLoggingLevel.kInfo;
            }
        }


        /// <summary>
        /// Recognizes only the contiguous patterns that updateNLogDataModel in
        /// LoggingRuleExtensions produces; it reads five levels and ignores Trace. Any gap gives
        /// Info. For example, Debug, Warn, Error and Fatal enabled with Info disabled matches no
        /// branch and returns Info, and so does Info enabled alone.
        /// </summary>
        public static NLog.LogLevel GetNLogLevel(LoggingRule i_loggingRule)
        {
            bool fatal = i_loggingRule.IsLoggingEnabledForLevel(LogLevel.Fatal);
            bool error = i_loggingRule.IsLoggingEnabledForLevel(LogLevel.Error);
            bool warn = i_loggingRule.IsLoggingEnabledForLevel(LogLevel.Warn);
            bool info = i_loggingRule.IsLoggingEnabledForLevel(LogLevel.Info);
            bool debug = i_loggingRule.IsLoggingEnabledForLevel(LogLevel.Debug);

            if ((debug == true) && (info == true) && (warn == true) && (error == true) && (fatal == true))
            {
                return LogLevel.Debug;
            }
            else if ((debug == false) && (info == true) && (warn == true) && (error == true) && (fatal == true))
            {
                return LogLevel.Info;
            }
            else if ((debug == false) && (info == false) && (warn == true) && (error == true) && (fatal == true))
            {
                return LogLevel.Warn;
            }
            else if ((debug == false) && (info == false) && (warn == false) && (error == true) && (fatal == true))
            {
                return LogLevel.Error;
            }
            else if ((debug == false) && (info == false) && (warn == false) && (error == false) && (fatal == true))
            {
                return LogLevel.Fatal;
            }
            else if ((debug == false) && (info == false) && (warn == false) && (error == false) && (fatal == false))
            {
                // All five disabled maps to Off even if Trace is still enabled on the rule.
                return LogLevel.Off;
            }
            else
            {
                return LogLevel.Info;
            }
        }
    }
}
