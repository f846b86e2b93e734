using System;

namespace Ixlevik.LMShared
{
    /// <summary>
    /// The licence manager's log: one line per call. The format is applied only when arguments
    /// are given, so raw text with braces can be written as it is.
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string format, params object[] args);
        void Write(Exception ex);
    }
}
