/*
 * Single static configuration object that tracks message receivers by logger id, sets levels on
 * top-level loggers and receivers, points NLog at an XML configuration file and keeps the log
 * folder in NLog's global diagnostics context. Its constructor subscribes to LoggersContainer's
 * top-level registration and re-raises each one as OnTopLevelModuleRegistered with itself as
 * sender. Receivers created here go into the static LogMessageReceivers table, which LogCollector
 * reads to route each NLog event back to its receiver. The channels repository is one static
 * instance shared through ChannelsRepository.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;
using NLog;
using ILogger = Ixlevik.Platform.Logger.Interfaces.ILogger;
using NLog.Config;
using NLog.Targets;
using System.IO;
using System.Xml;

namespace Ixlevik.Platform.Logger.Impl
{
    internal class LogConfig : ILogConfiguration
    {
        private LogConfig()
        {
            LoggersContainer.Instance.TopLevelLoggerRegisteredEvent += Instance_TopLevelLoggerRegisteredEvent;
        }

        void Instance_TopLevelLoggerRegisteredEvent(ILogger topLevelLogger)
        {
            TriggerTopLevelModuleRegisteredEvent(topLevelLogger);
        }

        internal static LogConfig Instance
        {
            get { return m_globalConfig; }
        }

        #region Members

        public const string ChannelId = "Channel";
        public const string TopLevelLogger = "TopLevelLogger";
        public const string CsvTarget = "asynCsvFileLogger";
        public const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.mmm";
        public const string ParentProcessId = "ParentProcessId";
        public const string ApplicationLogDirectory = "ApplicationLogDirectory";


        /// <summary>
        /// Keyed by logger id, so only one receiver can exist per logger; concurrent, as logging
        /// threads read it while receivers are registered and unregistered.
        /// </summary>
        public static IDictionary<string, LogMessagesReceiver> LogMessageReceivers =
            new ConcurrentDictionary<string, LogMessagesReceiver>();

        #endregion

        #region Methods

        /// <summary>
        /// this function sets the global logging level - for all loggers.
        /// highlighted style - set all loggers severity to one value
        /// </summary>
        /// <param name="i_loggingLevel">severity level</param>
        public void SetGlobalLoggingLevel(eLoggingLevel i_loggingLevel)
        {
            // Only the top-level loggers are walked; each gets the level through SetLoggingLevel
            // with true as the second argument.
            foreach (IxLogger logger in LoggersContainer.Instance.TopLevelLoggers)
            {
                ((ILogger)logger).SetLoggingLevel(i_loggingLevel, true);
            }

        }

        /// <summary>
        /// The folder of the application's log files; the file target of NLog.config reads it
        /// through ${gdc:item=ApplicationLogDirectory}, so it holds across configuration loads.
        /// </summary>
        public void SetApplicationLogDirectoryPath(string i_path)
        {
            GlobalDiagnosticsContext.Set(ApplicationLogDirectory, i_path);
        }

        public string GetApplicationLogDirectoryPath()
        {
            return GlobalDiagnosticsContext.Get(ApplicationLogDirectory);
        }

        public ILogChannelsRepository ChannelsRepository
        {
            get { return m_logChannelsRepository; }
        }

        public IList<ILogger> TopLevelLoggers
        {
            get
            {
                // A new list is built on each call, so callers get a snapshot that later
                // registrations do not change and edits to it do not reach the container.
                return
                    LoggersContainer.Instance.TopLevelLoggers.Cast<ILogger>().ToList();
            }
        }

        public ILogMessagesReceiver RegisterLogMessageReceiver(string i_loggerId, eLoggingLevel i_loggingLevel)
        {
            // Forwards with propagation off; a call with two arguments binds to this overload,
            // since C# prefers a candidate that needs no default values.
            return RegisterLogMessageReceiver(i_loggerId, i_loggingLevel, false);
        }
        
        public ILogMessagesReceiver RegisterLogMessageReceiver(string i_loggerId, eLoggingLevel i_loggingLevel, bool propagateLogLevel=false)
        {
            // The receiver's constructor already sets up its NLog rule and level, so those steps
            // run before Add checks the id.
            var newReceiver = new LogMessagesReceiver(i_loggerId, i_loggingLevel, propagateLogLevel);

            // Add throws if a receiver is already registered for this logger id.
            LogMessageReceivers.Add(i_loggerId, newReceiver);
            
            return newReceiver;
        }

        public void UnregisterLogMessageReceiver(ILogMessagesReceiver i_receiver)
        {
            // Only the table entry goes; the receiver's NLog rule stays in LogMessagesReceiver's
            // static rule table and is reused if a receiver for the same id is registered later.
            LogMessageReceivers.Remove(i_receiver.LoggerId);
        }

        public ILogger RegisterTopLevelLogger(string i_loggerId)
        {
            // A new TopModuleLogger is built on each call; nothing here looks for an existing
            // logger with the same id.
            return new TopModuleLogger(i_loggerId);
        }

        public void SetConfigurationPath(string i_path)
        {
            // A null or empty path keeps the current NLog configuration.
            if (string.IsNullOrEmpty(i_path))
            {
                return;
            }

            try
            {
                // A path that does not exist is ignored quietly; a FileNotFoundException raised
                // while opening is rethrown as a new one carrying only the message, and any other
                // exception is written to standard error.
                if (File.Exists(i_path))
                {
                    using (var reader = new StreamReader(i_path))
                    {
                        NLog.LogManager.Configuration = new XmlLoggingConfiguration(XmlReader.Create(reader), null);
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                throw new FileNotFoundException(e.Message);
            }
            catch (System.Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
            }
        }

        public event TopLevelModuleRegisterHandle OnTopLevelModuleRegistered;

        internal void TriggerTopLevelModuleRegisteredEvent(ILogger logger)
        {
            // The args carry the logger that LoggersContainer has just added to its top-level
            // list.
            if (OnTopLevelModuleRegistered != null)
            {
                this.OnTopLevelModuleRegistered(this,
                                                new TopLevelModuleRegisteredArgs() {Logger = logger});
            }
        }

        #endregion

        #region Privates

        private static LogConfig m_globalConfig = new LogConfig();
        private static ILogChannelsRepository m_logChannelsRepository = new LogChannelsRepository();

        #endregion

        public void SetLoggingLevel(IEnumerable<ILogMessagesReceiver> i_logMessagesReceivers, eLoggingLevel i_loggingLevel, bool i_propagateLogLevel=false)
        {
            // Each receiver's rule is changed without reconfiguring NLog, then existing loggers
            // are reconfigured once for the whole batch, so N receivers cost one reconfiguration
            // rather than N.
            foreach (ILogMessagesReceiver receiver in i_logMessagesReceivers)
            {
                (receiver as LogMessagesReceiver).SetLoggingLevelNoCommit(i_loggingLevel, i_propagateLogLevel);
            }

            NLogActionsWrapper.ReconfigureExistingLoggers();
        }
    }
}
