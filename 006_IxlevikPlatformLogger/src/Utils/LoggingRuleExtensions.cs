/*
 * Maps an eLoggingLevel onto the enabled levels of an NLog LoggingRule and pushes the change to
 * live loggers, either at once or through one background committer thread. Both setters rewrite
 * the rule through updateNLogDataModel. SetLoggingLevel then reconfigures directly.
 * SetLoggingLevelAsync instead raises a shared pending flag under m_configChangeLock and pulses
 * the committer, which pauses NLOG_COMMIT_INTERVAL milliseconds and reconfigures once for the
 * whole burst. GetLoggingLevel reads the effective level back.
 */
using System;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Utils
{
	public static class LoggingRuleExtensions
    {
        #region Fields

        /// <summary>
        /// Milliseconds the committer waits after a change is queued, so further changes can join
        /// the same reconfiguration.
        /// </summary>
        public const int NLOG_COMMIT_INTERVAL = 100;
        /// <summary>
        /// Set when an async change is queued and cleared after the reconfiguration. It is volatile
        /// because the committer also reads it outside the lock.
        /// </summary>
        private static volatile bool m_configChangedPending;
        private static object m_configChangeLock;
        /// <summary>
        /// Nothing in this class sets it, so WaitOne always runs to its timeout and acts as a fixed
        /// pause.
        /// </summary>
        private static ManualResetEvent m_timerEvent;

        #endregion Fields

        #region Methods - Constructor

        static LoggingRuleExtensions()
        {
            m_configChangedPending = false;
            m_configChangeLock = new Object();
            m_timerEvent = new ManualResetEvent(false);

            // A background thread, so its endless loop does not keep the process alive.
            Thread t = new Thread(nLogCommitCallback);
            t.IsBackground = true;
            t.Start();
        }

        #endregion Methods - Constructor

        #region Methods

        /// <summary>
        /// Monitor.Wait releases the lock while sleeping, which lets SetLoggingLevelAsync queue a
        /// change and pulse. The flag is checked before waiting because a pulse sent while this
        /// thread is busy is lost. Changes made during the pause find the flag already set, send no
        /// pulse, and are covered by the reconfiguration that follows. Example: calls at 0, 30 and
        /// 60 ms yield one reconfiguration at about 100 ms.
        /// </summary>
        private static void nLogCommitCallback(Object state)
        {
            while (true)
            {
                lock (m_configChangeLock)
                {
                    if (!m_configChangedPending)
                    {
                        Monitor.Wait(m_configChangeLock);
                    }
                }

                if (m_configChangedPending)
                {
                    m_timerEvent.WaitOne(NLOG_COMMIT_INTERVAL);

                    lock (m_configChangeLock)
                    {
                        NLogActionsWrapper.ReconfigureExistingLoggers();
                        m_configChangedPending = false;
                        // Waiting here, still inside the lock taken for the commit, means no pulse
                        // can arrive between clearing the flag and going to sleep.
                        Monitor.Wait(m_configChangeLock);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the lowest enabled level from Debug through Fatal, or Off if none is enabled;
        /// Trace is not tested. Example: with only Warn, Error and Fatal enabled, the result is
        /// Warn.
        /// </summary>
        public static NLog.LogLevel GetLoggingLevel(this NLog.Logger i_logger)
        {
            // Check each log level and return the 
            // corresponding Level when it's enabled
            if (i_logger.IsDebugEnabled)
            {
                return LogLevel.Debug;
            }
            else if (i_logger.IsInfoEnabled)
            {
                return LogLevel.Info;
            }
            else if (i_logger.IsWarnEnabled)
            {
                return LogLevel.Warn;
            }
            else if (i_logger.IsErrorEnabled)
            {
                return LogLevel.Error;
            }
            else if (i_logger.IsFatalEnabled)
            {
                return LogLevel.Fatal;
            }
            else
            {
                // If no Levels are active
                return LogLevel.Off;
            }
        }

        /// <summary>
        /// Only the first call of a burst pulses. The rule update takes the same lock the committer
        /// holds while reconfiguring, so an update never overlaps a commit.
        /// </summary>
        public static void SetLoggingLevelAsync(this LoggingRule i_loggingRule, eLoggingLevel i_loggingLevel, IxLogger i_logger = null)
        {   
            lock (m_configChangeLock)
            {
                updateNLogDataModel(i_loggingRule, i_loggingLevel, i_logger);

                if (m_configChangedPending == false)
                {
                    m_configChangedPending = true;
                    Monitor.Pulse(m_configChangeLock);
                }
            }
        }

        /// <summary>
        /// With i_commit false, a caller can change several rules and reconfigure once at the end.
        /// Live loggers keep their old levels until then.
        /// </summary>
        public static void SetLoggingLevel(this LoggingRule i_loggingRule, eLoggingLevel i_loggingLevel, IxLogger i_logger = null, bool i_commit = true)
        {
            updateNLogDataModel(i_loggingRule, i_loggingLevel, i_logger);

            if (i_commit == true)
            {
                NLogActionsWrapper.ReconfigureExistingLoggers();
            }
        }

        /// <summary>
        /// Each level enables itself and every more severe level, and disables the less severe
        /// ones, Trace always among them; kNothing disables all six. At most one branch matches,
        /// and an unmatched value leaves the rule as it was. Example: kWarn disables Trace, Debug
        /// and Info and enables Warn, Error and Fatal.
        /// </summary>
        private static void updateNLogDataModel(LoggingRule i_loggingRule, eLoggingLevel i_loggingLevel, IxLogger i_logger)
        {
            // Enable Fatal
            if (i_loggingLevel == eLoggingLevel.kFatal)
            {
                i_loggingRule.DisableLoggingForLevel(LogLevel.Trace);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Debug);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Info);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Warn);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Error);

                i_loggingRule.EnableLoggingForLevel(LogLevel.Fatal);
            }
            
            // Enable Error, Fatal
            if (i_loggingLevel == eLoggingLevel.kError)
            {
                i_loggingRule.DisableLoggingForLevel(LogLevel.Trace);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Debug);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Info);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Warn);

                i_loggingRule.EnableLoggingForLevel(LogLevel.Error);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Fatal);
            }
            
            // Enable Warn, Error, Fatal
            if (i_loggingLevel == eLoggingLevel.kWarn)
            {
                i_loggingRule.DisableLoggingForLevel(LogLevel.Trace);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Debug);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Info);

                i_loggingRule.EnableLoggingForLevel(LogLevel.Warn);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Error);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Fatal);
            }
            
            // Enable Info, Warn, Error, Fatal
            if (i_loggingLevel == eLoggingLevel.kInfo)
            {
                i_loggingRule.DisableLoggingForLevel(LogLevel.Trace);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Debug);

                i_loggingRule.EnableLoggingForLevel(LogLevel.Info);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Warn);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Error);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Fatal);
            }
            
            // Enable Debug, Info, Warn, Error, Fatal
            if (i_loggingLevel == eLoggingLevel.kDebug)
            {
                i_loggingRule.DisableLoggingForLevel(LogLevel.Trace);

                i_loggingRule.EnableLoggingForLevel(LogLevel.Debug);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Info);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Warn);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Error);
                i_loggingRule.EnableLoggingForLevel(LogLevel.Fatal);
            }
            
            // Enable Nothing
            if (i_loggingLevel == eLoggingLevel.kNothing)
            {
                i_loggingRule.DisableLoggingForLevel(LogLevel.Trace);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Debug);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Info);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Warn);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Error);
                i_loggingRule.DisableLoggingForLevel(LogLevel.Fatal);
            }

            // The logger is flagged even when no branch matched.
            if (i_logger != null)
            {
                i_logger.PendingNLogTransaction = true;
            }
        }

        #endregion Methods
    }
}
