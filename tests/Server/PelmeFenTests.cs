/*
 * Runs the PelmeFen server as a separate process and checks it from outside. PelmeFenStartTests
 * starts it with various command lines and checks the exit code, the console output and the port
 * it listens on. PelmeFenServeTests shares a single server that PelmeFenFixture starts with three
 * -load entries, and talks to it over TCP through RawClient. The fixture compiles a plug-in into a
 * temporary folder before starting the server, and deletes that folder after disposing the server.
 * Object ids returned by the server are prefixed with "ts/" to form the address used in later
 * calls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace Tests.Server
{
    /// <summary>The command line of PelmeFen, through StartUp's own parsing.</summary>
    public class PelmeFenStartTests
    {
        /// <summary>
        /// Help is not treated as an error: it exits with 2, unlike the 1 that wrong options give,
        /// and its usage text lists -load.
        /// </summary>
        [Fact]
        public void HelpPrintsTheUsageAndExitsWith2()
        {
            using (PelmeFen server = new PelmeFen("-help"))
            {
                Assert.Equal(2, server.WaitExit());
                Assert.Contains("PelmeFen.exe [options]", server.Output);
                Assert.Contains("-load", server.Output);
            }
        }

        /// <summary>
        /// Each row pairs a command line with a fragment of the error it must print; the last row
        /// checks that a bare word with no leading dash is rejected instead of being read as a
        /// value.
        /// </summary>
        [Theory]
        [InlineData("-nope", "Unknown argument: -nope")]
        [InlineData("-debug -level", "Expecting value for : -level")]
        [InlineData("-level two", "not in a correct format")]
        [InlineData("debug", "Unexpected value: debug")]
        public void AWrongOptionPrintsTheErrorAndUsageAndExitsWith1(string i_arguments, string i_error)
        {
            // Both the error and the usage must appear, so the usage is printed on every parse
            // failure, not only for -help.
            using (PelmeFen server = new PelmeFen(i_arguments))
            {
                Assert.Equal(1, server.WaitExit());
                Assert.Contains(i_error, server.Output);
                Assert.Contains("PelmeFen.exe [options]", server.Output);
            }
        }

        [Fact]
        public void ItListensOnTheFirstFreePortFrom5768()
        {
            // Takes the first free port itself, so the server must move on to the next free one.
            int taken = nextFreePort(5768);
            // The blocker listens on all addresses, like the probe in nextFreePort, so the later
            // scan also sees its port as taken.
            TcpListener blocker = new TcpListener(IPAddress.Any, taken);
            blocker.Start();
            // The finally releases the port even when an assertion fails.
            try
            {
                using (PelmeFen server = new PelmeFen("-debug"))
                {
                    int port = server.WaitReady();
                    // Other programs may hold ports too: every port it skipped must be taken.
                    Assert.True(port > taken);
                    // Scanning from taken+1 with port as the limit returns port only if every port
                    // in between is busy; for example, taken 5768 and a server on 5770 pass only
                    // when 5769 cannot be listened on.
                    Assert.Equal(port, nextFreePort(taken + 1, port));
                    // A Ping with no result checks that the reported port really accepts calls.
                    using (RawClient client = new RawClient(port))
                        client.Invoke(RawClient.ServerAddress, RawClient.ServerType, "Ping");
                }
            }
            finally
            {
                blocker.Stop();
            }
        }

        [Fact]
        public void DebugLevelAndTraceSetTheLog()
        {
            // StartUp traces "KUKU" under the tag TEST: it shows only at level 5 (trace) with the tag on,
            // and -debug puts it on the console.
            using (PelmeFen server = new PelmeFen("-debug -level 5 -trace TEST"))
            {
                server.WaitFor("TRACE .*: KUKU");
                server.WaitReady();
            }
            // Without -level 5 the same tag lets nothing through; waiting for ready first means
            // startup, where KUKU would be traced, is over before the output is checked.
            using (PelmeFen server = new PelmeFen("-debug -trace TEST"))
            {
                server.WaitReady();
                Assert.DoesNotContain("KUKU", server.Output);
            }
        }

        /// <summary>The first port from i_from that can be listened on, or i_to when none before it can.</summary>
        private static int nextFreePort(int i_from, int i_to = int.MaxValue)
        {
            // Ports are tried in rising order, and a SocketException from Start moves on to the
            // next one.
            for (int port = i_from; port < i_to; port++)
            {
                try
                {
                    // The probe is stopped at once, so the result is a port that was free when
                    // checked, not one that is kept reserved.
                    TcpListener probe = new TcpListener(IPAddress.Any, port);
                    probe.Start();
                    probe.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
            // With the default limit this is reached only when no port below int.MaxValue could be
            // listened on.
            return i_to;
        }
    }

    /// <summary>
    /// One PelmeFen started with -debug -load of a file that is no assembly, of an assembly that is
    /// no RPF plug-in (it does not reference the server core) and of a plug-in.
    /// </summary>
    public sealed class PelmeFenFixture : IDisposable
    {
        /// <summary>
        /// Port is the one the server reported ready on; PluginPath is the compiled plug-in, whose
        /// folder also holds Broken.dll.
        /// </summary>
        internal readonly PelmeFen Server;
        public readonly int Port;
        public readonly string PluginPath;

        public PelmeFenFixture()
        {
            // A random name keeps concurrent or leftover runs from sharing a folder.
            string folder = Path.Combine(Path.GetTempPath(), "pelmefen-plugin-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            PluginPath = PelmeFen.CompilePlugin(folder);
            string bad = Path.Combine(folder, "Broken.dll");
            // Plain text under a .dll name gives the loader a file that is not an assembly.
            File.WriteAllText(bad, "not an assembly");
            // This assembly sits beside the tests and can be loaded, but it references nothing of
            // the server core.
            string other = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xunit.abstractions.dll");
            // All three paths go into one -load value, separated by semicolons and quoted so that
            // a temp path with spaces stays a single argument.
            Server = new PelmeFen("-debug -load \"" + bad + ";" + other + ";" + PluginPath + "\"");
            try
            {
                Port = Server.WaitReady();
            }
            catch
            {
                // xunit disposes no fixture whose constructor failed.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            // Deleting recursively removes Broken.dll together with the plug-in.
            Directory.Delete(Path.GetDirectoryName(PluginPath), true);
        }
    }

    /// <summary>Calls to a running PelmeFen over TCP.</summary>
    public class PelmeFenServeTests : IClassFixture<PelmeFenFixture>
    {
        /// <summary>
        /// These constants come from RawClient, so the tests and the client agree on the server
        /// object's address and type.
        /// </summary>
        private const string Srv = RawClient.ServerAddress;
        private const string SrvType = RawClient.ServerType;
        private const string EchoType = "TestPlugin.Echo";
        private readonly PelmeFenFixture m_fixture;

        public PelmeFenServeTests(PelmeFenFixture i_fixture)
        {
            m_fixture = i_fixture;
        }

        [Fact]
        public void ALoadedPluginAnswersACallAndOtherFilesAreSkipped()
        {
            // The broken file is logged as an error before the server gets ready.
            string output = m_fixture.Server.Output;
            // The index of "Ready on port" is the upper bound, so the check fails both when no
            // ERROR line exists (IndexOf gives -1) and when it appears after readiness.
            Assert.InRange(output.IndexOf("ERROR "), 0, output.IndexOf("Ready on port"));
            using (RawClient client = new RawClient(m_fixture.Port))
            {
                // CreateObject takes the type name and a second string and returns the new
                // object's id as its first output; "ts/" plus that id addresses the object in
                // later calls.
                string id = client.Invoke(Srv, SrvType, "CreateObject",
                    RawClient.In("string", EchoType), RawClient.In("string", "1"), RawClient.Out("Ixlevik.RpFramework.XProtocolObject"))[0];
                Assert.Equal("echo!", client.Invoke("ts/" + id, EchoType, "Say", RawClient.In("string", "echo!"), RawClient.Out("string"))[0]);

                // Call returns the whole reply element rather than output strings, so the plug-in
                // list can be searched as raw XML.
                XmlElement plugins = client.Call(Srv, SrvType, "GetLoadedPlugins", RawClient.Out("Ixlevik.RpFramework.XPServerRemote+PluginInfoList"));
                // Only the real plug-in may be listed: the unreadable file and the assembly
                // without the core must both be absent.
                Assert.Contains(m_fixture.PluginPath, plugins.InnerXml);
                Assert.DoesNotContain("Broken.dll", plugins.InnerXml);
                Assert.DoesNotContain("xunit.abstractions", plugins.InnerXml);
            }
        }

        [Fact]
        public void ServerRemotePingsAndGivesTheCoreVersion()
        {
            // Ping has no outputs, so Invoke returns an empty array.
            using (RawClient client = new RawClient(m_fixture.Port))
                Assert.Empty(client.Invoke(Srv, SrvType, "Ping"));
            // A connection that opens with the byte 0xAB talks in compressed chunks both ways; a
            // static method is also reached with no object, through the type.
            using (RawClient client = new RawClient(m_fixture.Port, true))
                Assert.Equal(new[] { "1.0.0.0" }, client.Invoke("ts/" + Guid.Empty, SrvType, "GetVersion", RawClient.Out("string")));
        }

        [Fact]
        public void ASessionKeepsDataAndAnotherChannelAttachesIt()
        {
            using (RawClient client = new RawClient(m_fixture.Port))
            using (RawClient other = new RawClient(m_fixture.Port))
            {
                // The session id comes back as the first output; prefixed with "ts/" it becomes
                // the address for the session type's methods.
                string session = "ts/" + client.Invoke(Srv, SrvType, "CreateSession", RawClient.In("string", "user"), RawClient.In("string", "pw"),
                    RawClient.In("string", "name"), RawClient.In("string", "app"), RawClient.Out("Ixlevik.RpFramework.XPSession"))[0];
                client.Invoke(session, RawClient.SessionType, "SetData", RawClient.In("string", "key"), RawClient.In("string", "value"));
                client.Invoke(session, RawClient.SessionType, "Ping");
                client.Invoke(session, RawClient.SessionType, "Heartbeat");

                // Substring(3) strips "ts/" so the bare guid is sent; once attached, the second
                // connection can address the same session.
                other.Invoke(Srv, SrvType, "AttachSession", RawClient.In("guid", session.Substring(3)));
                Assert.Equal("value", other.Invoke(session, RawClient.SessionType, "GetData", RawClient.In("string", "key"), RawClient.Out("string"))[0]);
                // A key that was never set reads back as an empty string, not as a failure.
                Assert.Equal("", other.Invoke(session, RawClient.SessionType, "GetData", RawClient.In("string", "nokey"), RawClient.Out("string"))[0]);

                // A random guid names no session, so attaching fails with an object-failure reply
                // that carries the status id.
                XmlElement failure = other.Call(Srv, SrvType, "AttachSession", RawClient.In("guid", Guid.NewGuid().ToString()));
                Assert.Equal("object-failure", failure.Name);
                Assert.Equal("Valdelin.Session.Undefined", failure.SelectSingleNode("ixlevik-status/id").InnerText);
            }
        }

        [Fact]
        public void LogControlsDriveTheLogEvent()
        {
            using (RawClient client = new RawClient(m_fixture.Port))
            {
                // The int returned by Subscribe is passed to Next to read this subscription's
                // events, which arrive as event-preliminary-resp elements.
                int logEvents = client.Subscribe(Srv, SrvType, "LogEvent");
                // Level 5 and the REMOTE_CALLS tag must both be set before the following Ping
                // produces a traced log event.
                client.Invoke(Srv, SrvType, "SetTraceLevel", RawClient.In("int32", "5"));
                client.Invoke(Srv, SrvType, "EnableTrace", RawClient.In("string", "REMOTE_CALLS"));
                client.Invoke(Srv, SrvType, "Ping");
                XmlElement traced = client.Next(logEvents, "event-preliminary-resp");
                Assert.Contains("REMOTE_CALLS", traced.InnerXml);
                // The type carries the level's number, which the client's eLogMessageType reads as kTrace.
                Assert.Equal("5", traced.SelectSingleNode("retval/member[@name='type']").InnerText);

                client.Invoke(Srv, SrvType, "ClearTracingTags");
                // With the tags cleared, GetVersion is not traced; the error of the unknown method is
                // still logged and sent.
                client.Invoke(Srv, SrvType, "GetVersion", RawClient.Out("string"));
                XmlElement failure = client.Call(Srv, SrvType, "NoSuchMethod");
                Assert.Equal("Valdelin.XProtocol.NoMatchingMethod", failure.SelectSingleNode("ixlevik-status/id").InnerText);
                XmlElement logged;
                // Events are read until the NoMatchingMethod one arrives, and none before it may
                // mention GetVersion, which proves that clearing the tags stopped call tracing.
                do
                {
                    logged = client.Next(logEvents, "event-preliminary-resp");
                    Assert.DoesNotContain("GetVersion", logged.InnerXml);
                } while (!logged.InnerXml.Contains("NoMatchingMethod"));
                // The fixture's server is shared by the whole class, so the level is set back down
                // to 4 after this test.
                client.Invoke(Srv, SrvType, "SetTraceLevel", RawClient.In("int32", "4"));
            }
        }

        [Fact]
        public void GenericObjectMethodsReadAndWriteProperties()
        {
            using (RawClient client = new RawClient(m_fixture.Port))
            {
                string id = client.Invoke(Srv, SrvType, "CreateObject",
                    RawClient.In("string", EchoType), RawClient.In("string", "1"), RawClient.Out("Ixlevik.RpFramework.XProtocolObject"))[0];
                string echo = "ts/" + id;
                // _GetThisId returns the same guid that CreateObject gave.
                Assert.Equal(id, client.Invoke(echo, EchoType, "_GetThisId", RawClient.Out("guid"))[0]);

                // The trailing space matters: Say returns the Text property followed by its
                // argument, so "hello " and "you" give "hello you".
                client.Invoke(echo, EchoType, "_PropertyStringSet", RawClient.In("string", "Text"), RawClient.In("string", "hello "));
                Assert.Equal("hello ", client.Invoke(echo, EchoType, "_PropertyStringGet", RawClient.In("string", "Text"), RawClient.Out("string"))[0]);
                Assert.Equal("hello you", client.Invoke(echo, EchoType, "Say", RawClient.In("string", "you"), RawClient.Out("string"))[0]);

                XmlDocument xml = new XmlDocument();
                // The object's XML comes back as a string and is parsed here to check its objectid
                // attribute and its Text child.
                xml.LoadXml(client.Invoke(echo, EchoType, "_GetXml", RawClient.In("Ixlevik.RpFramework.XProtocolObject+eSerializationDepth", "2"),
                    RawClient.In("bool", "0"), RawClient.Out("string"))[0]);
                Assert.Equal(id, ((XmlElement)xml.SelectSingleNode("rpf/" + EchoType)).GetAttribute("objectid"));
                Assert.Equal("hello ", xml.SelectSingleNode("rpf/" + EchoType + "/Text").InnerText);

                // An unknown property name yields a failure reply with the plug-in's own status id
                // instead of an empty string.
                XmlElement failure = client.Call(echo, EchoType, "_PropertyStringGet", RawClient.In("string", "Missing"), RawClient.Out("string"));
                Assert.Equal("Valdelin.TestServer.UnknownProperty", failure.SelectSingleNode("ixlevik-status/id").InnerText);
            }
        }
    }
}
