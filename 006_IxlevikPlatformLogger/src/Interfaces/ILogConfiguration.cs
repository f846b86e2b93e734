/*
 * Declares the logging configuration surface: the channel repository, the top-level loggers and
 * their registration event, the global level, the log directory and configuration paths, and the
 * receivers that subscribe to a logger id at a chosen level.
 */
using System.Collections.Generic;

namespace Ixlevik.Platform.Logger.Interfaces
{
  public interface ILogConfiguration
  {
    event TopLevelModuleRegisterHandle OnTopLevelModuleRegistered;
    ILogChannelsRepository ChannelsRepository { get; }
    IList<ILogger> TopLevelLoggers { get; }

    ILogger RegisterTopLevelLogger(string i_loggerId);
    void SetGlobalLoggingLevel(eLoggingLevel i_loggingLevel);
    void SetApplicationLogDirectoryPath(string i_path);
    string GetApplicationLogDirectoryPath();

    ILogMessagesReceiver RegisterLogMessageReceiver(string i_loggerId, eLoggingLevel i_loggingLevel);
    /// <summary>
    /// A second overload that also takes a flag for propagating the level; the flag defaults to
    /// false.
    /// </summary>
    ILogMessagesReceiver RegisterLogMessageReceiver(string i_loggerId, eLoggingLevel i_loggingLevel, bool i_propagateLogLevel = false);

    void SetLoggingLevel(IEnumerable<ILogMessagesReceiver> i_logMessagesReceivers, eLoggingLevel i_loggingLevel, bool i_propagateLogLevel = false);
    void UnregisterLogMessageReceiver(ILogMessagesReceiver i_receiver);

    void SetConfigurationPath(string i_path);
  }
}
