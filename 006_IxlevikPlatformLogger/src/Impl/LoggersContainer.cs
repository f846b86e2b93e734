/*
 * Process-wide registry of loggers by id, holding weak references so the registry does not keep a
 * logger alive, plus a plain list of top-level loggers. Adding or removing a logger hooks or
 * unhooks its level-changed handler and raises one of the container's events, which LogConfig and
 * IxLoggerCtrlAPI subscribe to. Level changes are re-raised with only the new value. Events are
 * raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;
using NLog;
using ILogger = Ixlevik.Platform.Logger.Interfaces.ILogger;
using NLog.Config;
using NLog.Targets;

namespace Ixlevik.Platform.Logger.Impl
{
    internal class LoggersContainer
    {
        public static readonly LoggersContainer Instance = new LoggersContainer();

        public event dlgTopLevelLoggerRegistered TopLevelLoggerRegisteredEvent;
        public event dlgInitLoggerHandler LoggerRegisteredEvent;
        public event dlgLevelChangedHandler LoggerChangedEvent;
        public event dlgCloseLoggerHandler LoggerRemovedEvent;

        /// <summary>
        /// Strong references: top-level loggers stay reachable here, so their weak entries in
        /// m_loggers stay alive.
        /// </summary>
        IList<IxLogger> m_topLevelLoggers = new List<IxLogger>();
        IDictionary<string, WeakReference> m_loggers = new Dictionary<string, WeakReference>();
        
        public void AddTopLevelLogger(IxLogger i_logger)
        {
            lock (m_loggers)
            {
                // Add throws if the id is already present, whether its logger is alive or
                // collected.
                m_loggers.Add(i_logger.Id, new WeakReference(i_logger));
            }

            i_logger.LogLevelChangedEvent += i_logger_LogLevelChangedEvent;

            //This added specially for the controller messages, as we have problem to get them from the log messages.
            //Once, we have the log messages, we can return to the controller messages through the log events.
            m_topLevelLoggers.Add(i_logger);            

            if (TopLevelLoggerRegisteredEvent != null)
            {
                TopLevelLoggerRegisteredEvent(i_logger);
            }
        }

        public void AddLogger(IxLogger i_logger, IxLogger i_parentLogger)
        {
            WeakReference loggerReference = null;
            lock (m_loggers)
            {
                m_loggers.TryGetValue(i_logger.Id, out loggerReference);
                // A dead entry is dropped first so a collected logger's id can be reused; a live
                // entry with the same id makes the Add below throw.
                if (null != loggerReference && !loggerReference.IsAlive)
                {
                    m_loggers.Remove(i_logger.Id);
                }

                m_loggers.Add(i_logger.Id, new WeakReference(i_logger));                
            }

            i_logger.LogLevelChangedEvent += i_logger_LogLevelChangedEvent;

            if (LoggerRegisteredEvent != null)
            {
                LoggerRegisteredEvent(i_logger, i_parentLogger);
            }
        }

        /// <summary>
        /// Only the weak-reference table is changed; the top-level list is left as is, so a removed
        /// top-level logger still appears in TopLevelLoggers.
        /// </summary>
        public void RemoveLogger(IxLogger i_removedLogger)
        {
            i_removedLogger.LogLevelChangedEvent -= i_logger_LogLevelChangedEvent;

            lock (m_loggers)
            {                
                m_loggers.Remove(i_removedLogger.Id);
            }

            if (LoggerRemovedEvent != null)
            {
                LoggerRemovedEvent(i_removedLogger);
            }
        }

        private void i_logger_LogLevelChangedEvent(ILogger i_logger, eLoggingLevel i_oldValue, eLoggingLevel i_newValue)
        {
            if (LoggerChangedEvent != null)
            {
                LoggerChangedEvent(i_logger, i_newValue);
            }
        }

        public IList<IxLogger> TopLevelLoggers
        {
            get { return m_topLevelLoggers; }
        }

        public IDictionary<string, IxLogger> Loggers
        {
            get
            {
                lock (m_loggers)
                {
                    // Snapshot taken under the lock; entries whose logger was collected map to
                    // null.
                    return    m_loggers.ToDictionary(k => k.Key, v => v.Value.Target as IxLogger);
                }
            }
        }
    }
}
