/*
 * Receives NLog events for one logger id and republishes them as LogMessageEvent. All receivers
 * share one method-invocation target that calls LogCollector.LogMessage, and each logger id gets
 * one LoggingRule linking that logger to the target at the chosen level. Rules are kept in a
 * static table, so a later receiver for the same id reuses the rule rather than adding a second
 * one. Level changes edit that rule and can be pushed on to the IxLogger with the same id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;
using NLog.Config;
using NLog.Targets;

namespace Ixlevik.Platform.Logger.Impl
{
    internal class LogMessagesReceiver : ILogMessagesReceiver
    {
        private string m_loggerId;

        private eLoggingLevel m_loggingLevel;

        private static Dictionary<string, LoggingRule> m_levelRules = new Dictionary<string, LoggingRule>();

        public LogMessagesReceiver(string i_loggerId, eLoggingLevel i_loggingLevel, bool i_propagateLogLevel)
        {
            m_loggerId = i_loggerId;
            m_loggingLevel = i_loggingLevel;
            // The target is static and built by the first receiver; every later receiver reuses
            // it.
            m_target = m_target ??
                       NLogTargetFactory.CreateMethodInvocationTarget(typeof (LogCollector).AssemblyQualifiedName,
                                                                      "LogMessage");

            // The rule is added to NLog only when the id is first seen; a reused rule keeps its
            // old level until the SetLoggingLevel call below sets the new one.
            if (!m_levelRules.TryGetValue(m_loggerId, out m_levelRule))
            {
                m_levelRule = new LoggingRule(m_loggerId,
                                              NLogLevelConvertor.GetNLogLevel(i_loggingLevel), m_target);
                m_levelRules.Add(m_loggerId, m_levelRule);
                NLogActionsWrapper.AddLoggingRule(m_levelRule);
            }

            SetLoggingLevel(i_loggingLevel, i_propagateLogLevel);
        }

        #region ILogMessagesReceiver Members

        public string LoggerId
        {
            get { return m_loggerId; }
        }

        public event LogMessage LogMessageEvent;

        private static Target m_target;
        private LoggingRule m_levelRule;
        private object m_setLoggingLevelLock = new object();

        public void SetLoggingLevel(eLoggingLevel i_loggingLevel, bool i_propagate=false)
        {
            lock (m_setLoggingLevelLock)
            {
                m_levelRule.SetLoggingLevelAsync(i_loggingLevel, null);
            }

            m_loggingLevel = i_loggingLevel;

            // With propagation, the IxLogger with the same id is changed too; the container's
            // snapshot maps collected loggers to null, hence the null check.
            if (i_propagate)
            {
                IxLogger logger = null;
                LoggersContainer.Instance.Loggers.TryGetValue(m_loggerId, out logger);
                if (null != logger)
                {
                    logger.SetLoggingLevelAsync(i_loggingLevel);
                }
            }
        } 

        /// <summary>
        /// Used by LogConfig.SetLoggingLevel, which calls it for each receiver and then
        /// reconfigures existing loggers once.
        /// </summary>
        public void SetLoggingLevelNoCommit(eLoggingLevel i_loggingLevel, bool i_propagate = false)
        {
            lock (m_setLoggingLevelLock)
            {
                m_levelRule.SetLoggingLevel(i_loggingLevel, null, false);
            }

            m_loggingLevel = i_loggingLevel;

            if (i_propagate)
            {
                IxLogger logger = null;
                LoggersContainer.Instance.Loggers.TryGetValue(m_loggerId, out logger);
                if (null != logger)
                {
                    logger.SetLoggingLevelNoCommit(i_loggingLevel);
                }
            }
        }

        public eLoggingLevel GetLoggingLevel()
        {
            return m_loggingLevel;
        }

        #endregion

        #region Actions

        internal void RaiseLogMessageEvent(string i_level,
                                           string i_message,
                                           string i_date,
                                           string i_threadId,
                                           string i_threadName,
                                           string i_channel)
        {
            // The date string is parsed with the current UI culture; with NoCurrentDateDefault a
            // time-only string gets DateTime's minimum date rather than today, and an unparsable
            // string throws FormatException back out through LogCollector.LogMessage.
            if (LogMessageEvent != null)
            {
                LogMessageEvent(
                    new LogMessageEventArgs(m_loggerId, i_level, i_message,
                                            DateTime.Parse(i_date, CultureInfo.CurrentUICulture, DateTimeStyles.NoCurrentDateDefault),
                                            i_threadId, i_threadName, i_channel));
            }
        }

        #endregion
    }
}
