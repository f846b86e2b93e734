/*
 * Checks the logging library end to end. Each test registers a uniquely named top-level logger,
 * logs through it or its children, and reads back the CSV file that this logger writes into one
 * temporary folder shared by the class. Level rules and registrations take effect on a background
 * thread, so the tests call Settle after they create loggers, change levels or register receivers,
 * and before they rely on the result. LogFile flushes all loggers before reading, because lines
 * may still be buffered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;
using Xunit;

namespace Tests.Logger
{
    // NLog's configuration is process-wide: every test uses its own top-level logger (and so its own
    // file) in one temporary log folder.
    [Collection("Logger")]
    public class LoggerTests
    {
        /// <summary>
        /// Created once, when the static fields initialise, with a random name so that separate
        /// runs do not share files.
        /// </summary>
        private static readonly string LogDirectory =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private readonly ILogConfiguration m_config = LogConfiguration.Configuration;

        public LoggerTests()
        {
            // xUnit builds a new instance for every test, so the folder is set again before each
            // test.
            m_config.SetApplicationLogDirectoryPath(LogDirectory);
        }

        private ILogger NewTopLevelLogger()
        {
            // The "N" format gives 32 hex digits without dashes, so each logger id, and with it
            // each file name, is unique.
            ILogger logger = m_config.RegisterTopLevelLogger("LoggerTest" + Guid.NewGuid().ToString("N"));
            Settle();
            return logger;
        }

        // Level rules are committed by a background thread after NLOG_COMMIT_INTERVAL.
        private static void Settle()
        {
            // Five commit intervals give the background thread time to commit the latest change.
            Thread.Sleep(5 * LoggingRuleExtensions.NLOG_COMMIT_INTERVAL);
        }

        private static string LogFile(ILogger i_topLevelLogger)
        {
            NLog.LogManager.Flush();
            string path = Path.Combine(LogDirectory, i_topLevelLogger.Id + ".csv");
            // A logger that never wrote anything has no file; returning an empty string lets the
            // Contains assertions fail instead of throwing.
            if (!File.Exists(path))
                return string.Empty;
            // FileShare.ReadWrite allows the file to be opened while the logger still holds it
            // open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void MessagesReachTheCsvFileOfTheTopLevelLogger()
        {
            ILogger logger = NewTopLevelLogger();
            ILogger child = logger.GetLogger("Net");
            Settle();

            logger.Info("job {0} of {1}", 1, 2);
            child.Warn("link down");

            string file = LogFile(logger);
            // Each line carries the level, then the logger id, then an empty field. The child's id
            // is the parent's id with ".Net" appended, and its lines go into the parent's file.
            Assert.Contains(",Info," + logger.Id + ",,", file);
            Assert.Contains("job 1 of 2", file);
            Assert.Contains(",Warn," + logger.Id + ".Net,,", file);
            Assert.Equal(logger.Id + ".Net", child.Id);
        }

        [Fact]
        public void MessagesBelowTheLevelAreDropped()
        {
            ILogger logger = NewTopLevelLogger();
            // A new top-level logger starts at kInfo, so the Debug line below is dropped.
            Assert.Equal(eLoggingLevel.kInfo, logger.GetLoggingLevel());
            logger.Debug("debug at info");
            logger.Info("info at info");

            logger.SetLoggingLevel(eLoggingLevel.kError);
            logger.Warn("warn at error");
            logger.Error("error at error");

            // kNothing drops even Fatal messages.
            logger.SetLoggingLevel(eLoggingLevel.kNothing);
            logger.Fatal("fatal at nothing");

            string file = LogFile(logger);
            Assert.DoesNotContain("debug at info", file);
            Assert.Contains("info at info", file);
            Assert.DoesNotContain("warn at error", file);
            Assert.Contains("error at error", file);
            Assert.DoesNotContain("fatal at nothing", file);
        }

        [Fact]
        public void MessagesWrittenWhileAnAsyncLevelChangeIsPendingAreKept()
        {
            ILogger logger = NewTopLevelLogger();
            logger.SetLoggingLevelAsync(eLoggingLevel.kDebug);
            // This line is logged before Settle, while the change to kDebug is still uncommitted;
            // the assertions show it still reaches the file.
            logger.Debug("written before the commit");
            Settle();

            Assert.Equal(eLoggingLevel.kDebug, logger.GetLoggingLevel());
            Assert.Contains("written before the commit", LogFile(logger));
        }

        [Fact]
        public void LevelPropagatesToChildrenOnlyWhenAsked()
        {
            ILogger logger = NewTopLevelLogger();
            ILogger child = logger.GetLogger("Disk");
            ILogger grandChild = child.GetLogger("Cache");

            // Passing true sets the level on every descendant, so the grandchild can log at Debug.
            logger.SetLoggingLevel(eLoggingLevel.kDebug, true);
            Assert.Equal(eLoggingLevel.kDebug, child.GetLoggingLevel());
            Assert.Equal(eLoggingLevel.kDebug, grandChild.GetLoggingLevel());
            grandChild.Debug("grandchild debug");

            // Without the flag only the top-level logger changes; the child keeps kDebug, so its
            // Debug line is still written.
            logger.SetLoggingLevel(eLoggingLevel.kWarn);
            Assert.Equal(eLoggingLevel.kWarn, logger.GetLoggingLevel());
            Assert.Equal(eLoggingLevel.kDebug, child.GetLoggingLevel());
            child.Debug("child debug");

            string file = LogFile(logger);
            Assert.Contains("grandchild debug", file);
            Assert.Contains("child debug", file);
        }

        [Fact]
        public void ReceiverGetsTheLinesOfItsLoggerAtItsOwnLevel()
        {
            ILogger logger = NewTopLevelLogger();
            ILogChannel channel = logger.RegisterChannel("channel" + Guid.NewGuid().ToString("N"), "test channel");
            var received = new List<LogMessageEventArgs>();
            // The receiver is tied to one logger id and has its own kWarn level. The Info line is
            // below that level and the child's Error comes from another id, so only the Warn line
            // arrives.
            ILogMessagesReceiver receiver = m_config.RegisterLogMessageReceiver(logger.Id, eLoggingLevel.kWarn);
            receiver.LogMessageEvent += e => received.Add(e);
            Settle();

            logger.Info("below the receiver");
            logger.Warn(channel, "port {0} lost", 7);
            logger.GetLogger("Child").Error("other logger");

            m_config.UnregisterLogMessageReceiver(receiver);
            // Unregistering stops delivery to the receiver but not output to the file.
            logger.Error("after unregistering");

            LogMessageEventArgs message = Assert.Single(received);
            Assert.Equal(logger.Id, message.LoggerId);
            Assert.Equal("Warn", message.Level);
            Assert.Equal("port 7 lost", message.Message);
            Assert.Equal(channel.Id, message.Channel);
            Assert.Contains("after unregistering", LogFile(logger));
        }

        [Fact]
        public void ErrorWithAnExceptionWritesTheLogExceptionText()
        {
            ILogger logger = NewTopLevelLogger();
            string line = null;
            // The level reaches the handler as an enum value, which prints as its name, for
            // example "kError".
            logger.OnLogLine += (source, level, channel, message) => line = level + "|" + message;

            SaveReport(logger);

            Assert.StartsWith("kError|Saving the report failed", line);
            Assert.Contains("report is locked", line);
            Assert.Contains("--- Inner Exception ---", line);
            Assert.Contains("disk full", line);
        }

        /// <summary>
        /// The logged line starts with the attribute's text and is followed by the exception
        /// messages; NoInlining keeps this method and WriteReport as separate stack frames.
        /// </summary>
        [LogException("Saving the report failed")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveReport(ILogger i_logger)
        {
            try
            {
                WriteReport();
            }
            catch (Exception e)
            {
                i_logger.Error(e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteReport()
        {
            // The inner exception's message appears after an "--- Inner Exception ---" marker in
            // the same logged line.
            throw new InvalidOperationException("report is locked", new IOException("disk full"));
        }
    }
}
