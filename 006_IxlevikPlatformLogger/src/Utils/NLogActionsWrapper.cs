using System;
using System.Collections.Generic;
using System.Linq;
using NLog.Targets;
using NLog;
using NLog.Config;

namespace Ixlevik.Platform.Logger.Utils
{
    /// <summary>
    /// There is a bug in NLog9 that on Configuration file reload, any target that
    /// was added through code becomes empty. Therefore, we need to protect two operations:
    /// 
    /// 1. When reconfiguring loggers
    /// 2. When adding targets from code
    /// 
    /// from colliding with eachother.
    /// </summary>
	public static class NLogActionsWrapper
	{
        #region Fields
        
        /// <summary>
        /// Shared lock that keeps reconfiguration and configuration edits from running at the same
        /// time.
        /// </summary>
        public static object m_reconfigureLock = new Object();
        /// <summary>
        /// Once set, reconfiguration of existing loggers is skipped for the rest of the process.
        /// </summary>
        private static bool m_lockReconfigure = false;

        #endregion

        #region Properties

        /// <summary>
        /// Falls back to console logging when no configuration is loaded, and from then on disables
        /// ReconfigureExistingLoggers.
        /// </summary>
        private static LoggingConfiguration LogConfig
        {
            get
            {
                if (LogManager.Configuration == null)
                {
                    m_lockReconfigure = true;
                    SimpleConfigurator.ConfigureForConsoleLogging();
                }

                return LogManager.Configuration;
            }
        }

        #endregion

        #region Methods

        public static void ReconfigureExistingLoggers()
        {
            lock (m_reconfigureLock)
            {
                if (m_lockReconfigure == false)
                {
                    LogManager.ReconfigExistingLoggers();
                }
            }
        }

        public static void AddLoggingRule(LoggingRule i_levelRule)
        {
            lock(m_reconfigureLock)
            {
                LogConfig.LoggingRules.Add(i_levelRule);
            }
        }

        public static Target FindTargetByName(string i_targetName)
        {
            lock(m_reconfigureLock)
            {
                return LogConfig.FindTargetByName(i_targetName);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the configuration
        /// changes.
        /// </summary>
        public static IList<Target> GetAllTargets()
        {
            lock(m_reconfigureLock)
            {
                return LogConfig.AllTargets.ToList();
            }
        }

        #endregion
	}
}
