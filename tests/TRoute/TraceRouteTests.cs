/*
 * Checks TraceRoute.DoWork against a file named "-traceroute" in the working directory. Each test
 * runs inside a fresh temporary directory and restores the previous one in a finally. The
 * WorkingDirectory collection keeps these tests from running at the same time as others in that
 * collection that change the current directory.
 */
using System.IO;
using TRoute;
using Xunit;

namespace Tests.TRoute
{
    [Collection("WorkingDirectory")]
    public class TraceRouteTests
    {
        [Fact]
        public void HopsForEachListedHostAndTheFileIsGone()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string old = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(dir);
                // A name that does not resolve is skipped.
                File.WriteAllLines("-traceroute", new[] { "127.0.0.1", "nonexistent.invalid", "localhost" });
                string trace = new TraceRoute().DoWork();
                Assert.Equal("127.0.0.1\n127.0.0.1\n", trace.Replace("::1", "127.0.0.1"));
                Assert.False(File.Exists("-traceroute"));
            }
            finally { Directory.SetCurrentDirectory(old); }
        }

        [Fact]
        public void NoFileMeansNoChassis()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string old = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(dir);
                // With no file present, DoWork returns this message instead of a trace.
                Assert.Equal("No chassis connected to this client", new TraceRoute().DoWork());
            }
            finally { Directory.SetCurrentDirectory(old); }
        }
    }
}
