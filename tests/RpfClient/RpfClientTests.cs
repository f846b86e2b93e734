/*
 * Runs the RpFramework client against a real server. A class fixture registers the Note plug-in
 * and its client proxy, starts the server on a free loopback port for the whole test class and
 * stops it at the end. Tests open TCP contexts with Open and check server calls, the session
 * store, log events, remote properties, XML copies of objects, closing, a failed connection and a
 * server error. The in-process test makes the same calls through host inprocess inside an
 * application domain of its own. The stubs namespace holds the proxy type that the client pairs
 * with Note.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using Ixlevik.RpFramework.Client;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;
using MultiValue;
using Xunit;
using Assert = Xunit.Assert;
using Log = Ixlevik.RpFramework.Logging.Log;
using ServerNote = Tests.RpfClient.Note;
using ClientNote = Tests.RpfClient.stubs.Note;
using XPServerRemote = Ixlevik.RpFramework.stubs.XPServerRemote;
using XProtocolObject = Ixlevik.RpFramework.stubs.XProtocolObject;

namespace Tests.RpfClient
{
    /// <summary>A server object of the tests' own plug-in, with three properties.</summary>
    public class Note : Ixlevik.RpFramework.XProtocolObject
    {
        private string m_text = "";
        private long m_count;
        /// <summary>
        /// Starts as a one-value string sequence, none, with an empty id.
        /// </summary>
        private MVValueSequence m_tags = new MVArray(new MVString("none"), "", new MVConfig(MVValueFormat.kString, 32));
        [SerializableProperty] public string Text { get { return m_text; } set { m_text = value; } }
        [SerializableProperty] public long Count { get { return m_count; } set { m_count = value; } }
        [SerializableProperty] public MVValueSequence Tags { get { return m_tags; } set { m_tags = value; } }
        /// <summary>
        /// Hides the inherited _classInfo with one built from XProtocolObjectSkeleton's info and
        /// Note's type; each read makes a new instance.
        /// </summary>
        public static new PackageManager.ClassInfo _classInfo
        {
            get { return new PackageManager.ClassInfo(Ixlevik.RpFramework.XProtocolObjectSkeleton._classInfo, typeof(Note), 1, false, new ArrayList(), ""); }
        }
    }

    /// <summary>A server the tests start on a free loopback port, with the tests' plug-in loaded.</summary>
    public sealed class RpfServerFixture : IDisposable
    {
        public readonly int Port;

        public RpfServerFixture()
        {
            // Registers before the server starts and before the first context is opened.
            Register();
            Port = LoopbackPort.Free();
            XPServer.Instance.Start(Port, true);
        }

        /// <summary>Registers Note with the server and its proxy with the client.</summary>
        public static void Register()
        {
            // Both assemblies are this test assembly, since Note and its proxy are both declared
            // here.
            PackageManager.AddPlugin(typeof(ServerNote).Assembly);
            TransactionFactory.Factory.AddStubLibrary(typeof(ClientNote).Assembly);
        }

        public static ITransactionContext Open(string i_host, int i_port)
        {
            ITransactionContext context = TransactionFactory.Factory.CreateTransactionContext();
            // The in-process test passes host inprocess and port -1; the other tests pass the
            // fixture's port.
            context.Init(i_host, i_port, "tester", "", "RpfClientTests", "Tests");
            return context;
        }

        public void Dispose()
        {
            // Stops the single server once the class's tests are done.
            XPServer.Instance.Stop();
        }
    }

    public class RpfClientTests : IClassFixture<RpfServerFixture>
    {
        /// <summary>
        /// xUnit gives every test instance the same fixture, so all the tests share its port.
        /// </summary>
        private readonly RpfServerFixture m_server;

        public RpfClientTests(RpfServerFixture i_server)
        {
            m_server = i_server;
        }

        /// <summary>
        /// Ping, GetVersion, CreateObject, GetLoadedPlugins, the session's SetData and GetData, and
        /// an event of the server received by the client.
        /// </summary>
        private static void callServer(ITransactionContext i_context)
        {
            XPServerRemote.Ping(i_context);

            string version = null;
            XPServerRemote.GetVersion(ref version, i_context);
            // The reported version must be the server assembly's own version.
            Assert.Equal(typeof(XPServer).Assembly.GetName().Version.ToString(), version);

            XProtocolObject created = null;
            // Creating a server Note must return the client proxy type from the stubs namespace.
            i_context.XPServerRemote.CreateObject(typeof(ServerNote).FullName, "1", ref created);
            Assert.IsType<ClientNote>(created);

            XPServerRemote.PluginInfoList plugins = null;
            i_context.XPServerRemote.GetLoadedPlugins(ref plugins);
            // The plug-in list must name this test assembly.
            Assert.Contains(plugins, p => p.name == "Tests.dll");

            // The host name in the value ties it to this context.
            i_context.Session.SetData("key", "value of " + i_context.HostName);
            string data = null;
            i_context.Session.GetData("key", ref data);
            Assert.Equal("value of " + i_context.HostName, data);

            string marker = null;
            ClientException error = null;
            ManualResetEvent received = new ManualResetEvent(false);
            // Errors are kept for the check after the loop; only a message matching the current
            // marker sets the event.
            XPServerRemote.LogEventHandler handler = (i_args, i_error) =>
            {
                if (i_error != null)
                    error = i_error;
                else if (i_args.message == marker)
                    received.Set();
            };
            // Twice: the server's answer to the first subscription's cancel reaches the second as no error.
            for (int i = 0; i < 2; i++)
            {
                // A fresh marker each round, so a line from the earlier round cannot set the
                // event.
                marker = "marker " + Guid.NewGuid();
                received.Reset();
                i_context.XPServerRemote.LogEvent += handler;
                XPServerRemote.Ping(i_context);
                Log.Info(marker);
                // Ten seconds to receive the event before the test fails.
                Assert.True(received.WaitOne(10000), "no LogEvent");
                i_context.XPServerRemote.LogEvent -= handler;
            }
            // Neither round may have passed an error to the handler.
            Assert.Null(error);
        }

        [Fact]
        public void TcpContextCallsTheServerAndItsSession()
        {
            ITransactionContext context = RpfServerFixture.Open("127.0.0.1", m_server.Port);
            try
            {
                callServer(context);
            }
            finally
            {
                // Closing in finally ends the context even when a check fails.
                context.Close();
            }
        }

        /// <summary>Runs the in-process server and its client in a domain of their own, apart from other tests' plug-ins.</summary>
        public sealed class InProcessRunner : MarshalByRefObject
        {
            /// <summary>
            /// Returns null on success, or the failure as text, which the calling domain checks.
            /// </summary>
            public string Run()
            {
                try
                {
                    // Registration is done again in this domain, which has its own loaded types.
                    RpfServerFixture.Register();
                    ITransactionContext context = RpfServerFixture.Open("inprocess", -1);
                    try
                    {
                        // Host inprocess must select the in-process marshaller.
                        Assert.Equal(eMarshallerType.kInprocess, context.MarshallerType);
                        callServer(context);
                    }
                    finally
                    {
                        context.Close();
                    }
                    return null;
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }

        [Fact]
        public void InProcessContextCallsTheServerAndItsSession()
        {
            AppDomain domain = AppDomain.CreateDomain("RpfClientInProcess", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Unwrapping gives a proxy to the runner, so Run executes in the new domain.
                InProcessRunner runner = (InProcessRunner)domain.CreateInstanceAndUnwrap(typeof(InProcessRunner).Assembly.FullName, typeof(InProcessRunner).FullName);
                Assert.Null(runner.Run());
            }
            finally
            {
                // Unloading drops the domain together with its server and plug-in.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void XProtocolObjectReadsAndSetsARemoteObjectsProperties()
        {
            ITransactionContext context = RpfServerFixture.Open("127.0.0.1", m_server.Port);
            try
            {
                XProtocolObject note = null;
                context.XPServerRemote.CreateObject(typeof(ServerNote).FullName, "1", ref note);
                // Sets go through the client; the lines after them read the server object directly
                // by its object id.
                note._PropertyStringSet("Text", "hello");
                note._PropertyIntSet("Count", 42);

                ServerNote onServer = (ServerNote)ServerObjectBroker.GetObject(note._ObjectId);
                Assert.Equal("hello", onServer.Text);
                Assert.Equal(42, onServer.Count);

                // Changed on the server side, then read back through the proxy; Count keeps the 42
                // set earlier.
                onServer.Text = "changed";
                string text = null;
                long count = 0;
                note._PropertyStringGet("Text", ref text);
                note._PropertyIntGet("Count", ref count);
                Assert.Equal("changed", text);
                Assert.Equal(42, count);

                // The managed data keeps a sequence of strings.
                onServer.Tags = new MVArray(new MVValue[] { new MVString("red"), new MVString("blue") }, "colours", new MVConfig(MVValueFormat.kString, 32));
                string xml = null;
                // Deep XML of the first object, loaded into a second Note, must carry the
                // two-string sequence across.
                note._GetXml(XProtocolObject.eSerializationDepth.kDeep, false, ref xml);
                XProtocolObject copy = null;
                context.XPServerRemote.CreateObject(typeof(ServerNote).FullName, "1", ref copy);
                copy._SetXml(xml, true);
                MVValueSequence tags = ((ServerNote)ServerObjectBroker.GetObject(copy._ObjectId)).Tags;
                // Each value's default text, joined with a space.
                Assert.Equal("red blue", tags.GetValue(0) + " " + tags.GetValue(1));
            }
            finally
            {
                context.Close();
            }
        }

        [Fact]
        public void CloseEndsTheContext()
        {
            ITransactionContext context = RpfServerFixture.Open("127.0.0.1", m_server.Port);
            ITransactionContext closed = null;
            // Records which context the event reports.
            context.OnClosedEvent += (i_context, i_error) => closed = i_context;
            context.Close();

            Assert.True(context.Closed);
            Assert.Same(context, closed);
            // A closed context is removed from the factory's list.
            Assert.DoesNotContain(context, TransactionFactory.Factory.GetAllTransactionContexts());
            // Calls on a closed context throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => XPServerRemote.Ping(context));
        }

        /// <summary>As the licence client does: no listener gives a SocketException, and the same context then tries the next port.</summary>
        [Fact]
        public void InitWhereNothingListensThrowsSocketExceptionAndTheContextTriesTheNextPort()
        {
            ITransactionContext context = TransactionFactory.Factory.CreateTransactionContext();
            // The free port has no listener, so Init throws SocketException; the same context then
            // connects to the server's port.
            Assert.Throws<SocketException>(() => context.Init("127.0.0.1", LoopbackPort.Free(), "tester", "", "RpfClientTests", "Tests"));
            context.Init("127.0.0.1", m_server.Port, "tester", "", "RpfClientTests", "Tests");
            try
            {
                XPServerRemote.Ping(context);
            }
            finally
            {
                context.Close();
            }
        }

        [Fact]
        public void AFailedServerCallComesBackWithTheServersMessage()
        {
            ITransactionContext context = RpfServerFixture.Open("127.0.0.1", m_server.Port);
            try
            {
                XProtocolObject note = null;
                context.XPServerRemote.CreateObject(typeof(ServerNote).FullName, "1", ref note);
                string text = null;
                // Reading a property that Note lacks fails on the server and comes back as a
                // RemoteException.
                RemoteException error = Assert.Throws<RemoteException>(() => note._PropertyStringGet("Missing", ref text));

                // Builds the server-side exception the same way, so its id and message can be
                // compared with what the client received.
                ServerException expected = new ServerException("Valdelin.TestServer.UnknownProperty", "Missing");
                Assert.Equal(expected.MessageId, error.ExceptionId);
                Assert.Equal(expected.Message, error.Message);
                // The context stays usable after the failed call.
                XPServerRemote.Ping(context);
            }
            finally
            {
                // Closing in finally ends the context even when a check fails.
                context.Close();
            }
        }
    }
}

namespace Tests.RpfClient.stubs
{
    /// <summary>The client proxy of Note (the client maps a server type A.B to A.stubs.B).</summary>
    public class Note : Ixlevik.RpFramework.stubs.XProtocolObject
    {
        /// <summary>
        /// Passes the context and the object id on to the base proxy.
        /// </summary>
        protected Note(ITransactionContext i_context, Guid i_objectId) : base(i_context, i_objectId) { }
    }
}
