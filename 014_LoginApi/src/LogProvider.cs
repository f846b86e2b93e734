/*
 * Routes log messages to subscribers. Each of the four levels keeps a multicast delegate, filled
 * through custom event accessors. Debug, Info, Warning and Error format the message and invoke
 * that level's delegates; with no subscribers, a call does nothing, not even formatting. Exception
 * writes a report of an exception and its whole inner chain at the error level. A single shared
 * instance is created lazily under a lock.
 */
using LoginApi.Interfaces;
using System;
using System.Text;

namespace LoginApi
{
    public class LogProvider : ILogProvider
    {
        private static readonly object m_instanceLock = new object();
        public delegate void LogMessageDelegate(string message);

        /// <summary>
        /// Each field holds every handler added for its level. The event accessors below combine
        /// and remove handlers with += and -= on these fields.
        /// </summary>
        private LogMessageDelegate m_debugMessageDelegates;
        private LogMessageDelegate m_infoMessageDelegates;
        private LogMessageDelegate m_warningMessageDelegates;
        private LogMessageDelegate m_errorMessageDelegates;

        private static LogProvider m_instance;

        /// <summary>
        /// Custom accessors store handlers in the private delegate, so only this class can raise
        /// the level.
        /// </summary>
        public event LogMessageDelegate OnDebugMessage
        {
            add { m_debugMessageDelegates += value; }
            remove { m_debugMessageDelegates -= value; }
        }

        public event LogMessageDelegate OnInfoMessage
        {
            add { m_infoMessageDelegates += value; }
            remove { m_infoMessageDelegates -= value; }
        }

        public event LogMessageDelegate OnWarningMessage
        {
            add { m_warningMessageDelegates += value; }
            remove { m_warningMessageDelegates -= value; }
        }

        public event LogMessageDelegate OnErrorMessage
        {
            add { m_errorMessageDelegates += value; }
            remove { m_errorMessageDelegates -= value; }
        }

        /// <summary>
        /// Singleton pattern ensures only one instance can exist.
        /// </summary>
        public static LogProvider Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (m_instanceLock)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new LogProvider();
                        }
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// formatString always goes through string.Format, even with no args, so literal braces in
        /// it must be doubled.
        /// </summary>
        public void Debug(string formatString, params object[] args)
        {
            // Skipping here means messages with no listener cost no formatting.
            if (m_debugMessageDelegates != null)
            {
                m_debugMessageDelegates(string.Format(formatString, args));
            }
        }

        public void Info(string formatString, params object[] args)
        {
            if (m_infoMessageDelegates != null)
            {
                m_infoMessageDelegates(string.Format(formatString, args));
            }
        }

        public void Warning(string formatString, params object[] args)
        {
            if (m_warningMessageDelegates != null)
            {
                m_warningMessageDelegates(string.Format(formatString, args));
            }
        }

        public void Error(string formatString, params object[] args)
        {
            if (m_errorMessageDelegates != null)
            {
                m_errorMessageDelegates(string.Format(formatString, args));
            }
        }

        /// <summary>
        /// The message is a header line, a newline, then the text built by FormatExceptionMessage.
        /// </summary>
        public void Exception(Exception error)
        {
            Error("Exception encountered:{0}{1}", Environment.NewLine, FormatExceptionMessage(error));
        }

        /// <summary>
        /// Walks the InnerException chain until it is null. For example, an exception with one
        /// inner exception gives the outer block with no separator, then a separator line reading
        /// "Inner exception 1 data:", then the inner block.
        /// </summary>
        private static string FormatExceptionMessage(Exception error)
        {
            var builder = new StringBuilder();

            var exception = error;
            int count = 0;
            while (exception != null)
            {
                if (count > 0)
                {
                    builder.AppendFormat("----------{0}Inner exception {1} data:{0}", Environment.NewLine, count);
                }
                builder.AppendFormat("Exception type: {0}{1}", exception.GetType(), Environment.NewLine);
                builder.AppendFormat("Message: {0}{1}", exception.Message, Environment.NewLine);
                builder.AppendFormat("Source: {0}{1}", exception.Source, Environment.NewLine);
                // Puts the stack trace on its own line, followed by a newline.
                builder.AppendFormat("Stack trace:{1}{0}{1}", exception.StackTrace, Environment.NewLine);

                exception = exception.InnerException;
                count++;
            }

            return builder.ToString();
        }
    }
}
