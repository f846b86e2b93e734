using System;
using System.IO;
using System.Threading;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;

// Logs through a top-level logger "Example" and its child "Example.Worker" into logs/Example.csv
// beside the program (the target of NLog.config), prints what a message receiver of the child
// gets, then the file.
class Program
{
    static void Main()
    {
        ILogConfiguration config = LogConfiguration.Configuration;
        string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
        string logFile = Path.Combine(logDirectory, "Example.csv");
        File.Delete(logFile);
        config.SetApplicationLogDirectoryPath(logDirectory);

        ILogger app = config.RegisterTopLevelLogger("Example");
        ILogger worker = app.GetLogger("Worker");
        ILogMessagesReceiver receiver = config.RegisterLogMessageReceiver(worker.Id, eLoggingLevel.kWarn);
        receiver.LogMessageEvent += e => Console.WriteLine("received: {0} {1} {2}", e.LoggerId, e.Level, e.Message);
        // New level rules are committed in the background after this interval.
        Thread.Sleep(3 * LoggingRuleExtensions.NLOG_COMMIT_INTERVAL);

        app.Info("started at level {0}", app.GetLoggingLevel());
        worker.Debug("left out: the worker logs at Info");
        worker.Info("job {0} of {1}", 1, 2);
        app.SetLoggingLevel(eLoggingLevel.kDebug, true);
        worker.Debug("kept: Debug was set on the top-level logger and its children");
        worker.Warn("job {0} is slow", 2);
        app.SetLoggingLevel(eLoggingLevel.kError, true);
        worker.Warn("left out of the file at level Error, the receiver still listens at Warn");
        worker.Error("job {0} failed", 2);

        NLog.LogManager.Flush();
        Console.WriteLine("{0}:", logFile);
        Console.Write(File.ReadAllText(logFile));
    }
}
