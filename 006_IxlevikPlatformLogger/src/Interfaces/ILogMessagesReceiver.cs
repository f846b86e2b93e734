/*
 * Declares a subscriber bound to a logger id, with its own level and a message event.
 */
namespace Ixlevik.Platform.Logger.Interfaces
{
  public interface ILogMessagesReceiver
  {
    string LoggerId { get; }

    void SetLoggingLevel(eLoggingLevel i_loggingLevel, bool i_propagateLogLevel = false);

    eLoggingLevel GetLoggingLevel();

    event LogMessage LogMessageEvent;
  }
}
