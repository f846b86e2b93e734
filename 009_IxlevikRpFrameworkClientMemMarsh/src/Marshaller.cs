/*
 * Connects a client of a remote-procedure framework to a server core loaded into the same process,
 * translating requests, replies and object state between client and server forms. Marshaller loads
 * the server core assembly from its own directory, creates the channel on Open and passes each
 * request to it as an InternalSrvRequest, whose arguments TypeConvert turns into server values.
 * Server replies arrive through a callback and are queued under a shared lock; a background thread
 * drains the queue, builds Response objects and schedules each one on its pending request, while
 * some event replies skip the queue. Prefetch and Flush copy property values between a client
 * remote object and its server counterpart directly. Open must run before Send, Prefetch and
 * Flush, and Close fails every request still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Reflection;
using System.Threading.Tasks;

using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Server.Marshaller;


namespace Ixlevik.RpFramework.Client.MemMarshaller
{
    /// <summary>
    /// Fixed snapshot of a client request in the form the server marshaller reads; all values are
    /// taken in the constructor and exposed read-only.
    /// </summary>
    internal class InternalSrvRequest : ISrvRequest
    {
        private bool m_eventCancellation = false;
        private bool m_eventRegistration = false;
        private string m_name = null;
        private Guid m_objectId = Guid.Empty;
        private long m_requestId = 0;
        private string m_typeName = null;
        private string m_version = string.Empty;
        private SrvArgument[] m_arguments = new SrvArgument[0];

        /// <summary>
        /// Trailing namespace part that GetTypeName cuts off when it builds a server type name for
        /// a generated client type.
        /// </summary>
        private const string kSubsSuffix = "stubs";

        #region Type convertor.
        /// <summary>
        /// Maps CLR types to server type names. The static constructor fills it with the built-in
        /// types and GetTypeName adds other types lazily. It is wrapped as synchronized so that
        /// concurrent adds from several threads are serialized.
        /// </summary>
        static private Hashtable ms_sysToIxlevik = null;

        #endregion

        static InternalSrvRequest()
        {
            ms_sysToIxlevik = Hashtable.Synchronized(new Hashtable());
            ms_sysToIxlevik.Add(typeof(sbyte), "int8");
            ms_sysToIxlevik.Add(typeof(short), "int16");
            ms_sysToIxlevik.Add(typeof(int), "int32");
            ms_sysToIxlevik.Add(typeof(long), "int64");
            ms_sysToIxlevik.Add(typeof(bool), "bool");
            ms_sysToIxlevik.Add(typeof(double), "double");
            ms_sysToIxlevik.Add(typeof(string), "string");
            ms_sysToIxlevik.Add(typeof(Guid), "guid");
            ms_sysToIxlevik.Add(typeof(byte[]), "octets");
        }

        /// <summary>
        /// Copies the routing fields and converts arguments only for method calls; event
        /// registrations and cancellations keep the empty argument array. Out arguments are sent
        /// with a null value. In and inout values pass through TypeConvert.ToServer, so remote
        /// objects travel as their ids.
        /// </summary>
        public InternalSrvRequest(TypeConvert i_convert, RequestBase i_request)
        {
            m_eventCancellation = i_request.IsEventCancel;
            m_eventRegistration = i_request.IsEvent;
            m_name = i_request.Target;
            m_objectId = i_request.ObjectId;
            m_requestId = i_request.RequestId;
            m_typeName = GetTypeName(i_request.ObjectType);

            Argument[] args = i_request.Arguments;

            // IsMethod reads the two event flags, so they must be assigned before this test.
            if (IsMethod)
            {
                m_arguments = new SrvArgument[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    string direction;

                    var arg = args[i];
                    var type = GetTypeName(arg.Type);

                    // Any direction other than kIn or kInOut is sent as "out".
                    if (arg.Direction == eArgumentDirection.kIn)
                        direction = "in";
                    else if (arg.Direction == eArgumentDirection.kInOut)
                        direction = "inout";
                    else
                        direction = "out";

                    object val = null;
                    if(arg.Direction != eArgumentDirection.kOut)
                        val = i_convert.ToServer(arg.Type, arg.Value);

                    m_arguments[i] = new SrvArgument(val, type, direction);
                }
            }
        }

        #region ISrvRequest Members

        public SrvArgument[] Arguments
        {
            get { return m_arguments; }
        }
        public bool IsEventRegistration
        {
            get { return m_eventRegistration; }
        }
        public bool IsEventCancellation
        {
            get { return m_eventCancellation; }
        }
        public long RequestId
        {
            get { return m_requestId; }
        }
        public string Name
        {
            get { return m_name; }
        }

        public string ObjectType
        {
            get { return m_typeName; }
        }

        /// <summary>
        /// A request counts as a method call exactly when it is neither an event registration nor a
        /// cancellation.
        /// </summary>
        public bool IsMethod
        {
            get { return !m_eventCancellation && ! m_eventRegistration; }
        }

        public string Version
        {
            get { return m_version; }
        }

        public Guid ObjectId
        {
            get {return m_objectId; }
        }

        #endregion

        /// <summary>
        /// Returns the cached name when there is one. Otherwise files map to "file", MV sequences
        /// to "mvsequence", and any other type is named by its namespace minus the suffix length,
        /// followed directly by its class name. Example: for Foo.Barstubs.Widget, "Foo.Barstubs"
        /// loses its last five characters to give "Foo.Bar", and "Widget" is appended to give
        /// "Foo.BarWidget". The type's namespace must be at least as long as the suffix.
        /// </summary>
        public static string GetTypeName(Type i_type)
        {
            string res = (string)ms_sysToIxlevik[i_type];
            if (res == null)
            {
                if (typeof(IRemoteFile).IsAssignableFrom(i_type))
                    res = "file";
                else if (typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_type))
                    res = "mvsequence";
                else
                {
                    // Cuts off the last kSubsSuffix.Length characters without checking that they
                    // spell the suffix.
                    string namesp = i_type.Namespace.Remove(i_type.Namespace.Length - kSubsSuffix.Length, kSubsSuffix.Length);
                    // Takes everything after the namespace and its dot, so a nested type keeps its
                    // outer class name and the '+' separator.
                    string className = i_type.FullName.Substring(i_type.Namespace.Length + 1);
                    res = namesp + className;

                }

                // Caches the result so that later lookups for the same type skip the reflection
                // checks.
                ms_sysToIxlevik[i_type] = res;
            }
            return res;
        }

    }

    #region Response
    /// <summary>
    /// Client-side view of a server reply or of a failure raised locally. Output arguments are
    /// converted on first read and then cached.
    /// </summary>
    internal class Response : IResponse
    {
        private RequestBase m_request = null;

        private bool m_isMethod;
        private ClientException m_error;
        private bool m_eventCancel;

        private Argument[] m_arguments = null;
        private ISrvResponse m_response = null;

        private TypeConvert m_convert;

        /// <summary>
        /// A local failure is marked as a method result, so ProcessResponse removes the pending
        /// request instead of keeping it as an event registration.
        /// </summary>
        public Response(TypeConvert i_convert, RequestBase i_request, ClientException i_exception)
        {
            m_convert = i_convert;

            m_response = null;
            m_request = i_request;
            m_isMethod = true;
            m_error = i_exception;
        }

        /// <summary>
        /// An error with id "Valdelin.Cancel" only sets the event-cancel flag. Any other server
        /// error becomes a RemoteException carrying the server's id, message and stack.
        /// </summary>
        public Response(TypeConvert i_convert, RequestBase i_request, ISrvResponse i_response)
        {
            m_convert = i_convert;

            m_response = i_response;
            m_request = i_request;
            m_isMethod = i_response.IsMethod;

            if (i_response.IsError)
            {
                if (i_response.ErrorId == "Valdelin.Cancel")
                    m_eventCancel = true;
                else
                    m_error = new RemoteException(i_response.ErrorId, i_response.ErrorMessage, i_response.ErrorStack);
            }
        }

        #region IResponse Members

        /// <summary>
        /// The server returns values only for non-in arguments, in order. The loop walks the
        /// request's arguments, skips kIn ones and pairs the n-th remaining argument with resp[n].
        /// Example: request (in a, out b, inout c) with reply [vb, vc] gives b from resp[0] and c
        /// from resp[1]. When the request has no arguments or there is no server reply, as with the
        /// local-failure constructor, the result is an empty array.
        /// </summary>
        public Argument[] Arguments
        {
            get
            {
                if (m_arguments == null)
                {
                    Argument[] req = m_request.Arguments;

                    if (req != null && m_response != null)
                    {
                        SrvArgument[] resp = m_response.Arguments;

                        m_arguments = new Argument[resp.Length];
                        if (resp.Length != 0)
                        {
                            int pos = 0;
                            foreach (Argument arg in req)
                                if (arg.Direction != eArgumentDirection.kIn)
                                {
                                    // Passes the client argument so that its declared type picks
                                    // the conversion and its current value can be refilled in
                                    // place, as with lists and files.
                                    m_arguments[pos] = m_convert.ToClient(resp[pos], arg);
                                    pos++;
                                }
                        }
                    }
                    else
                        m_arguments = new Argument[0];
                }
                return m_arguments;
            }
        }

        public RequestBase Request
        {
            get { return m_request; }
        }
        public bool IsEventCancel
        {
            get { return m_eventCancel; }
        }
        public bool IsMethod
        {
            get { return m_isMethod; }
        }
        public ClientException Error
        {
            get { return m_error; }
        }
        public bool IsEvent
        {
            get { return !m_isMethod; }
        }

        #endregion
    }
    #endregion

    #region TypeConvert
    /// <summary>
    /// Converts values between client and server forms and resolves remote object ids to client
    /// objects through the binder.
    /// </summary>
    internal class TypeConvert
    {
        private IBinder m_factory;

        public TypeConvert(IBinder i_factory)
        {
            m_factory = i_factory;
        }

        /// <summary>
        /// Remote objects, meaning interface types or IRemoteObject, are sent as their object id,
        /// with null becoming Guid.Empty. Files are sent as their Id. Any other value, MV sequences
        /// included, is returned unchanged.
        /// </summary>
        public object ToServer(Type i_type, object i_data)
        {
            object ret = i_data;

            // for MV value sequence - we pass it unmodified
            if (typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_type))
                return ret;

            // The interface test comes before the file test, and the cast requires every non-null
            // value here to implement IRemoteObject.
            if (i_type.GetTypeInfo().IsInterface || typeof(IRemoteObject).IsAssignableFrom(i_type))
            {
                if (i_data != null)
                    ret = ((IRemoteObject)i_data)._ObjectId;
                else
                    ret = Guid.Empty;
            }
            else if (typeof(IRemoteFile).IsAssignableFrom(i_type))
            {
                IRemoteFile obj = (IRemoteFile)i_data;
                // Blocks on the file's WaitOne before reading its Id.
                obj.WaitOne();
                ret = obj.Id;
            }
            return ret;
        }

        /// <summary>
        /// Picks a conversion from the client type, and the first matching branch wins. Primitives,
        /// arrays, strings, guids and MV sequences are taken as sent. Enums are rebuilt from their
        /// underlying value, and remote objects are resolved through the binder by the runtime type
        /// name of the server value. Lists are refilled, files reuse the old instance, and any
        /// other type is copied property by property.
        /// </summary>
        private object ToClient(Type i_type, object i_new, object i_old)
        {
            object res = null;

            if (
                i_type.GetTypeInfo().IsPrimitive ||
                i_type.GetTypeInfo().IsArray ||
                typeof(string) == i_type ||
                typeof(Guid) == i_type ||
                typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_type)
                 )
                res = i_new;
            else if (typeof(Enum).IsAssignableFrom(i_type))
                res = Enum.ToObject(i_type, i_new);
            else if (i_type.GetTypeInfo().IsInterface || typeof(IRemoteObject).IsAssignableFrom(i_type))
                res = ToClientRemoteObject(i_new.GetType().FullName, i_new);
            else if (typeof(System.Collections.IList).IsAssignableFrom(i_type))
                res = ToClientList(i_type, i_new, i_old);
            else if (typeof(IRemoteFile).IsAssignableFrom(i_type))
            {
                // i_old must be the client's existing file object. Its Id is overwritten with the
                // server value, which must be a boxed long.
                IRemoteFile file = (IRemoteFile)i_old;
                file.Id = (long)i_new;
                res = file;
            }
            else
                res = ToClientObject(i_type, i_new, null);

            return res;
        }

        /// <summary>
        /// Remote objects are resolved with the server-declared type name i_srv.Type rather than
        /// the value's runtime type. The resulting Argument keeps the client direction, and its
        /// Type is the runtime type of the converted value, or null when the server sent null.
        /// </summary>
        public Argument ToClient(SrvArgument i_srv, Argument i_clnt)
        {
            object res = null;
            if (i_srv.Value != null)
            {
                if (typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_clnt.Type))
                    res = ToClient(i_clnt.Type, i_srv.Value, i_clnt.Value);
                else if (i_clnt.Type.GetTypeInfo().IsInterface || typeof(IRemoteObject).IsAssignableFrom(i_clnt.Type))
                    res = ToClientRemoteObject(i_srv.Type, i_srv.Value);
                else
                    res = ToClient(i_clnt.Type, i_srv.Value, i_clnt.Value);
            }
            return new Argument(res, res == null ? null : res.GetType(), i_clnt.Direction);
        }

        private object ToClientList(Type i_type, object i_data, object i_oldData)
        {
            // Reuses the client's existing list when there is one, so holders of that list see the
            // new contents. Otherwise it creates an instance of i_type, which needs a
            // parameterless constructor.
            System.Collections.IList list = i_oldData != null ? (System.Collections.IList)i_oldData : (System.Collections.IList)Activator.CreateInstance(i_type);
            System.Collections.IList newList = (System.Collections.IList)i_data;
            // The element type comes from the type of the list's "Item" indexer, and each element
            // is converted with it.
            PropertyInfo info = i_type.GetProperty("Item");
            Type newType = info.PropertyType;

            // Clearing first means the list ends up holding only the server's elements, in the
            // server's order.
            list.Clear();

            foreach (object newElem in newList)
                list.Add(ToClient(newType, newElem, null));
            return list;
        }

        /// <summary>
        /// Copies each public instance property of the server object that also exists by name on
        /// the client type, converting it recursively with the current client value as the old
        /// value. A read-only property is not assigned, but a list behind it is still refilled in
        /// place by ToClientList.
        /// </summary>
        private object ToClientObject(Type i_type, object i_data, object i_oldData)
        {
            Type data_type = i_data.GetType();
            // some subscriber types might be missing on the client, so use the type known by the core
            i_type = m_factory.GetType(data_type.FullName);
            // Without an old object, the binder's type must have a parameterless constructor for
            // Activator.CreateInstance.
            object obj = i_oldData != null ? i_oldData : Activator.CreateInstance(i_type);

            PropertyInfo[] pnewInfo = data_type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo pInfoSrc in pnewInfo)
            {
                PropertyInfo pInfo = i_type.GetProperty(pInfoSrc.Name);
                if (pInfo != null)
                {
                    object ser_val = pInfoSrc.GetValue(i_data, null);
                    object t_pv = pInfo.GetValue(obj, null);
                    t_pv = ToClient(pInfo.PropertyType, ser_val, t_pv);
                    if (pInfo.CanWrite)
                        pInfo.SetValue(obj, t_pv, null);
                }
            }
            return obj;
        }

        /// <summary>
        /// Takes the id either from a Guid or from the server object's "objectId" property. The
        /// binder then maps the type name and id to the client object.
        /// </summary>
        private object ToClientRemoteObject(string i_type, object i_data)
        {
            Guid id;
            if (i_data is Guid)
                id = (Guid)i_data;
            else
            {
                // the server may send a subscriber object for which we don't have building type information, so send the objectId
                Type oType = i_data.GetType();
                PropertyInfo idP = oType.GetProperty("objectId");
                id = (Guid)idP.GetValue(i_data, null);
            }

            Type type = m_factory.GetType(i_type);
            return m_factory.GetObject(type, id);
        }

    }
    #endregion

    /// <summary>
    /// In-process IMarshaller that talks to the server core's channel through the ISrvMarshaller
    /// interface.
    /// </summary>
    public class Marshaller : IMarshaller
    {
        /// <summary>
        /// File name and channel type name of the server core, which is loaded by reflection
        /// instead of being referenced directly.
        /// </summary>
        private const string kServerCoreName = "Ixlevik.RpFramework.Server.Core.dll";
        private const string kServerCoreChannel = "Ixlevik.RpFramework.Server.Core.InMemoryXPChannel";
        private ISrvMarshaller m_srvMarshaller;

        private Type m_chnlType;

        private const string kErrorClosed = "Marshaller closed.";
        private const string kErrIdClosed = "Marshaller.Closed";
        private const string kErrorOpened = "Marshaller already opened.";
        private const string kErrIdOpened = "Marshaller.Opened";


        /// <summary>
        /// Waitable handed out by Flush. It goes through the response queue like a reply, so the
        /// response thread sets it only after the replies queued before it. WaitOne returns null,
        /// and any failure is read from Error.
        /// </summary>
        private class InternalFlushWait : IWaitable
        {
            private ManualResetEvent m_event = new ManualResetEvent(false);
            private ClientException m_ex = null;

            public IResponse WaitOne(int i_timeout)
            {
                // The event is disposed after a first wait that is signalled, so each waiter
                // supports a single WaitOne.
                if (m_event.WaitOne(i_timeout, false))
                    m_event.Dispose();

                return null;
            }

            public ClientException Error
            {
                get { return m_ex; }
                internal set { m_ex = value; }
            }

            public void Set()
            {
                m_event.Set();
            }
        }

            /// <summary>
            /// Guards m_requests and m_responses. m_responses being null is how Run learns that
            /// Close has run.
            /// </summary>
            private object m_lock = new object();
        private System.Threading.Thread m_responseThread;
        // requests that are not yet responded
        private Hashtable m_requests = new Hashtable();
        // responses ready to be processed
        private Queue m_responses = new Queue();
        /// <summary>
        /// Auto-reset signal. One Set can stand for several queued items, because Run drains the
        /// whole queue on each wake.
        /// </summary>
        private AutoResetEvent m_responseReady = new AutoResetEvent(false);
        private TypeConvert m_converter = null;
        /// <summary>
        /// Cache of server property lists per server type, shared across threads and guarded by
        /// locking the dictionary itself.
        /// </summary>
        private Dictionary<Type, PropertyInfo[]> m_properties = new Dictionary<Type, PropertyInfo[]>();
        private IBinder m_binder = null;


        /// <summary>
        /// Resolves this assembly's CodeBase to a local directory and loads the server core from
        /// there. GetType is called with throwOnError set, so a missing channel type makes
        /// construction fail. No channel exists until Open.
        /// </summary>
        public Marshaller(IBinder i_factory)
        {
            // look for the server core in our location
            Assembly myAssm = typeof(Marshaller).GetTypeInfo().Assembly;
            Uri myUri = new Uri(myAssm.CodeBase);
            string myDir = System.IO.Path.GetDirectoryName(myUri.LocalPath);

            string fullname = System.IO.Path.Combine(myDir, kServerCoreName);

            Assembly assm = Assembly.LoadFrom(fullname);
            m_chnlType = assm.GetType(kServerCoreChannel, true);

            m_converter = new TypeConvert(i_factory);
            m_binder = i_factory;
        }

        /// <summary>
        /// Before Open or after Close, Send reports through OnCommunicationError and returns
        /// without throwing. If the server rejects the request, it is unregistered, completed with
        /// a CommunicationException through Process, and the exception is rethrown to the caller.
        /// </summary>
        public void Send(RequestBase i_request)
        {
            if (m_srvMarshaller == null)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, new CommunicationException("Marshaller closed"));
                return;
            }

            lock (m_lock)
            {
                // Registers the request before handing it over, so that a reply reaching
                // onResponse at any point after Process starts can find it.
                m_requests[i_request.RequestId] = i_request;
            }

            try
            {
                m_srvMarshaller.Process(new InternalSrvRequest(m_converter, i_request));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                lock (m_lock)
                {
                    m_requests.Remove(i_request.RequestId);
                }
                i_request.Process(new Response(m_converter, i_request, new CommunicationException(e.Message)));
                throw;
            }
        }

        /// <summary>
        /// Returns a completed task holding an empty array, without passing the request to the
        /// server.
        /// </summary>
        public Task<object[]> SendAsync(RequestBase i_request)
        {
            return Task.FromResult(new object[0]);
        }

        /// <summary>
        /// Closes and drops the channel first, so that later Send calls report a closed marshaller.
        /// Under the lock it then takes a copy of the pending requests, clears them, nulls the
        /// queue and wakes the thread, which drops any replies still queued. Each copied request
        /// fails with "Channel closed", and finally the response thread is joined.
        /// </summary>
        public void Close()
        {
            m_srvMarshaller.Close();
            m_srvMarshaller = null;

            Hashtable clone;

            lock (m_lock)
            {
                clone = (Hashtable)m_requests.Clone();
                m_requests.Clear();
                m_responses = null;
                m_responseReady.Set();
            }

            // Failing the requests outside the lock keeps their callbacks from running while
            // m_lock is held.
            foreach (RequestBase req in clone.Values)
            {
                Response resp = new Response(m_converter, req, new CommunicationException("Channel closed"));
                req.ProcessWithError(resp);
            }

            if (m_responseThread != null)
                m_responseThread.Join();
            m_responseThread = null;
        }

        /// <summary>
        /// Creates a fresh channel instance, opens it on the port with onResponse as the reply
        /// callback, and starts the response thread. The thread is a background thread, so it does
        /// not keep the process alive.
        /// </summary>
        public void Open(string i_host, int i_port, long connectionTimeout)
        {
            m_srvMarshaller = (ISrvMarshaller)Activator.CreateInstance(m_chnlType);
            m_srvMarshaller.Open(i_port, new ResponseCallback(onResponse));

            m_responseThread = new System.Threading.Thread(new ThreadStart(Run));
            m_responseThread.Name = "RPF Client";
            m_responseThread.IsBackground = true;
            m_responseThread.Start();
        }

        /// <summary>
        /// Reads the server object's property values while it is locked and prefetched, and turns
        /// each one into a RemoteObjectChange. Only properties that also exist by name on the
        /// client object are included. Client property types that fit no branch below are skipped.
        /// </summary>
        private ArrayList getServerChangeset(IRemoteObject i_object)
        {
            ArrayList res = new ArrayList();
            ISrvRemoteObject srvobj = getSrvObject(i_object);

            Type stype = srvobj.GetType();
            PropertyInfo[] pnewInfo;
            // Lookup and insert into the shared cache happen under one lock, so two threads cannot
            // add the same type twice.
            lock (m_properties)
            {
                if (!m_properties.TryGetValue(stype, out pnewInfo))
                {
                    pnewInfo = stype.GetProperties();
                    m_properties.Add(stype, pnewInfo);
                }
            }
            Type oType = i_object.GetType();

            srvobj.Lock();
            m_srvMarshaller.Prefetch(srvobj);
            try
            {
                foreach (PropertyInfo pSrc in pnewInfo)
                {
                    PropertyInfo p = oType.GetProperty(pSrc.Name);
                    if (p != null)
                    {
                        object val = null;
                        object ser_val = pSrc.GetValue(srvobj, null);
                        RemoteObjectChange rc = null;
                        if (p.PropertyType.GetTypeInfo().IsPrimitive || typeof(string) == p.PropertyType)
                        {
                            // Convert.ChangeType adapts numeric widths; for example, a server long
                            // 5 becomes int 5 for an int property, and a value out of range
                            // throws.
                            val = Convert.ChangeType(ser_val, p.PropertyType);
                            rc = new RemoteObjectChange(pSrc.Name, p.PropertyType, val);
                        }
                        else if (typeof(MultiValue.MVValueSequence).IsAssignableFrom(p.PropertyType))
                        {
                            val = ser_val;
                            rc = new RemoteObjectChange(pSrc.Name, p.PropertyType, val);
                        }
                        else if (typeof(Enum).IsAssignableFrom(p.PropertyType))
                        {
                            val = Enum.ToObject(p.PropertyType, ser_val);
                            rc = new RemoteObjectChange(pSrc.Name, p.PropertyType, val);
                        }
                        else if (p.PropertyType.GetTypeInfo().IsInterface || typeof(IRemoteObject).IsAssignableFrom(p.PropertyType))
                        {
                            // The change records the binder's type for the server type name, which
                            // can be more specific than the property's declared type.
                            val = null;
                            if (ser_val != null)
                            {
                                var srvObj = (ISrvRemoteObject)ser_val;
                                var objType = m_binder.GetType(srvObj.typeName);
                                val = m_binder.GetObject(objType, srvObj.objectId);
                                rc = new RemoteObjectChange(pSrc.Name, objType, val);
                            }
                            else
                                rc = new RemoteObjectChange(pSrc.Name, p.PropertyType, null);
                        }
                        else if (typeof(IList).IsAssignableFrom(p.PropertyType))
                        {
                            // List elements that are server remote objects are swapped for their
                            // client objects; other elements are kept as they are.
                            ArrayList remoteObjects = new ArrayList();
                            IList remoteSrvCollection = (IList)ser_val;
                            foreach (object o in remoteSrvCollection)
                            {
                                object remoteObject = o;
                                if (o is ISrvRemoteObject)
                                {
                                    var srvObj = (ISrvRemoteObject)o;
                                    var objType = m_binder.GetType(srvObj.typeName);
                                    remoteObject = m_binder.GetObject(objType, srvObj.objectId);
                                }
                                remoteObjects.Add(remoteObject);
                            }
                            rc = new RemoteObjectChange(pSrc.Name, p.PropertyType, remoteObjects);
                        }
                        else
                            continue;

                        if (rc != null)
                            res.Add(rc);
                    }
                }
            }
            finally
            {
                // Unlocking in finally releases the server object even when a getter or conversion
                // throws.
                srvobj.Unlock();
            }
            return res;
        }

        /// <summary>
        /// Applies the server changeset to the client object between _BeginInternalUpdate and
        /// _EndInternalUpdate. In deep mode it recurses into referenced remote objects, list
        /// elements included, and i_processed records visited objects so that cycles and shared
        /// references are fetched once. A shallow call never creates the set and never recurses.
        /// </summary>
        private void prefetch(IRemoteObject i_object, bool i_deep, HashSet<IRemoteObject> i_processed)
        {
            if (i_processed != null)
            {
                if(!i_processed.Add(i_object))
                    // already prefetched
                    return;
            }
            else if (i_deep)
            {
                i_processed = new HashSet<IRemoteObject>();
                i_processed.Add(i_object);
            }


            Type objType = i_object.GetType();

            System.Collections.ArrayList changes = getServerChangeset(i_object);
            i_object._BeginInternalUpdate();
            try
            {
                foreach (RemoteObjectChange rc in changes)
                {
                    PropertyInfo p = objType.GetProperty(rc.PropertyName);
                    Object pv = rc.Value;

                    // The client's existing list is cleared and refilled, and pv then points at
                    // that same list, so a setter receives the same instance.
                    if(typeof(IList).IsAssignableFrom(p.PropertyType))
                    {
                        IList srvList = (IList)p.GetValue(i_object, null);
                        IList serList = (IList) rc.Value;
                        pv = srvList;
                        srvList.Clear();
                        foreach (object value in serList)
                        {
                            Object o = value;
                            if((o is IRemoteObject) && i_deep)
                                prefetch((IRemoteObject) o, i_deep, i_processed);
                            srvList.Add(o);
                        }
                    }

                    // For list properties pv is the list itself, so this recursion covers only
                    // single references.
                    if((pv is IRemoteObject) && i_deep)
                        prefetch((IRemoteObject)pv, i_deep, i_processed);                    

                    if (p.CanWrite)
                        p.SetValue(i_object, pv, null);
                }
            }
            finally
            {
                i_object._EndInternalUpdate();
            }
        }

        /// <summary>
        /// Runs the whole prefetch inside one server execution context, which is disposed even if
        /// the prefetch throws.
        /// </summary>
        public void Prefetch(IRemoteObject i_object, bool i_deep)
        {
            using (m_srvMarshaller.CreateExecContext())
            {
                prefetch(i_object, i_deep, null);
            }
        }

        /// <summary>
        /// Finds the server object by the client object's id and the server type name from
        /// GetTypeName.
        /// </summary>
        private ISrvRemoteObject getSrvObject(IRemoteObject i_obj)
        {
            Type t = i_obj.GetType();
            string typeName = InternalSrvRequest.GetTypeName(t);

            return m_srvMarshaller.GetObject(i_obj._ObjectId, typeName);
        }

        /// <summary>
        /// Turns each client change into a server change named by GetTypeName. Remote object values
        /// become server objects, and lists whose element type is a remote object become arrays of
        /// server objects. Changes are applied synchronously. An error from the server arrives
        /// wrapped in TargetInvocationException and is stored on the waiter, while other exceptions
        /// propagate.
        /// </summary>
        public IWaitable Flush(RemoteObjectChangeSet i_changeset)
        {
            using (m_srvMarshaller.CreateExecContext())
            {
                ISrvRemoteObject srvobj = getSrvObject(i_changeset.RemoteObject);
                ServerObjectChange[] soc = new ServerObjectChange[i_changeset.Changes.Length];

                for(int i = 0; i < i_changeset.Changes.Length; i++)
                {
                    RemoteObjectChange roc = i_changeset.Changes[i];
                    string typeName = InternalSrvRequest.GetTypeName(roc.Type);
                    object val = roc.Value;

                    if (val is IRemoteList && (((IRemoteList)val).ElementType.GetTypeInfo().IsInterface || typeof(IRemoteObject).IsAssignableFrom(((IRemoteList)val).ElementType)))
                    {
                        IList list = (IList)val;
                        ISrvRemoteObject[] srvobjs = new ISrvRemoteObject[list.Count];
                        for (int cnt = 0; cnt < srvobjs.Length; cnt++)
                            srvobjs[cnt] = getSrvObject((IRemoteObject)list[cnt]);
                        val = srvobjs;
                    }
                    else if (val is IRemoteObject)
                        val = getSrvObject((IRemoteObject)val);

                    ServerObjectChange soc_ = new ServerObjectChange(roc.PropertyName, typeName, val);
                    soc[i] = soc_;
                }

                ServerObjectChangeSet changeset = new ServerObjectChangeSet(srvobj, soc);
                InternalFlushWait res = new InternalFlushWait();
                try
                {
                    this.m_srvMarshaller.ApplyChanges(changeset);
                }
                catch (TargetInvocationException e)
                {
                    string msgId = string.Empty;
                    // The inner exception's type is only known at run time, so MessageId is read
                    // by reflection. The id stays empty when the property is missing and becomes
                    // null when its value is not a string.
                    PropertyInfo prop = e.InnerException.GetType().GetProperty("MessageId");
                    if (prop != null)
                        msgId = prop.GetValue(e.InnerException, null) as string;
                    RemoteException re = new RemoteException(msgId, e.InnerException.Message,
                        e.InnerException.StackTrace);
                    res.Error = re;
                }

                // Routing the waiter through onResponse orders its completion after replies that
                // are already queued.
                onResponse(res);
                return res;
            }
        }


        ////////////////////////////////////////////////////////////////////////////////////////////
        // Response processing
        ////////////////////////////////////////////////////////////////////////////////////////////

        private void Run()
        {
            ISrvResponse response;

            // Sleeps until signalled, then drains the queue. Each item is handled outside the lock
            // so that callbacks do not block onResponse. Items are either ISrvResponse replies or
            // InternalFlushWait waiters from Flush.
            while (true)
            {
                m_responseReady.WaitOne();
                bool closed = false;
                while (true)
                {
                    object respObj = null;

                    lock (m_lock)
                    {
                        if (m_responses == null)
                        {
                            closed = true;
                            // Breaking here only leaves the inner loop, and the closed flag makes
                            // the outer loop return.
                            break;
                        }

                        if (m_responses.Count == 0)
                            break;
                        respObj = m_responses.Dequeue();
                    }
                    response = respObj as ISrvResponse;
                    if (response != null)
                        ProcessResponse(response);
                    else
                        ((InternalFlushWait)respObj).Set();
                }

                if (closed)
                    return;
            }
        }

        /// <summary>
        /// Replies for unknown request ids are ignored. If building the Response fails, the request
        /// is unregistered and scheduled with a CommunicationException.
        /// </summary>
        private void ProcessResponse(ISrvResponse i_response)
        {
            RequestBase request = null;
            Response resp = null;
            lock (m_lock)
            {
                request = m_requests[i_response.RequestId] as RequestBase;
                if (request == null)
                {
                    // ignore spurious responses:
                    // the request is gone, but the response is here
                    return ;
                }
            }
            try
            {
                resp = new Response(m_converter, request, i_response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                lock (m_lock)
                {
                    m_requests.Remove(i_response.RequestId);
                }
                request.Schedule(new Response(m_converter, request, new CommunicationException(e.Message)));
                return;
            }

            lock (m_lock)
            {
                // A method result, an error or an event cancellation ends the request. A plain
                // event notification keeps the registration so that later events still find it.
                if (resp.IsMethod || resp.Error != null || resp.IsEventCancel)
                    m_requests.Remove(i_response.RequestId);
            }
            request.Schedule(resp);

        }

        /// <summary>
        /// Called by the server channel and by Flush. After Close nulls the queue, incoming items
        /// are dropped. C# locks are reentrant, so the nested lock in
        /// OpportunisticallyExecuteImmediately succeeds on the same thread, and its Schedule call
        /// runs while m_lock is held.
        /// </summary>
        private void onResponse(object i_response)
        {
            lock (m_lock)
            {
                if (m_responses != null)
                {
                    if(OpportunisticallyExecuteImmediately(i_response))
                        return;

                    m_responses.Enqueue(i_response);
                    m_responseReady.Set();
                }
            }
        }

        /// <summary>
        /// Only replies to requests targeting "InvalidateObjectEvent" or "ReferenceChangedEvent"
        /// are scheduled on the calling thread. Unknown ids, flush waiters, other targets and
        /// conversion failures return false and go through the queue, where ProcessResponse builds
        /// the Response again.
        /// </summary>
        private bool OpportunisticallyExecuteImmediately(object i_resp)
        {
            ISrvResponse response = i_resp as ISrvResponse;

            if (response == null)
                return false;

            RequestBase request = null;
            Response resp = null;
            lock (m_lock)
            {
                request = m_requests[response.RequestId] as RequestBase;
                if (request == null)
                    // ignore spurious responses:
                    // the request is gone, but the response is here
                    return false;
            }

            if(request.Target != "InvalidateObjectEvent" && request.Target != "ReferenceChangedEvent")
                return false;

            try
            {
                resp = new Response(m_converter, request, response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return false;
            }

            lock (m_lock)
            {
                if (resp.IsMethod || resp.Error != null || resp.IsEventCancel)
                    m_requests.Remove(response.RequestId);
            }
            request.Schedule(resp);

            return true;
        }

        /// <summary>
        /// Raised by Send when the marshaller is not open.
        /// </summary>
        public event OnAsyncErrorHandler OnCommunicationError;
    }
}
