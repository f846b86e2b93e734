using System;

namespace Ixlevik.Platform.Logger.Interfaces
{
  /// <summary>
  /// Delegate invoked right after the logging level was changed.
  /// </summary>
  public delegate void LogLevelChanged(ILogger i_logger,
                                      eLoggingLevel i_oldValue,
                                      eLoggingLevel i_newValue);

  /// <summary>
  /// Delegate that receives all the messages
  /// </summary>
  /// <param name="i_logMessage">The arguments of the message</param>
  public delegate void LogMessage(LogMessageEventArgs i_logMessage);

  /// <summary>
  /// Hook handler that returns all information, including the logger, the level and the message itself 
  /// </summary>
  /// <param name="logger"></param>
  /// <param name="level"></param>
  /// <param name="channel"></param>
  /// <param name="message"></param>
  public delegate void LogHookHandler(ILogger logger,
                                      eLoggingLevel level,
                                      string channel,
                                      string message);

  /// <summary>
  /// Named logger in a tree; child ids are the parent id, a dot and the child name.
  /// </summary>
  public interface ILogger
  {
    #region Logger management

    /// <summary>
    /// With propagateChildren true the level is applied to every live descendant too.
    /// </summary>
    void SetLoggingLevel(eLoggingLevel i_loggingLevel, bool propagateChildren = false);
    void SetLoggingLevel(eLoggingLevel i_loggingLevel);
    /// <summary>
    /// Returns before the level takes effect; messages written meanwhile are held back and replayed
    /// in order.
    /// </summary>
    void SetLoggingLevelAsync(eLoggingLevel i_loggingLevel);
    eLoggingLevel GetLoggingLevel();
    ILogger GetLogger(string i_name);
    ILogger GetLogger(Type i_type);
    string Id { get; }
    #endregion

    #region Min/Max logging level

    /// <summary>
    /// Sets the highest level of logging for that logger
    /// </summary>
    void SetMinLevel();


    /// <summary>
    /// Sets the lowest level of logging for that logger
    /// </summary>
    void SetMaxLevel();

    /// <summary>
    /// Sets the default lowest level (kInfo)
    /// </summary>
    void ResetDefaultLevel();
    #endregion

    #region Logger communication
    /// <summary>
    /// Event for logging level changes for that logger
    /// </summary>
    event LogLevelChanged LogLevelChangedEvent;
    /// <summary>
    /// Raised for every written line with its level, channel (null when none) and formatted text,
    /// including held-back lines when replayed.
    /// </summary>
    event LogHookHandler OnLogLine;

    #endregion


    #region  Info logging

    /// <summary>
    /// Logs infomration, level info
    /// </summary>
    /// <param name="i_message"></param>
    void Info(string i_message);

    /// <summary>
    /// Logs infomration, level info
    /// </summary>
    /// <param name="i_message"></param>
    /// <param name="i_parameters"></param>
    void Info(string i_messageFormat, params object[] i_parameters);

    /// <summary>
    /// Logs infomration on info level
    /// </summary>
    /// <param name="i_message"></param>
    void Info(ILogChannel i_channel, string i_messageFormat, params object[] i_parameters);

    #endregion

    #region debus level

    /// <summary>
    /// Logs on debug level
    /// </summary>
    /// <param name="i_message"></param>
    void Debug(string i_message);

    /// <summary>
    /// Logs infomration on debug level
    /// </summary>
    /// <param name="i_message"></param>
    /// <param name="i_parameters"></param>
    void Debug(string i_messageFormat, params object[] i_parameters);

    /// <summary>
    /// Logs infomration on debug level
    /// </summary>
    /// <param name="i_message"></param>
    void Debug(ILogChannel i_channel, string i_messageFormat, params object[] i_parameters);

    #endregion

    #region warn level
    /// <summary>
    /// Logs information on warn level
    /// </summary>
    /// <param name="i_message"></param>
    void Warn(string i_message);

    /// <summary>
    /// Logs information on warn level
    /// </summary>
    /// <param name="i_message"></param>
    /// <param name="i_parameters"></param>
    void Warn(string i_messageFormat, params object[] i_parameters);

    /// <summary>
    /// Loogs infomration on warn level
    /// </summary>
    /// <param name="i_message"></param>
    void Warn(ILogChannel i_channel, string i_messageFormat, params object[] i_parameters);

    #endregion

    #region error level
    /// <summary>
    /// Logs information on Error level
    /// </summary>
    /// <param name="i_message"></param>
    void Error(string i_message);

    /// <summary>
    /// Logs information on Error level
    /// </summary>
    /// <param name="i_message"></param>
    /// <param name="i_parameters"></param>
    void Error(string i_messageFormat, params object[] i_parameters);

    /// <summary>
    /// Logs information on Error level
    /// </summary>
    /// <param name="i_message"></param>
    void Error(ILogChannel i_channel, string i_messageFormat, params object[] i_parameters);
    
    /// <summary>
    /// Logs information on Error level
    /// </summary>
    /// <param name="i_message"></param>
    void Error(string i_message, Exception i_exception);

    /// <summary>
    /// Logs a formatted message with information on the
    /// exception on Error level
    /// </summary>
    /// <param name="i_exception"></param>
    void Error(Exception i_exception, string i_messageFormat, params object[] i_parameters);

    /// <summary>
    /// Logs information, parsing the exception message
    /// </summary>
    /// <param name="i_exception"></param>
    void Error(Exception i_exception);
    #endregion

    #region fatal error

    /// <summary>
    /// Logs information on Fatal Error level
    /// </summary>
    /// <param name="i_message"></param>
    void Fatal(string i_message);

    /// <summary>
    /// Logs information on Fatal Error level
    /// </summary>
    /// <param name="i_message"></param>
    void Fatal(string i_message, Exception i_exception);

    /// <summary>
    /// Logs information on Fatal level
    /// </summary>
    /// <param name="i_message"></param>
    /// <param name="i_parameters"></param>
    void Fatal(string i_messageFormat, params object[] i_parameters);

    /// <summary>
    /// Logs information on Fatal level
    /// </summary>
    /// <param name="i_message"></param>
    void Fatal(ILogChannel i_channel, string i_messageFormat, params object[] i_parameters);
    #endregion

    #region channels
    /// <summary>
    /// Channel overloads write nothing when the channel is disabled in the repository.
    /// </summary>
    void Info(string i_message, ILogChannel i_channel);
    void Debug(string i_message, ILogChannel i_channel);
    void Warn(string i_message, ILogChannel i_channel);
    void Error(string i_message, ILogChannel i_channel);
    void Error(Exception i_exception, ILogChannel i_channel);
    void Fatal(string i_message, ILogChannel i_channel);
    #endregion

    /// <summary>
    /// Callback overloads build the message only when the level is enabled on the underlying
    /// logger.
    /// </summary>
    void Info(Func<string> i_callback, ILogChannel i_channel);
    void Debug(Func<string> i_callback, ILogChannel i_channel);
    void Info(Func<string> i_callback);
    void Debug(Func<string> i_callback);
  }
}
