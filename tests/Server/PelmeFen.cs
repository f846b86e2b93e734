/*
 * Helpers for tests that run the server as a separate process and talk to it over TCP. PelmeFen
 * starts PelmeFen.exe under mono in a new temp folder and gathers its stdout and stderr lines into
 * one list. WaitFor scans that list under a monitor, and Dispose deletes the folder. CompilePlugin
 * builds a plug-in assembly from source with CSharpCodeProvider. RawClient frames XML messages
 * with a trailing zero byte, numbers its requests, and holds replies meant for other requests
 * until Next asks for them, so calls and event subscriptions can interleave on one socket. A test
 * starts the process, reads its port with WaitReady and opens a RawClient on that port.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.CSharp;
using Xunit;

namespace Tests.Server
{
    /// <summary>PelmeFen.exe (copied beside the tests) run under mono as a process of its own.</summary>
    internal sealed class PelmeFen : IDisposable
    {
        private readonly Process m_process;
        /// <summary>
        /// Filled by the process's output callbacks on other threads and read by the test thread.
        /// The list is the lock, and also the monitor that WaitFor sleeps on.
        /// </summary>
        private readonly List<string> m_lines = new List<string>();
        public readonly string Folder;

        public PelmeFen(string i_arguments)
        {
            // A random folder name keeps separate instances from sharing files.
            Folder = Path.Combine(Path.GetTempPath(), "pelmefen-test-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelmeFen.exe") + "\" " + i_arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = Folder;
            // Sends the process's logs into the temp folder, which Dispose removes.
            info.EnvironmentVariables["IXLEVIK_LOG_FOLDER"] = Folder;
            m_process = new Process { StartInfo = info };
            // Both streams feed the same list, so the ordering between stdout and stderr lines is
            // not preserved.
            m_process.OutputDataReceived += (s, e) => add(e.Data);
            m_process.ErrorDataReceived += (s, e) => add(e.Data);
            m_process.Start();
            // Asynchronous reading can only begin after Start, and it needs the redirections set
            // above.
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
        }

        private void add(string i_line)
        {
            // A null line marks the end of that stream and is not stored.
            if (i_line == null) return;
            lock (m_lines)
            {
                m_lines.Add(i_line);
                // Wakes WaitFor so it can scan the new line.
                System.Threading.Monitor.PulseAll(m_lines);
            }
        }

        public string Output
        {
            get { lock (m_lines) return string.Join("\n", m_lines); }
        }

        /// <summary>Waits for an output line matching the pattern and returns its match.</summary>
        public Match WaitFor(string i_pattern)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            lock (m_lines)
            {
                // seen keeps its place across waits, so each line is tested against the pattern
                // only once.
                for (int seen = 0; ; )
                {
                    for (; seen < m_lines.Count; seen++)
                    {
                        Match m = Regex.Match(m_lines[seen], i_pattern);
                        if (m.Success) return m;
                    }
                    TimeSpan left = until - DateTime.Now;
                    // Fails after 30 seconds or once the process has exited, with all output so
                    // far in the message.
                    Assert.True(left > TimeSpan.Zero && !m_process.HasExited, "No '" + i_pattern + "' in:\n" + string.Join("\n", m_lines));
                    // Sleeps at most 1 second, so the deadline and HasExited are rechecked even
                    // when no line arrives.
                    System.Threading.Monitor.Wait(m_lines, left < TimeSpan.FromSeconds(1) ? left : TimeSpan.FromSeconds(1));
                }
            }
        }

        /// <summary>The port of the "Ready on port : N" line.</summary>
        public int WaitReady()
        {
            // Group 1 holds the digits of the port.
            return int.Parse(WaitFor(@"Ready on port : (\d+)").Groups[1].Value);
        }

        public int WaitExit()
        {
            Assert.True(m_process.WaitForExit(30000), "PelmeFen did not exit:\n" + Output);
            // The parameterless WaitForExit also waits for the redirected output to drain, so
            // Output is complete afterwards.
            m_process.WaitForExit();
            return m_process.ExitCode;
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
            // Failure to delete the folder is ignored.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Compiles a small RPF plug-in into i_folder: class TestPlugin.Echo, an XProtocolObject
        /// with a serializable string property Text and a remote method Say(in string, out string)
        /// answering Text + the argument.
        /// </summary>
        public static string CompilePlugin(string i_folder)
        {
            // Say is found by its fingerprint string in GetRemoteMethod; any other fingerprint
            // goes to the base class.
            const string source = @"
using System.Collections;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;
namespace TestPlugin
{
    public class Echo : XProtocolObject
    {
        private string m_text = """";
        [SerializableProperty] public string Text { get { return m_text; } set { m_text = value; } }
        public static new PackageManager.ClassInfo _classInfo
        {
            get { return new PackageManager.ClassInfo(XProtocolObjectSkeleton._classInfo, typeof(Echo), 1, false, new ArrayList(), """"); }
        }
        public override XRemoteMethod GetRemoteMethod(string i_fingerprint)
        {
            if (i_fingerprint == ""Say/in_string/out_string"")
                return new XRemoteMethod(i_fingerprint, XRemoteMethod.eMethodType.kDefault, Say);
            return base.GetRemoteMethod(i_fingerprint);
        }
        private static void Say(ServerObjectBase i_object, IRequest i_context)
        {
            string text = (string)i_context.GetArg(typeof(string), 0);
            i_context.ReleaseArgs();
            i_context.BeginResponse();
            i_context.AddRetval(((Echo)i_object).Text + text, typeof(string));
            i_context.EndAndSendResponse();
        }
    }
}";
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = Path.Combine(i_folder, "TestPlugin.dll");
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Xml.dll");
            // The framework assemblies are taken from the tests' own bin folder, where the
            // server's copies sit.
            foreach (string name in new[] { "Ixlevik.RpFramework.Server.Core", "Ixlevik.RpFramework", "Ixlevik.RpFramework.Server.Marshaller", "MultiValue" })
                parameters.ReferencedAssemblies.Add(Path.Combine(bin, name + ".dll"));
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            StringBuilder errors = new StringBuilder();
            foreach (CompilerError error in results.Errors)
                if (!error.IsWarning) errors.AppendLine(error.ToString());
            Assert.True(errors.Length == 0, errors.ToString());
            return parameters.OutputAssembly;
        }
    }

    /// <summary>
    /// A client speaking the server's XML protocol over a loopback socket: each message is an XML
    /// document followed by a zero byte; replies and events carry the request-id of their request.
    /// </summary>
    internal sealed class RawClient : IDisposable
    {
        public const string ServerAddress = "ts/2C378DEC-CE2C-442c-8E73-06D047C4D2CB";
        public const string ServerType = "Ixlevik.RpFramework.XPServerRemote";
        public const string SessionType = "Ixlevik.RpFramework.XPSession";

        private readonly TcpClient m_tcp;
        private readonly Stream m_stream;
        /// <summary>
        /// Bytes read after the last zero byte, kept until the next receive completes them.
        /// </summary>
        private readonly MemoryStream m_partial = new MemoryStream();
        /// <summary>
        /// Messages already read that belong to other requests or have another root name; Next
        /// checks these before reading from the socket.
        /// </summary>
        private readonly List<XmlElement> m_unread = new List<XmlElement>();
        /// <summary>
        /// Request ids start at 1, and each Call or Subscribe takes the next one.
        /// </summary>
        private int m_nextId = 1;

        public RawClient(int i_port, bool i_compressed = false)
        {
            m_tcp = new TcpClient("127.0.0.1", i_port);
            // A silent server makes Read throw after 30 seconds instead of hanging the test.
            m_tcp.ReceiveTimeout = 30000;
            m_stream = m_tcp.GetStream();
            if (i_compressed)
            {
                // This one byte goes out raw; every byte after it passes through the chunk stream.
                m_stream.WriteByte(0xAB);
                m_stream = new Ixlevik.RpFramework.Communication.ZipChunkStream(m_stream, 4096, false);
            }
        }

        public static string In(string i_type, string i_value)
        {
            return string.Format("<argument direction=\"in\" type=\"{0}\" actualType=\"{0}\">{1}</argument>", i_type, i_value);
        }

        public static string Out(string i_type)
        {
            return string.Format("<argument direction=\"out\" type=\"{0}\"/>", i_type);
        }

        /// <summary>Calls a method and returns its object-response or object-failure.</summary>
        public XmlElement Call(string i_address, string i_type, string i_method, params string[] i_arguments)
        {
            int id = m_nextId++;
            send(string.Format("<object-request request-id=\"{0}\" type=\"{1}\" address=\"{2}\"><method>{3}</method>{4}</object-request>",
                id, i_type, i_address, i_method, string.Concat(i_arguments)));
            // The prefix "object-" matches both object-response and object-failure.
            return Next(id, "object-");
        }

        /// <summary>Calls a method that must succeed and returns its return values.</summary>
        public string[] Invoke(string i_address, string i_type, string i_method, params string[] i_arguments)
        {
            XmlElement reply = Call(i_address, i_type, i_method, i_arguments);
            Assert.True(reply.Name == "object-response", reply.OuterXml);
            List<string> values = new List<string>();
            // Return values come back in the order of their retval elements.
            foreach (XmlElement retval in reply.SelectNodes("retval"))
                values.Add(retval.InnerText);
            return values.ToArray();
        }

        /// <summary>Registers for an event of an object; returns the request id its events carry.</summary>
        public int Subscribe(string i_address, string i_type, string i_event)
        {
            int id = m_nextId++;
            send(string.Format("<event-request request-id=\"{0}\" type=\"{1}\" address=\"{2}\"><event>{3}</event></event-request>",
                id, i_type, i_address, i_event));
            // Events for this subscription carry this id; read them with Next(id, prefix).
            return id;
        }

        /// <summary>The next message of the request whose root name starts with i_prefix; others wait in turn.</summary>
        public XmlElement Next(int i_requestId, string i_prefix)
        {
            while (true)
            {
                foreach (XmlElement message in m_unread)
                {
                    if (message.GetAttribute("request-id") == i_requestId.ToString() && message.Name.StartsWith(i_prefix))
                    {
                        // Returning right after Remove means the enumerator is never advanced over
                        // the changed list.
                        m_unread.Remove(message);
                        return message;
                    }
                }
                // Reads from the socket only when nothing held matches. Every message read is
                // kept, so a reply that arrives early is not lost.
                m_unread.Add(receive());
            }
        }

        private void send(string i_xml)
        {
            // The zero byte ends the message; receive splits the incoming data on the same byte.
            byte[] data = Encoding.UTF8.GetBytes(i_xml + "\0");
            m_stream.Write(data, 0, data.Length);
            // Pushes the message out now rather than leaving it buffered in the stream.
            m_stream.Flush();
        }

        private XmlElement receive()
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                byte[] pending = m_partial.ToArray();
                int end = Array.IndexOf(pending, (byte)0);
                if (end >= 0)
                {
                    // Keeps only the bytes after the zero. For "<a/>\0<b", <a/> is returned and
                    // "<b" waits for the rest.
                    m_partial.SetLength(0);
                    m_partial.Write(pending, end + 1, pending.Length - end - 1);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Encoding.UTF8.GetString(pending, 0, end));
                    return doc.DocumentElement;
                }
                int count = m_stream.Read(buffer, 0, buffer.Length);
                // A read of 0 means the server closed the connection, and the test fails.
                Assert.True(count > 0, "Connection closed by the server");
                m_partial.Write(buffer, 0, count);
            }
        }

        public void Dispose()
        {
            m_tcp.Close();
        }
    }
}
