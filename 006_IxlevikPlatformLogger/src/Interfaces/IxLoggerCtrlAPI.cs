/*
 * Static public bridge that forwards LoggersContainer's registration, level-change and removal
 * events to its own notify events. The static constructor does the subscribing, so it runs only
 * when the class is first touched, and container events raised before then are not forwarded. Each
 * forward uses BeginInvoke, so subscribers run on a thread-pool thread and the raising code does
 * not wait for them.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Utils;

namespace Ixlevik.Platform.Logger.Interfaces
{
    public static class IxLoggerCtrlAPI
    {
        static IxLoggerCtrlAPI()
        {
            LoggersContainer.Instance.LoggerRegisteredEvent += Instance_LoggerRegisteredEvent;
            LoggersContainer.Instance.TopLevelLoggerRegisteredEvent += Instance_TopLevelLoggerRegisteredEvent;
            LoggersContainer.Instance.LoggerChangedEvent += Instance_LoggerChangedEvent;
            LoggersContainer.Instance.LoggerRemovedEvent += Instance_LoggerRemovedEvent;
        }

        static void Instance_TopLevelLoggerRegisteredEvent(ILogger topLevelLogger)
        {
            if (notifyInitLogger != null)
            {
                var caller = new dlgInitLoggerHandler(notifyInitLogger);
                // Top-level loggers are reported through notifyInitLogger with a null parent.
                caller.BeginInvoke(topLevelLogger, null, null, null);
            }
        }

        static void Instance_LoggerRemovedEvent(ILogger logger)
        {
            if (notifyCloseLogger != null)
            {
                var caller = new dlgCloseLoggerHandler(notifyCloseLogger);
                caller.BeginInvoke(logger, null, null);

            }
        }

        static void Instance_LoggerChangedEvent(ILogger logger, eLoggingLevel newLoggingLevel)
        {
            if (notifyLevelChanged != null)
            {
                var caller = new dlgLevelChangedHandler(notifyLevelChanged);
                caller.BeginInvoke(logger, newLoggingLevel, null, null);
            }
        }

        static void Instance_LoggerRegisteredEvent(ILogger logger, ILogger parentLogger)
        {
            if (notifyInitLogger != null)
            {
                var caller = new dlgInitLoggerHandler(notifyInitLogger);
                caller.BeginInvoke(logger, parentLogger, null, null);
            }
        }
        
        /// <summary>
        /// Subscribing to any of these events is what triggers the static constructor and its
        /// forwarding.
        /// </summary>
        public static event dlgInitLoggerHandler notifyInitLogger;
        public static event dlgLevelChangedHandler notifyLevelChanged;
        public static event dlgCloseLoggerHandler notifyCloseLogger;

    }
}
