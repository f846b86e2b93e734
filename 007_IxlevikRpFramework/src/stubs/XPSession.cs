using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client;
using Ixlevik.RpFramework.Client.Marshaller;
using System;
using System.Collections.ObjectModel;
namespace Ixlevik.RpFramework.stubs
{
    /// <summary>
    /// 
    ///     This class represents authorization objects. 
    ///     Communication channel may be associated only with one XPSession object.
    ///     May be shared between multiple communication channels. 
    ///     Can be created by calling XPServerRemote.CreateSession only.
    ///     
    /// </summary>
    [HelpAttribute(@"
    This class represents authorization objects. 
    Communication channel may be associated only with one XPSession object.
    May be shared between multiple communication channels. 
    Can be created by calling XPServerRemote.CreateSession only.
    ")]
    public class XPSession 
        : XProtocolObject
    {
        #region Schema

        // construct the schema data
        public static readonly SchemaNode ms_metaSchema;
        /// <summary>
        /// Built once per type from the property attributes of XPSession, so every instance shares
        /// one map; must be assigned before ms_metaSchema, which is built from it.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;

        /// <summary>
        /// Per-class copies shadow the base statics of the same name; each generated proxy keeps
        /// its own flag and version.
        /// </summary>
        protected static bool ms_serverInstantiate = false;
        protected static int ms_serverClassVersion = 1;

        static XPSession()
        {
            // Order matters: the schema node below takes this map, so it must already be filled.
            ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XPSession));
            ms_metaSchema = new SchemaNode(typeof(XPSession), ms_propertyMetadataMap);
        }

        #endregion Schema

        #region Constructors

        /// <summary>
        /// Instances come only through the context, which registers them; the constructor is
        /// protected so callers cannot bypass it.
        /// </summary>
        public static XPSession _Create(ITransactionContext i_context)
        {
            return (XPSession)i_context.CreateNewObject(typeof(XPSession));
        }

        public static XPSession _Create(ITransactionContext i_context, Guid i_objectId)
        {
            // Returns the existing proxy when the context already holds this id, otherwise makes
            // one, so the same id yields one object per context.
            return (XPSession)i_context.CreateOrGetObject(typeof(XPSession), i_objectId);
        }

        /// <summary>
        /// Called by the context through reflection or a factory, not directly.
        /// </summary>
        protected XPSession(ITransactionContext i_context, Guid i_objectId)
            : base(i_context, i_objectId)
        {
            init();
        }

        private void init()
        {
            // if you need to do custom initialization, write logic here.
        }

        // end constructors

        #endregion Constructors

        #region Methods Exposed To Clients
        // Method with callback and sync option
        private void SetData(string i_key, string i_data, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = this._Context;
            // The method name string must match the server method exactly; the request is matched
            // by name, not by this C# method.
            Request request = new Request(this, "SetData", i_sync);
            request.Callback = i_callBack;
            // Arguments are added in the server signature's order; swapping these two calls would
            // send the key as the data.
            request.AddArg(i_key, typeof(string), eArgumentDirection.kIn);
            request.AddArg(i_data, typeof(string), eArgumentDirection.kIn);
            // The request is queued rather than sent here; with a null callback, nothing reports
            // completion to the caller.
            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Sets session specific data
        /// </summary>
        /// <param name="i_key">Unique string key to access data</param>
        /// <param name="i_data">String data associated with key</param>
        /// <param name="i_callBack">User delegate to be called</param>
        [Help("Sets session specific data")]
        [DisplayOrder(0)]
        public void SetData([Help("Unique string key to access data")] string i_key,
                    [Help("String data associated with key")] string i_data, ArgumentsCallback i_callBack)
        {
            // Asynchronous form: returns at once and the result or error arrives only through the
            // given callback.
            SetData(i_key, i_data, i_callBack, false);
        }

        /// <summary>
        /// Sets session specific data
        /// </summary>
        /// <param name="i_key">Unique string key to access data</param>
        /// <param name="i_data">String data associated with key</param>
        [Help("Sets session specific data")]
        [DisplayOrder(0)]
        public void SetData([Help("Unique string key to access data")] string i_key,
                    [Help("String data associated with key")] string i_data)
        {
            // Blocking form: the callback is created before the request is queued so a fast reply
            // cannot arrive with no one to receive it.
            GenericCallback callback = new GenericCallback(_Context);
            
            SetData(i_key, i_data, callback.Callback, true);
            
            // Blocks the calling thread until the reply comes; calling this on the thread that
            // delivers replies would wait forever.
            callback.WaitOne();
        }


        // Method with callback and sync option
        private void GetData(string i_key, string o_data, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = this._Context;
            Request request = new Request(this, "GetData", i_sync);
            request.Callback = i_callBack;
            request.AddArg(i_key, typeof(string), eArgumentDirection.kIn);
            // The out argument carries the incoming value only as a placeholder; the server fills
            // it and the reply supplies the result.
            request.AddArg(o_data, typeof(string), eArgumentDirection.kOut);
            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Gets session specific data.
        /// </summary>
        /// <param name="i_key">Unique string key to access data</param>
        /// <param name="o_data">String data associated with key. Empty string if data not defined</param>
        /// <param name="i_callBack">User delegate to be called</param>
        [Help("Gets session specific data.")]
        [DisplayOrder(1)]
        public void GetData([Help("Unique string key to access data")] string i_key,
                    [Help("String data associated with key. Empty string if data not define")] string o_data,
                    ArgumentsCallback i_callBack)
        {
            // The o_data passed here is not updated; read the value from the arguments in the
            // callback instead.
            GetData(i_key, o_data, i_callBack, false);
        }

        /// <summary>
        /// Gets session specific data.
        /// </summary>
        /// <param name="i_key">Unique string key to access data</param>
        /// <param name="o_data">String data associated with key. Empty string if data not defined</param>
        [Help("Gets session specific data.")]
        [DisplayOrder(1)]
        public void GetData([Help("Unique string key to access data")] string i_key,
                    [Help("String data associated with key. Empty string if data not define")] ref string o_data)
        {
            GenericCallback callback = new GenericCallback(_Context);

            GetData(i_key, o_data, callback.Callback, true);

            callback.WaitOne();
            // Index 0 is the first out argument of the reply, the only one GetData has; the key is
            // In and not returned.
            o_data = (string)callback[0];
        }

        // Method with callback and sync option
        private void AddLicense(string i_featureId, ArgumentsCallback i_callBack, bool i_sync)
        {
            ITransactionContext context = this._Context;
            Request request = new Request(this, "AddLicense", i_sync);
            request.Callback = i_callBack;
            // The feature id is sent as given; any check of it happens on the server.
            request.AddArg(i_featureId, typeof(string), eArgumentDirection.kIn);
            context.QueueRequest(request, false);
        }

        /// <summary>
        /// Activates licensed plug-in. For Ixlevik applications use only.
        /// </summary>
        /// <param name="i_featureId">License Id of plug-in to enable.</param>
        /// <param name="i_callBack">User delegate to be called</param>
        [Help("Activates licensed plug-in. For Ixlevik applications use only.")]
        [DisplayOrder(2)]
        public void AddLicense([Help("License Id of plug-in to enable.")] string i_featureId, ArgumentsCallback i_callBack)
        {
            AddLicense(i_featureId, i_callBack, false);
        }

        /// <summary>
        /// Activates licensed plug-in. For Ixlevik applications use only.
        /// </summary>
        /// <param name="i_featureId">License Id of plug-in to enable.</param>
        [Help("Activates licensed plug-in. For Ixlevik applications use only.")]
        [DisplayOrder(2)]
        public void AddLicense([Help("License Id of plug-in to enable.")] string i_featureId)
        {
            GenericCallback callback = new GenericCallback(_Context);
            
            AddLicense(i_featureId, callback.Callback, true);
            
            callback.WaitOne();
        }


        // Method with callback and sync option
        private void Ping(ArgumentsCallback i_callBack, bool i_sync)
        {
            // Ping carries no arguments; the reply only shows that the session answers.
            ITransactionContext context = this._Context;
            Request request = new Request(this, "Ping", i_sync);
            request.Callback = i_callBack;
            context.QueueRequest(request, false);
        }

        /// <summary>
        /// test method.
        /// </summary>
        /// <param name="i_callBack">User delegate to be called</param>
        [Help("test method.")]
        [DisplayOrder(3)]
        public void Ping(ArgumentsCallback i_callBack)
        {
            Ping(i_callBack, false);
        }

        /// <summary>
        /// test method.
        /// </summary>
        [Help("test method.")]
        [DisplayOrder(3)]
        public void Ping()
        {
            GenericCallback callback = new GenericCallback(_Context);
            
            Ping(callback.Callback, true);
            
            callback.WaitOne();
        }

        // Method with callback and sync option
        private static void Heartbeat(ArgumentsCallback i_callBack, bool i_sync, ITransactionContext i_context)
        {
            // Built on the type, not an instance, so a heartbeat works before any session proxy
            // exists; hence the context must be passed in.
            Request request = new Request(typeof(XPSession), "Heartbeat", i_sync);
            request.Callback = i_callBack;
            i_context.QueueRequest(request, false);
        }


        /// <summary>
        /// Keeps alive connection.
        /// </summary>
        /// <param name="i_callBack">User delegate to be called</param>
        [Help("Keeps alive connection.")]
        [DisplayOrder(4)]
        public static void Heartbeat(ArgumentsCallback i_callBack, ITransactionContext i_context)
        {
            // The context is a required argument here because a static method has no _Context of
            // its own.
            Heartbeat(i_callBack, false, i_context);
        }

        /// <summary>
        /// Keeps alive connection.
        /// </summary>
        [Help("Keeps alive connection.")]
        [DisplayOrder(4)]
        public static void Heartbeat(ITransactionContext i_context)
        {
            // Same wait pattern as the instance methods, using the passed context in place of
            // _Context.
            GenericCallback callback = new GenericCallback(i_context);
            
            Heartbeat(callback.Callback, true, i_context);
            
            callback.WaitOne();
        }


        #endregion Methods Exposed To Clients

        #region Metaschema Interface
        /// <summary>
        /// Gets schema for this object.
        /// </summary>
        public override SchemaNode _Schema
        {
            get
            {
                // Returns the static per-type schema, so all XPSession instances report the same
                // one.
                return XPSession.ms_metaSchema;
            }
        }

        /// <summary>
        /// Gets metadata map for this object.
        /// </summary>
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
        {
            get
            {
                // Shares the one static map; callers must not modify it, which the read-only
                // wrapper enforces.
                return XPSession.ms_propertyMetadataMap;
            }
        }

        #endregion Metaschema Interface
    }
}
