/*
 * Routes log calls through a static facade to one LogFile, which sends each entry to up to four
 * outputs. A call is first filtered by level, and for trace also by tag. It is then formatted as a
 * labelled, timestamped line and raised to LogEvent subscribers. It goes to the syslog singleton
 * when that is enabled, and is finally written under m_dataLock to a numbered segment file and,
 * optionally, to the console. Segments roll over by size, and reaching the error threshold renames
 * segment files to .error. Thread-pool jobs delete old files by age and by total size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace Ixlevik.RpFramework.Logging
{
    public static class Log
    {
        /// <summary>
        /// The single LogFile that every static method forwards to; it is assigned in the static
        /// constructor before anything can log.
        /// </summary>
        private static LogFile ms_logFile;

        /// <summary>
        /// Until this is called, syslog output is dropped, because SyslogClient.LogMessage only
        /// sends once it holds a UDP client. Calling it again closes the previous connection first.
        /// </summary>
        public static void ConnectSysLog(string syslogServer, int port = 514)
        {
            SyslogClient.Instance.Connect(syslogServer, port);
        }

        public static LogFile Instance
        {
            get { return ms_logFile; }
        }

        /// <summary>
        /// Building the LogFile reads the defaults, creates the log directory, writes the first
        /// line and queues cleanup, so the first use of Log already has an open segment.
        /// Environment check failures are logged, not rethrown, which is why ms_logFile must be
        /// assigned before the try.
        /// </summary>
        static Log()
        {
            ms_logFile = new LogFile("Ixlevik.RpFramework.Server.Core");
            try
            {
                Ixlevik.RpFramework.Runtime.EnvironmentCheck.ValidateEnvironment();
            }
            catch (Exception ex)
            {
                // Passing the message as an argument to "{0}" keeps any braces in it from being
                // parsed as format items by string.Format.
                CriticalError("{0}", ex.Message);
            }
        }

        public static void CriticalError(Exception i_ex)
        {
            ms_logFile.CriticalError(i_ex);
        }

        public static void CriticalError(string i_format, params object[] i_args)
        {
            ms_logFile.CriticalError(i_format, i_args);
        }

        public static void Error(Exception i_ex)
        {
            ms_logFile.Error(i_ex);
        }

        public static void Error(string i_format, params object[] i_args)
        {
            ms_logFile.Error(i_format, i_args);
        }

        public static void Warning(Exception i_ex)
        {
            ms_logFile.Warning(i_ex);
        }

        public static void Warning(string i_format, params object[] i_args)
        {
            ms_logFile.Warning(i_format, i_args);
        }

        public static void Info(Exception i_ex)
        {
            ms_logFile.Info(i_ex);
        }

        public static void Info(string i_format, params object[] i_args)
        {
            ms_logFile.Info(i_format, i_args);
        }

        public static void Note(string i_format, params object[] i_args)
        {
            ms_logFile.Note(i_format, i_args);
        }

        public static void Debug(Exception i_ex)
        {
            ms_logFile.Debug(i_ex);
        }

        public static void Debug(string i_format, params object[] i_args)
        {
            ms_logFile.Debug(i_format, i_args);
        }

        public static void Trace(string i_tag, Exception i_ex)
        {
            ms_logFile.Trace(i_tag, i_ex);
        }

        public static void Trace(string i_tag, string i_format, params object[] i_args)
        {
            ms_logFile.Trace(i_tag, i_format, i_args);
        }

        public static bool TraceEnabled(string i_tag)
        {
            return ms_logFile.TraceEnabled(i_tag);
        }
    }

    /// <summary>
    /// Carries one entry to LogEvent subscribers. StackTrace holds the exception's stack for
    /// exception overloads and is an empty string for formatted ones.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public DateTime When;
        public readonly string TraceTag;
        public readonly eLogLevel Level;
        public readonly string Message;
        public readonly string StackTrace;

        public LogEventArgs(DateTime when, string traceTag, eLogLevel level, string message, string stackTrace)
        {
            When = when;
            TraceTag = traceTag;
            Level = level;
            Message = message;
            StackTrace = stackTrace;
        }
    }

    /// <summary>
    /// Holds per-process logging state. Segment file names include the process id and AppDomain id,
    /// so processes sharing the log directory write to distinct files.
    /// </summary>
    public sealed class LogFile
    {
        /// <summary>
        /// A trace tag that, once added, turns on tracing for every tag.
        /// </summary>
        const string kTraceAll = "TRACE_ALL";

        const string kLogDirectory = "LogDirectory";
        const string kLogTraceTags = "LogTraceTags";
        const string kLogLevel = "LogLevel";
        const string kLogUseConsole = "LogUseConsole";
        const string kLogStackTrace = "LogStackTrace";
        const string kLogMaxBackupsMb = "LogMaxBackupsMb";
        const string kLogMaxSizeMb = "LogMaxSizeMb";
        const string kLogErrorThreshold = "LogErrorThreshold";
        const string kKeepErrorsDays = "KeepErrorsDays";

        /// <summary>
        /// Level labels are padded to five characters so the timestamp column lines up across
        /// entries.
        /// </summary>
        const string kCritical = "FATAL";
        const string kError = "ERROR";
        const string kWarning = "WARN ";
        const string kTrace = "TRACE";
        const string kInfo = "INFO ";
        const string kDebug = "DEBUG";
        const string kNote = "NOTE ";

        const int kDefLogMaxSizeMb = 4;
        const int kDefLogMaxBackupsMb = 200;
        /// <summary>
        /// 1024 × 1024, so the defaults come to 4,194,304 bytes per segment and 209,715,200 bytes
        /// for all backups.
        /// </summary>
        const long kMb = 1048576L;

        /// <summary>
        /// An entry is written only when this level is at or above the entry's own level, so a
        /// larger value lets more entries through.
        /// </summary>
        eLogLevel m_logLevel = eLogLevel.kInfo;
        bool m_useConsole;
        bool m_useLogFile = true;
        bool m_useSysLog = true;
        bool m_traceAll;
        bool m_logStackTrace = true;
        string m_logDirectory;
        string m_logFileName;
        private TextWriter m_writer;
        private int m_processId;
        private int m_domainId;
        /// <summary>
        /// Starts at 0 and is incremented before each file is opened, so the first segment is 1.
        /// </summary>
        private int m_currentSegment;
        /// <summary>
        /// Counted in characters plus two per line, not in encoded bytes.
        /// </summary>
        private long m_currentSegmentSize;
        /// <summary>
        /// Counts critical entries in the current segment and is reset whenever a segment rolls
        /// over.
        /// </summary>
        private int m_currentErrorCount;
        private Hashtable m_traceTags = new System.Collections.Hashtable();
        /// <summary>
        /// Separate locks keep trace-tag lookups from waiting behind file writes.
        /// </summary>
        private object m_dataLock = new object();
        private object m_traceLock = new object();
        /// <summary>
        /// These starting values are replaced by SetDefaults when the constructor calls ReadConfig.
        /// </summary>
        private long m_maxBackupsSize = 100000000L;
        private long m_maxLogSize = 4000000L;
        /// <summary>
        /// The count is at least 1 after incrementing, so -1 means the threshold is never reached.
        /// </summary>
        private int m_errorThreshold = -1;
        private int m_errorKeepDays = 30;
        private DateTime m_lastUpdate = DateTime.Now;
        private bool m_logMilliseconds = true;

        /// <summary>
        /// Invoked synchronously on the logging thread before the file write. An exception from a
        /// handler reaches the caller, and that line is not written.
        /// </summary>
        public LogEventHandler LogEvent;
        public EventHandler LogConfigChangedEvent;

        /// <summary>
        /// Order matters: the ids feed every file name, and ReadConfig sets and creates the
        /// directory before the first Write opens segment 1.
        /// </summary>
        public LogFile(string i_filename)
        {
            m_logFileName = i_filename;

            m_processId = Process.GetCurrentProcess().Id;
            m_domainId = AppDomain.CurrentDomain.Id;

            ReadConfig();
            
            Write(string.Empty, eLogLevel.kInfo, "Process {0} started", false, Process.GetCurrentProcess().ProcessName);
            System.Threading.ThreadPool.QueueUserWorkItem(CleanupOldLogs);
        }

        /// <summary>
        /// Values from -1 to 7 are cast directly. Anything else becomes kAll; for example, 9 gives
        /// kAll.
        /// </summary>
        public void SetLogLevel(int i_level)
        {
            if (i_level >= -1 && i_level <= 7)
                m_logLevel = (eLogLevel)i_level;
            else
                m_logLevel = eLogLevel.kAll;
            EmitConfigChangedEvent();
        }

        public eLogLevel Level
        {
            get
            {
                return m_logLevel;
            }
            set
            {
                m_logLevel = value;
                EmitConfigChangedEvent();
            }
        }

        public bool UseConsole
        {
            get
            {
                return m_useConsole;
            }
            set
            {
                m_useConsole = value;
            }
        }

        public bool UseLogFile
        {
            get
            {
                return m_useLogFile;
            }
            set
            {
                m_useLogFile = value;
            }
        }

        public bool UseSysLog
        {
            get
            {
                return m_useSysLog;
            }
            set
            {
                m_useSysLog = value;
            }
        }

        public bool LogMilliseconds
        {
            get
            {
                return m_logMilliseconds;
            }
            set
            {
                m_logMilliseconds = value;
            }
        }

        /// <summary>
        /// Adds to the existing tags rather than replacing them. "a; b" adds the keys "a" and "b",
        /// trimmed. Null or empty input adds nothing but still recomputes m_traceAll and raises the
        /// change event.
        /// </summary>
        public void TraceTags(string i_tags)
        {
            lock (m_traceLock)
            {
                if (!string.IsNullOrEmpty(i_tags))
                {
                    var tokens = i_tags.Split(';');
                    foreach (var s in tokens)
                        m_traceTags[s.Trim()] = s;
                }
                m_traceAll = m_traceTags.Contains(kTraceAll);
            }
            EmitConfigChangedEvent();
        }

        public void ClearTracingTags()
        {
            lock (m_traceLock)
            {
                m_traceTags.Clear();
                m_traceAll = false;
            }
            EmitConfigChangedEvent();
        }

        /// <summary>
        /// Keys are joined with ';' in Hashtable order, which is not the order in which they were
        /// added.
        /// </summary>
        public string GetTraceTags()
        {
            lock (m_traceLock)
            {
                string ret = string.Empty;
                foreach (string s in m_traceTags.Keys)
                {
                    if (ret.Length != 0)
                        ret += ";";
                    ret += s;
                }
                return ret;
            }
        }

        /// <summary>
        /// Level -1 silences even critical entries. Only critical entries pass true, so only they
        /// count toward the error threshold.
        /// </summary>
        public void CriticalError(Exception i_ex)
        {
            if (m_logLevel >= 0)
                Write(string.Empty, eLogLevel.kCritical, i_ex, true);
        }

        public void CriticalError(string i_format, params object[] i_args)
        {
            if (m_logLevel >= 0)
                Write(string.Empty, eLogLevel.kCritical, i_format, true, i_args);
        }

        public void Error(Exception i_ex)
        {
            if (m_logLevel >= eLogLevel.kError)
                Write(string.Empty, eLogLevel.kError, i_ex, false);
        }

        public void Error(string i_format, params object[] i_args)
        {
            if (m_logLevel >= eLogLevel.kError)
                Write(string.Empty, eLogLevel.kError, i_format, false, i_args);
        }

        public void Warning(Exception i_ex)
        {
            if (m_logLevel >= eLogLevel.kWarning)
                Write(string.Empty, eLogLevel.kWarning, i_ex, false);
        }

        public void Warning(string i_format, params object[] i_args)
        {
            if (m_logLevel >= eLogLevel.kWarning)
                Write(string.Empty, eLogLevel.kWarning, i_format, false, i_args);
        }

        public void Note(string i_format, params object[] i_args)
        {
            if (m_logLevel >= eLogLevel.kNote)
                Write(string.Empty, eLogLevel.kNote, i_format, false, i_args);
        }

        public void Info(Exception i_ex)
        {
            if (m_logLevel >= eLogLevel.kInfo)
                Write(string.Empty, eLogLevel.kInfo, i_ex, false);
        }

        public void Info(string i_format, params object[] i_args)
        {
            if (m_logLevel >= eLogLevel.kInfo)
                Write(string.Empty, eLogLevel.kInfo, i_format, false, i_args);
        }

        public void Debug(Exception i_ex)
        {
            if (m_logLevel >= eLogLevel.kDebug)
                Write(string.Empty, eLogLevel.kDebug, i_ex, false);
        }

        public void Debug(string i_format, params object[] i_args)
        {
            if (m_logLevel >= eLogLevel.kDebug)
                Write(string.Empty, eLogLevel.kDebug, i_format, false, i_args);
        }

        public void Trace(string i_tag, Exception i_ex)
        {
            if (m_logLevel >= eLogLevel.kTrace && TraceEnabled(i_tag))
                Write(i_tag, eLogLevel.kTrace, i_ex, false);
        }

        public void Trace(string i_tag, string i_format, params object[] i_args)
        {
            if (m_logLevel >= eLogLevel.kTrace && TraceEnabled(i_tag))
                Write(i_tag, eLogLevel.kTrace, i_format, false, i_args);
        }

        public bool TraceEnabled(string i_tag)
        {
            lock (m_traceLock)
            {
                return m_traceAll || m_traceTags.Contains(i_tag);
            }
        }

        /// <summary>
        /// Input must start with a digit, so negative values fall back to the default. An
        /// overflowing number such as "99999999999" yields 0, because TryParse writes 0 on failure.
        /// </summary>
        private static int ToInt(string i_value, int i_default)
        {
            var ret = i_default;
            if (!string.IsNullOrEmpty(i_value) && char.IsDigit(i_value[0]))
                int.TryParse(i_value, out ret);
            return ret;
        }

        private static long ToLong(string i_value, long i_default)
        {
            var ret = i_default;
            if (!string.IsNullOrEmpty(i_value) && char.IsDigit(i_value[0]))
                long.TryParse(i_value, out ret);
            return ret;
        }

        /// <summary>
        /// Lowercasing lets "TRUE" parse. XmlConvert accepts true, false, 1 and 0, and any other
        /// text keeps the default.
        /// </summary>
        private static bool ToBool(string i_value, bool i_default)
        {
            bool ret = i_default;
            if (!string.IsNullOrEmpty(i_value))
                try
                {
                    ret = System.Xml.XmlConvert.ToBoolean(i_value.ToLower());
                }
                catch (FormatException) { }
            return ret;
        }

        /// <summary>
        /// With stack traces on, the line uses ex.ToString(), which includes type, stack and inner
        /// exceptions. The event and syslog receive only ex.Message.
        /// </summary>
        private void Write(string tag, eLogLevel i_type, Exception ex, bool i_error)
        {
            LogEventHandler handler = LogEvent;
            DateTime when = DateTime.Now;
            // Local time as month/day and time with no year; milliseconds are added when
            // LogMilliseconds is set.
            string strWhen = LogMilliseconds ? when.ToString("MM/dd HH:mm:ss.fff") : when.ToString("MM/dd HH:mm:ss");
            string output;

            if (m_logStackTrace)
                output = string.Format("{0} {1}: {2}", ToStringLevel(i_type), strWhen, ex);
            else
                output = string.Format("{0} {1}: {2}", ToStringLevel(i_type), strWhen, ex.Message);

            if (handler != null)
                handler(this, new LogEventArgs(when, tag, i_type, ex.Message, ex.StackTrace));

            if (m_useSysLog)
                SyslogClient.Instance.LogMessage(when, ToSysLogLevel(i_type), ex.Message, tag);

            Write(output, i_error);
        }

        private void Write(string tag, eLogLevel i_type, string i_format, bool i_error, params object[] i_args)
        {
            LogEventHandler handler = LogEvent;
            DateTime when = DateTime.Now;
            string strWhen = LogMilliseconds ? when.ToString("MM/dd HH:mm:ss.fff") : when.ToString("MM/dd HH:mm:ss");
            // A literal brace in i_format throws FormatException here, before the event, syslog or
            // file see anything.
            string message = string.Format(i_format, i_args);
            string output = string.Format("{0} {1}: {2}", ToStringLevel(i_type), strWhen, message);
           
            if (handler != null)
                handler(this, new LogEventArgs(when, tag, i_type, message, string.Empty));

            if (m_useSysLog)
                SyslogClient.Instance.LogMessage(when, ToSysLogLevel(i_type), message, tag);

            Write(output, i_error);
        }

        /// <summary>
        /// Trace and Info both map to Informational, and unknown levels to Error. SyslogClient's
        /// default mask excludes Informational and Debug, so those are not sent unless the mask is
        /// changed.
        /// </summary>
        private static SyslogClient.Severity ToSysLogLevel(eLogLevel level)
        {
            switch (level)
            {
                case eLogLevel.kCritical:
                    return SyslogClient.Severity.Critical;
                case eLogLevel.kError:
                    return SyslogClient.Severity.Error;
                case eLogLevel.kWarning:
                    return SyslogClient.Severity.Warning;
                case eLogLevel.kTrace:
                    return SyslogClient.Severity.Informational;
                case eLogLevel.kDebug:
                    return SyslogClient.Severity.Debug;
                case eLogLevel.kInfo:
                    return SyslogClient.Severity.Informational;
                case eLogLevel.kNote:
                    return SyslogClient.Severity.Notice;
                default:
                    return SyslogClient.Severity.Error;
            }
        }

        private static string ToStringLevel(eLogLevel level)
        {
            switch (level)
            {
                case eLogLevel.kCritical:
                    return kCritical;
                case eLogLevel.kError:
                    return kError;
                case eLogLevel.kWarning:
                    return kWarning;
                case eLogLevel.kTrace:
                    return kTrace;
                case eLogLevel.kDebug:
                    return kDebug;
                case eLogLevel.kInfo:
                    return kInfo;
                case eLogLevel.kNote:
                    return kNote;
                default:
                    return kError;
            }
        }

        /// <summary>
        /// Runs under m_dataLock and opens a segment if none is open. Once the running size passes
        /// m_maxLogSize, the writer is closed so the next call opens the next segment. A segment
        /// therefore ends slightly over the limit, for example on the line that takes 4,194,300
        /// past 4,194,304.
        /// </summary>
        private void Write(string i_message, bool i_error)
        {
            try
            {
                lock (m_dataLock)
                {
                    EnsureOpen();

                    // If no file could be opened, the line is dropped here and is not echoed to
                    // the console either.
                    if (m_writer != null)
                    {
                        if (m_useLogFile)
                            m_writer.WriteLine(i_message);
                        if (m_useConsole)
                            Console.WriteLine(i_message);

                        // IncrementErrors takes m_dataLock again, which is allowed because the
                        // same thread already holds it.
                        if (i_error)
                            IncrementErrors();

                        m_currentSegmentSize += i_message.Length + 2;
                        if (m_currentSegmentSize > m_maxLogSize)
                        {
                            m_currentErrorCount = 0;
                            m_currentSegmentSize = 0;
                            m_writer.Close();
                            m_writer = null;
                        }
                    }
                }
            }
            catch (System.IndexOutOfRangeException)
            {
            }
            catch (System.ObjectDisposedException)
            {
                if (m_useConsole)
                    Console.WriteLine(i_message);
                // Discarding the disposed writer makes the next call open a fresh segment.
                m_writer = null;
            }
        }

        /// <summary>
        /// Fires once per segment, when the count equals the threshold exactly. With threshold 3 in
        /// segment 2, the third critical entry renames ".1.log" to ".1.error" and ".2.log" to
        /// ".2.error". Writing then continues in append mode into ".2.error". In segment 1, the
        /// segment-0 names do not exist, so only the current file moves.
        /// </summary>
        private void IncrementErrors()
        {
            lock (m_dataLock)
            {
                m_currentErrorCount++;
                if (m_currentErrorCount == m_errorThreshold && m_writer != null)
                {
                    m_writer.Close();
                    m_writer = null;
                    var fileName = GetLogFileName(m_currentSegment - 1);
                    var nextFileName = GetLogFileName(m_currentSegment);
                    var errorFileName = GetErrorLogFileName(m_currentSegment - 1);
                    var nextErrorFileName = GetErrorLogFileName(m_currentSegment);
                    try
                    {
                        if (!File.Exists(errorFileName) && File.Exists(fileName))
                            File.Move(fileName, errorFileName);
                        File.Move(nextFileName, nextErrorFileName);
                        StreamWriter w = new StreamWriter(nextErrorFileName, true);
                        w.AutoFlush = true;
                        m_writer = TextWriter.Synchronized(w);
                    }
                    catch (Exception ex)
                    {
                        // After a failed rename m_writer stays null, so the next Write opens a new
                        // segment.
                        Console.Error.WriteLine(ex);
                    }
                }
            }
        }

        private void EmitConfigChangedEvent()
        {
            // Copying the handler first means an unsubscribe on another thread cannot null it
            // between the check and the call.
            EventHandler handler = LogConfigChangedEvent;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// Sums the sizes of this name's .log files and deletes the oldest first, by UTC write
        /// time, until the total is within m_maxBackupsSize. Files sharing one timestamp share one
        /// SortedList key, so only the last one read can be deleted, though both count toward the
        /// total.
        /// </summary>
        private void CleanupLogs(object i_ob)
        {
            string[] files;
            try
            {
                files = Directory.GetFiles(m_logDirectory, m_logFileName + "*.log*");
            }
            catch { return; }
            SortedList m_fileDates = new SortedList();
            long totalSize = 0;
            foreach (var f in files)
                try
                {
                    FileInfo nfo = new FileInfo(f);
                    var dt = nfo.LastWriteTimeUtc;
                    m_fileDates[dt] = nfo;
                    totalSize += nfo.Length;
                }
                catch { }
            for (int index = 0; index < m_fileDates.Count && totalSize > m_maxBackupsSize; index++)
            {
                var nfo = m_fileDates.GetByIndex(index) as FileInfo;
                try
                {
                    File.Delete(nfo.FullName);
                    totalSize -= nfo.Length;
                }
                catch { }
            }
        }

        /// <summary>
        /// ReadConfig starts from SetDefaults, so a reload resets the level to Info and clears
        /// trace tags set at run time.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            var threshold = DateTime.Now.Subtract(new TimeSpan(0, 0, 2));
            m_lastUpdate = DateTime.Now;

            int retryCount = 0;
            for (bool retry = true; retry; )
            {
                try
                {
                    retry = false;
                }
                catch (Exception ex)
                {
                    if (retryCount < 3)
                    {
                        retry = true;
                        retryCount++;
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                        Console.Error.WriteLine(ex);
                }
            }
            // reload configuration
            Write(string.Empty, eLogLevel.kInfo, "Reload configuration", false);
            ReadConfig();
        }

        // try find a system-wide location for data
        private string GetBaseDataFolder()
        {
            // Either environment folder is created if missing. Any failure, such as a directory
            // that cannot be created, falls back to "rpf_logs" under the temp path.
            try
            {
                string p = Environment.GetEnvironmentVariable("IXLEVIK_LOG_FOLDER_PINNED");
                if ((p != null) && (p.Length != 0))
                {
                    DirectoryInfo di = new DirectoryInfo(p);
                    if (!di.Exists)
                        di.Create();
                    return p;
                }
                p = Environment.GetEnvironmentVariable("IXLEVIK_LOG_FOLDER");
                if ((p != null) && (p.Length != 0))
                {
                    DirectoryInfo di = new DirectoryInfo(p);
                    if (!di.Exists)
                        di.Create();
                    return p;
                }
            }
            catch (Exception) { }

            return Path.Combine(Path.GetTempPath(), "rpf_logs");
        }

        /// <summary>
        /// UseLogFile, UseSysLog and LogMilliseconds are not reset here and keep their current
        /// values across reloads.
        /// </summary>
        private void SetDefaults()
        {
            lock (m_traceLock)
            {
                m_traceTags.Clear();
            }
            lock (m_dataLock)
            {
                m_logDirectory = GetBaseDataFolder();
                m_logLevel = eLogLevel.kInfo;
                m_useConsole = false;
                m_logStackTrace = true;
                m_maxBackupsSize = kDefLogMaxBackupsMb * kMb;
                m_maxLogSize = kDefLogMaxSizeMb * kMb;
                m_errorThreshold = -1;
                m_errorKeepDays = 30;
            }
        }

        /// <summary>
        /// Zero sizes are restored to the defaults. A failure to create the directory escapes the
        /// LogFile constructor and therefore the Log static constructor.
        /// </summary>
        private void ReadConfig(string i_prefix)
        {
            if (m_maxLogSize == 0)
                m_maxLogSize = kDefLogMaxSizeMb * kMb;
            if (m_maxBackupsSize == 0)
                m_maxBackupsSize = kDefLogMaxBackupsMb * kMb;

            if (!Directory.Exists(m_logDirectory))
            {
                Directory.CreateDirectory(m_logDirectory);
            }
        }

        private void ReadConfig()
        {
            SetDefaults();
            ReadConfig("");
            ReadConfig(m_logFileName + ".");
        }

        /// <summary>
        /// Deletes files matching the mask whose local last-write time is older than
        /// m_errorKeepDays. Failures on single files or on the directory are ignored.
        /// </summary>
        private void CleanupOldLogs(string mask)
        {
            try
            {
                string[] old = Directory.GetFiles(m_logDirectory, mask);
                TimeSpan keepDays = new TimeSpan(m_errorKeepDays, 0, 0, 0);
                DateTime threshold = System.DateTime.Now.Subtract(keepDays);
                foreach (string oldFile in old)
                    try
                    {
                        DateTime modTime = File.GetLastWriteTime(oldFile);
                        if (modTime < threshold)
                            File.Delete(oldFile);
                    }
                    catch { }
            }
            catch { }
        }

        /// <summary>
        /// The .error mask is limited to this log name, but "*.log" and "*.csv" match any file in
        /// the directory, including other processes' logs.
        /// </summary>
        private void CleanupOldLogs(object i_ob)
        {
            CleanupOldLogs(m_logFileName + ".*.error");
            CleanupOldLogs("*.log");
            CleanupOldLogs("*.csv");
        }

        /// <summary>
        /// For example, pid 4120, domain 1 and segment 2 give
        /// "Ixlevik.RpFramework.Server.Core.4120.1.2.log" inside m_logDirectory.
        /// </summary>
        private string GetLogFileName(int i_segment)
        {
            string logFile = string.Format("{0}.{1}.{2}.{3}.log", m_logFileName, m_processId, m_domainId, i_segment);
            return Path.Combine(m_logDirectory, logFile);
        }

        private string GetErrorLogFileName(int i_segment)
        {
            string logFile = string.Format("{0}.{1}.{2}.{3}.error", m_logFileName, m_processId, m_domainId, i_segment);
            return Path.Combine(m_logDirectory, logFile);
        }

        /// <summary>
        /// The caller must hold m_dataLock. The segment number advances even when opening fails, so
        /// that number is skipped. The file is overwritten rather than appended, AutoFlush pushes
        /// each line out at once, and each new segment queues a size-based cleanup.
        /// </summary>
        private void EnsureOpen()
        {
            if (m_writer == null)
            {
                string fileName = GetLogFileName(++m_currentSegment);
                try
                {
                    StreamWriter w = new StreamWriter(fileName, false);
                    w.AutoFlush = true;
                    m_writer = TextWriter.Synchronized(w);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                System.Threading.ThreadPool.QueueUserWorkItem(CleanupLogs);
            }
        }

    }
}
