/*
 * Sends remote calls and events as XML over a ClientSocket and matches the XML replies to the
 * requests that are still waiting. Send and SendAsync put each request into a table keyed by its
 * request id. They then write it as one XML document followed by a zero byte. onReceived loads
 * each incoming document, finds the request by its request-id attribute and lets Response turn the
 * reply into output arguments, an error or a cancellation before handing it back to the request.
 * Open must come before any send. A communication error is stored so later sends throw it, fails
 * every waiting request, closes the socket and notifies both subscribers and the binder. Prefetch
 * and Flush read and write an object's managed data through the internal calls _GetManagedDataXml
 * and _SetManagedDataXml.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Logging;
using System.IO;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
    /// <summary>
    /// Holds the parsed result of one reply: output arguments, an error, or a cancellation flag,
    /// plus whether the reply belongs to an event. It keeps the originating request because return
    /// values are matched against that request's arguments.
    /// </summary>
    class Response : IResponse
    {
        /// <summary>
        /// Only Parse sets this, for event-* roots; IsMethod is its negation, so a reply whose root
        /// Parse ignores still counts as a method reply.
        /// </summary>
        private bool m_event = false;
        private bool m_eventCancel = false;
        private ClientException m_errorData = null;
        private RequestBase m_request;

        // Request id may be read before actual request
        // set in the response.
        private long m_requestId = -1;
        /// <summary>
        /// Starts empty so Arguments is never null, even for failures or ignored roots.
        /// </summary>
        Argument[] m_arguments = new Argument[0];

        public Response(RequestBase i_request)
        {
            m_request = i_request;
            // The id is copied at construction; onReceived uses RequestId to remove the entry from
            // the pending table.
            m_requestId = i_request.RequestId;
        }

        public RequestBase Request
        {
            get { return m_request; }
        }

        public ClientException Error
        {
            get { return m_errorData; }
        }

        public bool IsMethod
        {
            get { return !m_event; }
        }

        public bool IsEvent
        {
            get { return m_event; }
        }

        public bool IsEventCancel
        {
            get { return m_eventCancel; }
        }

        /// <summary>
        /// Leaves m_request null and RequestId at -1.
        /// </summary>
        public Response() { }

        public Argument[] Arguments
        {
            get { return m_arguments; }
        }

        public long RequestId
        {
            get { return m_requestId; }
        }

        /// <summary>
        /// Walks the request's arguments in order and consumes the next retval sibling for each
        /// argument that is not In, so the nth retval fills the nth out or inout argument. Example:
        /// for (in a, out b, inout c), the first retval is read for b and the second for c. In
        /// arguments are left out of the result, which is why Prefetch reads its single out value
        /// at index 0.
        /// </summary>
        private void parseArguments(TypeTranslator i_translator, XmlElement i_xmlRoot)
        {
            ArrayList l_arguments = new ArrayList();

            XmlElement l_elem = XmlUtilities.GetChildElement(i_xmlRoot, "retval");

            foreach (Argument l_argument in m_request.Arguments)
            {
                if (l_argument.Direction != eArgumentDirection.kIn)
                {
                    string l_actualType = l_elem.GetAttribute("actualType");

                    Type l_type = l_argument.Type;

                    // A non-empty actualType replaces the declared type so a value is read as its
                    // concrete type; declared list types are kept as they are.
                    if (l_actualType.Length != 0 && (!typeof(IList).IsAssignableFrom(l_type)))
                    {
                        l_type = i_translator.GetType(l_actualType, false);
                    }

                    ITranslator l_translator = i_translator.GetTranslator(l_type);

                    if (l_translator == null)
                    {
                        throw new Exception("Unkown translator for type: " + l_type.Name);
                    }

                    Object l_value = l_translator.Read(l_elem, l_type, l_argument.Value);
                    // The stored type is the runtime type of the value that was read, or null for
                    // a null value, not the declared argument type.
                    l_arguments.Add(new Argument(l_value, l_value == null ? null : l_value.GetType(), l_argument.Direction));

                    l_elem = XmlUtilities.GetNextElement(l_elem, "retval");
                }
            }

            m_arguments = (Argument[])l_arguments.ToArray(typeof(Argument));
        }

        /// <summary>
        /// Falls back to "Unknown" for id and text and an empty trace when ixlevik-status or any of
        /// its children is missing.
        /// </summary>
        private void parseError(XmlElement i_xmlRoot)
        {
            string l_errorId = "Unknown";
            string l_errorText = "Unknown";
            string l_trace = "";

            XmlElement l_tmp = XmlUtilities.GetChildElement(i_xmlRoot, "ixlevik-status");

            if (l_tmp != null)
            {
                XmlElement l_element = XmlUtilities.GetChildElement(l_tmp, "id");
                if (l_element != null) l_errorId = l_element.InnerText;

                l_element = XmlUtilities.GetChildElement(l_tmp, "text");
                if (l_element != null) l_errorText = l_element.InnerText;

                l_element = XmlUtilities.GetChildElement(l_tmp, "trace");
                if (l_element != null) l_trace = l_element.InnerText;
            }

            // This id marks a cancellation: the flag is set and Error stays null, so the reply
            // does not count as a failure, yet onReceived still drops the request because
            // IsEventCancel is true.
            if (l_errorId == "Valdelin.Cancel")
            {
                m_eventCancel = true;
                return;
            }

            m_errorData = new RemoteException(l_errorId, l_errorText, l_trace);
        }

        internal void SetException(ClientException i_ex)
        {
            m_errorData = i_ex;
        }

        /// <summary>
        /// Chooses parsing by the root element name; any other root leaves the response with no
        /// arguments, no error and IsMethod true.
        /// </summary>
        internal void Parse(TypeTranslator i_translator, XmlElement i_xmlRoot)
        {
            switch (i_xmlRoot.Name)
            {
                case "object-response":
                    parseArguments(i_translator, i_xmlRoot);
                    break;
                case "object-failure":
                    parseError(i_xmlRoot);
                    break;
                case "event-response":
                // Preliminary event replies are parsed like full ones; with no error they leave
                // the request registered for further events.
                case "event-preliminary-resp":
                    parseArguments(i_translator, i_xmlRoot);
                    m_event = true;
                    break;
                case "event-failure":
                    m_event = true;
                    parseError(i_xmlRoot);
                    break;
                default: break;// Ignore the xml response
            }
        }
    }

    public class Marshaller : IMarshaller
    {
        private const string kErrorClosed = "Marshaller closed.";
        private const string kErrIdClosed = "Marshaller.Closed";
        private const string kErrorOpened = "Marshaller already opened.";
        private const string kErrIdOpened = "Marshaller.Opened";
        private ClientSocket m_socket = null;
        private TypeTranslator m_translator;
        private IBinder m_binder;
        private OnReceivedHandler m_recvHandler;
        private OnAsyncErrorHandler m_errHandler;
        /// <summary>
        /// Maps a request id (long) to the waiting RequestBase, guarded by m_lock. Send and
        /// SendAsync add entries, onReceived removes finished ones, and Close and onAsyncError
        /// empty the whole table.
        /// </summary>
        private Hashtable m_requests = new Hashtable();
        private object m_lock = new object();
        /// <summary>
        /// Assigned only in onAsyncError; once set, Send and SendAsync throw it instead of
        /// registering anything.
        /// </summary>
        private ClientException m_error;
        private bool m_compress;

        /// <summary>
        /// UTF-8 without a byte order mark, so no BOM bytes come before each XML message on the
        /// stream.
        /// </summary>
        private static readonly UTF8Encoding utf8NoPrefix = new UTF8Encoding(false);

        public event OnAsyncErrorHandler OnCommunicationError;

        public Marshaller(IBinder i_factory, bool compress = false)
        {
            if (i_factory == null)
            {
                throw new ArgumentNullException("i_factory");
            }

            m_binder = i_factory;
            m_compress = compress;
            m_translator = new TypeTranslator(i_factory);
            // Kept in fields so Close can unsubscribe the exact delegate instances that Open
            // subscribed.
            m_recvHandler = new OnReceivedHandler(onReceived);
            m_errHandler = new OnAsyncErrorHandler(onAsyncError);

            Log.Info("XML Client Marshaller V2 created");
        }

        /// <summary>
        /// Throws if a socket is already held. The new socket is stored in m_socket only after init
        /// returns, so if init throws, the marshaller stays closed and Open can be called again.
        /// </summary>
        public void Open(string i_host, int i_port, long connectTimeout)
        {
            lock (m_lock)
            {
                if (m_socket != null)
                    throw new InvalidOperationException(kErrorOpened);

                ClientSocket l_soc = new ClientSocket();
                l_soc.ConnectionTimeout = connectTimeout;
                l_soc.init(i_host, i_port, m_compress);
                l_soc.OnReceived += m_recvHandler;
                l_soc.OnAsyncError += m_errHandler;
                m_socket = l_soc;
            }
        }

        /// <summary>
        /// Same as the other Open, but wraps an already connected socket; no timeout or compression
        /// is set here.
        /// </summary>
        public void Open(System.Net.Sockets.Socket i_soc)
        {
            lock (m_lock)
            {
                if (m_socket != null)
                    throw new InvalidOperationException(kErrorOpened);

                ClientSocket l_soc = new ClientSocket();
                l_soc.init(i_soc);
                l_soc.OnReceived += m_recvHandler;
                l_soc.OnAsyncError += m_errHandler;
                m_socket = l_soc;
            }
        }

        /// <summary>
        /// Detaches and forgets the socket, takes and clears the pending table under the lock, then
        /// outside the lock fails each former entry with a "Channel closed" CommunicationException
        /// through ProcessWithError. A second call finds nothing left to fail.
        /// </summary>
        public void Close()
        {
            Hashtable l_requests;

            lock (m_lock)
            {
                if (m_socket != null)
                {
                    m_socket.close();
                    m_socket.OnReceived -= m_recvHandler;
                    m_socket.OnAsyncError -= m_errHandler;
                    m_socket = null;
                }

                // The copy lets the loop below run after the lock is released while new requests
                // may be added to the live table.
                l_requests = (Hashtable)m_requests.Clone();
                m_requests.Clear();
            }

            // Set an error on any outstanding request
            foreach (RequestBase l_request in l_requests.Values)
            {
                Response l_response = new Response(l_request);
                l_response.SetException(new CommunicationException("Channel closed"));
                l_request.ProcessWithError(l_response);
            }
        }

        /// <summary>
        /// The request is registered before any bytes are written, because onReceived drops replies
        /// whose id is not in the table and a reply could arrive before writing finishes. Errors
        /// while writing are passed to the socket's ProcessError rather than thrown here.
        /// </summary>
        public void Send(RequestBase i_request)
        {
            lock (m_lock)
            {
                if (m_error != null)
                {
                    // An earlier communication error is rethrown, and the request is not
                    // registered.
                    throw m_error;
                }
                m_requests[i_request.RequestId] = i_request;
            }

            if (i_request.IsEvent)
            {
                SendEventRequest(i_request);
                return;
            }

            SendMethodRequest(i_request);
        }

        /// <summary>
        /// Registers a RequestAsyncWrapper instead of the request itself. For events it returns an
        /// empty array right after sending; for methods it awaits the wrapper's WaitAsync result,
        /// which carries the output values.
        /// </summary>
        public async Task<Object[]> SendAsync(RequestBase i_request)
        {
            RequestAsyncWrapper wrapper = new RequestAsyncWrapper(i_request);
            lock (m_lock)
            {
                if (m_error != null)
                {
                    throw m_error;
                }
                m_requests[wrapper.RequestId] = wrapper;
            }

            if (wrapper.IsEvent)
            {
                await SendEventRequestAsync(wrapper);
                return new Object[0];
            }

            await SendMethodRequestAsync(wrapper);
            Object[] args = await (Task<Object[]>)wrapper.WaitAsync();
            return args;
        }

        /// <summary>
        /// Sends _GetManagedDataXml with an in bool and an out string, then waits up to the
        /// binder's CurrentRemoteCallTimeOut. A reply error is thrown; otherwise Arguments[0] is
        /// that out string, because only output arguments are kept, and parse loads it into the
        /// object. If WaitOne returns null, the object is left unchanged.
        /// </summary>
        public void Prefetch(IRemoteObject i_object, bool i_deep)
        {
            InternalRequest l_request = new InternalRequest(i_object, "_GetManagedDataXml");
            l_request.AddArg(i_deep, typeof(bool), eArgumentDirection.kIn);
            l_request.AddArg(String.Empty, typeof(string), eArgumentDirection.kOut);

            this.Send(l_request);

            IResponse l_response = l_request.WaitOne(m_binder.CurrentRemoteCallTimeOut);

            if (l_response != null)
            {
                if (l_response.Error != null) throw l_response.Error;

                string l_xml = l_response.Arguments[0].Value as string;

                this.parse(i_object, l_xml);
            }
        }

        /// <summary>
        /// Builds &lt;rpf&gt;&lt;T type="T"&gt;changes&lt;/T&gt;&lt;/rpf&gt;, where T is the remote
        /// object's type name, writing each change with a translator chosen by list instance or by
        /// declared type. Changes without a translator are skipped. The document goes out as the
        /// single in argument of _SetManagedDataXml, and the request is returned without waiting so
        /// the caller decides when to wait.
        /// </summary>
        public IWaitable Flush(RemoteObjectChangeSet i_changeset)
        {
            StringWriter l_strWriter = new StringWriter();
            XmlTextWriter l_xml = new XmlTextWriter(l_strWriter);
            string l_xmlElementName = TypeTranslator.GetTypeName(i_changeset.RemoteObject.GetType());

            l_xml.Formatting = Formatting.Indented;
            l_xml.WriteStartElement("rpf");
            l_xml.WriteStartElement(l_xmlElementName);
            l_xml.WriteAttributeString("type", l_xmlElementName);

            foreach (RemoteObjectChange l_change in i_changeset.Changes)
            {
                IMTranslator l_translator;

                // Remote lists get their translator from the list instance; other changes get it
                // from the recorded type.
                if (l_change.Value is IRemoteList)
                {
                    l_translator = ManagedTypeTranslator.GetTranslator((IRemoteList)l_change.Value);
                }
                else
                {
                    l_translator = ManagedTypeTranslator.GetTranslator(l_change.Type);
                }

                if (l_translator != null)
                {
                    l_translator.Write(m_binder, l_xml, l_change);
                }
            }

            l_xml.WriteEndElement();
            l_xml.WriteEndElement();
            l_xml.Flush();

            string l_queryString = l_strWriter.ToString();

            InternalRequest l_request = new InternalRequest(i_changeset.RemoteObject, "_SetManagedDataXml");
            l_request.AddArg(l_queryString, typeof(string), eArgumentDirection.kIn);

            this.Send(l_request);

            return l_request;
        }

        /// <summary>
        /// Writes event-request, or event-cancellation when the request is a cancel, with
        /// request-id, type and address "ts/&lt;ObjectId&gt;" attributes and an event child holding
        /// Target. CloseOutput is false so closing the writer leaves the socket stream open.
        /// </summary>
        private void SendEventRequest(RequestBase request, Stream stream, bool _indent = false)
        {
            XmlWriterSettings l_settings = new XmlWriterSettings();
            l_settings.Encoding = utf8NoPrefix;
            l_settings.CloseOutput = false;
            l_settings.Indent = _indent;
            XmlWriter l_xmlSender = XmlWriter.Create(stream, l_settings);

            if (request.IsEventCancel)
            {
                l_xmlSender.WriteStartElement("event-cancellation");
            }
            else
            {
                l_xmlSender.WriteStartElement("event-request");
            }

            l_xmlSender.WriteAttributeString("request-id",
                                               XmlConvert.ToString(request.RequestId));

            l_xmlSender.WriteAttributeString("type",
                                               TypeTranslator.GetTypeName(request.ObjectType));

            l_xmlSender.WriteAttributeString("address",
                                               "ts/" + XmlConvert.ToString(request.ObjectId));

            l_xmlSender.WriteStartElement("event");
            l_xmlSender.WriteString(request.Target);
            l_xmlSender.WriteEndElement();

            l_xmlSender.WriteEndElement();
            l_xmlSender.Flush();
            l_xmlSender.Close();
            // The zero byte ends the message on the stream.
            stream.WriteByte(0);
            stream.Flush();
        }

        /// <summary>
        /// Writes under the socket's SendLock so the bytes of concurrent messages don't interleave.
        /// With TRACE_RPFCOMM on, the same message is also rendered indented into memory and logged
        /// first. ObjectDisposedException is ignored; any other exception goes to ProcessError.
        /// </summary>
        private void SendEventRequest(RequestBase i_request)
        {
            // The field is read once, so a concurrent Close that nulls m_socket does not change
            // which socket this call uses.
            ClientSocket l_soc = m_socket;

            if (l_soc == null)
            {
                throw new ClientException(kErrIdClosed, kErrorClosed);
            }

            try
            {
                lock (l_soc.SendLock)
                {
                    if (Log.TraceEnabled("TRACE_RPFCOMM"))
                    {
                        using (MemoryStream consoleOutput = new MemoryStream())
                        {
                            SendEventRequest(i_request, consoleOutput, true);
                            Log.Trace("TRACE_RPFCOMM", "RPF Request:{0}\n{1}\n", m_socket.HostName, Encoding.UTF8.GetString(consoleOutput.ToArray()));
                        }
                    }
                    SendEventRequest(i_request, l_soc.SendStream);
                }
            }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                l_soc.ProcessError(e);
            }
        }

        private async Task SendEventRequestAsync(RequestBase i_request)
        {
            ClientSocket l_soc = m_socket;

            if (l_soc == null)
            {
                throw new ClientException(kErrIdClosed, kErrorClosed);
            }

            byte[] b = new byte[0];
            await m_socket.SendMessageAsync(b);
        }

        /// <summary>
        /// Writes an object-request with the method name and one argument element per argument,
        /// giving its direction, declared type, and actualType when the value is non-null. Values
        /// are written only for in and inout. Example: Prefetch's out string with value
        /// String.Empty gives direction="out" plus type and actualType attributes, but no content.
        /// </summary>
        private void SendMethodRequest(RequestBase request, Stream stream, bool _indent = false)
        {
            XmlWriterSettings l_settings = new XmlWriterSettings();
            l_settings.Encoding = utf8NoPrefix;            
            l_settings.CloseOutput = false;
            l_settings.Indent = _indent;
            XmlWriter l_xmlSender = XmlWriter.Create(stream, l_settings);
            l_xmlSender.WriteStartElement("object-request");

            l_xmlSender.WriteAttributeString("request-id",
                                               XmlConvert.ToString(request.RequestId));

            l_xmlSender.WriteAttributeString("type",
                                             TypeTranslator.GetTypeName(request.ObjectType));

            l_xmlSender.WriteAttributeString("address",
                                               "ts/" + XmlConvert.ToString(request.ObjectId));

            l_xmlSender.WriteStartElement("method");
            l_xmlSender.WriteString(request.Target);
            l_xmlSender.WriteEndElement();

            if (!request.IsEvent)
            {
                foreach (Argument l_arg in request.Arguments)
                {
                    string l_direction;

                    if (l_arg.Direction == eArgumentDirection.kIn)
                        l_direction = "in";
                    else if (l_arg.Direction == eArgumentDirection.kInOut)
                        l_direction = "inout";
                    else
                        l_direction = "out";

                    ITranslator l_translator = m_translator.GetTranslator(l_arg.Type);
                    ClientException.Verify(l_translator != null);

                    l_xmlSender.WriteStartElement("argument");
                    l_xmlSender.WriteAttributeString("direction", l_direction);
                    l_xmlSender.WriteAttributeString("type",
                                       TypeTranslator.GetTypeName(l_arg.Type));
                    if (l_arg.Value != null)
                    {
                        l_xmlSender.WriteAttributeString("actualType",
                                       TypeTranslator.GetTypeName(l_arg.Value.GetType()));
                    }
                    if (l_arg.Direction != eArgumentDirection.kOut)
                        l_translator.Write(l_xmlSender, l_arg.Value);

                    l_xmlSender.WriteEndElement();
                }
            }

            l_xmlSender.WriteEndElement();
            l_xmlSender.Flush();
            l_xmlSender.Close();
            stream.WriteByte(0);
            stream.Flush();
        }

        /// <summary>
        /// Before taking the send lock, blocks on WaitOne for every IRemoteFile argument that is in
        /// or inout, so that wait does not hold back other senders. Locking, tracing and error
        /// handling then follow SendEventRequest.
        /// </summary>
        private void SendMethodRequest(RequestBase i_request)
        {
            ClientSocket l_soc = m_socket;
            if (l_soc == null)
            {
                throw new ClientException(kErrIdClosed, kErrorClosed);
            }
            try
            {
                foreach (Argument l_argument in i_request.Arguments)
                {
                    if (typeof(IRemoteFile).IsAssignableFrom(l_argument.Type) && l_argument.Direction != eArgumentDirection.kOut)
                    {
                        IRemoteFile l_file = (IRemoteFile)l_argument.Value;
                        l_file.WaitOne();
                    }
                }

                lock (l_soc.SendLock)
                {
                    if (Log.TraceEnabled("TRACE_RPFCOMM"))
                    {
                        using (MemoryStream consoleOutput = new MemoryStream())
                        {
                            SendMethodRequest(i_request, consoleOutput, true);
                            Log.Trace("TRACE_RPFCOMM", "RPF Request:{0}\n{1}\n", m_socket.HostName, Encoding.UTF8.GetString(consoleOutput.ToArray()));
                        }
                    }
                    SendMethodRequest(i_request, l_soc.SendStream);
                }
            }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                l_soc.ProcessError(e);
            }
        }

        private async Task SendMethodRequestAsync(RequestBase i_request)
        {
            ClientSocket l_soc = m_socket;
            if (l_soc == null)
            {
                throw new ClientException(kErrIdClosed, kErrorClosed);
            }

            byte[] b = new byte[0];
            await l_soc.SendMessageAsync(b);
        }

        /// <summary>
        /// Loads the document with XmlResolver set to null so no external resources are resolved.
        /// It then reads the child element that GetChildElement returns for a null name into the
        /// existing object, using its managed type translator.
        /// </summary>
        private void parse(IRemoteObject i_object, string i_xml)
        {
            IMTranslator l_translator = ManagedTypeTranslator.GetTranslator(i_object.GetType());
            XmlDocument l_xml = new XmlDocument();
            l_xml.XmlResolver = null;
            l_xml.LoadXml(i_xml);
            l_translator.Read(this.m_binder, XmlUtilities.GetChildElement(l_xml.DocumentElement, null), i_object.GetType(), i_object);
        }

        /// <summary>
        /// A reply whose id has no pending request is dropped. Any exception, such as malformed XML
        /// or a missing request-id, is treated as a communication error that tears down the whole
        /// connection.
        /// </summary>
        private void onReceived(object i_sender, XmlReader i_xml)
        {
            // Parse some part of the xml in order to figure out what request id
            // the response corresponds to. Then find the request in the set
            // and forward the response object to it.
            try
            {
                XmlDocument l_xmlDoc = new XmlDocument();
                l_xmlDoc.Load(i_xml);
                RequestBase l_request = null;

                ClientException.Verify(l_xmlDoc.DocumentElement != null);
                XmlElement l_xmlRoot = l_xmlDoc.DocumentElement;
                // An empty or non-numeric request-id makes ToInt64 throw, which lands in the catch
                // below.
                long l_requestId =
                    XmlConvert.ToInt64(
                      l_xmlRoot.GetAttribute("request-id"));

                lock (m_lock)
                {
                    l_request = m_requests[l_requestId] as RequestBase;
                }

                if (l_request != null)
                {
                    Response l_response = new Response(l_request);
                    l_response.Parse(m_translator, l_xmlRoot);
                    // Remote request from pending queue
                    lock (m_lock)
                    {
                        // Method replies, any error and cancellations end the request; successful
                        // event replies keep it registered so later events with the same id still
                        // reach it.
                        if (l_response.IsMethod ||
                            l_response.Error != null ||
                            l_response.IsEventCancel)
                        {
                            m_requests.Remove(l_response.RequestId);
                        }
                    }

                    // Schedule async callback and processing 
                    l_request.Schedule(l_response);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                onAsyncError(this, new CommunicationException(e.Message));
            }
        }

        /// <summary>
        /// Stores the error, takes and clears the pending table, and completes each request through
        /// Process with this error. Each exception from that call is logged so one failing request
        /// does not stop the rest. It then closes, raises OnCommunicationError and notifies the
        /// binder.
        /// </summary>
        private void onAsyncError(object i_sender, CommunicationException i_error)
        {
            Hashtable l_requests = null;

            lock (m_lock)
            {
                m_error = i_error;
                l_requests = (Hashtable)m_requests.Clone();
                m_requests.Clear();
            }

            // Set an error on any outstanding request
            foreach (RequestBase l_request in l_requests.Values)
            {
                Response l_response = new Response(l_request);
                l_response.SetException(i_error);

                try
                {
                    l_request.Process(l_response);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            // The table is already empty here, so Close only releases the socket and the waiting
            // requests see i_error rather than "Channel closed".
            Close();

            if (OnCommunicationError != null)
            {
                OnCommunicationError(i_sender, i_error);
            }

            m_binder.OnAsyncClose(i_error);
        }
    }
}
