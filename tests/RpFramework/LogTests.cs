using System;
using System.IO;
using System.Linq;
using Ixlevik.RpFramework.Logging;
using Xunit;

namespace Tests.RpFramework
{
    public class LogTests
    {
        [Fact]
        public void LogWritesToTheFolderNamedByIxlevikLogFolder()
        {
            // A new random folder each run, so log files left by earlier runs cannot satisfy the
            // asserts below.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string old = Environment.GetEnvironmentVariable("IXLEVIK_LOG_FOLDER");
            Environment.SetEnvironmentVariable("IXLEVIK_LOG_FOLDER", dir);
            // Log reads the folder once, when it starts: a domain of its own starts it afresh.
            AppDomain domain = AppDomain.CreateDomain("LogTests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(WriteLines);
            }
            finally
            {
                AppDomain.Unload(domain);
                // Restored only after the domain is unloaded, so other tests see the variable as
                // it was.
                Environment.SetEnvironmentVariable("IXLEVIK_LOG_FOLDER", old);
            }

            // Every log file the pattern matches is read, however the log splits or names its
            // files.
            string text = string.Concat(Directory.GetFiles(dir, "Ixlevik.RpFramework.Server.Core.*.log").Select(File.ReadAllText));
            Assert.Contains("NOTE ", text);
            Assert.Contains("note from the test", text);
            // The test expects Debug lines to be left out at the level the log starts with, while
            // Note lines are written.
            Assert.DoesNotContain("debug line", text);
            Directory.Delete(dir, true);
        }

        private static void WriteLines()
        {
            Log.Note("note from the {0}", "test");
            Log.Debug("debug line");
        }
    }
}
