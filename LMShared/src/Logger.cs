/*
 * Serializes logging through one lock. SetOutputFilename and every append take m_sync, so a file
 * name set on one thread is seen by writers on others, and lines from concurrent callers of one
 * instance are appended one at a time. WriteLine and Write both end in Append, which drops the
 * text while no file name is set and swallows I/O and permission failures.
 */
using System;
using System.IO;
using System.Threading;

namespace Ixlevik.LMShared
{
    /// <summary>
    /// Appends time-stamped lines to the file set with SetOutputFilename; until a file is set,
    /// nothing is written.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly object m_sync = new object();
        private string m_fileName;

        public Logger()
        {
        }

        public void SetOutputFilename(string fileName)
        {
            lock (m_sync)
            {
                m_fileName = fileName;
            }
        }

        public void WriteLine(string format, params object[] args)
        {
            // A null args array counts as no arguments, so format is passed through unchanged
            // instead of going to string.Format.
            string text = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            Append(text);
        }

        public void Write(Exception ex)
        {
            Append(ex == null ? "Exception: (null)" : "Exception: " + ex);
        }

        private void Append(string text)
        {
            lock (m_sync)
            {
                if (string.IsNullOrEmpty(m_fileName))
                {
                    return;
                }
                // The line is local time with milliseconds, the managed thread id in brackets,
                // then the text; for example, thread 7 logging "ready" gives "<time> [7] ready"
                // plus a newline.
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                    DateTime.Now, Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine);
                try
                {
                    // Each line opens, appends to and closes the file. A missing folder raises
                    // DirectoryNotFoundException, which is an IOException and is swallowed below.
                    File.AppendAllText(m_fileName, line);
                }
                catch (IOException)
                {
                    // A log that can't be written must not stop the caller.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
