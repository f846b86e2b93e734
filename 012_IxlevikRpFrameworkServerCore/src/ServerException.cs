using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.Remoting;
using System.IO;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// This exception class is used to report all errors back through web services.
    /// </summary>
    public class ServerException : System.Exception
    {
        public string MessageId { get { return m_id; } }
        /// <summary>
        /// Returns the stored trace, which WrapSystemException replaces with the wrapped
        /// exception's trace.
        /// </summary>
        public override string StackTrace { get { return m_trace; } }
        public override string Message { get { return m_text; } }

        protected string m_text = String.Empty;
        private string m_id = String.Empty;
        protected string m_trace = String.Empty;

        protected ServerException() {}

        protected ServerException(StackTrace i_trace, string i_id, params object[] i_args)
        {
            constructIError(i_trace, null, i_id, i_args);
        }

        public ServerException(string i_id, params object[] i_args)
        {
            constructIError(null, null, i_id, i_args);
        }

        #region Static utility functions
        /// <summary>
        /// Wraps an exception into a server exception
        /// </summary>
        /// <param name="i_exception">The exception to wrap</param>
        /// <returns>The wrapped exception</returns>
        public static ServerException WrapSystemException(Exception i_exception)
        {
            // Server exceptions pass through unwrapped, so repeated wrapping never nests.
            if (i_exception is ServerException)
                return (ServerException)i_exception;

            // Otherwise, create a new server exception
            ServerException newException = new ServerException(new StackTrace(1, true),
                "Valdelin.CaughtSystemException", i_exception.Message);

            // Keep the original trace.
            newException.m_trace = i_exception.StackTrace;

            return newException;
        }

        public static void RethrowSystemException(Exception i_exception)
        {
            throw WrapSystemException(i_exception);
        }

        private static string ThisSourceLocation()
        {
            return ThisSourceLocation(1);
        }

        private static string ThisSourceLocation(int i_skipFrames)
        {
            // Skips 2 + i_skipFrames frames: this method and its overload, plus any extra frames
            // requested.
            StackTrace stackTrace = new StackTrace(2 + i_skipFrames, /*fNeedFileInfo*/true);
            return ThisSourceLocation(stackTrace);
        }

        private static string ThisSourceLocation(StackTrace i_stackTrace)
        {
            StackFrame frame = i_stackTrace.GetFrame(0);

            string filename = frame.GetFileName();
            if (filename == null)
                filename = "<Unknown File>";

            // Example output: "Method Void Foo();file <Unknown File>;line 0;" when no symbols are
            // available.
            string s = string.Format("Method {0};file {1};line {2};\n",
                frame.GetMethod(),
                filename,
                frame.GetFileLineNumber());
            return s;
        }

        /// <summary>
        /// Returns the name of this method
        /// </summary>
        /// <returns>the name of this method</returns>
        public static string ThisMethodName()
        {
            return ThisMethodName(1);
        }

        /// <summary>
        /// Returns the name of this method, going back a certain number of frames
        /// in the stack
        /// </summary>
        /// <param name="i_skipFrames">number of frames to go back in stack</param>
        /// <returns>the method name</returns>
        public static string ThisMethodName(int i_skipFrames)
        {
            // ignore this frame and go back number of steps specified.
            int skipFrames = 1 + i_skipFrames;
            // Skips one extra frame for this method itself, so ThisMethodName(0) names the direct
            // caller.
            StackTrace stackTrace = new StackTrace(/*framestoskip*/skipFrames, /*fNeedFileInfo*/false);

            return stackTrace.GetFrame(0).GetMethod().Name;
        }
        #endregion

        #region Constructors and destructors
        internal void constructIError(StackTrace i_stackTrace, string i_origin, string i_id,
            params object[] i_args)
        {
            // Figure out stacktrace parameters and source location parameters
            StackTrace stackTrace = i_stackTrace;
            m_id = i_id;
            // The two skipped frames are this method and the calling constructor, so the trace
            // starts at the code that raised the error.
            if (i_stackTrace == null)
            {
                // if stacktrace is unspecified, ignore the 1st two frames as they are inside this class - 
                // constructIError() and the constructor
                stackTrace = new StackTrace(2, /*fNeedFileInfo*/true);
            }
            if (i_origin == null || i_origin.Length == 0)
                i_origin = ThisSourceLocation(stackTrace);

            m_text = Messages.FormatMessage(i_id, i_args);
            m_trace = FormatStackTrace(stackTrace, 0);
        }

        /// <summary>
        /// Formats a stack trace
        /// </summary>
        /// <param name="i_stackTrace">the stack trace</param>
        /// <param name="i_maxFrameCount">max number of frames to show - 0 to ignore</param>
        /// <returns>a user friendly representation of the stack trace</returns>
        public static string FormatStackTrace(StackTrace i_stackTrace, int i_maxFrameCount)
        {
            if (i_stackTrace == null)
                i_stackTrace = new StackTrace(1, /*fNeedFileInfo*/true);

            // Zero or negative means all frames; a "..." line is appended only when the output is
            // truncated.
            if (i_maxFrameCount <= 0 || i_maxFrameCount > i_stackTrace.FrameCount)
                i_maxFrameCount = i_stackTrace.FrameCount;

            string s = "";
            for (int iframe = 0; iframe < i_maxFrameCount; iframe++)
            {
                // A max larger than FrameCount was reduced to FrameCount above, so GetFrame
                // returns a frame here.
                StackFrame frame = i_stackTrace.GetFrame(iframe);

                string filename = frame.GetFileName();
                if (filename == null)
                    filename = "<Unknown File>";

                s += string.Format("{0};file {1};line {2};\n",
                    frame.GetMethod(),
                    filename,
                    frame.GetFileLineNumber());
            }
            if (i_maxFrameCount != i_stackTrace.FrameCount)
            {
                s += "...\n";
            }
            return s;
        }
        #endregion

        internal struct Status
        {
            public string statusId;
            public string origin;
            public DateTime time;
            public string traceText;
            public string[] parameters;

            internal Status(string i_statusId, string i_origin, DateTime i_time, string i_traceText, object[] i_parameters)
            {
                statusId = i_statusId;
                origin = i_origin;
                time = i_time;
                traceText = i_traceText;
                // Null parameters become "<null>" and the rest are stored as their ToString text;
                // a null array throws.
                parameters = new string[i_parameters.Length];
                for (int i = 0; i < i_parameters.Length; i++)
                {
                    if (i_parameters[i] == null)
                        parameters[i] = "<null>";
                    else
                        parameters[i] = i_parameters[i].ToString();
                }
            }
        }
	}
}
