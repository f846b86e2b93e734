/*
 * Test doubles and process harnesses for the licensing tests. FakeFlexApi with its FakePool
 * entries, and FakeManager with its FakeApi instances, replace the two licence-manager layers
 * through static hooks, and Undo turns each hook's reset into a Dispose so that a using block
 * restores it. Lmgrd and Daemon start real processes, and RpfWire speaks the daemon's NUL-framed
 * XML protocol on loopback port 8890. RpfWire connects in its constructor, so a Daemon must have
 * reported ready before a wire is made. The hooks are process-wide and the port is machine-wide,
 * so the tests that use them share one non-parallel collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Ixlevik.Licensing;
using Ixlevik.RpFramework.Server.Core;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.Licensing
{
    /// <summary>
    /// The licensing tests share the daemon's port 8890 and the code's static hooks, so they never
    /// run at the same time.
    /// </summary>
    [CollectionDefinition("nodedV2", DisableParallelization = true)]
    public class NodedCollection
    {
    }

    /// <summary>
    /// A licence manager for FlexAPI.SetMock / SetFNPConfigsMock: pools per feature, checkouts
    /// granted while a pool has room, everything recorded.
    /// </summary>
    internal sealed class FakeFlexApi : IFlexAPI, FlexAPI.IFNPConfigsMock
    {
        /// <summary>
        /// Pools are keyed by feature name, and one feature may have several pools. Checkout uses
        /// the first pool whose version matches, so adding the same feature and version twice
        /// leaves the second pool unused.
        /// </summary>
        public readonly Dictionary<string, List<FakePool>> Pools = new Dictionary<string, List<FakePool>>();
        /// <summary>
        /// Records, in call order, each successful checkout as "feature version xcount" and each
        /// named checkin as "in feature data". Failed checkouts are not recorded.
        /// </summary>
        public readonly List<string> Checkouts = new List<string>();
        /// <summary>
        /// GetUserInfos returns this same list for every handle and feature, so a test fills it
        /// directly.
        /// </summary>
        public readonly List<FlexAPI.FNPUserInfo> Users = new List<FlexAPI.FNPUserInfo>();
        /// <summary>
        /// CheckLMGRDConnection reports this value, so a test sets it to false to make the licence
        /// daemon look unreachable.
        /// </summary>
        public bool Connected = true;
        /// <summary>
        /// Backs CreateHandle. Interlocked keeps handles distinct across threads, and the first
        /// handle is 1.
        /// </summary>
        private int m_handles;
        /// <summary>
        /// Holds the last SetCheckoutData value. It is shared by all handles and written into the
        /// next named checkin record.
        /// </summary>
        private string m_checkoutData = "";

        /// <summary>
        /// Appends a pool and never replaces one. The defaults make a floating, counted pool: an
        /// empty hostId means not node-locked, and installed 10 means counted. For example,
        /// Add("A", "1.0", 3) gives 3 of 10 free.
        /// </summary>
        public FakePool Add(string feature, string version, int available, int expireDays = 10, int installed = 10, string hostId = "")
        {
            FakePool pool = new FakePool { FeatureName = feature, Version = version, AvailableCount = available, ExpireDays = expireDays, InstalledCount = installed, HostID = hostId };
            if (!Pools.ContainsKey(feature))
                Pools[feature] = new List<FakePool>();
            Pools[feature].Add(pool);
            return pool;
        }

        /// <summary>
        /// Returns an empty list for an unknown feature, never null. The list is new on each call,
        /// but its pool objects are the live ones, so a checkout's drop in AvailableCount shows
        /// through them.
        /// </summary>
        public IList<FlexAPI.IFNPConfig> GetConfigs(string featureName)
        {
            return Pools.ContainsKey(featureName) ? Pools[featureName].Cast<FlexAPI.IFNPConfig>().ToList() : new List<FlexAPI.IFNPConfig>();
        }

        /// <summary>
        /// The handle is ignored; every handle sees the same pools.
        /// </summary>
        public IList<FlexAPI.IFNPConfig> GetConfigs(int handle, string featureName) { return GetConfigs(featureName); }
        public void EnableNativeLogging() { }
        public string GetHostId() { return "fakehost"; }
        public int CreateHandle() { return Interlocked.Increment(ref m_handles); }
        public void ReleaseHandle(int handle) { }
        public FlexAPI.eResult SetVendorID(int handle) { return FlexAPI.eResult.Success; }
        public FlexAPI.eResult SetAttribute(int handle, FlexAPI.eAttribute attr, string value) { return FlexAPI.eResult.Success; }
        public FlexAPI.eResult SetAttribute(int handle, FlexAPI.eAttribute attr, int value) { return FlexAPI.eResult.Success; }
        public void SetVendorString(string value) { }
        public bool CheckLMGRDConnection() { return Connected; }
        /// <summary>
        /// Lists every feature ever added, including those with none available.
        /// </summary>
        public HashSet<string> FullFeatureList(int handle) { return new HashSet<string>(Pools.Keys); }
        public List<FlexAPI.FNPUserInfo> GetUserInfos(int handle, string featureName) { return Users; }
        /// <summary>
        /// Returns a fixed text whatever the handle or the last call.
        /// </summary>
        public string GetLastErrMsg(int handle) { return "no licence left"; }
        /// <summary>
        /// The cast means only configs handed out by GetConfigs can be passed here; any other
        /// IFNPConfig throws InvalidCastException.
        /// </summary>
        public int GetExpireDays(int handle, FlexAPI.IFNPConfig config) { return ((FakePool)config).ExpireDays; }

        public FlexAPI.eResult SetCheckoutData(int handle, string value)
        {
            m_checkoutData = value;
            return FlexAPI.eResult.Success;
        }

        /// <summary>
        /// All or nothing. With 3 available, a checkout of 2 succeeds and leaves 1, and a further
        /// checkout of 2 returns Error and leaves 1. An unknown feature or version also returns
        /// Error. Nothing is kept per handle.
        /// </summary>
        public FlexAPI.eResult Checkout(int handle, string featureName, string featureVersion, int count)
        {
            FakePool pool = Pools.ContainsKey(featureName) ? Pools[featureName].FirstOrDefault(p => p.Version == featureVersion) : null;
            if (pool == null || pool.AvailableCount < count)
                return FlexAPI.eResult.Error;
            pool.AvailableCount -= count;
            Checkouts.Add(featureName + " " + featureVersion + " x" + count);
            return FlexAPI.eResult.Success;
        }

        public FlexAPI.eResult Checkin(int handle) { return FlexAPI.eResult.Success; }

        /// <summary>
        /// Only logs the checkin with the current checkout data. The count is not returned to any
        /// pool.
        /// </summary>
        public FlexAPI.eResult Checkin(int handle, string featureName)
        {
            Checkouts.Add("in " + featureName + " " + m_checkoutData);
            return FlexAPI.eResult.Success;
        }

        /// <summary>
        /// Installs this fake through the code's hooks; Dispose of the result takes it out again.
        /// </summary>
        public IDisposable Install()
        {
            // Both hooks are set, so FlexAPI answers licence calls and config lookups from this
            // one object.
            FlexAPI.Instance.SetMock(this);
            FlexAPI.Instance.SetFNPConfigsMock(this);
            // The undo sets both hooks to null, not to earlier values. After nested installs,
            // disposing the inner one leaves no fake installed.
            return new Undo(() => { FlexAPI.Instance.SetMock(null); FlexAPI.Instance.SetFNPConfigsMock(null); });
        }
    }

    /// <summary>
    /// Node-locked exactly when HostID is non-empty, and uncounted exactly when InstalledCount is
    /// 0. The expiration text is fixed and the pool is never permanent. Only
    /// FakeFlexApi.GetExpireDays reads ExpireDays.
    /// </summary>
    internal sealed class FakePool : FlexAPI.IFNPConfig
    {
        public IntPtr ConfigPtr { get { return IntPtr.Zero; } }
        /// <summary>
        /// Add defaults HostID to an empty string; a pool built with HostID null throws here.
        /// </summary>
        public bool IsNodeLocked { get { return HostID.Length > 0; } }
        public bool IsUncounted { get { return InstalledCount == 0; } }
        public bool IsPermanent { get { return false; } }
        public string FeatureName { get; set; }
        public string Version { get; set; }
        public string HostID { get; set; }
        public string ExpirationDate { get { return "1-jan-2030"; } }
        public int InstalledCount { get; set; }
        public int AvailableCount { get; set; }
        public int ExpireDays;
    }

    /// <summary>
    /// A licence-manager API for LMAPIFactory.CreateCallback: each request sets what it holds of a
    /// feature to what is asked, as far as the feature has free licences.
    /// </summary>
    internal sealed class FakeManager
    {
        /// <summary>
        /// Free licences per feature, shared by all FakeApi instances of this manager. A missing
        /// feature counts as zero.
        /// </summary>
        public readonly Dictionary<string, int> Free = new Dictionary<string, int>();
        /// <summary>
        /// Every FakeApi the callback has made, in creation order. Additions take a lock on the
        /// list; Held reads it without one.
        /// </summary>
        public readonly List<FakeApi> Apis = new List<FakeApi>();

        /// <summary>
        /// Sums across all APIs, so a test sees the total taken whichever session holds it. For
        /// example, APIs holding 2 and 3 of A give 5.
        /// </summary>
        public int Held(string feature)
        {
            return Apis.Sum(a => a.Held.ContainsKey(feature) ? a.Held[feature] : 0);
        }

        public IDisposable Install()
        {
            // Each factory call makes a FakeApi bound to this manager; the id argument is ignored.
            LMAPIFactory.CreateCallback = id => { FakeApi api = new FakeApi(this); lock (Apis) Apis.Add(api); return api; };
            return new Undo(() => LMAPIFactory.CreateCallback = null);
        }
    }

    internal sealed class FakeApi : ILMApi
    {
        private readonly FakeManager m_manager;
        /// <summary>
        /// The absolute amount this API holds per feature, set by the latest request for that
        /// feature rather than added up across requests.
        /// </summary>
        public readonly Dictionary<string, int> Held = new Dictionary<string, int>();
        /// <summary>
        /// Dispose only sets this flag and frees nothing; licences are returned only by ReleaseAll.
        /// </summary>
        public bool Disposed;

        public FakeApi(FakeManager manager) { m_manager = manager; }

        /// <summary>
        /// For each feature, the current holding goes back into the pool first, then min(asked,
        /// pool) is taken. For example, Free A=3, held 2, asking 4: the pool is 5, 4 are granted,
        /// Free becomes 1 and Held 4. Asking 0 releases everything. Granting nothing gives error
        /// code 1.
        /// </summary>
        public LMRequestResponse RequestLicenses(LMRequestInfo request)
        {
            LMRequestResponse response = new LMRequestResponse();
            foreach (LMFeatureRequest feature in request.Features)
            {
                int held = Held.ContainsKey(feature.Name) ? Held[feature.Name] : 0;
                int free = (m_manager.Free.ContainsKey(feature.Name) ? m_manager.Free[feature.Name] : 0) + held;
                int granted = Math.Min(feature.Count, free);
                // Writes Free even for a feature never seeded, which creates its entry with 0 or
                // more.
                m_manager.Free[feature.Name] = free - granted;
                Held[feature.Name] = granted;
                response.Add(new LMFeatureResponse { FeatureName = feature.Name, GrantedCount = granted, Version = "1.0",
                    ErrMsg = granted > 0 ? "No error" : "none free", ErrCode = granted > 0 ? IxLicenseSessionSkeleton.eLMError.kLMSuccess : (IxLicenseSessionSkeleton.eLMError)1 });
            }
            return response;
        }

        /// <summary>
        /// Returns every holding to Free and sets it to 0. The ToList snapshot lets the loop write
        /// Held while it goes over Held's entries.
        /// </summary>
        public void ReleaseAll()
        {
            foreach (var held in Held.ToList())
            {
                // The key is always present in Free, because RequestLicenses writes Free for each
                // feature it writes to Held.
                m_manager.Free[held.Key] += held.Value;
                Held[held.Key] = 0;
            }
        }

        public void Dispose() { Disposed = true; }
        public void SetUserInfo(string host, string user) { }
        public List<IFeatureInfo> GetFloatingLicenseStats() { return new List<IFeatureInfo>(); }
        public List<IFeatureInfo> GetNodeLockedFeatures() { return new List<IFeatureInfo>(); }
    }

    /// <summary>
    /// Runs the action on every Dispose; disposing twice runs it twice.
    /// </summary>
    internal sealed class Undo : IDisposable
    {
        private readonly Action m_undo;
        public Undo(Action undo) { m_undo = undo; }
        public void Dispose() { m_undo(); }
    }

    /// <summary>
    /// The stand-in lmgrd: a copy of sleep named lmgrd, running while this lives.
    /// </summary>
    internal sealed class Lmgrd : IDisposable
    {
        /// <summary>
        /// A fresh temp folder per instance, so copies never collide and Dispose can delete the
        /// whole tree.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "lmgrd-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_process;

        public Lmgrd()
        {
            Directory.CreateDirectory(m_folder);
            // Uses /bin/sleep if present and otherwise assumes /usr/bin/sleep, so this needs a
            // Unix-like system.
            string sleep = File.Exists("/bin/sleep") ? "/bin/sleep" : "/usr/bin/sleep";
            // Copying gives the process the executable name lmgrd. WaitForExit makes sure the copy
            // is complete before it is started.
            Process.Start("cp", sleep + " " + Path.Combine(m_folder, "lmgrd")).WaitForExit();
            m_process = Process.Start(new ProcessStartInfo(Path.Combine(m_folder, "lmgrd"), "600") { UseShellExecute = false });
        }

        public void Dispose()
        {
            // The process must be gone before the folder is deleted, since its executable lives
            // there.
            m_process.Kill();
            m_process.WaitForExit();
            Directory.Delete(m_folder, true);
        }
    }

    /// <summary>
    /// nodedV2.exe started as README says (mono nodedV2.exe -console ...) from the test folder,
    /// with its console input kept open for typed commands; ready once its own log (one per
    /// process) says "Ready...", which the daemon writes only after it has bound 8890. A start
    /// that fails kills the process.
    /// </summary>
    internal sealed class Daemon : IDisposable
    {
        /// <summary>
        /// The directory of the assembly holding IxLicenseSession. It serves as the working
        /// directory, the place of nodedV2.exe, and the root of the logs folder.
        /// </summary>
        public static readonly string Folder = Path.GetDirectoryName(typeof(IxLicenseSession).Assembly.Location);
        private readonly Process m_process;
        public readonly string LogFile;

        public Daemon(params string[] args)
        {
            // A daemon left from another test would hold the port, and this one's readiness check
            // could be fooled by it.
            Assert.False(Listening(), "another daemon listens on 8890");
            ProcessStartInfo info = new ProcessStartInfo("mono", "nodedV2.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            m_process = Process.Start(info);
            // The process id is known only after start. Naming the log by it means an older
            // daemon's log can never satisfy WaitFor.
            LogFile = Path.Combine(Folder, "logs", "nodedV2." + m_process.Id + ".log");
            try
            {
                WaitFor("Ready...");
            }
            catch
            {
                // Kills the half-started daemon so it does not hold 8890 for the next test.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// True when anything accepts a TCP connection on loopback 8890. A refused connect throws
        /// SocketException and gives false. The probe connection is closed at once.
        /// </summary>
        public static bool Listening()
        {
            try
            {
                using (TcpClient probe = new TcpClient())
                {
                    probe.Connect(IPAddress.Loopback, 8890);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Flushing makes the daemon receive the line now instead of when the buffer fills.
        /// </summary>
        public void Type(string line)
        {
            m_process.StandardInput.WriteLine(line);
            m_process.StandardInput.Flush();
        }

        /// <summary>
        /// Rereads the whole log on each access and gives "" until the file exists. The share flags
        /// allow reading while the daemon still writes it.
        /// </summary>
        public string Log
        {
            get
            {
                if (!File.Exists(LogFile))
                    return "";
                using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Waits until the log holds the text (20 s at most) and gives the log.
        /// </summary>
        public string WaitFor(string text)
        {
            // Polls every 100 ms. It fails early if the process has exited, and the failure
            // message carries the log. The returned log is read after the match and may hold more.
            Stopwatch watch = Stopwatch.StartNew();
            while (!Log.Contains(text))
            {
                Assert.False(watch.ElapsedMilliseconds > 20000 || m_process.HasExited, "no '" + text + "' in the log:\n" + Log);
                Thread.Sleep(100);
            }
            return Log;
        }

        public void Dispose()
        {
            // Kills only a running process, then waits so it is gone before the caller goes on.
            if (!m_process.HasExited)
                m_process.Kill();
            m_process.WaitForExit();
        }
    }

    /// <summary>
    /// The RPF protocol over TCP: an object-request per call, NUL-terminated XML, arguments and
    /// return values in the form the server's own XmlUdtSerializer reads and writes.
    /// </summary>
    internal sealed class RpfWire : IDisposable
    {
        /// <summary>
        /// Sent as the type of every request, so static and instance calls alike go to
        /// IxLicenseSession.
        /// </summary>
        public const string SessionType = "Ixlevik.Licensing.IxLicenseSession";
        private readonly TcpClient m_client = new TcpClient();
        private readonly NetworkStream m_stream;
        /// <summary>
        /// A per-connection counter: the first request id is 1, and replies are matched against it.
        /// </summary>
        private int m_requestId;

        static RpfWire()
        {
            // The return values name the daemon's types, which the serializer finds as a plug-in.
            PackageManager.AddPlugin(typeof(IxLicenseSession).Assembly);
        }

        public RpfWire()
        {
            // Connects at construction, so the daemon must already listen. The 30 s read timeout
            // makes a missing reply fail instead of hang.
            m_client.Connect(IPAddress.Loopback, 8890);
            m_stream = m_client.GetStream();
            m_stream.ReadTimeout = 30000;
        }

        /// <summary>
        /// One call argument. An out argument has no value and is sent as type and direction only.
        /// </summary>
        public sealed class Arg
        {
            public object Value;
            public Type Type;
            public string Direction;
        }

        public static Arg In<T>(T value) { return new Arg { Value = value, Type = typeof(T), Direction = "in" }; }
        public static Arg Out<T>() { return new Arg { Type = typeof(T), Direction = "out" }; }

        /// <summary>
        /// Calls a static method (objectId empty) or a method of the object; gives the
        /// object-response, or throws with the text of an object-failure.
        /// </summary>
        public XmlElement Call(Guid objectId, string method, params Arg[] args)
        {
            string id = (++m_requestId).ToString();
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("object-request");
            writer.WriteAttributeString("request-id", id);
            writer.WriteAttributeString("type", SessionType);
            writer.WriteAttributeString("version", "1");
            // Guid.Empty addresses a static method; any other id addresses that server object.
            writer.WriteAttributeString("address", "ts/" + XmlConvert.ToString(objectId));
            writer.WriteElementString("method", method);
            foreach (Arg arg in args)
            {
                // The type name comes from the server's serializer so that the server maps it back
                // to the same type. The actual type sent always equals the declared one.
                string typeName = XmlUdtSerializer.Instance.GetIxlevikTypeName(arg.Type);
                writer.WriteStartElement("argument");
                writer.WriteAttributeString("type", typeName);
                writer.WriteAttributeString("direction", arg.Direction);
                if (arg.Direction == "in")
                {
                    writer.WriteAttributeString("actualType", typeName);
                    XmlUdtSerializer.Instance.GetTypeSerializer(arg.Type).Serialize(new SerializationContext(XmlUdtSerializer.Instance), writer, arg.Value);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Flush();
            // The trailing NUL ends the message, matching how ReadMessage splits replies.
            byte[] request = Encoding.UTF8.GetBytes(text.ToString() + "\0");
            m_stream.Write(request, 0, request.Length);

            // Messages with another request id are read and dropped. A message with this id that
            // is not an object-response is a failure, and its text is thrown.
            while (true)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ReadMessage());
                if (doc.DocumentElement.GetAttribute("request-id") != id)
                    continue;
                if (doc.DocumentElement.Name != "object-response")
                    throw new InvalidOperationException(doc.DocumentElement.InnerText);
                return doc.DocumentElement;
            }
        }

        /// <summary>
        /// Takes the index-th retval element in document order and deserializes it as T with the
        /// server's serializer.
        /// </summary>
        public static T Retval<T>(XmlElement response, int index)
        {
            XmlElement element = (XmlElement)response.SelectNodes("retval")[index];
            return (T)XmlUdtSerializer.Instance.GetTypeSerializer(typeof(T)).Deserialize(new DeserializationContext(XmlUdtSerializer.Instance), element, typeof(T), null);
        }

        /// <summary>
        /// The id of a server object that a call returned.
        /// </summary>
        public static Guid ObjectId(XmlElement response, int index)
        {
            // The guid is the form that Call takes as objectId for later calls on that object.
            return XmlConvert.ToGuid(response.SelectNodes("retval")[index].InnerText);
        }

        private string ReadMessage()
        {
            MemoryStream message = new MemoryStream();
            int b;
            // ReadByte gives -1 at end of stream, so the loop stops on NUL or close, and the
            // assert tells the two apart.
            while ((b = m_stream.ReadByte()) > 0)
                message.WriteByte((byte)b);
            Assert.True(b == 0, "connection closed");
            // Decoding only the whole message keeps multi-byte UTF-8 sequences whole.
            return Encoding.UTF8.GetString(message.ToArray());
        }

        public void Dispose()
        {
            m_client.Close();
        }
    }
}
