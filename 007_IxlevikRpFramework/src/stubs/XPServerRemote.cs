namespace Ixlevik.RpFramework.stubs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reflection;
    using System.Xml.Serialization;
    using Ixlevik.RpFramework;
    using Ixlevik.RpFramework.Client;
    using Ixlevik.RpFramework.Client.Marshaller;
    using Ixlevik.RpFramework.Metaschema;
    
    
    /// <summary>
    /// Defines remote administrative and monitoring operations to server process.
    /// </summary>
    [Help("Defines remote administrative and monitoring operations to server process.")]
    public class XPServerRemote : XProtocolObject
    {
        
        /// <summary>
        /// Describes level of severity of logging messages.
        /// </summary>
        public enum eLogMessageType
        {
            
            /// <summary>
            /// logging message is fatal error
            /// </summary>
            [Description("critical error")]
            [Help("logging message is fatal error")]
            kCritical = 0,
            
            /// <summary>
            /// logging message is error
            /// </summary>
            [Description("error message")]
            [Help("logging message is error")]
            kError = 1,
            
            /// <summary>
            /// logging message is warning
            /// </summary>
            [Help("logging message is warning")]
            kWarning = 2,
            
            /// <summary>
            /// logging message is note
            /// </summary>
            [Help("logging message is note")]
            kNote = 3,
            
            /// <summary>
            /// logging message is info
            /// </summary>
            [Help("logging message is info")]
            kInfo = 4,
            
            /// <summary>
            /// logging message is trace
            /// </summary>
            [Help("logging message is trace")]
            kTrace = 5,
            
            /// <summary>
            /// logging message is debug message
            /// </summary>
            [Help("logging message is debug message")]
            kDebug = 6,
        }
        
        /// <summary>
        /// Describes RPF plugin.
        /// </summary>
        public class PluginInfo : UdtStruct
        {
            /// <summary>
            /// Fields start as empty strings, so an unset PluginInfo returns "" rather than null.
            /// The setters still store null if null is assigned.
            /// </summary>
            private string m_name = string.Empty;

            
            private string m_path = string.Empty;

            
            private string m_version = string.Empty;
            
            /// <summary>
            /// Version of an object.
            /// </summary>
            public const int kVersion = 1;
            
            /// <summary>
            /// Constructor.
            /// </summary>
            public PluginInfo() {
            }
            
            /// <summary>
            /// Marshaling stuff.
            /// </summary>
            protected static int ms_serverClassVersion = 1;
            
            /// <summary>
            /// Name of RPF plugin
            /// </summary>
            public string name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }
            
            /// <summary>
            /// Assembly path
            /// </summary>
            public string path
            {
                get
                {
                    return m_path;
                }
                set
                {
                    m_path = value;
                }
            }
            
            /// <summary>
            /// Version of IxLoad Plugin
            /// </summary>
            public string version
            {
                get
                {
                    return m_version;
                }
                set
                {
                    m_version = value;
                }
            }
        }
        
        /// <summary>
        /// Describes list of RPF plugins.
        /// </summary>
        public class PluginInfoList : UdtList<PluginInfo>
        {
            
            /// <summary>
            /// Constructor.
            /// </summary>
            public PluginInfoList()
            {
            }
            
            /// <summary>
            /// Constructs list copy from enumerable object.
            /// </summary>
            /// <param name="collection"> A collection of plugins </param>
            public PluginInfoList(System.Collections.Generic.IEnumerable<PluginInfo> collection) : 
                    base(collection)
            {
            }
        }
        
        /// <summary>
        /// Describes layout of log events.
        /// </summary>
        public class LogEventArgs : UdtStruct
        {
            /// <summary>
            /// This has no initializer, so an unset type reads as kCritical, which is the enum
            /// value 0.
            /// </summary>
            private eLogMessageType m_type;

            
            /// <summary>
            /// String fields default to "", so unset values read as empty rather than null.
            /// </summary>
            private string m_when = string.Empty;

            
            private string m_traceTag = string.Empty;

            
            private string m_message = string.Empty;

            
            private string m_stackTrace = string.Empty;

            
            private string m_sender = string.Empty;
            
            /// <summary>
            /// Version of an object.
            /// </summary>
            public const int kVersion = 1;
            
            /// <summary>
            /// Constructor.
            /// </summary>
            public LogEventArgs() {
            }
            
            /// <summary>
            /// Marshaling stuff.
            /// </summary>
            protected static int ms_serverClassVersion = 1;
            
            /// <summary>
            /// Time and date of logged event.
            /// </summary>
            public string when
            {
                get
                {
                    return m_when;
                }
                set
                {
                    m_when = value;
                }
            }
            
            /// <summary>
            /// Trace tag for the event (if applicable).
            /// </summary>
            public string traceTag
            {
                get
                {
                    return m_traceTag;
                }
                set
                {
                    m_traceTag = value;
                }
            }
            
            /// <summary>
            /// Message type (critical, error, warning, note, info, trace, debug).
            /// </summary>
            public eLogMessageType type
            {
                get
                {
                    return m_type;
                }
                set
                {
                    m_type = value;
                }
            }
            
            /// <summary>
            /// log message.
            /// </summary>
            public string message
            {
                get
                {
                    return m_message;
                }
                set
                {
                    m_message = value;
                }
            }
            
            /// <summary>
            /// stack trace information.
            /// </summary>
            public string stackTrace
            {
                get
                {
                    return m_stackTrace;
                }
                set
                {
                    m_stackTrace = value;
                }
            }
            
            /// <summary>
            /// Module that has logged the event (if applicable).
            /// </summary>
            public string sender
            {
                get
                {
                    return m_sender;
                }
                set
                {
                    m_sender = value;
                }
            }
        }
        
        /// <summary>
        /// Implement this signature to receive LogEvent notifications
        /// </summary>
        /// <param name="i_exception"> A client exception (for example object does not exist on the server side) if any or null/nothing </param>
        public delegate void LogEventHandler(LogEventArgs i_logData, ClientException i_exception);
        
        /// <summary>
        /// Implement this signature to receive InvalidateObjectEvent notifications
        /// </summary>
        /// <param name="i_exception"> A client exception (for example object does not exist on the server side) if any or null/nothing </param>
        public delegate void InvalidateObjectEventHandler(System.Guid i_objectId, ClientException i_exception);
        
        /// <summary>
        /// Implement this signature to receive ReferenceChangedEvent notifications
        /// </summary>
        /// <param name="i_exception"> A client exception (for example object does not exist on the server side) if any or null/nothing </param>
        public delegate void ReferenceChangedEventHandler(System.Guid i_objectId, ClientException i_exception);
        
        /// <summary>
        /// Implement this signature to receive QueryReleaseWriteLockEvent notifications
        /// </summary>
        /// <param name="i_exception"> A client exception (for example object does not exist on the server side) if any or null/nothing </param>
        public delegate void QueryReleaseWriteLockEventHandler(XProtocolObject i_obj, string i_requestor, ClientException i_exception);
        
        /// <summary>
        /// Metaschema member
        /// </summary>
        public static readonly SchemaNode ms_metaSchema;

        /// <summary>
        /// Metaschema meta info for all properties
        /// </summary>
        public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;
        
        static XPServerRemote()
        {
            // The metadata map is built first because the SchemaNode constructor below takes it.
            // Swapping these lines would pass a null map.
            ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XPServerRemote));
            // Both static readonly fields are assigned only here, once per type, before any
            // instance or static member is used. _Schema and _MetadataMap therefore return these
            // same instances.
            ms_metaSchema = new SchemaNode(typeof(XPServerRemote), ms_propertyMetadataMap);
        }
        
        /// <summary>
        /// Marshalling stuff.
        /// </summary>
        protected static bool ms_serverInstantiate = false;

        /// <summary>
        /// Marshalling stuff.
        /// </summary>
        protected static int ms_serverClassVersion = 1;
        
        /// <summary>
        /// This is not a regular constructor. Never use it - for stubs only.
        /// </summary>
        /// <param name="i_context"> Html command context. </param>
        public static XPServerRemote _Create(ITransactionContext i_context)
        {
            // This asks the context for a new instance of this type. The cast assumes the context
            // returns an XPServerRemote and throws otherwise.
            return ((XPServerRemote)(i_context.CreateNewObject(typeof(XPServerRemote))));
        }
        
        /// <summary>
        /// This is not a regular constructor. Never use it - for stubs only.
        /// </summary>
        /// <param name="i_context"> Html command context. </param>
        /// <param name="i_objectId"> Guid of an object. </param>
        public static XPServerRemote _Create(ITransactionContext i_context, System.Guid i_objectId)
        {
            // With an id, the context may return an existing object for that id instead of a new
            // one.
            return ((XPServerRemote)(i_context.CreateOrGetObject(typeof(XPServerRemote), i_objectId)));
        }

        /// <summary>
        /// This is not a regular constructor. Never use it - for stubs only.
        /// </summary>
        /// <param name="i_context"> Html command context. </param>
        /// <param name="i_objectId"> Guid of an object. </param>
        protected XPServerRemote(ITransactionContext i_context, System.Guid i_objectId) : 
                base(i_context, i_objectId)
        {
            // init runs after the base constructor, so _Context is already set.
            init();
        }

        private void init()
        {
        }
        
        private static void GetClassMetaSchema(string i_type, string o_metaschema, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            // Static operations target the type rather than an instance, so they need an explicit
            // context, whereas the instance operations use this._Context.
            Request l__request = new Request(typeof(XPServerRemote), "GetClassMetaSchema", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_type, typeof(string), eArgumentDirection.kIn);
            // The argument order here must match the server-side signature, since output values
            // are read back by position.
            l__request.AddArg(o_metaschema, typeof(string), eArgumentDirection.kOut);
            // Every operation queues with false as the second argument; only the event cancels use
            // true.
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Return the metaschema definition for the requested object class.
        /// </summary>
        /// <param name="i_type"> The object class type to return the metaschema definition for. </param>
        /// <param name="o_metaschema"> The requested metaschema (xml) definition </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Return the metaschema definition for the requested object class.")]
        [DisplayOrder(0)]
        public static void GetClassMetaSchema(
                    [Help("The object class type to return the metaschema definition for.")]
                    string i_type, 
                    [Help("The requested metaschema (xml) definition")]
                    string o_metaschema, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            // The asynchronous overload returns as soon as the request is queued. The result
            // reaches only i_callBack.
            GetClassMetaSchema(i_type, o_metaschema, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Return the metaschema definition for the requested object class.
        /// </summary>
        /// <param name="i_type"> The object class type to return the metaschema definition for. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Return the metaschema definition for the requested object class.")]
        [DisplayOrder(0)]
        public static void GetClassMetaSchema(
                    [Help("The object class type to return the metaschema definition for.")]
                    string i_type, 
                    [Help("The requested metaschema (xml) definition")]
                    ref string o_metaschema, 
                    ITransactionContext i_context)
        {
            // The blocking overloads all follow one pattern: a GenericCallback bound to the same
            // context is passed as the callback, the request is queued with the sync flag true,
            // and the calling thread waits.
            GenericCallback l__cb = new GenericCallback(i_context);
            // The incoming value of the ref argument is what gets placed in the output slot of the
            // request. The caller's variable is only replaced after the wait.
            GetClassMetaSchema(i_type, o_metaschema, l__cb.Callback, true, i_context);
            // This blocks the calling thread until the callback fires. If the thread that delivers
            // the callback needs a lock the caller holds, the call will not return.
            l__cb.WaitOne();
            // Index 0 is the first output argument added in the private overload. A non-string
            // result would throw InvalidCastException here.
            o_metaschema = ((string)(l__cb[0]));
        }
        
        private static void GetVersion(string o_version, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request l__request = new Request(typeof(XPServerRemote), "GetVersion", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(o_version, typeof(string), eArgumentDirection.kOut);
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Returns the version of IXRpf Server
        /// </summary>
        /// <param name="o_version"> Valdelin version </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns the version of IXRpf Server")]
        [DisplayOrder(1)]
        public static void GetVersion(
                    [Help("Valdelin version")]
                    string o_version, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            // Returns after queueing; the version arrives only through i_callBack.
            GetVersion(o_version, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Returns the version of IXRpf Server
        /// </summary>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns the version of IXRpf Server")]
        [DisplayOrder(1)]
        public static void GetVersion(
                    [Help("Valdelin version")]
                    ref string o_version, 
                    ITransactionContext i_context)
        {
            // The wait and read-back follow the same pattern as GetClassMetaSchema. Slot 0 is the
            // version string.
            GenericCallback l__cb = new GenericCallback(i_context);
            GetVersion(o_version, l__cb.Callback, true, i_context);
            l__cb.WaitOne();
            // A non-string result in slot 0 would throw InvalidCastException.
            o_version = ((string)(l__cb[0]));
        }
        
        private static void GetChannelName(string o_name, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request l__request = new Request(typeof(XPServerRemote), "GetChannelName", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(o_name, typeof(string), eArgumentDirection.kOut);
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Returns name of current transaction context
        /// </summary>
        /// <param name="o_name"> Channel name </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns name of current transaction context")]
        [DisplayOrder(2)]
        public static void GetChannelName(
                    [Help("Channel name")]
                    string o_name, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            GetChannelName(o_name, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Returns name of current transaction context
        /// </summary>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns name of current transaction context")]
        [DisplayOrder(2)]
        public static void GetChannelName(
                    [Help("Channel name")]
                    ref string o_name, 
                    ITransactionContext i_context)
        {
            // This blocks until the server answers. The channel name is read from slot 0.
            GenericCallback l__cb = new GenericCallback(i_context);
            GetChannelName(o_name, l__cb.Callback, true, i_context);
            l__cb.WaitOne();
            o_name = ((string)(l__cb[0]));
        }
        
        private static void SetChannelName(string i_name, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request l__request = new Request(typeof(XPServerRemote), "SetChannelName", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_name, typeof(string), eArgumentDirection.kIn);
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Sets name of current transaction context
        /// </summary>
        /// <param name="i_name"> Channel name </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Sets name of current transaction context")]
        [DisplayOrder(3)]
        public static void SetChannelName(
                    [Help("Channel name")]
                    string i_name, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            SetChannelName(i_name, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Sets name of current transaction context
        /// </summary>
        /// <param name="i_name"> Channel name </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Sets name of current transaction context")]
        [DisplayOrder(3)]
        public static void SetChannelName(
                    [Help("Channel name")]
                    string i_name, 
                    ITransactionContext i_context)
        {
            // There is no output argument here, so the wait only confirms completion and nothing
            // is read back.
            GenericCallback l__cb = new GenericCallback(i_context);
            SetChannelName(i_name, l__cb.Callback, true, i_context);
            // The caller's i_name is not re-read after the wait; only completion is awaited.
            l__cb.WaitOne();
        }
        
        private static void Ping(ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            // No AddArg calls are made, so the callback receives no result values.
            Request l__request = new Request(typeof(XPServerRemote), "Ping", i_sync);
            l__request.Callback = i_callBack;
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// An empty method used for basic communications testing
        /// </summary>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("An empty method used for basic communications testing")]
        [DisplayOrder(4)]
        public static void Ping(
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            Ping(i_callBack, false, i_context);
        }
        
        /// <summary>
        /// An empty method used for basic communications testing
        /// </summary>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("An empty method used for basic communications testing")]
        [DisplayOrder(4)]
        public static void Ping(ITransactionContext i_context)
        {
            // Ping has no arguments. Waiting here only confirms that a round trip completed.
            GenericCallback l__cb = new GenericCallback(i_context);
            Ping(l__cb.Callback, true, i_context);
            l__cb.WaitOne();
        }
        
        private void CreateSession(string i_user, string i_password, string i_name, string i_application, XPSession o_session, ArgumentsCallback i_callBack, bool i_sync)
        {
            // Instance operations take the context from the object, so they run in whatever
            // context created or resolved this object.
            ITransactionContext l = this._Context;
            // Passing this rather than the type makes the request target this server object.
            Request l__request = new Request(this, "CreateSession", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_user, typeof(string), eArgumentDirection.kIn);
            l__request.AddArg(i_password, typeof(string), eArgumentDirection.kIn);
            l__request.AddArg(i_name, typeof(string), eArgumentDirection.kIn);
            l__request.AddArg(i_application, typeof(string), eArgumentDirection.kIn);
            // The output slot is typed XPSession; the blocking overload casts slot 0 to that type.
            l__request.AddArg(o_session, typeof(XPSession), eArgumentDirection.kOut);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Creates new session and associates it with current communication channel
        /// </summary>
        /// <param name="i_user"> User name </param>
        /// <param name="i_password"> User password (currently not used </param>
        /// <param name="i_name"> Name of new session </param>
        /// <param name="i_application"> Name application </param>
        /// <param name="o_session"> Created Session </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Creates new session and associates it with current communication channel")]
        [DisplayOrder(5)]
        public void CreateSession(
                    [Help("User name")]
                    string i_user, 
                    [Help("User password (currently not used")]
                    string i_password, 
                    [Help("Name of new session")]
                    string i_name, 
                    [Help("Name application")]
                    string i_application, 
                    [Help("Created Session")]
                    XPSession o_session, 
                    ArgumentsCallback i_callBack)
        {
            CreateSession(i_user, i_password, i_name, i_application, o_session, i_callBack, false);
        }
        
        /// <summary>
        /// Creates new session and associates it with current communication channel
        /// </summary>
        /// <param name="i_user"> User name </param>
        /// <param name="i_password"> User password (currently not used </param>
        /// <param name="i_name"> Name of new session </param>
        /// <param name="i_application"> Name application </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Creates new session and associates it with current communication channel")]
        [DisplayOrder(5)]
        public void CreateSession(
                    [Help("User name")]
                    string i_user, 
                    [Help("User password (currently not used")]
                    string i_password, 
                    [Help("Name of new session")]
                    string i_name, 
                    [Help("Name application")]
                    string i_application, 
                    [Help("Created Session")]
                    ref XPSession o_session)
        {
            // The wait uses this object's own context.
            GenericCallback l__cb = new GenericCallback(this._Context);
            CreateSession(i_user, i_password, i_name, i_application, o_session, l__cb.Callback, true);
            l__cb.WaitOne();
            // A result that is not an XPSession throws InvalidCastException, while null is
            // assigned as is.
            o_session = ((XPSession)(l__cb[0]));
        }
        
        private void AttachSession(System.Guid i_sessionId, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "AttachSession", i_sync);
            l__request.Callback = i_callBack;
            // The session id is sent as a Guid value. Guid.Empty is passed through unchanged, and
            // nothing here checks it.
            l__request.AddArg(i_sessionId, typeof(System.Guid), eArgumentDirection.kIn);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Associates existent session with current communication channel
        /// </summary>
        /// <param name="i_sessionId"> Id of existent session </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Associates existent session with current communication channel")]
        [DisplayOrder(6)]
        public void AttachSession(
                    [Help("Id of existent session")]
                    System.Guid i_sessionId, 
                    ArgumentsCallback i_callBack)
        {
            AttachSession(i_sessionId, i_callBack, false);
        }
        
        /// <summary>
        /// Associates existent session with current communication channel
        /// </summary>
        /// <param name="i_sessionId"> Id of existent session </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Associates existent session with current communication channel")]
        [DisplayOrder(6)]
        public void AttachSession(
                    [Help("Id of existent session")]
                    System.Guid i_sessionId)
        {
            // This blocks until the server acknowledges; there is no result to read back.
            GenericCallback l__cb = new GenericCallback(this._Context);
            AttachSession(i_sessionId, l__cb.Callback, true);
            l__cb.WaitOne();
        }
        
        private void CreateObject(string i_type, string i_version, XProtocolObject o_obj, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "CreateObject", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_type, typeof(string), eArgumentDirection.kIn);
            l__request.AddArg(i_version, typeof(string), eArgumentDirection.kIn);
            // The output is typed only as XProtocolObject, so callers must cast the result to the
            // concrete type they asked for.
            l__request.AddArg(o_obj, typeof(XProtocolObject), eArgumentDirection.kOut);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Creates object on the server side
        /// </summary>
        /// <param name="i_type"> Type of object to create </param>
        /// <param name="i_version"> Version of class </param>
        /// <param name="o_obj"> Created object </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Creates object on the server side")]
        [DisplayOrder(7)]
        public void CreateObject(
                    [Help("Type of object to create")]
                    string i_type, 
                    [Help("Version of class")]
                    string i_version, 
                    [Help("Created object")]
                    XProtocolObject o_obj, 
                    ArgumentsCallback i_callBack)
        {
            CreateObject(i_type, i_version, o_obj, i_callBack, false);
        }
        
        /// <summary>
        /// Creates object on the server side
        /// </summary>
        /// <param name="i_type"> Type of object to create </param>
        /// <param name="i_version"> Version of class </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Creates object on the server side")]
        [DisplayOrder(7)]
        public void CreateObject(
                    [Help("Type of object to create")]
                    string i_type, 
                    [Help("Version of class")]
                    string i_version, 
                    [Help("Created object")]
                    ref XProtocolObject o_obj)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            CreateObject(i_type, i_version, o_obj, l__cb.Callback, true);
            l__cb.WaitOne();
            // The cast only checks the base type XProtocolObject, and null passes through.
            o_obj = ((XProtocolObject)(l__cb[0]));
        }
        
        private void AddPlugin(string i_assemblyPath, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "AddPlugin", i_sync);
            l__request.Callback = i_callBack;
            // The path is sent as given to the server, and the client does not check it.
            l__request.AddArg(i_assemblyPath, typeof(string), eArgumentDirection.kIn);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Dynamically loads server side plug-in
        /// </summary>
        /// <param name="i_assemblyPath"> Assembly to load </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically loads server side plug-in")]
        [DisplayOrder(8)]
        public void AddPlugin(
                    [Help("Assembly to load")]
                    string i_assemblyPath, 
                    ArgumentsCallback i_callBack)
        {
            AddPlugin(i_assemblyPath, i_callBack, false);
        }
        
        /// <summary>
        /// Dynamically loads server side plug-in
        /// </summary>
        /// <param name="i_assemblyPath"> Assembly to load </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically loads server side plug-in")]
        [DisplayOrder(8)]
        public void AddPlugin(
                    [Help("Assembly to load")]
                    string i_assemblyPath)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            // This blocks until the server finishes handling the plug-in request.
            AddPlugin(i_assemblyPath, l__cb.Callback, true);
            l__cb.WaitOne();
        }
        
        private void EnableTrace(string i_traceId, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "EnableTrace", i_sync);
            l__request.Callback = i_callBack;
            // The trace id string is passed through unchanged.
            l__request.AddArg(i_traceId, typeof(string), eArgumentDirection.kIn);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Dynamically enables trace
        /// </summary>
        /// <param name="i_traceId"> trace to enable </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically enables trace")]
        [DisplayOrder(9)]
        public void EnableTrace(
                    [Help("trace to enable")]
                    string i_traceId, 
                    ArgumentsCallback i_callBack)
        {
            EnableTrace(i_traceId, i_callBack, false);
        }
        
        /// <summary>
        /// Dynamically enables trace
        /// </summary>
        /// <param name="i_traceId"> trace to enable </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically enables trace")]
        [DisplayOrder(9)]
        public void EnableTrace(
                    [Help("trace to enable")]
                    string i_traceId)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            EnableTrace(i_traceId, l__cb.Callback, true);
            l__cb.WaitOne();
        }
        
        private void ClearTracingTags(ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "ClearTracingTags", i_sync);
            l__request.Callback = i_callBack;
            // There are no arguments; this acts on all tracing tags on the server.
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Disable all tracing tags
        /// </summary>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Disable all tracing tags")]
        [DisplayOrder(10)]
        public void ClearTracingTags(ArgumentsCallback i_callBack)
        {
            ClearTracingTags(i_callBack, false);
        }
        
        /// <summary>
        /// Disable all tracing tags
        /// </summary>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Disable all tracing tags")]
        [DisplayOrder(10)]
        public void ClearTracingTags()
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            ClearTracingTags(l__cb.Callback, true);
            l__cb.WaitOne();
        }
        
        private void SetTraceLevel(int i_level, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "SetTraceLevel", i_sync);
            l__request.Callback = i_callBack;
            // The level is sent as a raw int with no range check here, despite the 0 to 4 noted in
            // the help text.
            l__request.AddArg(i_level, typeof(int), eArgumentDirection.kIn);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Dynamically sets trace level
        /// </summary>
        /// <param name="i_level"> trace level (0-4) </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically sets trace level")]
        [DisplayOrder(11)]
        public void SetTraceLevel(
                    [Help("trace level (0-4)")]
                    int i_level, 
                    ArgumentsCallback i_callBack)
        {
            SetTraceLevel(i_level, i_callBack, false);
        }
        
        /// <summary>
        /// Dynamically sets trace level
        /// </summary>
        /// <param name="i_level"> trace level (0-4) </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically sets trace level")]
        [DisplayOrder(11)]
        public void SetTraceLevel(
                    [Help("trace level (0-4)")]
                    int i_level)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            // This blocks until the server acknowledges the level change.
            SetTraceLevel(i_level, l__cb.Callback, true);
            l__cb.WaitOne();
        }
        
        private void EnableConsoleOutput(bool i_enable, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "EnableConsoleOutput", i_sync);
            l__request.Callback = i_callBack;
            // The same bool turns console output either on or off; there is no separate disable
            // call.
            l__request.AddArg(i_enable, typeof(bool), eArgumentDirection.kIn);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Dynamically enables log output to the console
        /// </summary>
        /// <param name="i_enable"> If true - enables, disables otherwise </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically enables log output to the console")]
        [DisplayOrder(12)]
        public void EnableConsoleOutput(
                    [Help("If true - enables, disables otherwise")]
                    bool i_enable, 
                    ArgumentsCallback i_callBack)
        {
            EnableConsoleOutput(i_enable, i_callBack, false);
        }
        
        /// <summary>
        /// Dynamically enables log output to the console
        /// </summary>
        /// <param name="i_enable"> If true - enables, disables otherwise </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically enables log output to the console")]
        [DisplayOrder(12)]
        public void EnableConsoleOutput(
                    [Help("If true - enables, disables otherwise")]
                    bool i_enable)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            EnableConsoleOutput(i_enable, l__cb.Callback, true);
            l__cb.WaitOne();
        }
        
        private static void GetObject(System.Guid i_objectId, XProtocolObject o_obj, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            // Both GetObject forms use the same server method name and differ only in their
            // argument lists, so the number and order of AddArg calls decide which form the server
            // sees.
            Request l__request = new Request(typeof(XPServerRemote), "GetObject", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_objectId, typeof(System.Guid), eArgumentDirection.kIn);
            // Slot 0 of the result is the resolved object.
            l__request.AddArg(o_obj, typeof(XProtocolObject), eArgumentDirection.kOut);
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Maps object id to object.
        /// </summary>
        /// <param name="i_objectId"> ID of object that is to be resolved. </param>
        /// <param name="o_obj"> Returned object. </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Maps object id to object.")]
        [DisplayOrder(13)]
        public static void GetObject(
                    [Help("ID of object that is to be resolved.")]
                    System.Guid i_objectId, 
                    [Help("Returned object.")]
                    XProtocolObject o_obj, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            GetObject(i_objectId, o_obj, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Maps object id to object.
        /// </summary>
        /// <param name="i_objectId"> ID of object that is to be resolved. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Maps object id to object.")]
        [DisplayOrder(13)]
        public static void GetObject(
                    [Help("ID of object that is to be resolved.")]
                    System.Guid i_objectId, 
                    [Help("Returned object.")]
                    ref XProtocolObject o_obj, 
                    ITransactionContext i_context)
        {
            GenericCallback l__cb = new GenericCallback(i_context);
            GetObject(i_objectId, o_obj, l__cb.Callback, true, i_context);
            l__cb.WaitOne();
            // The cast only checks the base type XProtocolObject.
            o_obj = ((XProtocolObject)(l__cb[0]));
        }
        
        private static void GetObject(System.Guid i_objectId, bool i_throwException, XProtocolObject o_obj, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request l__request = new Request(typeof(XPServerRemote), "GetObject", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_objectId, typeof(System.Guid), eArgumentDirection.kIn);
            // i_throwException goes between the id and the output slot. The position matters
            // because arguments are matched by order.
            l__request.AddArg(i_throwException, typeof(bool), eArgumentDirection.kIn);
            l__request.AddArg(o_obj, typeof(XProtocolObject), eArgumentDirection.kOut);
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Maps object id to object.
        /// </summary>
        /// <param name="i_objectId"> ID of object that is to be resolved. </param>
        /// <param name="i_throwException"> if true and object not found will throw exception. </param>
        /// <param name="o_obj"> Returned object or null if not found. </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Maps object id to object.")]
        [DisplayOrder(14)]
        public static void GetObject(
                    [Help("ID of object that is to be resolved.")]
                    System.Guid i_objectId, 
                    [Help("if true and object not found will throw exception.")]
                    bool i_throwException, 
                    [Help("Returned object or null if not found.")]
                    XProtocolObject o_obj, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            GetObject(i_objectId, i_throwException, o_obj, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Maps object id to object.
        /// </summary>
        /// <param name="i_objectId"> ID of object that is to be resolved. </param>
        /// <param name="i_throwException"> if true and object not found will throw exception. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Maps object id to object.")]
        [DisplayOrder(14)]
        public static void GetObject(
                    [Help("ID of object that is to be resolved.")]
                    System.Guid i_objectId, 
                    [Help("if true and object not found will throw exception.")]
                    bool i_throwException, 
                    [Help("Returned object or null if not found.")]
                    ref XProtocolObject o_obj, 
                    ITransactionContext i_context)
        {
            GenericCallback l__cb = new GenericCallback(i_context);
            GetObject(i_objectId, i_throwException, o_obj, l__cb.Callback, true, i_context);
            l__cb.WaitOne();
            // When i_throwException is false, the help text says a missing object comes back as
            // null, and null survives this cast.
            o_obj = ((XProtocolObject)(l__cb[0]));
        }
        
        private static void ImportXml(string i_xml, string i_version, XProtocolObject o_obj, ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            Request l__request = new Request(typeof(XPServerRemote), "ImportXml", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_xml, typeof(string), eArgumentDirection.kIn);
            // The version string is sent alongside the xml, with no client-side parsing of either.
            l__request.AddArg(i_version, typeof(string), eArgumentDirection.kIn);
            l__request.AddArg(o_obj, typeof(XProtocolObject), eArgumentDirection.kOut);
            i_context.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Imports object hierarchy from saved xml.
        /// </summary>
        /// <param name="i_xml"> xml to restore. </param>
        /// <param name="i_version"> version of the root assembly. </param>
        /// <param name="o_obj"> Returned object. </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <param name="i_context"> The context to execute the command in. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Imports object hierarchy from saved xml.")]
        [DisplayOrder(15)]
        public static void ImportXml(
                    [Help("xml to restore.")]
                    string i_xml, 
                    [Help("version of the root assembly.")]
                    string i_version, 
                    [Help("Returned object.")]
                    XProtocolObject o_obj, 
                    ArgumentsCallback i_callBack, 
                    ITransactionContext i_context)
        {
            ImportXml(i_xml, i_version, o_obj, i_callBack, false, i_context);
        }
        
        /// <summary>
        /// Imports object hierarchy from saved xml.
        /// </summary>
        /// <param name="i_xml"> xml to restore. </param>
        /// <param name="i_version"> version of the root assembly. </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Imports object hierarchy from saved xml.")]
        [DisplayOrder(15)]
        public static void ImportXml(
                    [Help("xml to restore.")]
                    string i_xml, 
                    [Help("version of the root assembly.")]
                    string i_version, 
                    [Help("Returned object.")]
                    ref XProtocolObject o_obj, 
                    ITransactionContext i_context)
        {
            GenericCallback l__cb = new GenericCallback(i_context);
            ImportXml(i_xml, i_version, o_obj, l__cb.Callback, true, i_context);
            l__cb.WaitOne();
            // Slot 0 is the object described as the root of the import.
            o_obj = ((XProtocolObject)(l__cb[0]));
        }
        
        private void GetMessageDescription(string i_id, string o_descr, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "GetMessageDescription", i_sync);
            l__request.Callback = i_callBack;
            l__request.AddArg(i_id, typeof(string), eArgumentDirection.kIn);
            // The output slot is a string and is read back from index 0.
            l__request.AddArg(o_descr, typeof(string), eArgumentDirection.kOut);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Returns description of a message with a given ID from message database
        /// </summary>
        /// <param name="i_id"> Message ID </param>
        /// <param name="o_descr"> Message description </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns description of a message with a given ID from message database")]
        [DisplayOrder(16)]
        public void GetMessageDescription(
                    [Help("Message ID")]
                    string i_id, 
                    [Help("Message description")]
                    string o_descr, 
                    ArgumentsCallback i_callBack)
        {
            GetMessageDescription(i_id, o_descr, i_callBack, false);
        }
        
        /// <summary>
        /// Returns description of a message with a given ID from message database
        /// </summary>
        /// <param name="i_id"> Message ID </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns description of a message with a given ID from message database")]
        [DisplayOrder(16)]
        public void GetMessageDescription(
                    [Help("Message ID")]
                    string i_id, 
                    [Help("Message description")]
                    ref string o_descr)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            GetMessageDescription(i_id, o_descr, l__cb.Callback, true);
            l__cb.WaitOne();
            // This throws InvalidCastException if the result is not a string.
            o_descr = ((string)(l__cb[0]));
        }
        
        private void GetLoadedPlugins(XPServerRemote.PluginInfoList o_plugins, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "GetLoadedPlugins", i_sync);
            l__request.Callback = i_callBack;
            // The list type must match the cast in the blocking overload.
            l__request.AddArg(o_plugins, typeof(XPServerRemote.PluginInfoList), eArgumentDirection.kOut);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Returns list of loaded RPF plugins
        /// </summary>
        /// <param name="o_plugins"> list  of RPF plugins </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns list of loaded RPF plugins")]
        [DisplayOrder(17)]
        public void GetLoadedPlugins(
                    [Help("list  of RPF plugins")]
                    XPServerRemote.PluginInfoList o_plugins, 
                    ArgumentsCallback i_callBack)
        {
            GetLoadedPlugins(o_plugins, i_callBack, false);
        }
        
        /// <summary>
        /// Returns list of loaded RPF plugins
        /// </summary>
        /// <param name="o_plugins"> list  of RPF plugins </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Returns list of loaded RPF plugins")]
        [DisplayOrder(17)]
        public void GetLoadedPlugins(
                    [Help("list  of RPF plugins")]
                    ref XPServerRemote.PluginInfoList o_plugins)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            GetLoadedPlugins(o_plugins, l__cb.Callback, true);
            l__cb.WaitOne();
            // The list passed in by ref is replaced by the server's list, not filled in place.
            o_plugins = ((XPServerRemote.PluginInfoList)(l__cb[0]));
        }
        
        private void EnableEvents(bool i_enable, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext l = this._Context;
            Request l__request = new Request(this, "EnableEvents", i_sync);
            l__request.Callback = i_callBack;
            // The same flag turns the events on or off.
            l__request.AddArg(i_enable, typeof(bool), eArgumentDirection.kIn);
            l.QueueRequest(l__request, false);
        }
        
        /// <summary>
        /// Dynamically disables/enables RPF event based business logic during managed data synchronization.
        ///             If events are suppressed - RPF behaves like during loading configuration.
        /// </summary>
        /// <param name="i_enable"> If true - enables, disables otherwise </param>
        /// <param name="i_callBack"> Callback of a remote request </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically disables/enables RPF event based business logic during managed data synchronization.\r\n            If events are suppressed - RPF behaves like during loading configuration.")]
        [DisplayOrder(18)]
        public void EnableEvents(
                    [Help("If true - enables, disables otherwise")]
                    bool i_enable, 
                    ArgumentsCallback i_callBack)
        {
            EnableEvents(i_enable, i_callBack, false);
        }
        
        /// <summary>
        /// Dynamically disables/enables RPF event based business logic during managed data synchronization.
        ///             If events are suppressed - RPF behaves like during loading configuration.
        /// </summary>
        /// <param name="i_enable"> If true - enables, disables otherwise </param>
        /// <returns> The result of the command execution (type inferred from the output parameter). </returns>
        [Help("Dynamically disables/enables RPF event based business logic during managed data synchronization.\r\n            If events are suppressed - RPF behaves like during loading configuration.")]
        [DisplayOrder(18)]
        public void EnableEvents(
                    [Help("If true - enables, disables otherwise")]
                    bool i_enable)
        {
            GenericCallback l__cb = new GenericCallback(this._Context);
            EnableEvents(i_enable, l__cb.Callback, true);
            // This blocks until the server acknowledges the change.
            l__cb.WaitOne();
        }
        
        private void _LogEventInvoker(object[] i_args, ClientException i_exception)
        {
            LogEventHandler tmpLogEvent;
            // The handler list is copied under the same lock that add and remove use, so a
            // concurrent remove cannot change the list while it is being read. Handlers then run
            // outside the lock, so a handler may add or remove handlers without blocking on this
            // object's lock.
            lock (this) {
                tmpLogEvent = m_LogEvent;
            }
            // When i_args is null, no handler runs, even if i_exception is set. A handler is
            // therefore only called with a slot 0 value present. If every handler has been
            // removed, the notification is dropped.
            if (((i_args != null) 
                        && (tmpLogEvent != null))) {
                // Slot 0 corresponds to the only output argument registered when subscribing. A
                // value of another type here would throw InvalidCastException on the notification
                // thread.
                tmpLogEvent(((LogEventArgs)(i_args[0])), i_exception);
            }
        }
        
        /// <summary>
        /// This is null when there are no handlers. The add and remove accessors treat null as the
        /// empty state that controls subscribing and cancelling.
        /// </summary>
        private LogEventHandler m_LogEvent;

        /// <summary>
        /// This holds the request only while a subscription exists, and it is null otherwise.
        /// </summary>
        private Request m_LogEventRequest;
        
        /// <summary>
        /// Notifies all client sessions with every log message.
        /// </summary>
        public event LogEventHandler LogEvent
        {
            add
            {
                bool wasEmpty = false;
                lock (this) {
                    wasEmpty = m_LogEvent == null;
                    m_LogEvent = m_LogEvent + value;
                    if ((wasEmpty == true)) {
                        // This runs only for the first handler on this object, so the object keeps
                        // at most one LogEvent subscription request however many handlers are
                        // attached. The boolean flags passed here differ from those used for the
                        // InvalidateObjectEvent and ReferenceChangedEvent requests, so keep each
                        // event's flags as they stand when copying this pattern.
                        m_LogEventRequest = new Request(this, "LogEvent", false, false, true);
                        // The placeholder output argument fixes the callback's argument layout:
                        // _LogEventInvoker reads a LogEventArgs from slot 0, so adding, removing
                        // or reordering arguments here must be matched there.
                        m_LogEventRequest.AddArg(null, typeof(LogEventArgs), eArgumentDirection.kOut);
                        // The callback is bound before the request is queued below, so no
                        // notification can arrive on a request that has no invoker.
                        m_LogEventRequest.Callback = new ArgumentsCallback(_LogEventInvoker);
                    }
                }
                if ((wasEmpty == true)) {
                    // The subscription is queued outside the lock, for the same reason the remove
                    // accessor gives for its cancel. wasEmpty was captured inside the lock, so
                    // only the one add that found the list empty queues a request, even when
                    // several threads add at once.
                    this._Context.QueueRequest(m_LogEventRequest, false);
                }
            }
            remove
            {
                Request tmpRequest = null;
                lock (this) {
                    // This is captured before the removal. A cancel is sent only if a subscription
                    // request exists, the list was non-empty, and this removal leaves it empty.
                    // Removing a handler that was never added leaves the list unchanged and sends
                    // nothing. Removing from an empty list also sends nothing.
                    bool tmpBoolExpr = ((m_LogEventRequest != null) 
                                && (m_LogEvent != null));
                    m_LogEvent = m_LogEvent - value;
                    tmpBoolExpr = (tmpBoolExpr 
                                && (m_LogEvent == null));
                    // We need to remove the last observer:
                    // cancel the event. However, we can't do the QueueRequest
                    // inside the lock as it would suspend waiting for
                    // outstanding requests which may themselves be blocked
                    // trying to obtain the same lock.
                    if ((tmpBoolExpr == true)) {
                        tmpRequest = m_LogEventRequest;
                        // The field is cleared inside the lock so that a later add finds the list
                        // empty and builds a fresh request instead of reusing the one being
                        // cancelled.
                        m_LogEventRequest = null;
                    }
                }
                if ((tmpRequest != null)) {
                    // The same Request object that subscribed is sent back with the cancel flag
                    // set. Setting the flag must happen before queueing, or it would be queued as
                    // a second subscription.
                    tmpRequest.IsEventCancel = true;
                    // Unsubscribe passes true as the second QueueRequest argument, while subscribe
                    // passes false; keep these two values distinct.
                    this._Context.QueueRequest(tmpRequest, true);
                }
            }
        }
        
        private void _InvalidateObjectEventInvoker(object[] i_args, ClientException i_exception)
        {
            InvalidateObjectEventHandler tmpInvalidateObjectEvent;
            // The copy is taken under the lock and invoked outside it, so handlers can change
            // subscriptions without self-deadlock.
            lock (this) {
                tmpInvalidateObjectEvent = m_InvalidateObjectEvent;
            }
            // A null argument array suppresses the call, including when an exception was
            // delivered.
            if (((i_args != null) 
                        && (tmpInvalidateObjectEvent != null))) {
                // Unboxing to Guid throws if slot 0 is null or of another type, so the registered
                // output type must stay Guid.
                tmpInvalidateObjectEvent(((System.Guid)(i_args[0])), i_exception);
            }
        }
        
        private InvalidateObjectEventHandler m_InvalidateObjectEvent;

        private Request m_InvalidateObjectEventRequest;
        
        /// <summary>
        /// For internal use.
        /// </summary>
        public event InvalidateObjectEventHandler InvalidateObjectEvent
        {
            add
            {
                bool wasEmpty = false;
                lock (this) {
                    wasEmpty = m_InvalidateObjectEvent == null;
                    m_InvalidateObjectEvent = m_InvalidateObjectEvent + value;
                    if ((wasEmpty == true)) {
                        // The request is built only for the first handler; its flags differ from
                        // LogEvent's, so do not unify them without checking Request.
                        m_InvalidateObjectEventRequest = new Request(this, "InvalidateObjectEvent", false, true, false);
                        // Slot 0 carries a Guid. _InvalidateObjectEventInvoker unboxes it
                        // directly, so this type and that cast must stay in step.
                        m_InvalidateObjectEventRequest.AddArg(null, typeof(System.Guid), eArgumentDirection.kOut);
                        m_InvalidateObjectEventRequest.Callback = new ArgumentsCallback(_InvalidateObjectEventInvoker);
                    }
                }
                if ((wasEmpty == true)) {
                    // This is queued outside the lock. Only the add that found the list empty
                    // reaches this line.
                    this._Context.QueueRequest(m_InvalidateObjectEventRequest, false);
                }
            }
            remove
            {
                Request tmpRequest = null;
                lock (this) {
                    // The cancel condition is computed around the removal. It is true only when a
                    // live request existed and this removal emptied the list. Removing an unknown
                    // or absent handler never cancels.
                    bool tmpBoolExpr = ((m_InvalidateObjectEventRequest != null) 
                                && (m_InvalidateObjectEvent != null));
                    m_InvalidateObjectEvent = m_InvalidateObjectEvent - value;
                    tmpBoolExpr = (tmpBoolExpr 
                                && (m_InvalidateObjectEvent == null));
                    // We need to remove the last observer:
                    // cancel the event. However, we can't do the QueueRequest
                    // inside the lock as it would suspend waiting for
                    // outstanding requests which may themselves be blocked
                    // trying to obtain the same lock.
                    if ((tmpBoolExpr == true)) {
                        tmpRequest = m_InvalidateObjectEventRequest;
                        // Cleared under the lock so the next first add creates a new request.
                        m_InvalidateObjectEventRequest = null;
                    }
                }
                if ((tmpRequest != null)) {
                    // The original subscribing request is reused as the cancel, flagged before
                    // queueing.
                    tmpRequest.IsEventCancel = true;
                    this._Context.QueueRequest(tmpRequest, true);
                }
            }
        }
        
        private void _ReferenceChangedEventInvoker(object[] i_args, ClientException i_exception)
        {
            ReferenceChangedEventHandler tmpReferenceChangedEvent;
            // The snapshot is taken under the lock; the handlers run unlocked.
            lock (this) {
                tmpReferenceChangedEvent = m_ReferenceChangedEvent;
            }
            // There is no call without an argument array.
            if (((i_args != null) 
                        && (tmpReferenceChangedEvent != null))) {
                // Unboxing requires a Guid in slot 0, registered when subscribing.
                tmpReferenceChangedEvent(((System.Guid)(i_args[0])), i_exception);
            }
        }
        
        private ReferenceChangedEventHandler m_ReferenceChangedEvent;

        private Request m_ReferenceChangedEventRequest;
        
        /// <summary>
        /// For internal use.
        /// </summary>
        public event ReferenceChangedEventHandler ReferenceChangedEvent
        {
            add
            {
                bool wasEmpty = false;
                lock (this) {
                    wasEmpty = m_ReferenceChangedEvent == null;
                    m_ReferenceChangedEvent = m_ReferenceChangedEvent + value;
                    if ((wasEmpty == true)) {
                        // This uses the same flag values as InvalidateObjectEvent, which differ
                        // from LogEvent and QueryReleaseWriteLockEvent.
                        m_ReferenceChangedEventRequest = new Request(this, "ReferenceChangedEvent", false, true, false);
                        // The Guid in slot 0 must match the unboxing in
                        // _ReferenceChangedEventInvoker.
                        m_ReferenceChangedEventRequest.AddArg(null, typeof(System.Guid), eArgumentDirection.kOut);
                        m_ReferenceChangedEventRequest.Callback = new ArgumentsCallback(_ReferenceChangedEventInvoker);
                    }
                }
                if ((wasEmpty == true)) {
                    // This is queued outside the lock, and only by the add that turned an empty
                    // list non-empty.
                    this._Context.QueueRequest(m_ReferenceChangedEventRequest, false);
                }
            }
            remove
            {
                Request tmpRequest = null;
                lock (this) {
                    // A cancel happens only on the transition from non-empty to empty with a live
                    // request. Duplicate or unknown removals never queue anything.
                    bool tmpBoolExpr = ((m_ReferenceChangedEventRequest != null) 
                                && (m_ReferenceChangedEvent != null));
                    m_ReferenceChangedEvent = m_ReferenceChangedEvent - value;
                    tmpBoolExpr = (tmpBoolExpr 
                                && (m_ReferenceChangedEvent == null));
                    // We need to remove the last observer:
                    // cancel the event. However, we can't do the QueueRequest
                    // inside the lock as it would suspend waiting for
                    // outstanding requests which may themselves be blocked
                    // trying to obtain the same lock.
                    if ((tmpBoolExpr == true)) {
                        tmpRequest = m_ReferenceChangedEventRequest;
                        // Cleared inside the lock so that a following add starts a fresh
                        // subscription.
                        m_ReferenceChangedEventRequest = null;
                    }
                }
                if ((tmpRequest != null)) {
                    // The subscribing request itself is resent as the cancel, so it is flagged
                    // first.
                    tmpRequest.IsEventCancel = true;
                    this._Context.QueueRequest(tmpRequest, true);
                }
            }
        }
        
        private void _QueryReleaseWriteLockEventInvoker(object[] i_args, ClientException i_exception)
        {
            QueryReleaseWriteLockEventHandler tmpQueryReleaseWriteLockEvent;
            // Copy under the lock, call outside it.
            lock (this) {
                tmpQueryReleaseWriteLockEvent = m_QueryReleaseWriteLockEvent;
            }
            // Both slots are read only when the array is non-null. A null array means no handler
            // call.
            if (((i_args != null) 
                        && (tmpQueryReleaseWriteLockEvent != null))) {
                // Slot 0 is cast to XProtocolObject and slot 1 to string. A null in either slot
                // passes through the casts as null, while a wrong type throws.
                tmpQueryReleaseWriteLockEvent(((XProtocolObject)(i_args[0])), ((string)(i_args[1])), i_exception);
            }
        }
        
        private QueryReleaseWriteLockEventHandler m_QueryReleaseWriteLockEvent;

        private Request m_QueryReleaseWriteLockEventRequest;
        
        /// <summary>
        /// For internal use.
        /// </summary>
        public event QueryReleaseWriteLockEventHandler QueryReleaseWriteLockEvent
        {
            add
            {
                bool wasEmpty = false;
                lock (this) {
                    wasEmpty = m_QueryReleaseWriteLockEvent == null;
                    m_QueryReleaseWriteLockEvent = m_QueryReleaseWriteLockEvent + value;
                    if ((wasEmpty == true)) {
                        // This request is built with all three flags false, unlike the other
                        // events, so keep these values as they are.
                        m_QueryReleaseWriteLockEventRequest = new Request(this, "QueryReleaseWriteLockEvent", false, false, false);
                        // Two output slots are registered in order: slot 0 holds the object and
                        // slot 1 holds the requestor string. _QueryReleaseWriteLockEventInvoker
                        // indexes them in that order, so any reordering must be done in both
                        // places.
                        m_QueryReleaseWriteLockEventRequest.AddArg(null, typeof(XProtocolObject), eArgumentDirection.kOut);
                        m_QueryReleaseWriteLockEventRequest.AddArg(null, typeof(string), eArgumentDirection.kOut);
                        m_QueryReleaseWriteLockEventRequest.Callback = new ArgumentsCallback(_QueryReleaseWriteLockEventInvoker);
                    }
                }
                if ((wasEmpty == true)) {
                    // Only the first add queues the subscription, and it does so outside the lock.
                    this._Context.QueueRequest(m_QueryReleaseWriteLockEventRequest, false);
                }
            }
            remove
            {
                Request tmpRequest = null;
                lock (this) {
                    // Same rule as the other events: a cancel is sent only when a live request
                    // exists and this removal empties the list.
                    bool tmpBoolExpr = ((m_QueryReleaseWriteLockEventRequest != null) 
                                && (m_QueryReleaseWriteLockEvent != null));
                    m_QueryReleaseWriteLockEvent = m_QueryReleaseWriteLockEvent - value;
                    tmpBoolExpr = (tmpBoolExpr 
                                && (m_QueryReleaseWriteLockEvent == null));
                    // We need to remove the last observer:
                    // cancel the event. However, we can't do the QueueRequest
                    // inside the lock as it would suspend waiting for
                    // outstanding requests which may themselves be blocked
                    // trying to obtain the same lock.
                    if ((tmpBoolExpr == true)) {
                        tmpRequest = m_QueryReleaseWriteLockEventRequest;
                        // Cleared under the lock so a later add re-subscribes with a new request.
                        m_QueryReleaseWriteLockEventRequest = null;
                    }
                }
                if ((tmpRequest != null)) {
                    // The subscribing request is flagged as a cancel, then queued with true,
                    // unlike the false used to subscribe.
                    tmpRequest.IsEventCancel = true;
                    this._Context.QueueRequest(tmpRequest, true);
                }
            }
        }
        
        /// <summary>
        /// Guaranteed to be non-null.
        /// </summary>
        /// <returns> MetaSchema for the class. </returns>
        public override SchemaNode _Schema
        {
            get
            {
                // This returns the instance built once in the static constructor.
                return ms_metaSchema;
            }
        }
        
        /// <summary>
        /// The current metadata can never be null.
        /// </summary>
        /// <returns> Metadata for the current class. </returns>
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
        {
            get
            {
                // This is the map built before the schema in the static constructor, shared by all
                // instances.
                return ms_propertyMetadataMap;
            }
        }
    }
}
