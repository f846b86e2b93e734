/*
 * Wraps an NLog logger in a tree of named loggers, each owning one NLog logging rule whose level
 * it keeps in step with its own LoggingLevel property. Top-level loggers come from the protected
 * constructor; children come from GetLogger, which names them "parentId.name" and caches them only
 * by weak reference. Each logging method ends in writeMessage or writeChannelMessage, which build
 * a LogEventInfo tagged with the top-level id. Normally that event goes straight to NLog and the
 * OnLogLine hook. While PendingNLogTransaction has raised the updating flag, events are queued
 * instead, and the LoggerReconfigured handler drains them once NLog reports this logger
 * reconfigured.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Ixlevik.Platform.Logger.Utils;
using Ixlevik.Platform.Logger.Interfaces;

using NLog;
using ILogger = Ixlevik.Platform.Logger.Interfaces.ILogger;
using NLog.Config;
using NLog.Targets;

namespace Ixlevik.Platform.Logger.Impl
{
  public class IxLogger : ILogger
  {
    /// <summary>
    /// The cap is checked as Count &gt; MAX_QUEUE_SIZE before enqueueing, so a pending queue peaks
    /// at 1001 events: at 1001 the oldest is dropped and the new one added, leaving 1001 again.
    /// </summary>
    private static int MAX_QUEUE_SIZE = 1000;
    private const string sInnerExceptionString = "--- Inner Exception ---";
    /// <summary>
    /// NLog logger named by m_loggerId, always fetched under the shared reconfigure lock.
    /// </summary>
    protected NLog.Logger m_logger;
    /// <summary>
    /// Created lazily on the first write made while a level update is pending, and emptied by the
    /// LoggerReconfigured handler.
    /// </summary>
    private ConcurrentQueue<NLog.LogEventInfo> m_initialMessagesQueue;
    private static LogChannelsRepository m_logChannelsRepository;
    /// <summary>
    /// The repository is shared by all instances, and each channel overload asks it whether the
    /// channel is enabled before building any event.
    /// </summary>
    static IxLogger()
    {
      m_logChannelsRepository = LogConfig.Instance.ChannelsRepository as LogChannelsRepository;
    }

    protected string m_loggerId;
    /// <summary>
    /// Id at the root of the Parent chain, stamped into each event's "TopLevelLogger" property.
    /// </summary>
    protected string m_topLevelLoggerId;
    private object m_setQueueLock = new object();
    /// <summary>
    /// Children are held only weakly, so this table never keeps a child alive; dead entries are
    /// pruned in GetLogger and during level propagation.
    /// </summary>
    private IDictionary<string, WeakReference> m_childrenLoggers = new Dictionary<string, WeakReference>();
    private object m_getLoggerLock = new object();
    private object m_setLoggingLevelLock = new object();
    /// <summary>
    /// The NLog rule whose name pattern equals m_loggerId, found or created by createLevelRule;
    /// children copy its first target.
    /// </summary>
    private LoggingRule m_levelRule;
    /// <summary>
    /// Volatile because the reconfigure handler reads and clears it outside m_setQueueLock; it
    /// stays true from PendingNLogTransaction until this logger's next reconfigure event.
    /// </summary>
    private volatile bool m_levelIsUpdating;

    protected IxLogger(string i_loggerId)
    {
      m_loggerId = i_loggerId;
      // Parent is still null at this point, so this returns m_loggerId itself.
      m_topLevelLoggerId = GetTopLevelLoggerId();
      LoggingLevel = eLoggingLevel.kInfo;
      lock (NLogActionsWrapper.m_reconfigureLock)
      {
        m_logger = NLog.LogManager.GetLogger(m_loggerId);
      }

      // Reuses a configured rule whose pattern equals the id, or adds one at Info that writes to
      // the target named asynCsvFileLogger.
      createLevelRule(eLoggingLevel.kInfo, NLogActionsWrapper.FindTargetByName("asynCsvFileLogger"));
      // The subscription lets a pending level change complete and flush queued events; the
      // finalizer removes it.
      m_logger.LoggerReconfigured += m_logger_LoggerReconfigured;
      LoggersContainer.Instance.AddTopLevelLogger(this);
    }

    /// <summary>
    /// Completes a pending level transaction: syncs LoggingLevel from the rule, notifies listeners,
    /// then replays queued events.
    /// </summary>
    void m_logger_LoggerReconfigured(object sender, EventArgs e)
    {
      if (!m_levelIsUpdating)
        return;

      // NLog raises this per logger, so events for other logger names are ignored.
      if ((sender as NLog.Logger).Name != m_loggerId)
        return;

      // The rule is the source of truth: with the rule at Warn and LoggingLevel at kInfo,
      // LoggingLevel becomes kWarn and listeners receive (kInfo, kWarn).
      var previousLevel = NLogLevelConvertor.GetNLogLevel(m_levelRule);
      var oldValue = LoggingLevel;
      if (previousLevel != NLogLevelConvertor.GetNLogLevel(LoggingLevel))
      {
        LoggingLevel = NLogLevelConvertor.GetIxLogLevel(previousLevel);
      }

      if (LogLevelChangedEvent != null)
      {
        LogLevelChangedEvent(this, oldValue, LoggingLevel);
      }

      // Cleared before the drain so writes from now on go directly to NLog rather than into the
      // queue.
      m_levelIsUpdating = false;

      // Events replay in FIFO order, and each one also reaches the OnLogLine hook.
      lock (m_setQueueLock)
      {
        if (m_initialMessagesQueue != null)
        {
          while (m_initialMessagesQueue.Count > 0)
          {
            LogEventInfo message;
            m_initialMessagesQueue.TryDequeue(out message);
            m_logger.Log(message);
            triggerLogHook(message);
          }
        }
      }
    }

    /// <summary>
    /// Write-only: it can raise the updating flag but never clear it; only the reconfigure handler
    /// clears it.
    /// </summary>
    public bool PendingNLogTransaction { set { m_levelIsUpdating = true; } }

    protected IxLogger(string i_loggerId, IxLogger i_parent)
    {
      m_loggerId = i_loggerId;
      m_topLevelLoggerId = i_parent.GetTopLevelLoggerId();
      Parent = i_parent;
      // A child starts at its parent's current level, not at kInfo.
      LoggingLevel = i_parent.LoggingLevel;

      lock (NLogActionsWrapper.m_reconfigureLock)
      {
        m_logger = NLog.LogManager.GetLogger(i_loggerId);
      }

      m_logger.LoggerReconfigured += m_logger_LoggerReconfigured;

      Target loggingTarget = null;
      // The child writes to the same target as the parent's rule, falling back to the CSV target
      // when the parent rule has no targets.
      if (Parent.m_levelRule.Targets.Count > 0)
        loggingTarget = Parent.m_levelRule.Targets.First();
      else
        loggingTarget = NLogActionsWrapper.FindTargetByName("asynCsvFileLogger");

      createLevelRule(i_parent.LoggingLevel, loggingTarget);
      LoggersContainer.Instance.AddLogger(this, i_parent);
    }

    /// <summary>
    /// Walks Parent links recursively: for "App.Net.Tcp" under "App.Net" under "App", it returns
    /// "App".
    /// </summary>
    private string GetTopLevelLoggerId()
    {
      if (Parent == null)
        return m_loggerId;

      return Parent.GetTopLevelLoggerId();
    }

    private IxLogger Parent { get; set; }

    internal eLoggingLevel LoggingLevel { get; set; }

    private void createLevelRule(eLoggingLevel i_defaultLevel, Target i_loggingTarget)
    {
      lock (NLogActionsWrapper.m_reconfigureLock)
      {
        // The shared NLog configuration is scanned under the reconfigure lock; the first rule
        // whose pattern exactly equals the id wins.
        foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
        {
          if (rule.LoggerNamePattern.Equals(m_loggerId))
          {
            m_levelRule = rule;
            break;
          }
        }
      }

      if (m_levelRule == null)
      {
        m_levelRule = new LoggingRule(m_loggerId, NLogLevelConvertor.GetNLogLevel(i_defaultLevel), i_loggingTarget);
        NLogActionsWrapper.AddLoggingRule(m_levelRule);
      }

      // Applied whether the rule was found or created, so the rule ends up at i_defaultLevel
      // either way.
      m_levelRule.SetLoggingLevelAsync(i_defaultLevel, this);
    }

    /// <summary>
    /// On an unchanged level this only raises LogLevelChangedEvent with old equal to new. Otherwise
    /// it passes false as the third argument to the rule, where SetLoggingLevel passes true, and it
    /// does not assign LoggingLevel itself.
    /// </summary>
    internal void SetLoggingLevelNoCommit(eLoggingLevel i_loggingLevel)
    {
      var oldValue = LoggingLevel;
      if (LoggingLevel == i_loggingLevel)
      {
        if (LogLevelChangedEvent != null)
          LogLevelChangedEvent(this, oldValue, i_loggingLevel);
        return;
      }
      lock (m_setLoggingLevelLock)
        m_levelRule.SetLoggingLevel(i_loggingLevel, this, false);
    }

    public eLoggingLevel GetLoggingLevel()
    {
      return LoggingLevel;
    }

    public void SetLoggingLevel(eLoggingLevel i_loggingLevel)
    {
      SetLoggingLevel(i_loggingLevel, false);
    }

    /// <summary>
    /// Same early return as SetLoggingLevelNoCommit, but delegates to the rule's asynchronous
    /// setter and leaves LoggingLevel unassigned.
    /// </summary>
    public void SetLoggingLevelAsync(eLoggingLevel i_loggingLevel)
    {
      var oldValue = LoggingLevel;
      if (LoggingLevel == i_loggingLevel)
      {
        if (LogLevelChangedEvent != null)
          LogLevelChangedEvent(this, oldValue, i_loggingLevel);
        return;
      }
      lock (m_setLoggingLevelLock)
        m_levelRule.SetLoggingLevelAsync(i_loggingLevel, this);
    }

    public void SetLoggingLevel(eLoggingLevel i_loggingLevel, bool propagateChildren = false)
    {
      var oldValue = LoggingLevel;
      lock (m_setLoggingLevelLock)
      {
        if (LoggingLevel != i_loggingLevel)
        {
          // The rule is updated before the property, so the two match once this branch completes.
          m_levelRule.SetLoggingLevel(i_loggingLevel, this, true);
          LoggingLevel = i_loggingLevel;
        }
        else
        {
          // A request for the current level still notifies listeners, with old equal to new.
          if (LogLevelChangedEvent != null)
            LogLevelChangedEvent(this, oldValue, i_loggingLevel);
        }
      }

      // Recurses into each live child, and each child takes its own locks in turn, so the whole
      // subtree gets the same level.
      if (propagateChildren)
      {
        if (m_childrenLoggers != null && m_childrenLoggers.Count > 0)
        {
          lock (m_getLoggerLock)
          {
            // Dead keys are collected and removed after the loop, because removing from the
            // dictionary while enumerating Keys would throw.
            List<string> toRemove = null;
            foreach (var key in m_childrenLoggers.Keys)
            {
              var wr = m_childrenLoggers[key];
              if (wr.IsAlive)
              {
                (wr.Target as IxLogger).SetLoggingLevel(i_loggingLevel, propagateChildren);
              }
              else
              {
                if (toRemove == null)
                  toRemove = new List<string>();
                toRemove.Add(key);
              }
            }

            if (toRemove != null)
            {
              foreach (var key in toRemove)
              {
                m_childrenLoggers.Remove(key);
              }
            }
          }
        }
      }
    }

    public event LogLevelChanged LogLevelChangedEvent;

    public string Id
    {
      get { return m_loggerId; }
    }

    public event LogHookHandler OnLogLine;

    public ILogger GetLogger(string i_name)
    {
      // Child ids are the parent id plus "." plus the name, so the same name always maps to the
      // same cache key.
      string loggerissued = IxLoggerId.GetLoggerId(m_loggerId, i_name);
      IxLogger logger = null;
      lock (m_getLoggerLock)
      {
        WeakReference weakLogger;
        m_childrenLoggers.TryGetValue(loggerissued, out weakLogger);
        if (weakLogger == null)
        {
          logger = createChildLogger(loggerissued);
        }
        else
        {
          // Reading Target into a local holds a strong reference, so the logger cannot be
          // collected before it is returned.
          logger = weakLogger.Target as IxLogger;
          if (logger == null)
          {
            m_childrenLoggers.Remove(loggerissued);
            logger = createChildLogger(loggerissued);
          }
        }

        return logger;
      }
    }

    /// <summary>
    /// The child constructor registers the NLog rule and the container entry; Add throws on a
    /// duplicate key, which is why GetLogger first removes a dead entry.
    /// </summary>
    private IxLogger createChildLogger(string i_loggerName)
    {
      IxLogger logger = new IxLogger(i_loggerName, this);
      WeakReference weak = new WeakReference(logger);
      m_childrenLoggers.Add(new KeyValuePair<string, WeakReference>(i_loggerName, weak));
      return logger;
    }

    public ILogger GetLogger(Type i_type)
    {
      // Type.ToString yields the full type name, so for id "App" and System.String the child id is
      // "App.System.String".
      return GetLogger(i_type.ToString());
    }

    /// <summary>
    /// Detaches from NLog and from LoggersContainer when this logger is collected.
    /// </summary>
    ~IxLogger()
    {
      m_logger.LoggerReconfigured -= m_logger_LoggerReconfigured;
      LoggersContainer.Instance.RemoveLogger(this);
    }


    private static string getMessageForException(Exception i_exception)
    {
      StackTrace frames = new StackTrace(i_exception);
      string userMessage = string.Empty;
      if (frames.FrameCount > 1)
      {
        // The last frame of an exception's trace is the outermost method it passed through; a
        // LogException attribute on that method supplies the user message, and the last such
        // attribute wins.
        var frame = frames.GetFrame(frames.FrameCount - 1);
        foreach (var attribute in frame.GetMethod().GetCustomAttributes(false))
        {
          var logAttribute = attribute as LogException;
          if (logAttribute != null)
            userMessage = logAttribute.Message;
        }
      }

      string stackInnerMessage = string.Empty;
      // Only one level of inner exception is included, because the two-argument overload does not
      // recurse.
      if (i_exception.InnerException != null)
        stackInnerMessage = getMessageForException(string.Empty, i_exception.InnerException);

      // The layout is: user message, exception message, stack trace, a blank line, then the
      // separator joined to an empty user line, the inner message and the inner stack.
      return getMessageForException(userMessage, i_exception) +
             Environment.NewLine +
             (string.IsNullOrEmpty(stackInnerMessage) ? string.Empty : sInnerExceptionString + stackInnerMessage);
    }

    private static string getMessageForException(string i_userMessage, Exception i_exception)
    {
      return i_userMessage + Environment.NewLine +
             i_exception.Message + Environment.NewLine +
             i_exception.StackTrace;
    }

    /// <summary>
    /// The channel is null when the event has no "Channel" property; the hook makes no level check
    /// of its own.
    /// </summary>
    private void triggerLogHook(LogEventInfo msg)
    {
      if (OnLogLine != null)
      {
        object channel;
        msg.Properties.TryGetValue("Channel", out channel);
        OnLogLine(this, NLogLevelConvertor.GetIxLogLevel(msg.Level), channel as string, msg.FormattedMessage);
      }
    }

    protected virtual void writeMessage(string i_message, LogLevel i_logLevel, params object[] i_parameters)
    {
      var evt = new LogEventInfo();
      evt.Message = i_message;
      evt.LoggerName = m_logger.Name;
      evt.Level = i_logLevel;
      evt.TimeStamp = DateTime.Now;

      if (i_parameters != null)
      {
        // Parameters are turned into strings up front, with nulls kept as null; formatting is left
        // to NLog.
        evt.Parameters = i_parameters.Select<object, string>((object x) =>
                                    {
                                      if (x != null)
                                        return x.ToString();
                                      else
                                        return null;
                                    }).ToArray();
      }

      evt.Properties["TopLevelLogger"] = m_topLevelLoggerId;
      // Checking the flag and then logging or enqueueing under one lock keeps each event from
      // slipping between the check and the handler's drain.
      lock (m_setQueueLock)
      {
        if (m_levelIsUpdating)
        {
          if (m_initialMessagesQueue == null)
            m_initialMessagesQueue = new ConcurrentQueue<LogEventInfo>();

          if (m_initialMessagesQueue.Count > MAX_QUEUE_SIZE)
          {
            LogEventInfo result;
            m_initialMessagesQueue.TryDequeue(out result);
          }

          m_initialMessagesQueue.Enqueue(evt);
        }
        else
        {
          m_logger.Log(evt);
          triggerLogHook(evt);
        }
      }
    }

    /// <summary>
    /// Same path as writeMessage, with the channel id added as the "Channel" property for the hook
    /// and for NLog layouts.
    /// </summary>
    protected virtual void writeChannelMessage(string i_message, string i_channel, LogLevel i_logLevel, params object[] i_parameters)
    {
      var evt = new LogEventInfo();
      evt.Message = i_message;
      evt.LoggerName = m_logger.Name;
      evt.Level = i_logLevel;
      evt.TimeStamp = DateTime.Now;

      if (i_parameters != null)
      {
        evt.Parameters = i_parameters.Select<object, string>((object x) =>
                          {
                            return x != null ? x.ToString() : null;
                          }).ToArray();
      }

      evt.Properties["Channel"] = i_channel;
      evt.Properties["TopLevelLogger"] = m_topLevelLoggerId;
      lock (m_setQueueLock)
      {
        if (m_levelIsUpdating)
        {
          if (m_initialMessagesQueue == null)
            m_initialMessagesQueue = new ConcurrentQueue<LogEventInfo>();
          
          if (m_initialMessagesQueue.Count > MAX_QUEUE_SIZE)
          {
            LogEventInfo result;
            m_initialMessagesQueue.TryDequeue(out result);
          }

          m_initialMessagesQueue.Enqueue(evt);
        }
        else
        {
          m_logger.Log(evt);
          triggerLogHook(evt);
        }
      }
    }

    public void Info(string i_message)
    {
      writeMessage(i_message, LogLevel.Info);
    }

    public void Info(string i_message, params object[] i_parameters)
    {
      writeMessage(i_message, LogLevel.Info, i_parameters);
    }

    public void Info(string i_message, ILogChannel i_channel)
    {
      // Nothing is built or queued for a disabled channel.
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Info);
      }
    }

    public void Info(ILogChannel i_channel, string i_message, params object[] i_parameters)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Info, i_parameters);
      }
    }

    public void Debug(string i_message)
    {
      writeMessage(i_message, LogLevel.Debug);
    }

    public void Debug(string i_message, params object[] i_parameters)
    {
      writeMessage(i_message, LogLevel.Debug, i_parameters);
    }

    public void Debug(string i_message, ILogChannel i_channel)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Debug);
      }
    }

    public void Debug(ILogChannel i_channel, string i_message, params object[] i_parameters)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Debug, i_parameters);
      }
    }

    public void Warn(string i_message)
    {
      writeMessage(i_message, LogLevel.Warn);
    }

    public void Warn(string i_message, params object[] i_parameters)
    {
      writeMessage(i_message, LogLevel.Warn, i_parameters);
    }

    public void Warn(string i_message, ILogChannel i_channel)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Warn);
      }
    }

    public void Warn(ILogChannel i_channel, string i_message, params object[] i_parameters)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Warn, i_parameters);
      }
    }

    public void Error(string i_message)
    {
      writeMessage(i_message, LogLevel.Error);
    }

    public void Error(string i_message, params object[] i_parameters)
    {
      writeMessage(i_message, LogLevel.Error, i_parameters);
    }

    public void Error(string i_message, ILogChannel i_channel)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Error);
      }
    }

    public void Error(ILogChannel i_channel, string i_message, params object[] i_parameters)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Error, i_parameters);
      }
    }

    public void Error(Exception i_exception)
    {
      // The user line comes from a LogException attribute, if one is present, rather than from the
      // caller.
      var compositeMsg = getMessageForException(i_exception);
      writeMessage(compositeMsg, LogLevel.Error);
    }

    public void Error(Exception i_exception, ILogChannel i_channel)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        var compositeMsg = getMessageForException(i_exception);
        writeChannelMessage(compositeMsg, i_channel.Id, LogLevel.Error);
      }
    }

    /// <summary>
    /// The caller's message replaces the attribute lookup, but the inner-exception block is built
    /// the same way.
    /// </summary>
    public void Error(string i_message, Exception i_exception)
    {
      string innerStackMessage = string.Empty;
      if (i_exception.InnerException != null)
        innerStackMessage = getMessageForException(string.Empty, i_exception.InnerException);

      string compositeMsg = getMessageForException(i_message, i_exception) +
                            Environment.NewLine +
                            (string.IsNullOrEmpty(innerStackMessage) ? string.Empty : sInnerExceptionString + innerStackMessage);

      writeMessage(compositeMsg, LogLevel.Error);
    }

    public void Error(Exception i_exception, string i_message, params object[] i_parameters)
    {
      string innerStackMessage = string.Empty;
      if (i_exception.InnerException != null)
        innerStackMessage = getMessageForException(string.Empty, i_exception.InnerException);

      string compositeMsg = getMessageForException(i_message, i_exception) +
                            Environment.NewLine +
                            (string.IsNullOrEmpty(innerStackMessage) ? string.Empty : sInnerExceptionString + innerStackMessage);

      // The composite text is used as the format, and i_parameters are passed on for NLog to fill
      // in.
      writeMessage(compositeMsg, LogLevel.Error, i_parameters);
    }

    public void Fatal(string i_message)
    {
      writeMessage(i_message, LogLevel.Fatal);
    }

    public void Fatal(string i_message, Exception i_exception)
    {
      string innerStackMessage = string.Empty;
      if (i_exception.InnerException != null)
        innerStackMessage = getMessageForException(string.Empty, i_exception.InnerException);

      string compositeMsg = getMessageForException(i_message, i_exception) +
                            Environment.NewLine +
                            (string.IsNullOrEmpty(innerStackMessage) ? string.Empty : sInnerExceptionString + innerStackMessage);

      writeMessage(compositeMsg, LogLevel.Fatal);
    }

    public void Fatal(string i_message, params object[] i_parameters)
    {
      writeMessage(i_message, LogLevel.Fatal, i_parameters);
    }
    public void Fatal(string i_message, ILogChannel i_channel)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Fatal);
      }
    }
    public void Fatal(ILogChannel i_channel, string i_message, params object[] i_parameters)
    {
      if (m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        writeChannelMessage(i_message, i_channel.Id, LogLevel.Fatal, i_parameters);
      }
    }

    public void Debug(Func<string> i_callback, ILogChannel i_channel)
    {
      // The callback runs only when NLog has Debug enabled and the channel is enabled, checked in
      // that order.
      if (m_logger.IsDebugEnabled && m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        string msg = i_callback();
        writeChannelMessage(msg, i_channel.Id, LogLevel.Debug);
      }
    }

    public void Info(Func<string> i_callback, ILogChannel i_channel)
    {
      if (m_logger.IsInfoEnabled && m_logChannelsRepository.IsLogChannelEnabled(i_channel))
      {
        string msg = i_callback();
        writeChannelMessage(msg, i_channel.Id, LogLevel.Info);
      }
    }

    public void Debug(Func<string> i_callback)
    {
      // Skips building the message when Debug is off; the text then goes through Debug(string).
      if (m_logger.IsDebugEnabled)
      {
        string msg = i_callback();
        Debug(msg);
      }
    }

    public void Info(Func<string> i_callback)
    {
      if (m_logger.IsInfoEnabled)
      {
        string msg = i_callback();
        Info(msg);
      }
    }

    /// <summary>
    /// kFatal is the least verbose level short of kNothing; children are not updated.
    /// </summary>
    public void SetMinLevel()
    {
      SetLoggingLevel(eLoggingLevel.kFatal);
    }

    public void SetMaxLevel()
    {
      SetLoggingLevel(eLoggingLevel.kDebug);
    }

    public void ResetDefaultLevel()
    {
      SetLoggingLevel(eLoggingLevel.kInfo);
    }
  }
}
