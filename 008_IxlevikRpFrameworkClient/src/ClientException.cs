using System;

namespace Ixlevik.RpFramework.Client
{
  /// <summary>
  /// Exceptions thrown by modules running on the client-side.
  /// </summary>
  public class ClientException : Exception {

    /// <summary>
    /// Identifier attached to every exception thrown by Verify.
    /// </summary>
    private const string kVerifyMessageId = "Valdelin.VerificationError";

    public ClientException (string i_text)
      : base (i_text)
    {
      // Kept apart from base.Message so that AddMessage can append; Message always returns this
      // copy.
      m_message = i_text;
    }

    public ClientException (string i_id, string i_text)
      : this (i_text)
    {
      m_exceptionId = i_id;
    }

    protected string m_trace;
    protected string m_exceptionId = string.Empty;
    /// <summary>
    /// Captured when the exception is constructed, in local time, not when it is thrown.
    /// </summary>
    protected DateTime m_occurredAt = DateTime.Now;
    private string m_message = string.Empty;

    /// <summary>
    /// Exception identifier assigned on the server-side.
    /// </summary>
    public string ExceptionId
    {
      get {
        return m_exceptionId;
      }
    }

    /// <summary>
    /// Adds a stack trace to this exception.
    /// </summary>
    public void AddTrace (string i_trace)
    {
      // The first added trace still begins with a blank-line separator; once any trace is added it
      // replaces the runtime stack trace.
      if (m_trace == null)
        m_trace = string.Empty;

      m_trace += "\r\n\r\n";
      m_trace += i_trace;
    }

    /// <summary>
    /// Adds a message to the current one.
    /// </summary>
    public void AddMessage (string i_message)
    {
      m_message += "\r\n\r\n";
      m_message += i_message;
    }

    /// <summary>
    /// Inherited from Exception.
    /// </summary>
    public override string Message
    {
      get {
        return m_message;
      }
    }

    /// <summary>
    /// Inherited from Exception.
    /// </summary>
    public override string StackTrace
    {
      get {
        if (m_trace != null)
        return m_trace;
        else
          return base.StackTrace;
      }
    }

    /// <summary>
    /// Return the timestamp associated with this exception.
    /// </summary>
    public DateTime TimeStamp
    {
      get { return m_occurredAt; }
    }

    /// <summary>
    /// Splits the timestamp into whole seconds and microseconds since 1970-01-01. One tick is 100
    /// ns, so the remainder ticks / 10 gives µs: 2.5 s after the epoch gives sec=2, usec=500000.
    /// The local-time value is compared with an unspecified-kind epoch, so no time-zone conversion
    /// is made. Dates before 1970 wrap when cast to uint.
    /// </summary>
    public void GetEpochTime(out uint o_sec, out uint o_usec)
    {
      System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
      o_sec = (uint)((m_occurredAt.Ticks - epoch.Ticks) / TimeSpan.TicksPerSecond);
      o_usec = (uint)(((m_occurredAt.Ticks - epoch.Ticks) % TimeSpan.TicksPerSecond) / 10);
    }

    /// <summary>
    /// Throws a ClientException if the i_assertion parameter is false.
    /// </summary>
    /// <param name="i_assertion">If false a ClientException is thrown</param>
    public static void Verify (bool i_assertion)
    {
      Verify (i_assertion, string.Empty);
    }

    /// <summary>
    /// Throws a ClientException if the i_assertion parameter is false.
    /// </summary>
    /// <param name="i_assertion">If false a ClientException is thrown</param>
    public static void Verify (bool i_assertion, string i_fmt, params object[] i_args)
    {
      // Formatting happens only on failure, so callers pay no string.Format cost when the check
      // passes.
      if (!i_assertion)
      {
        Verify (i_assertion, string.Format(i_fmt, i_args));
      }
    }

    /// <summary>
    /// Throws a ClientException if the i_assertion parameter is false.
    /// </summary>
    /// <param name="i_assertion">If false a ClientException is thrown</param>
    /// <param name="i_additionalText">Will be concatenated to the exception message</param>
    public static void Verify(bool i_assertion, string i_additionalText)
    {
      if (!i_assertion)
      {
        ClientException exception = new ClientException(kVerifyMessageId,
          i_additionalText);
        // Records where the exception was built, with file and line information, because an
        // exception that has not been thrown yet has no runtime stack trace.
        exception.m_trace = new System.Diagnostics.StackTrace(true)
          .ToString();
        throw exception;
      }
    }
  }

  /// <summary>
  /// Used when a remote call does not answer within its timeout.
  /// </summary>
  public class RemoteCallTimeoutException : ClientException {
    public RemoteCallTimeoutException (string i_text) : base (i_text) {}
  }

}
