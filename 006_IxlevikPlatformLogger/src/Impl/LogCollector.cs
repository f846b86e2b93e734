/*
 * Static entry point that NLog's method-invocation target, set up by LogMessagesReceiver, calls
 * for each event; it finds the receiver registered under the logger name and raises its event, and
 * drops the message if there is none.
 */
namespace Ixlevik.Platform.Logger.Impl
{
    public class LogCollector
    {
        public static void LogMessage(
            string i_logger,
            string i_level,
            string i_message,
            string i_date,
            string i_threadId,
            string i_threadName,
            string i_channel)
        {
            LogMessagesReceiver receiver;
            if (!LogConfig.LogMessageReceivers.TryGetValue(i_logger, out receiver))
            {
                return;
            }

            receiver.
                RaiseLogMessageEvent(i_level, i_message, i_date, i_threadId, i_threadName, i_channel);
        }
    }
}
