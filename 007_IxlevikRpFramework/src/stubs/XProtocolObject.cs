/*
 * Client-side proxy base for objects whose operations run remotely. Each operation packs its
 * arguments into a Request named after the operation and queues it on a transaction context. It
 * comes in three forms: a private worker that builds and queues the Request, a public overload
 * that takes an ArgumentsCallback and forwards with i_sync false, and a public blocking overload
 * that forwards with i_sync true, waits on a GenericCallback and copies returned values into its
 * ref parameters. Static operations send typeof(XProtocolObject) and an explicit context instead
 * of this. The static constructor builds the shared property metadata and schema, and the nested
 * types are the values these requests carry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.stubs
{
    /// <summary>
    ///   Implicit base class for all objects driven through the x-protocol infrastructure.
    /// </summary>
    [Help("\r\n        Implicit base class for all objects driven through the x-protocol infrastructure.\r\n    ")]
    public class XProtocolObject : ClientObjectBase
    {
        /// <summary>
        /// Schema node shared by every instance through the _Schema override; it is assigned only
        /// in the static constructor, after the metadata map it is built from.
        /// </summary>
        public static readonly SchemaNode        ms_metaSchema;
        /// <summary>
        /// Property metadata for XProtocolObject, computed once by
        /// PropertyMetadata.GetPropertiesMetadata(typeof(XProtocolObject)). Because it is static
        /// readonly and read-only, every instance sees the same map through _MetadataMap and
        /// nothing outside the static constructor can replace it.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;
        /// <summary>
        /// Protected static, not readonly, so derived code in the same hierarchy can reassign it;
        /// the static constructor gives it false before any instance exists.
        /// </summary>
        protected static bool              ms_serverInstantiate;
        /// <summary>
        /// Starts at 1 in the static constructor; the nested ReferrerInfo, IDMappingInfo and
        /// ClassVersion types each declare their own field of the same name, also set to 1.
        /// </summary>
        protected static int               ms_serverClassVersion;

        /// <summary>
        /// Runs once per application domain before the first static member access or instance
        /// creation. The map must be built before the schema node, because the SchemaNode
        /// constructor receives ms_propertyMetadataMap; swapping the two lines would hand it null,
        /// the default of an unassigned static reference field.
        /// </summary>
        static XProtocolObject() {
            ms_serverInstantiate = false;
            ms_serverClassVersion = 1;
            // Metadata is read from the XProtocolObject type itself, so a derived class gets its
            // own map only if it declares and fills one; the shared _MetadataMap override below
            // always returns this one.
            ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XProtocolObject));
            ms_metaSchema = new SchemaNode(typeof(XProtocolObject), ms_propertyMetadataMap);
        }

        /// <summary>
        /// Asks the context for a fresh object of exactly this type, with no id supplied, so the id
        /// comes from the context. The cast assumes the context returns an XProtocolObject; any
        /// other object type would raise InvalidCastException here.
        /// </summary>
        public static XProtocolObject _Create(ITransactionContext i_context) {
            return (XProtocolObject) i_context.CreateNewObject(typeof(XProtocolObject));
        }

        /// <summary>
        /// Passes i_objectId through unchanged; whether an existing proxy is reused or a new one
        /// made for that id is decided by the context's CreateOrGetObject, not here. The same cast
        /// rule as the parameterless _Create applies.
        /// </summary>
        public static XProtocolObject _Create(ITransactionContext i_context, Guid i_objectId) {
            return (XProtocolObject) i_context.CreateOrGetObject(typeof(XProtocolObject), i_objectId);
        }

        /// <summary>
        /// Protected, so outside code obtains instances through _Create or the context rather than
        /// with new. The base constructor stores the context and id before init runs, so init can
        /// already rely on _Context.
        /// </summary>
        protected XProtocolObject(ITransactionContext i_context, Guid i_objectId)
            : base(i_context, i_objectId) {
            init();
        }

        /// <summary>
        /// Empty body, so construction adds nothing beyond what ClientObjectBase's constructor
        /// does.
        /// </summary>
        private void init() {
        }

        /// <summary>
        /// Worker shared by both public _GetXml overloads. It reads _Context once, builds a Request
        /// tagged with the operation name and i_sync, attaches the callback and adds arguments in a
        /// fixed order, each marked kIn (value is sent) or kOut (slot for a returned value). The
        /// order of AddArg calls must match the remote signature, and in the blocking overload it
        /// also fixes which index of the GenericCallback holds each result.
        /// </summary>
        private void _GetXml(eSerializationDepth i_depth, bool i_forPersistentStorage, string o_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            // The string is the only thing naming the remote operation, so it must match exactly;
            // both public overloads reach the remote side under this same name.
            var req = new Request(this, "_GetXml", i_sync);
            // The callback is attached before the request is queued, so the request already
            // carries it when the context receives it.
            req.Callback = i_callBack;
            req.AddArg(i_depth,         typeof(eSerializationDepth),    eArgumentDirection.kIn);
            req.AddArg(i_forPersistentStorage, typeof(bool),            eArgumentDirection.kIn);
            // Marked kOut, so o_xml's current value only fills the slot; the returned XML is what
            // the callback sees as its first result, which the blocking overload reads as gcb[0].
            req.AddArg(o_xml,           typeof(string),                 eArgumentDirection.kOut);
            // False here, as for most operations in this class; a set of list, file-transfer,
            // managed-data, lock and dispose operations pass true instead, so keep each
            // operation's value as it is when adding or editing one.
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get xml representation of the object
        /// </summary>
        [Help("Get xml representation of the object")]
        [DisplayOrder(0)]
        public void _GetXml(
                [Help("Flag indicating the serialization depth")]
                eSerializationDepth        i_depth
            ,   [Help("\r\n                Flag indicating if the xml is going to be used as persistent storage. If set, it\r\n  " +
                      "              removes ephemeral information such as IORs.\r\n            ")]
                bool        i_forPersistentStorage
            ,   [Help("The xml representation of the object")]
                string                      o_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // Forwards with i_sync false and does not wait. Because o_xml is a plain string
            // parameter, the caller's variable is never updated; the XML is delivered only through
            // i_callBack.
            _GetXml(
                    i_depth, 
                    i_forPersistentStorage,
                    o_xml, 
                    i_callBack, false);
        } //end _GetXml
        
        /// <summary>
        ///   Get xml representation of the object
        /// </summary>
        [Help("Get xml representation of the object")]
        [DisplayOrder(0)]
        public void _GetXml(
                [Help("Flag indicating the serialization depth")]
                eSerializationDepth        i_depth
            ,   [Help("\r\n                Flag indicating if the xml is going to be used as persistent storage. If set, it\r\n  " +
                      "              removes ephemeral information such as IORs.\r\n            ")]
                bool        i_forPersistentStorage
            ,   [Help("The xml representation of the object")]
                ref string                      o_xml
        ) {
            // The GenericCallback is tied to the same context as the object; its Callback method
            // becomes the request's ArgumentsCallback, which is how the reply reaches the WaitOne
            // below.
            var gcb = new GenericCallback(_Context);
			// Forwards with i_sync true. The ref value of o_xml is sent only as the placeholder
			// for the out slot.
			_GetXml(
                    i_depth, 
                    i_forPersistentStorage,
                    o_xml, 
                    gcb.Callback, true);
			// Blocks the calling thread until the GenericCallback is signalled; no timeout is
			// passed here, so this call returns only when GenericCallback lets it.
			gcb.WaitOne();
			// Index 0 is the first argument added as kOut; kIn arguments are not counted. Here
			// i_depth and i_forPersistentStorage are inputs and o_xml is the only output, so the
			// XML is at 0. A null result passes through the string cast unchanged.
			o_xml = (string) gcb[0];
        } //end _GetXml
        
        /// <summary>
        /// Same request shape as _GetXml, under its own operation name, except that the output slot
        /// is declared as a RemoteFile rather than a string.
        /// </summary>
        private void _GetXmlFile(eSerializationDepth i_depth, bool i_forPersistentStorage, RemoteFile o_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_GetXmlFile", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_depth,         typeof(eSerializationDepth),    eArgumentDirection.kIn);
            req.AddArg(i_forPersistentStorage, typeof(bool),            eArgumentDirection.kIn);
            // The declared type typeof(RemoteFile) is what distinguishes this slot from _GetXml's
            // string slot, so it must stay in step with the parameter type.
            req.AddArg(o_xml,           typeof(RemoteFile),             eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get xml representation of the object
        /// </summary>
        [Help("Get xml representation of the object")]
        [DisplayOrder(1)]
        public void _GetXmlFile(
                [Help("Flag indicating the serialization depth")]
                eSerializationDepth        i_depth
            ,   [Help("\r\n                Flag indicating if the xml is going to be used as persistent storage. If set, it\r\n  " +
                      "              removes ephemeral information such as IORs.\r\n            ")]
                bool        i_forPersistentStorage
            ,   [Help("The xml representation of the object")]
                RemoteFile                       o_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; as with _GetXml, any result reaches the caller only through
            // i_callBack.
            _GetXmlFile(
                    i_depth, 
                    i_forPersistentStorage,
                    o_xml, 
                    i_callBack, false);
        } //end _GetXmlFile
        
        /// <summary>
        ///   Get xml representation of the object
        /// </summary>
        [Help("Get xml representation of the object")]
        [DisplayOrder(1)]
        public void _GetXmlFile(
                [Help("Flag indicating the serialization depth")]
                eSerializationDepth        i_depth
            ,   [Help("\r\n                Flag indicating if the xml is going to be used as persistent storage. If set, it\r\n  " +
                      "              removes ephemeral information such as IORs.\r\n            ")]
                bool        i_forPersistentStorage
            ,   [Help("The xml representation of the object")]
                RemoteFile                       o_xml
        ) {
            // Blocking form that waits for completion but copies nothing from the GenericCallback
            // back into its parameters; o_xml is a plain, non-ref RemoteFile parameter.
            var gcb = new GenericCallback(_Context);
			_GetXmlFile(
                    i_depth, 
                    i_forPersistentStorage,
                    o_xml, 
                    gcb.Callback, true);
			// Only completion is awaited; the method then returns with o_xml still referring to
			// the object the caller passed in.
			gcb.WaitOne();
        } //end _GetXmlFile
        
        /// <summary>
        /// Sends the XML text and the copy flag, both as inputs; there is no output slot, so
        /// neither public overload reads a result.
        /// </summary>
        private void _SetXml(string i_xml, bool i_copy, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SetXml", i_sync);
            req.Callback = i_callBack;
            // Input order is XML first, then the copy flag; reordering these lines changes what
            // the remote side receives in each position.
            req.AddArg(i_xml,           typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_copy,          typeof(bool),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(2)]
        override public void _SetXml(
                [Help("The xml representation of the object")]
                string                      i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
        ,    ArgumentsCallback i_callBack 
        ) {
            // Both public _SetXml overloads are overrides, so a call made through a
            // ClientObjectBase reference lands in this class and goes out as a "_SetXml" request.
            _SetXml(
                    i_xml, 
                    i_copy, 
                    i_callBack, false);
        } //end _SetXml
        
        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(2)]
        override public void _SetXml(
                [Help("The xml representation of the object")]
                string                      i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
        ) {
            // Waits for the remote call to finish; nothing is read from gcb because the request
            // declared no output.
            var gcb = new GenericCallback(_Context);
			_SetXml(
                    i_xml, 
                    i_copy, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _SetXml
        
        /// <summary>
        /// File-based twin of _SetXml: the XML source is a RemoteFile input instead of a string,
        /// followed by the same copy flag.
        /// </summary>
        private void _SetXmlFile(RemoteFile i_xml, bool i_copy, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SetXmlFile", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_xml,           typeof(RemoteFile),             eArgumentDirection.kIn);
            req.AddArg(i_copy,          typeof(bool),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(3)]
        public void _SetXmlFile(
                [Help("The xml representation of the object")]
                RemoteFile                       i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; completion is reported only through i_callBack.
            _SetXmlFile(
                    i_xml, 
                    i_copy, 
                    i_callBack, false);
        } //end _SetXmlFile
        
        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(3)]
        public void _SetXmlFile(
                [Help("The xml representation of the object")]
                RemoteFile                       i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
        ) {
            // Blocks until the remote side has finished the load; no values come back.
            var gcb = new GenericCallback(_Context);
			_SetXmlFile(
                    i_xml, 
                    i_copy, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _SetXmlFile
        
        /// <summary>
        /// Like _SetXml but with a third, output argument for the old-to-new id pairs produced by
        /// the load.
        /// </summary>
        private void _SetXmlEx(string i_xml, bool i_copy, IDMappingList o_mapping, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SetXmlEx", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_xml,           typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_copy,          typeof(bool),                   eArgumentDirection.kIn);
            // The only kOut argument, so its value becomes index 0 of the reply; the o_mapping
            // passed in is just a placeholder.
            req.AddArg(o_mapping,       typeof(IDMappingList),          eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(4)]
        override internal void _SetXmlEx(
                [Help("The xml representation of the object")]
                string                      i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
            ,   [Help("Contains list of pairs describing mapping of old IDs to new IDs")]
                IDMappingList         o_mapping
        ,    ArgumentsCallback i_callBack 
        ) {
            // The mapping parameter is passed by value here, so the returned id mapping is visible
            // only to i_callBack.
            _SetXmlEx(
                    i_xml, 
                    i_copy, 
                    o_mapping, 
                    i_callBack, false);
        } //end _SetXmlEx
        
        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(4)]
        override internal void _SetXmlEx(
                [Help("The xml representation of the object")]
                string                      i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
            ,   [Help("Contains list of pairs describing mapping of old IDs to new IDs")]
                ref IDMappingList         o_mapping
        ) {
            // Blocking overload; the ref mapping is replaced by the reply once WaitOne returns.
            var gcb = new GenericCallback(_Context);
			_SetXmlEx(
                    i_xml, 
                    i_copy, 
                    o_mapping, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// With i_xml and i_copy both inputs, the mapping is the first and only output, hence
			// index 0. The cast to IDMappingList throws InvalidCastException if the reply holds
			// another type.
			o_mapping = (IDMappingList) gcb[0];
        } //end _SetXmlEx
        
        /// <summary>
        /// RemoteFile-input twin of _SetXmlEx; it keeps the same order: source, copy flag, then the
        /// mapping output.
        /// </summary>
        private void _SetXmlFileEx(RemoteFile i_xml, bool i_copy, IDMappingList o_mapping, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SetXmlFileEx", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_xml,           typeof(RemoteFile),             eArgumentDirection.kIn);
            req.AddArg(i_copy,          typeof(bool),                   eArgumentDirection.kIn);
            // Output slot typed as IDMappingList; the blocking overload relies on this being the
            // only kOut argument.
            req.AddArg(o_mapping,       typeof(IDMappingList),          eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(5)]
        public void _SetXmlFileEx(
                [Help("The xml representation of the object")]
                RemoteFile                       i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
            ,   [Help("Contains list of pairs describing mapping of old IDs to new IDs")]
                IDMappingList         o_mapping
        ,    ArgumentsCallback i_callBack 
        ) {
            // Forwards without waiting; the mapping arrives only through i_callBack.
            _SetXmlFileEx(
                    i_xml, 
                    i_copy, 
                    o_mapping, 
                    i_callBack, false);
        } //end _SetXmlFileEx
        
        /// <summary>
        ///   Deserialize xml representation of object into object
        /// </summary>
        [Help("Deserialize xml representation of object into object")]
        [DisplayOrder(5)]
        public void _SetXmlFileEx(
                [Help("The xml representation of the object")]
                RemoteFile                       i_xml
            ,   [Help("Whether to create new object hierarchy or not")]
                bool                        i_copy
            ,   [Help("Contains list of pairs describing mapping of old IDs to new IDs")]
                ref IDMappingList         o_mapping
        ) {
            // Waits, then reads the mapping from gcb the same way _SetXmlEx does.
            var gcb = new GenericCallback(_Context);
			_SetXmlFileEx(
                    i_xml, 
                    i_copy, 
                    o_mapping, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Index 0 for the same reason as in _SetXmlEx: the RemoteFile and the flag are inputs,
			// so the mapping is the first output.
			o_mapping = (IDMappingList) gcb[0];
        } //end _SetXmlFileEx
        
        /// <summary>
        /// Single input, the saved configuration text; no output, so the caller learns only of
        /// completion.
        /// </summary>
        private void _LoadConfig(string i_savedConfig, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_LoadConfig", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_savedConfig,   typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Loads previously saved configuration into object. In contrast to _SetXml()
        ///   this API destroys all children objects and recreates them. 
        /// </summary>
        [Help(" Loads previously saved configuration into object. In contrast to _SetXml() this API destroys all children objects and recreates them.  ")]
        [DisplayOrder(6)]
        public void _LoadConfig(
                [Help("Previously saved config.")]
                string                      i_savedConfig
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the configuration load.
            _LoadConfig(
                    i_savedConfig, 
                    i_callBack, false);
        } //end _LoadConfig
        
        /// <summary>
        ///   Loads previously saved configuration into object. In contrast to _SetXml()
        ///   this API destroys all children objects and recreates them. 
        /// </summary>
        [Help(" Loads previously saved configuration into object. In contrast to _SetXml() this API destroys all children objects and recreates them.  ")]
        [DisplayOrder(6)]
        public void _LoadConfig(
                [Help("Previously saved config.")]
                string                      i_savedConfig
        ) {
            // Blocks until the load finishes; nothing is copied back.
            var gcb = new GenericCallback(_Context);
			_LoadConfig(
                    i_savedConfig, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _LoadConfig
        
        /// <summary>
        /// Same as _LoadConfig but the saved configuration comes as a RemoteFile input.
        /// </summary>
        private void _LoadConfigFile(RemoteFile i_savedConfig, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_LoadConfigFile", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_savedConfig,   typeof(RemoteFile),             eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Loads previously saved configuration into object. In contrast to _SetXml()
        ///   this API destroys all children objects and recreates them. 
        /// </summary>
        [Help(" Loads previously saved configuration into object. In contrast to _SetXml() this API destroys all children objects and recreates them.  ")]
        [DisplayOrder(7)]
        public void _LoadConfigFile(
                [Help("Previously saved config.")]
                RemoteFile                     i_savedConfig
        ,    ArgumentsCallback i_callBack 
        ) {
            // Forwards with i_sync false; completion is reported through i_callBack only.
            _LoadConfigFile(
                    i_savedConfig, 
                    i_callBack, false);
        } //end _LoadConfigFile
        
        /// <summary>
        ///   Loads previously saved configuration into object. In contrast to _SetXml()
        ///   this API destroys all children objects and recreates them. 
        /// </summary>
        [Help(" Loads previously saved configuration into object. In contrast to _SetXml() this API destroys all children objects and recreates them.  ")]
        [DisplayOrder(7)]
        public void _LoadConfigFile(
                [Help("Previously saved config.")]
                RemoteFile                     i_savedConfig
        ) {
            // Waits for the file-based load to complete.
            var gcb = new GenericCallback(_Context);
			_LoadConfigFile(
                    i_savedConfig, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _LoadConfigFile
        
        /// <summary>
        /// Inputs first, then output: the exclude list is sent, and the resulting XML comes back in
        /// the second argument's slot.
        /// </summary>
        private void _SaveConfig(StringList i_excludeList, string o_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SaveConfig", i_sync);
            req.Callback = i_callBack;
            // The exclude list is declared as StringList; StringList and XmlList are both lists of
            // strings but are separate types here, so each slot keeps its declared type.
            req.AddArg(i_excludeList,   typeof(StringList),             eArgumentDirection.kIn);
            req.AddArg(o_xml,           typeof(string),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        /// Both _SaveConfig overloads carry DisplayOrder 8, as every pair in this class shares one
        /// number; the numbers rise by one per operation in declaration order.
        /// </summary>
        [Help(".")]
        [DisplayOrder(8)]
        public void _SaveConfig(
                [Help("exclude list.")]
                StringList                  i_excludeList
            ,   [Help("resulting Xml.")]
                string                      o_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // The XML string is passed by value, so the saved configuration is delivered only to
            // i_callBack.
            _SaveConfig(
                    i_excludeList, 
                    o_xml, 
                    i_callBack, false);
        } //end _SaveConfig
        
        [Help(".")]
        [DisplayOrder(8)]
        public void _SaveConfig(
                [Help("exclude list.")]
                StringList                  i_excludeList
            ,   [Help("resulting Xml.")]
                ref string                      o_xml
        ) {
            // Blocking form; o_xml is overwritten with the reply once the wait ends.
            var gcb = new GenericCallback(_Context);
			_SaveConfig(
                    i_excludeList, 
                    o_xml, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The exclude list is an input, so the XML is the first output, at index 0.
			o_xml = (string) gcb[0];
        } //end _SaveConfig
        
        /// <summary>
        /// RemoteFile-output twin of _SaveConfig: same exclude-list input, but the result slot is
        /// declared as a RemoteFile.
        /// </summary>
        private void _SaveConfigFile(StringList i_excludeList, RemoteFile o_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SaveConfigFile", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_excludeList,   typeof(StringList),             eArgumentDirection.kIn);
            req.AddArg(o_xml,           typeof(RemoteFile),             eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        [Help(".")]
        [DisplayOrder(9)]
        public void _SaveConfigFile(
                [Help("exclude list.")]
                StringList                  i_excludeList
            ,   [Help("resulting Xml.")]
                RemoteFile                     o_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; the caller's RemoteFile reference is not reassigned.
            _SaveConfigFile(
                    i_excludeList, 
                    o_xml, 
                    i_callBack, false);
        } //end _SaveConfigFile
        
        [Help(".")]
        [DisplayOrder(9)]
        public void _SaveConfigFile(
                [Help("exclude list.")]
                StringList                  i_excludeList
            ,   [Help("resulting Xml.")]
                RemoteFile                     o_xml
        ) {
            // Waits for the save to finish; like _GetXmlFile, nothing is read back from gcb.
            var gcb = new GenericCallback(_Context);
			_SaveConfigFile(
                    i_excludeList, 
                    o_xml, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _SaveConfigFile
        
        /// <summary>
        /// No arguments beyond the operation name. It passes true to QueueRequest, unlike the XML
        /// and configuration operations above.
        /// </summary>
        private void _Disposed(ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_Disposed", i_sync);
            req.Callback = i_callBack;
            // The true flag is shared with the managed-data, list-member, instantiation,
            // file-transfer and lock operations; change it only together with the context's
            // handling.
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   
        ///             Client API must calls this method to indicate object is not used by client any more
        ///       
        /// </summary>
        [Help("\r\n            Client API must calls this method to indicate object is not used by client any more\r\n      " +
              "  ")]
        [DisplayOrder(10)]
        protected override void _Disposed(
         ArgumentsCallback i_callBack 
        ) {
            // Protected override, so only this class hierarchy and ClientObjectBase can issue it;
            // it forwards without waiting.
            _Disposed(
                    i_callBack, false);
        } //end _Disposed
        
        /// <summary>
        ///   
        ///             Client API must calls this method to indicate object is not used by client any more
        ///       
        /// </summary>
        [Help("\r\n            Client API must calls this method to indicate object is not used by client any more\r\n      " +
              "  ")]
        [DisplayOrder(10)]
        protected override void _Disposed(
        ) {
            // Blocking form of the dispose notice; it returns after the remote side replies.
            var gcb = new GenericCallback(_Context);
			_Disposed(
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _Disposed
        
        /// <summary>
        /// Sends a bool for the depth instead of an eSerializationDepth value and receives the XML
        /// in one output slot; it passes true to QueueRequest.
        /// </summary>
        private void _GetManagedDataXml(bool i_isDeep, string o_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_GetManagedDataXml", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_isDeep,        typeof(bool),                   eArgumentDirection.kIn);
            req.AddArg(o_xml,           typeof(string),                 eArgumentDirection.kOut);
            // Queued with true, unlike the _GetXml request it mirrors, which passes false.
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Get xml representation of the object. Wrapper for _GetXml.
        /// </summary>
        [Help("Get xml representation of the object. Wrapper for _GetXml.")]
        [DisplayOrder(11)]
        override internal void _GetManagedDataXml(
                [Help("Whether the depth is kDeed or kPrefetch")]
                bool                        i_isDeep
            ,   [Help("The xml representation of the object")]
                string                      o_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // Internal override; the result reaches only i_callBack because o_xml is by value.
            _GetManagedDataXml(
                    i_isDeep, 
                    o_xml, 
                    i_callBack, false);
        } //end _GetManagedDataXml
        
        /// <summary>
        ///   Get xml representation of the object. Wrapper for _GetXml.
        /// </summary>
        [Help("Get xml representation of the object. Wrapper for _GetXml.")]
        [DisplayOrder(11)]
        override internal void _GetManagedDataXml(
                [Help("Whether the depth is kDeed or kPrefetch")]
                bool                        i_isDeep
            ,   [Help("The xml representation of the object")]
                ref string                      o_xml
        ) {
            // Waits, then copies the single output back into o_xml.
            var gcb = new GenericCallback(_Context);
			_GetManagedDataXml(
                    i_isDeep, 
                    o_xml, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// i_isDeep is an input, so the XML is the first output and sits at index 0.
			o_xml = (string) gcb[0];
        } //end _GetManagedDataXml
        
        /// <summary>
        /// One input, the XML to apply, and no output; it is queued with true.
        /// </summary>
        private void _SetManagedDataXml(string i_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_SetManagedDataXml", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_xml,           typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Set object data using xml representation of the object. Wrapper for _SetXml.
        /// </summary>
        [Help("Set object data using xml representation of the object. Wrapper for _SetXml.")]
        [DisplayOrder(12)]
        override internal void _SetManagedDataXml(
                [Help("The xml representation of the object")]
                string                      i_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the managed-data update.
            _SetManagedDataXml(
                    i_xml, 
                    i_callBack, false);
        } //end _SetManagedDataXml
        
        /// <summary>
        ///   Set object data using xml representation of the object. Wrapper for _SetXml.
        /// </summary>
        [Help("Set object data using xml representation of the object. Wrapper for _SetXml.")]
        [DisplayOrder(12)]
        override internal void _SetManagedDataXml(
                [Help("The xml representation of the object")]
                string                      i_xml
        ) {
            // Blocks until the update finishes; no result is read.
            var gcb = new GenericCallback(_Context);
			_SetManagedDataXml(
                    i_xml, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _SetManagedDataXml
        
        /// <summary>
        /// Static worker: the Request is built from the type instead of an instance, and the
        /// context arrives as the last parameter because there is no _Context without an object.
        /// </summary>
        private static void _GetInstantiationXml(string i_typeName, string i_Version, string o_xml, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "_GetInstantiationXml", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_typeName,      typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_Version,       typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_xml,           typeof(string),                 eArgumentDirection.kOut);
            // Queued on the caller-supplied context with true; a null i_context would fail here
            // with NullReferenceException before anything is sent.
            i_context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Get xml representation of a freshly created instance of a particular type (internal use only)
        /// </summary>
        [Help("Get xml representation of a freshly created instance of a particular type (internal use only)")]
        [DisplayOrder(13)]
        public static void _GetInstantiationXml(
                [Help("The name of the class")]
                string                      i_typeName
            ,   [Help("Version of assembly, class belongs to")]
                string                      i_Version
            ,   [Help("The xml representation of the object")]
                string                      o_xml
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Static non-blocking form; i_context stays last so the argument list mirrors the
            // instance operations with the context appended.
            _GetInstantiationXml(
                    i_typeName, 
                    i_Version, 
                    o_xml, 
                    i_callBack, false, i_context);
        } //end _GetInstantiationXml
        
        /// <summary>
        ///   Get xml representation of a freshly created instance of a particular type (internal use only)
        /// </summary>
        [Help("Get xml representation of a freshly created instance of a particular type (internal use only)")]
        [DisplayOrder(13)]
        public static void _GetInstantiationXml(
                [Help("The name of the class")]
                string                      i_typeName
            ,   [Help("Version of assembly, class belongs to")]
                string                      i_Version
            ,   [Help("The xml representation of the object")]
                ref string                      o_xml
        ,    ITransactionContext i_context
        ) {
            // The GenericCallback is built from i_context because a static method has no _Context
            // to use.
            var gcb = new GenericCallback(i_context);
			_GetInstantiationXml(
                    i_typeName, 
                    i_Version, 
                    o_xml, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// The type name and version are inputs, so the XML is the first output, at index 0.
			o_xml = (string) gcb[0];
        } //end _GetInstantiationXml
        
        /// <summary>
        /// Five inputs in this order: list name, object type, version, client-assigned id, then
        /// XML. No output, and it is queued with true.
        /// </summary>
        private void _AppendListMember(string i_listName, string i_objecType, string i_Version, Guid i_clientObjectId, string i_xml, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_AppendListMember", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_listName,      typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_objecType,     typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_Version,       typeof(string),                 eArgumentDirection.kIn);
            // The Guid is the id the client has already assigned, sent as an input so both sides
            // use the same id for the new member.
            req.AddArg(i_clientObjectId, typeof(Guid),                  eArgumentDirection.kIn);
            req.AddArg(i_xml,           typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Append new object to object list (internal use only)
        /// </summary>
        [Help("Append new object to object list (internal use only)")]
        [DisplayOrder(14)]
        override internal void _AppendListMember(
                [Help("The name of the list")]
                string                      i_listName
            ,   [Help("The type of the object being added")]
                string                      i_objecType
            ,   [Help("Version of assembly class belongs to")]
                string                      i_Version
            ,   [Help("The client side assigned object id of the new object")]
                Guid                        i_clientObjectId
            ,   [Help("The xml representation of the object")]
                string                      i_xml
        ,    ArgumentsCallback i_callBack 
        ) {
            // Internal override forwarding with i_sync false.
            _AppendListMember(
                    i_listName, 
                    i_objecType, 
                    i_Version, 
                    i_clientObjectId, 
                    i_xml, 
                    i_callBack, false);
        } //end _AppendListMember
        
        /// <summary>
        ///   Append new object to object list (internal use only)
        /// </summary>
        [Help("Append new object to object list (internal use only)")]
        [DisplayOrder(14)]
        override internal void _AppendListMember(
                [Help("The name of the list")]
                string                      i_listName
            ,   [Help("The type of the object being added")]
                string                      i_objecType
            ,   [Help("Version of assembly class belongs to")]
                string                      i_Version
            ,   [Help("The client side assigned object id of the new object")]
                Guid                        i_clientObjectId
            ,   [Help("The xml representation of the object")]
                string                      i_xml
        ) {
            // Blocking form; it only waits, since the request has no output.
            var gcb = new GenericCallback(_Context);
			_AppendListMember(
                    i_listName, 
                    i_objecType, 
                    i_Version, 
                    i_clientObjectId, 
                    i_xml, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _AppendListMember
        
        /// <summary>
        /// List name and member id as inputs, no output; queued with true like _AppendListMember.
        /// </summary>
        private void _DeleteListMember(string i_listName, Guid i_id, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_DeleteListMember", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_listName,      typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_id,            typeof(Guid),                   eArgumentDirection.kIn);
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Delete object from object list (internal use only)
        /// </summary>
        [Help("Delete object from object list (internal use only)")]
        [DisplayOrder(15)]
        override internal void _DeleteListMember(
                [Help("The name of the list")]
                string                      i_listName
            ,   [Help("The id of the object being deleted")]
                Guid                        i_id
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the list-member delete.
            _DeleteListMember(
                    i_listName, 
                    i_id, 
                    i_callBack, false);
        } //end _DeleteListMember
        
        /// <summary>
        ///   Delete object from object list (internal use only)
        /// </summary>
        [Help("Delete object from object list (internal use only)")]
        [DisplayOrder(15)]
        override internal void _DeleteListMember(
                [Help("The name of the list")]
                string                      i_listName
            ,   [Help("The id of the object being deleted")]
                Guid                        i_id
        ) {
            // Waits for the delete to finish on the remote side.
            var gcb = new GenericCallback(_Context);
			_DeleteListMember(
                    i_listName, 
                    i_id, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _DeleteListMember
        
        /// <summary>
        /// The list name and the ids to fetch go out; the XML for those objects comes back in one
        /// XmlList output.
        /// </summary>
        private void _PrefetchListMembers(string i_listName, ObjectIdList i_idList, XmlList o_xmlList, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PrefetchListMembers", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_listName,      typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_idList,        typeof(ObjectIdList),           eArgumentDirection.kIn);
            // Sole output, so it is gcb[0] in the blocking form; typed XmlList, not StringList.
            req.AddArg(o_xmlList,       typeof(XmlList),                eArgumentDirection.kOut);
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Get xml representation of list contents (internal use only)
        /// </summary>
        [Help("Get xml representation of list contents (internal use only)")]
        [DisplayOrder(16)]
        override internal void _PrefetchListMembers(
                [Help("The name of the list")]
                string                      i_listName
            ,   [Help("List of ids of objects to be retrieved")]
                ObjectIdList                i_idList
            ,   [Help("Xml representation of the objects being retrieved.")]
                XmlList                     o_xmlList
        ,    ArgumentsCallback i_callBack 
        ) {
            // Internal override; the fetched XML reaches only i_callBack.
            _PrefetchListMembers(
                    i_listName, 
                    i_idList, 
                    o_xmlList, 
                    i_callBack, false);
        } //end _PrefetchListMembers
        
        /// <summary>
        ///   Get xml representation of list contents (internal use only)
        /// </summary>
        [Help("Get xml representation of list contents (internal use only)")]
        [DisplayOrder(16)]
        override internal void _PrefetchListMembers(
                [Help("The name of the list")]
                string                      i_listName
            ,   [Help("List of ids of objects to be retrieved")]
                ObjectIdList                i_idList
            ,   [Help("Xml representation of the objects being retrieved.")]
                ref XmlList                     o_xmlList
        ) {
            // Blocking form; o_xmlList is replaced with the reply after the wait.
            var gcb = new GenericCallback(_Context);
			_PrefetchListMembers(
                    i_listName, 
                    i_idList, 
                    o_xmlList, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Both i_listName and i_idList are inputs, so the list is the first output. A null
			// reply casts to null without error.
			o_xmlList = (XmlList) gcb[0];
        } //end _PrefetchListMembers
        
        /// <summary>
        /// Static worker with a single output and no inputs, queued with false on the given
        /// context.
        /// </summary>
        private static void _GetClassVersionList(ClassVersionList o_versionList, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "_GetClassVersionList", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_versionList,   typeof(ClassVersionList),       eArgumentDirection.kOut);
            i_context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get list of class information structures (internal use only)
        /// </summary>
        [Help("Get list of class information structures (internal use only)")]
        [DisplayOrder(17)]
        public static void _GetClassVersionList(
                [Help("The returned list")]
                ClassVersionList            o_versionList
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking static form; the context is passed explicitly.
            _GetClassVersionList(
                    o_versionList, 
                    i_callBack, false, i_context);
        } //end _GetClassVersionList
        
        /// <summary>
        ///   Get list of class information structures (internal use only)
        /// </summary>
        [Help("Get list of class information structures (internal use only)")]
        [DisplayOrder(17)]
        public static void _GetClassVersionList(
                [Help("The returned list")]
                ref ClassVersionList            o_versionList
        ,    ITransactionContext i_context
        ) {
            // Callback tied to i_context because this is a static operation.
            var gcb = new GenericCallback(i_context);
			_GetClassVersionList(
                    o_versionList, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// The version list is the only argument and it is an output, so it is at index 0.
			o_versionList = (ClassVersionList) gcb[0];
        } //end _GetClassVersionList
        
        /// <summary>
        /// Static worker returning a count in one long output slot.
        /// </summary>
        private static void GetLiveObjectCount(long o_count, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "GetLiveObjectCount", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_count,         typeof(long),                   eArgumentDirection.kOut);
            i_context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Returns number of live (e.g. non garbage collected objects).
        /// </summary>
        [Help("Returns number of live (e.g. non garbage collected objects).")]
        [DisplayOrder(18)]
        public static void GetLiveObjectCount(
                [Help("Number of non garbage collected RPF objects on server side.")]
                long                        o_count
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking form; o_count is a by-value long, so the count is only available to
            // i_callBack.
            GetLiveObjectCount(
                    o_count, 
                    i_callBack, false, i_context);
        } //end GetLiveObjectCount
        
        /// <summary>
        ///   Returns number of live (e.g. non garbage collected objects).
        /// </summary>
        [Help("Returns number of live (e.g. non garbage collected objects).")]
        [DisplayOrder(18)]
        public static void GetLiveObjectCount(
                [Help("Number of non garbage collected RPF objects on server side.")]
                ref long                        o_count
        ,    ITransactionContext i_context
        ) {
            // Blocking form using the supplied context for both the request and the wait.
            var gcb = new GenericCallback(i_context);
			GetLiveObjectCount(
                    o_count, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// Unboxing to long succeeds only if the reply holds a boxed long; a boxed int would
			// throw InvalidCastException and a null would throw NullReferenceException.
			o_count = (long) gcb[0];
        } //end GetLiveObjectCount
        
        /// <summary>
        /// Static worker whose single output is typed XProtocolObjectList.
        /// </summary>
        private static void GetLiveObjects(XProtocolObjectList o_objList, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "GetLiveObjects", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_objList,       typeof(XProtocolObjectList),    eArgumentDirection.kOut);
            i_context.QueueRequest(req,false);
        }

        /// <summary>
        ///   returns list of all RPF objects on the server. Can be used for memory leaks detection.
        /// </summary>
        [Help("returns list of all RPF objects on the server. Can be used for memory leaks detection.")]
        [DisplayOrder(19)]
        public static void GetLiveObjects(
                [Help("list of all RPF objects.")]
                XProtocolObjectList         o_objList
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking form; the returned object list goes only to i_callBack.
            GetLiveObjects(
                    o_objList, 
                    i_callBack, false, i_context);
        } //end GetLiveObjects
        
        /// <summary>
        ///   returns list of all RPF objects on the server. Can be used for memory leaks detection.
        /// </summary>
        [Help("returns list of all RPF objects on the server. Can be used for memory leaks detection.")]
        [DisplayOrder(19)]
        public static void GetLiveObjects(
                [Help("list of all RPF objects.")]
                ref XProtocolObjectList         o_objList
        ,    ITransactionContext i_context
        ) {
            // Waits on i_context, then copies the list into the ref parameter.
            var gcb = new GenericCallback(i_context);
			GetLiveObjects(
                    o_objList, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// The only argument is the output, hence index 0.
			o_objList = (XProtocolObjectList) gcb[0];
        } //end GetLiveObjects
        
        /// <summary>
        /// Same shape as GetLiveObjectCount under a different operation name: one long output,
        /// queued with false.
        /// </summary>
        private static void GetRegisteredObjectCount(long o_count, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "GetRegisteredObjectCount", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_count,         typeof(long),                   eArgumentDirection.kOut);
            i_context.QueueRequest(req,false);
        }

        /// <summary>
        ///   
        ///             Returns number of objects actively registered with RPF.
        ///             Disposed objects are not registered with RPF anymore, even
        ///             though they might still be live (i.e. exist in memory).
        ///         
        /// </summary>
        [Help("\r\n            Returns number of objects actively registered with RPF.\r\n            Disposed o" +
              "bjects are not registered with RPF anymore, even\r\n            though they might still be" +
              " live (i.e. exist in memory).\r\n        ")]
        [DisplayOrder(20)]
        public static void GetRegisteredObjectCount(
                [Help("Number of RPF-managed objects registered with RPF server.")]
                long                        o_count
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking static form.
            GetRegisteredObjectCount(
                    o_count, 
                    i_callBack, false, i_context);
        } //end GetRegisteredObjectCount
        
        /// <summary>
        ///   
        ///             Returns number of objects actively registered with RPF.
        ///             Disposed objects are not registered with RPF anymore, even
        ///             though they might still be live (i.e. exist in memory).
        ///         
        /// </summary>
        [Help("\r\n            Returns number of objects actively registered with RPF.\r\n            Disposed o" +
              "bjects are not registered with RPF anymore, even\r\n            though they might still be" +
              " live (i.e. exist in memory).\r\n        ")]
        [DisplayOrder(20)]
        public static void GetRegisteredObjectCount(
                [Help("Number of RPF-managed objects registered with RPF server.")]
                ref long                        o_count
        ,    ITransactionContext i_context
        ) {
            // Blocks on the supplied context until the count arrives.
            var gcb = new GenericCallback(i_context);
			GetRegisteredObjectCount(
                    o_count, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// Same unboxing rule as GetLiveObjectCount: the reply must hold a boxed long.
			o_count = (long) gcb[0];
        } //end GetRegisteredObjectCount
        
        /// <summary>
        /// Sends one eValidateMode input; there is no output, so success is known only from
        /// completion.
        /// </summary>
        private void _Validate(eValidateMode i_mode, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_Validate", i_sync);
            req.Callback = i_callBack;
            // Declared with typeof(eValidateMode); its only named value is kDefaultValidation,
            // 100, while default(eValidateMode) is 0, which is not a named member.
            req.AddArg(i_mode,          typeof(eValidateMode),          eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Validate this object (internal use only)
        /// </summary>
        [Help("Validate this object (internal use only)")]
        [DisplayOrder(21)]
        public void _Validate(
                [Help("Validation mode")]
                eValidateMode               i_mode
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the validation call.
            _Validate(
                    i_mode, 
                    i_callBack, false);
        } //end _Validate
        
        /// <summary>
        ///   Validate this object (internal use only)
        /// </summary>
        [Help("Validate this object (internal use only)")]
        [DisplayOrder(21)]
        public void _Validate(
                [Help("Validation mode")]
                eValidateMode               i_mode
        ) {
            // Waits for validation to finish.
            var gcb = new GenericCallback(_Context);
			_Validate(
                    i_mode, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _Validate
        
        /// <summary>
        /// One output, the referrer list. An overload below reuses the same operation name and adds
        /// a flag.
        /// </summary>
        private void GetReferrers(ReferrerInfoList o_referrerList, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "GetReferrers", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_referrerList,  typeof(ReferrerInfoList),       eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Returns list of referrers
        /// </summary>
        [Help("Returns list of referrers")]
        [DisplayOrder(22)]
        public void GetReferrers(
                [Help("List of referrerList")]
                ReferrerInfoList            o_referrerList
        ,    ArgumentsCallback i_callBack 
        ) {
            // The list is passed by value, so referrers are delivered through i_callBack.
            GetReferrers(
                    o_referrerList, 
                    i_callBack, false);
        } //end GetReferrers
        
        /// <summary>
        ///   Returns list of referrers
        /// </summary>
        [Help("Returns list of referrers")]
        [DisplayOrder(22)]
        public void GetReferrers(
                [Help("List of referrerList")]
                ref ReferrerInfoList            o_referrerList
        ) {
            // Blocks, then replaces o_referrerList with the reply.
            var gcb = new GenericCallback(_Context);
			GetReferrers(
                    o_referrerList, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Only argument, and an output, so index 0.
			o_referrerList = (ReferrerInfoList) gcb[0];
        } //end GetReferrers
        
        /// <summary>
        /// Same operation name as the one-argument GetReferrers; the argument lists differ. Here
        /// the output list is added first and the weak-reference flag second, and that order must
        /// stay as it is.
        /// </summary>
        private void GetReferrers(ReferrerInfoList o_referrerList, bool i_includeWeak, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "GetReferrers", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_referrerList,  typeof(ReferrerInfoList),       eArgumentDirection.kOut);
            // The flag comes after the output slot, so it is the second argument on the wire but
            // is not counted when indexing results.
            req.AddArg(i_includeWeak,   typeof(bool),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Returns list of referrers
        /// </summary>
        [Help("Returns list of referrers")]
        [DisplayOrder(23)]
        public void GetReferrers(
                [Help("List of referrerList")]
                ReferrerInfoList            o_referrerList
            ,   [Help("true to include weak references")]
                bool        i_includeWeak
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form with the weak-reference flag.
            GetReferrers(
                    o_referrerList, 
                    i_includeWeak, 
                    i_callBack, false);
        } //end GetReferrers
        
        /// <summary>
        ///   Returns list of referrers
        /// </summary>
        [Help("Returns list of referrers")]
        [DisplayOrder(23)]
        public void GetReferrers(
                [Help("List of referrerList")]
                ref ReferrerInfoList            o_referrerList
            ,   [Help("true to include weak references")]
                bool        i_includeWeak
        ) {
            // Blocking form; results are read after the wait as in the one-argument overload.
            var gcb = new GenericCallback(_Context);
			GetReferrers(
                    o_referrerList, 
                    i_includeWeak, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The flag is an input, so the list is still the first output, at index 0.
			o_referrerList = (ReferrerInfoList) gcb[0];
        } //end GetReferrers
        
        /// <summary>
        /// Sends the desired type name and receives one XProtocolObject in the output slot.
        /// </summary>
        private void GetAncestor(string i_type, XProtocolObject o_ancestor, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "GetAncestor", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_type,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_ancestor,      typeof(XProtocolObject),        eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Returns ancestor of specified type.
        /// </summary>
        [Help("Returns ancestor of specified type.")]
        [DisplayOrder(24)]
        override public void GetAncestor(
                [Help("Desired ancestor type.")]
                string                      i_type
            ,   [Help("Returned ancestor.")]
                XProtocolObject             o_ancestor
        ,    ArgumentsCallback i_callBack 
        ) {
            // Public override forwarding with i_sync false; o_ancestor is by value, so the found
            // object goes only to i_callBack.
            GetAncestor(
                    i_type, 
                    o_ancestor, 
                    i_callBack, false);
        } //end GetAncestor
        
        /// <summary>
        ///   Returns ancestor of specified type.
        /// </summary>
        [Help("Returns ancestor of specified type.")]
        [DisplayOrder(24)]
        override public void GetAncestor(
                [Help("Desired ancestor type.")]
                string                      i_type
            ,   [Help("Returned ancestor.")]
                ref XProtocolObject             o_ancestor
        ) {
            // Waits, then replaces the caller's reference with the reply.
            var gcb = new GenericCallback(_Context);
			GetAncestor(
                    i_type, 
                    o_ancestor, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The reference cast lets a null reply through, so callers must handle a null
			// ancestor.
			o_ancestor = (XProtocolObject) gcb[0];
        } //end GetAncestor
        
        /// <summary>
        /// Same operation name as the two-argument GetAncestor, with the weak-reference flag
        /// between the type name and the output slot.
        /// </summary>
        private void GetAncestor(string i_type, bool i_includeWeakRefs, XProtocolObject o_ancestor, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "GetAncestor", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_type,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_includeWeakRefs, typeof(bool),                 eArgumentDirection.kIn);
            req.AddArg(o_ancestor,      typeof(XProtocolObject),        eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Returns ancestor of specified type.
        /// </summary>
        [Help("Returns ancestor of specified type.")]
        [DisplayOrder(25)]
        override public void GetAncestor(
                [Help("Desired ancestor type.")]
                string                      i_type
            ,   [Help("if true with include weak refs into lookup.")]
                bool        i_includeWeakRefs
            ,   [Help("Returned ancestor.")]
                XProtocolObject             o_ancestor
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form including the weak-reference flag.
            GetAncestor(
                    i_type, 
                    i_includeWeakRefs, 
                    o_ancestor, 
                    i_callBack, false);
        } //end GetAncestor
        
        /// <summary>
        ///   Returns ancestor of specified type.
        /// </summary>
        [Help("Returns ancestor of specified type.")]
        [DisplayOrder(25)]
        override public void GetAncestor(
                [Help("Desired ancestor type.")]
                string                      i_type
            ,   [Help("if true with include weak refs into lookup.")]
                bool        i_includeWeakRefs
            ,   [Help("Returned ancestor.")]
                ref XProtocolObject             o_ancestor
        ) {
            // Blocking form; the single output is read after the wait.
            var gcb = new GenericCallback(_Context);
			GetAncestor(
                    i_type, 
                    i_includeWeakRefs, 
                    o_ancestor, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The type name and flag are inputs, so the ancestor is at index 0; null passes
			// through the cast.
			o_ancestor = (XProtocolObject) gcb[0];
        } //end GetAncestor
        
        /// <summary>
        /// Same argument shape as the three-argument GetAncestor (type, flag, output) but under the
        /// operation name "GetParent".
        /// </summary>
        private void GetParent(string i_type, bool i_includeWeakRefs, XProtocolObject o_ancestor, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "GetParent", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_type,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_includeWeakRefs, typeof(bool),                 eArgumentDirection.kIn);
            req.AddArg(o_ancestor,      typeof(XProtocolObject),        eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Returns direct parent of specified type.
        /// </summary>
        [Help("Returns direct parent of specified type.")]
        [DisplayOrder(26)]
        public void GetParent(
                [Help("Desired parent type.")]
                string                      i_type
            ,   [Help("if true with include weak refs into lookup.")]
                bool        i_includeWeakRefs
            ,   [Help("Returned ancestor.")]
                XProtocolObject             o_ancestor
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; the result goes only to i_callBack.
            GetParent(
                    i_type, 
                    i_includeWeakRefs, 
                    o_ancestor, 
                    i_callBack, false);
        } //end GetParent
        
        /// <summary>
        ///   Returns direct parent of specified type.
        /// </summary>
        [Help("Returns direct parent of specified type.")]
        [DisplayOrder(26)]
        public void GetParent(
                [Help("Desired parent type.")]
                string                      i_type
            ,   [Help("if true with include weak refs into lookup.")]
                bool        i_includeWeakRefs
            ,   [Help("Returned ancestor.")]
                ref XProtocolObject             o_ancestor
        ) {
            // Blocks until the parent is returned.
            var gcb = new GenericCallback(_Context);
			GetParent(
                    i_type, 
                    i_includeWeakRefs, 
                    o_ancestor, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Index 0 is the only output; a null reply leaves o_ancestor null.
			o_ancestor = (XProtocolObject) gcb[0];
        } //end GetParent
        
        /// <summary>
        /// Static worker that sends a source hint and receives a long id, queued with true. That id
        /// is what _WriteFileBlock, _ReadFileBlock and _CloseFileTransferContext take as i_id.
        /// </summary>
        private static void _CreateFileTransferContext(string i_source, long o_id, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "_CreateFileTransferContext", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_source,        typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_id,            typeof(long),                   eArgumentDirection.kOut);
            i_context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Create context for sending file to server (internal use only)
        /// </summary>
        [Help("Create context for sending file to server (internal use only)")]
        [DisplayOrder(27)]
        public static void _CreateFileTransferContext(
                [Help("The hint about source of file")]
                string                      i_source
            ,   [Help("The ID of the transfer context")]
                long                        o_id
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking form; the id is by value here, so it must be taken from i_callBack
            // before any block can be written or read.
            _CreateFileTransferContext(
                    i_source, 
                    o_id, 
                    i_callBack, false, i_context);
        } //end _CreateFileTransferContext
        
        /// <summary>
        ///   Create context for sending file to server (internal use only)
        /// </summary>
        [Help("Create context for sending file to server (internal use only)")]
        [DisplayOrder(27)]
        public static void _CreateFileTransferContext(
                [Help("The hint about source of file")]
                string                      i_source
            ,   [Help("The ID of the transfer context")]
                ref long                        o_id
        ,    ITransactionContext i_context
        ) {
            // Blocking form; after it returns, o_id holds the id for the following block calls.
            var gcb = new GenericCallback(i_context);
			_CreateFileTransferContext(
                    i_source, 
                    o_id, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// i_source is an input, so the id is the first output; it must be a boxed long for the
			// unboxing to succeed.
			o_id = (long) gcb[0];
        } //end _CreateFileTransferContext
        
        /// <summary>
        /// Instance operation, unlike the create, read and close calls, which are static. It sends
        /// the context id and one block of bytes, both inputs, and is queued with true.
        /// </summary>
        private void _WriteFileBlock(long i_id, byte[] i_data, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_WriteFileBlock", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_id,            typeof(long),                   eArgumentDirection.kIn);
            // The whole array is handed to AddArg as one input; the size of each block is set by
            // the caller.
            req.AddArg(i_data,          typeof(byte[]),                 eArgumentDirection.kIn);
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Write to transfer file (internal use only)
        /// </summary>
        [Help("Write to transfer file (internal use only)")]
        [DisplayOrder(28)]
        public void _WriteFileBlock(
                [Help("The ID of the transfer context")]
                long                        i_id
            ,   [Help("Data to write")]
                byte[]                      i_data
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking block write; to keep writes in order the caller has to wait for each
            // callback before sending the next block, since this method does not wait.
            _WriteFileBlock(
                    i_id, 
                    i_data, 
                    i_callBack, false);
        } //end _WriteFileBlock
        
        /// <summary>
        ///   Write to transfer file (internal use only)
        /// </summary>
        [Help("Write to transfer file (internal use only)")]
        [DisplayOrder(28)]
        public void _WriteFileBlock(
                [Help("The ID of the transfer context")]
                long                        i_id
            ,   [Help("Data to write")]
                byte[]                      i_data
        ) {
            // Blocks until this block has been accepted, so successive calls send blocks one after
            // another.
            var gcb = new GenericCallback(_Context);
			_WriteFileBlock(
                    i_id, 
                    i_data, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _WriteFileBlock
        
        /// <summary>
        /// Static read: the id and a maximum byte count go out, a source hint and the data come
        /// back in two outputs, in that order.
        /// </summary>
        private static void _ReadFileBlock(long i_id, int i_maxBytes, string o_source, byte[] o_data, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "_ReadFileBlock", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_id,            typeof(long),                   eArgumentDirection.kIn);
            req.AddArg(i_maxBytes,      typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(o_source,        typeof(string),                 eArgumentDirection.kOut);
            // Second output; the blocking overload reads it as gcb[1] because the two inputs are
            // not counted.
            req.AddArg(o_data,          typeof(byte[]),                 eArgumentDirection.kOut);
            i_context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Read from transfer file (internal use only)
        /// </summary>
        [Help("Read from transfer file (internal use only)")]
        [DisplayOrder(29)]
        public static void _ReadFileBlock(
                [Help("The ID of the transfer context")]
                long                        i_id
            ,   [Help("Maximum number of bytes to read")]
                int                         i_maxBytes
            ,   [Help("The hint about source of file")]
                string                      o_source
            ,   [Help("Data read")]
                byte[]                      o_data
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking form; both outputs are by value and reach only i_callBack.
            _ReadFileBlock(
                    i_id, 
                    i_maxBytes, 
                    o_source, 
                    o_data, 
                    i_callBack, false, i_context);
        } //end _ReadFileBlock
        
        /// <summary>
        ///   Read from transfer file (internal use only)
        /// </summary>
        [Help("Read from transfer file (internal use only)")]
        [DisplayOrder(29)]
        public static void _ReadFileBlock(
                [Help("The ID of the transfer context")]
                long                        i_id
            ,   [Help("Maximum number of bytes to read")]
                int                         i_maxBytes
            ,   [Help("The hint about source of file")]
                ref string                      o_source
            ,   [Help("Data read")]
                ref byte[]                      o_data
        ,    ITransactionContext i_context
        ) {
            // Waits on the supplied context, then fills both ref parameters from gcb.
            var gcb = new GenericCallback(i_context);
			_ReadFileBlock(
                    i_id, 
                    i_maxBytes, 
                    o_source, 
                    o_data, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
			// Worked example of the indexing: the arguments are i_id (in), i_maxBytes (in),
			// o_source (out), o_data (out). The outputs are numbered 0 and 1, so the source is
			// gcb[0].
			o_source = (string) gcb[0];
			// Second output, the data; a null reply leaves o_data null without error.
			o_data = (byte[]) gcb[1];
        } //end _ReadFileBlock
        
        /// <summary>
        /// Static call with the transfer id as the only input; it ends the sequence begun by
        /// _CreateFileTransferContext.
        /// </summary>
        private static void _CloseFileTransferContext(long i_id, ArgumentsCallback i_callBack ,bool i_sync, ITransactionContext i_context) {
            var req = new Request(typeof(XProtocolObject), "_CloseFileTransferContext", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_id,            typeof(long),                   eArgumentDirection.kIn);
            i_context.QueueRequest(req,true);
        }

        /// <summary>
        ///   Close file transfer context (internal use only)
        /// </summary>
        [Help("Close file transfer context (internal use only)")]
        [DisplayOrder(30)]
        public static void _CloseFileTransferContext(
                [Help("The ID of the transfer context")]
                long                        i_id
        ,    ArgumentsCallback i_callBack 
        ,    ITransactionContext i_context
        ) {
            // Non-blocking close; completion is reported through i_callBack.
            _CloseFileTransferContext(
                    i_id, 
                    i_callBack, false, i_context);
        } //end _CloseFileTransferContext
        
        /// <summary>
        ///   Close file transfer context (internal use only)
        /// </summary>
        [Help("Close file transfer context (internal use only)")]
        [DisplayOrder(30)]
        public static void _CloseFileTransferContext(
                [Help("The ID of the transfer context")]
                long                        i_id
        ,    ITransactionContext i_context
        ) {
            // Blocks until the close has been processed.
            var gcb = new GenericCallback(i_context);
			_CloseFileTransferContext(
                    i_id, 
                    gcb.Callback, true ,i_context);
			gcb.WaitOne();
        } //end _CloseFileTransferContext
        
        /// <summary>
        /// Sends the timeout as an int input and is queued with true; there is no output, so
        /// whether the lock was taken is seen only through completion.
        /// </summary>
        private void _WriteLock(int i_timeout, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_WriteLock", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_timeout,       typeof(int),                    eArgumentDirection.kIn);
            context.QueueRequest(req,true);
        }

        /// <summary>
        ///   locks object for modification
        /// </summary>
        [Help("locks object for modification")]
        [DisplayOrder(31)]
        override internal void _WriteLock(
                [Help("Timeout in milliseconds.")]
                int                         i_timeout
        ,    ArgumentsCallback i_callBack 
        ) {
            // Internal override forwarding without waiting.
            _WriteLock(
                    i_timeout, 
                    i_callBack, false);
        } //end _WriteLock
        
        /// <summary>
        ///   locks object for modification
        /// </summary>
        [Help("locks object for modification")]
        [DisplayOrder(31)]
        override internal void _WriteLock(
                [Help("Timeout in milliseconds.")]
                int                         i_timeout
        ) {
            // Blocking form; this call's own wait has no timeout, separate from i_timeout, which
            // only goes to the remote side.
            var gcb = new GenericCallback(_Context);
			_WriteLock(
                    i_timeout, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _WriteLock
        
        /// <summary>
        /// One Guid output for the object's id as the remote side reports it.
        /// </summary>
        private void _GetThisId(Guid o_id, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_GetThisId", i_sync);
            req.Callback = i_callBack;
            req.AddArg(o_id,            typeof(Guid),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get ID of this object (internal use only)
        /// </summary>
        [Help("Get ID of this object (internal use only)")]
        [DisplayOrder(32)]
        public void _GetThisId(
                [Help("The ID of the object")]
                Guid                        o_id
        ,    ArgumentsCallback i_callBack 
        ) {
            // The Guid is passed by value, so the id reaches only i_callBack.
            _GetThisId(
                    o_id, 
                    i_callBack, false);
        } //end _GetThisId
        
        /// <summary>
        ///   Get ID of this object (internal use only)
        /// </summary>
        [Help("Get ID of this object (internal use only)")]
        [DisplayOrder(32)]
        public void _GetThisId(
                [Help("The ID of the object")]
                ref Guid                        o_id
        ) {
            // Waits, then unboxes the id into the ref parameter.
            var gcb = new GenericCallback(_Context);
			_GetThisId(
                    o_id, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Unboxing to Guid requires the reply to hold a Guid; a null would throw
			// NullReferenceException.
			o_id = (Guid) gcb[0];
        } //end _GetThisId
        
        /// <summary>
        /// Sends a child property name and receives that child's id.
        /// </summary>
        private void _GetPropertyObjectId(string i_name, Guid o_id, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_GetPropertyObjectId", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_id,            typeof(Guid),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get ID of child object (internal use only)
        /// </summary>
        [Help("Get ID of child object (internal use only)")]
        [DisplayOrder(33)]
        public void _GetPropertyObjectId(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The ID of the object")]
                Guid                        o_id
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; the id goes to i_callBack.
            _GetPropertyObjectId(
                    i_name, 
                    o_id, 
                    i_callBack, false);
        } //end _GetPropertyObjectId
        
        /// <summary>
        ///   Get ID of child object (internal use only)
        /// </summary>
        [Help("Get ID of child object (internal use only)")]
        [DisplayOrder(33)]
        public void _GetPropertyObjectId(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The ID of the object")]
                ref Guid                        o_id
        ) {
            // Blocks, then copies the child id back.
            var gcb = new GenericCallback(_Context);
			_GetPropertyObjectId(
                    i_name, 
                    o_id, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The name is an input, so the id is the first output.
			o_id = (Guid) gcb[0];
        } //end _GetPropertyObjectId
        
        /// <summary>
        /// Two outputs, in this order: id, then type name.
        /// </summary>
        private void _GetPropertyObjectIdAndType(string i_name, Guid o_id, string o_type, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_GetPropertyObjectIdAndType", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_id,            typeof(Guid),                   eArgumentDirection.kOut);
            req.AddArg(o_type,          typeof(string),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get ID and type of child object (internal use only)
        /// </summary>
        [Help("Get ID and type of child object (internal use only)")]
        [DisplayOrder(34)]
        public void _GetPropertyObjectIdAndType(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The ID of the object")]
                Guid                        o_id
            ,   [Help("The type of the object")]
                string                      o_type
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; both outputs arrive only through i_callBack.
            _GetPropertyObjectIdAndType(
                    i_name, 
                    o_id, 
                    o_type, 
                    i_callBack, false);
        } //end _GetPropertyObjectIdAndType
        
        /// <summary>
        ///   Get ID and type of child object (internal use only)
        /// </summary>
        [Help("Get ID and type of child object (internal use only)")]
        [DisplayOrder(34)]
        public void _GetPropertyObjectIdAndType(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The ID of the object")]
                ref Guid                        o_id
            ,   [Help("The type of the object")]
                ref string                      o_type
        ) {
            // Blocking form reading both outputs by position.
            var gcb = new GenericCallback(_Context);
			_GetPropertyObjectIdAndType(
                    i_name, 
                    o_id, 
                    o_type, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The id was added as the first kOut argument, so it is index 0; the order here is the
			// reverse of _PropertyNodeCharacterizationData.
			o_id = (Guid) gcb[0];
			// The type name is the second output, index 1.
			o_type = (string) gcb[1];
        } //end _GetPropertyObjectIdAndType
        
        /// <summary>
        /// Sends the child name and the type to create, and receives the new child's id.
        /// </summary>
        private void _PropertyNodeInstantiate(string i_name, string i_type, Guid o_id, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeInstantiate", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_type,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_id,            typeof(Guid),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Instantiate child object (internal use only)
        /// </summary>
        [Help("Instantiate child object (internal use only)")]
        [DisplayOrder(35)]
        public void _PropertyNodeInstantiate(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The type of the new object")]
                string                      i_type
            ,   [Help("The id of the child object")]
                Guid                        o_id
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the child instantiation.
            _PropertyNodeInstantiate(
                    i_name, 
                    i_type, 
                    o_id, 
                    i_callBack, false);
        } //end _PropertyNodeInstantiate
        
        /// <summary>
        ///   Instantiate child object (internal use only)
        /// </summary>
        [Help("Instantiate child object (internal use only)")]
        [DisplayOrder(35)]
        public void _PropertyNodeInstantiate(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The type of the new object")]
                string                      i_type
            ,   [Help("The id of the child object")]
                ref Guid                        o_id
        ) {
            // Waits, then copies the created child's id into o_id.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeInstantiate(
                    i_name, 
                    i_type, 
                    o_id, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The two strings are inputs, so the new id is at index 0.
			o_id = (Guid) gcb[0];
        } //end _PropertyNodeInstantiate
        
        /// <summary>
        /// Binds an existing object, given by id, under the child name, and returns the bound
        /// object's type name as the only output.
        /// </summary>
        private void _PropertyNodeBind(string i_name, Guid i_id, string o_type, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeBind", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_id,            typeof(Guid),                   eArgumentDirection.kIn);
            req.AddArg(o_type,          typeof(string),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Bind child object (internal use only)
        /// </summary>
        [Help("Bind child object (internal use only)")]
        [DisplayOrder(36)]
        public void _PropertyNodeBind(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The id of the src object being bound to _name_")]
                Guid                        i_id
            ,   [Help("The type of the newly bound object")]
                string                      o_type
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; the type name reaches only i_callBack.
            _PropertyNodeBind(
                    i_name, 
                    i_id, 
                    o_type, 
                    i_callBack, false);
        } //end _PropertyNodeBind
        
        /// <summary>
        ///   Bind child object (internal use only)
        /// </summary>
        [Help("Bind child object (internal use only)")]
        [DisplayOrder(36)]
        public void _PropertyNodeBind(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The id of the src object being bound to _name_")]
                Guid                        i_id
            ,   [Help("The type of the newly bound object")]
                ref string                      o_type
        ) {
            // Blocks, then replaces o_type with the reply.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeBind(
                    i_name, 
                    i_id, 
                    o_type, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The name and id are inputs, so the type is at index 0.
			o_type = (string) gcb[0];
        } //end _PropertyNodeBind
        
        /// <summary>
        /// Outputs come type first, then id, the reverse of _GetPropertyObjectIdAndType; the
        /// blocking overload's indices depend on this order.
        /// </summary>
        private void _PropertyNodeCharacterizationData(string i_name, string o_type, Guid o_id, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeCharacterizationData", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_type,          typeof(string),                 eArgumentDirection.kOut);
            req.AddArg(o_id,            typeof(Guid),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get type and ID of a child object (internal use only)
        /// </summary>
        [Help("Get type and ID of a child object (internal use only)")]
        [DisplayOrder(37)]
        public void _PropertyNodeCharacterizationData(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The type of the new object")]
                string                      o_type
            ,   [Help("The id of the child object")]
                Guid                        o_id
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; both outputs are by value.
            _PropertyNodeCharacterizationData(
                    i_name, 
                    o_type, 
                    o_id, 
                    i_callBack, false);
        } //end _PropertyNodeCharacterizationData
        
        /// <summary>
        ///   Get type and ID of a child object (internal use only)
        /// </summary>
        [Help("Get type and ID of a child object (internal use only)")]
        [DisplayOrder(37)]
        public void _PropertyNodeCharacterizationData(
                [Help("The name of the child object")]
                string                      i_name
            ,   [Help("The type of the new object")]
                ref string                      o_type
            ,   [Help("The id of the child object")]
                ref Guid                        o_id
        ) {
            // Blocking form that reads two outputs by index.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeCharacterizationData(
                    i_name, 
                    o_type, 
                    o_id, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// First output is the type string, so index 0.
			o_type = (string) gcb[0];
			// Second output is the Guid, so index 1; unboxing fails if the reply holds anything
			// but a Guid.
			o_id = (Guid) gcb[1];
        } //end _PropertyNodeCharacterizationData
        
        /// <summary>
        /// Clears the named node list; one input and no result.
        /// </summary>
        private void _PropertyNodeListEmpty(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListEmpty", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Clear node list (internal use only)
        /// </summary>
        [Help("Clear node list (internal use only)")]
        [DisplayOrder(38)]
        public void _PropertyNodeListEmpty(
                [Help("The name of the node list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the node-list clear.
            _PropertyNodeListEmpty(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyNodeListEmpty
        
        /// <summary>
        ///   Clear node list (internal use only)
        /// </summary>
        [Help("Clear node list (internal use only)")]
        [DisplayOrder(38)]
        public void _PropertyNodeListEmpty(
                [Help("The name of the node list")]
                string                      i_name
        ) {
            // Waits for the clear to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListEmpty(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyNodeListEmpty
        
        /// <summary>
        /// Returns the node list's entry count as an int output.
        /// </summary>
        private void _PropertyNodeListSize(string i_name, int o_size, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListSize", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_size,          typeof(int),                    eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get size of node list (internal use only)
        /// </summary>
        [Help("Get size of node list (internal use only)")]
        [DisplayOrder(39)]
        public void _PropertyNodeListSize(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The size of the node list")]
                int                         o_size
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; the size goes only to i_callBack.
            _PropertyNodeListSize(
                    i_name, 
                    o_size, 
                    i_callBack, false);
        } //end _PropertyNodeListSize
        
        /// <summary>
        ///   Get size of node list (internal use only)
        /// </summary>
        [Help("Get size of node list (internal use only)")]
        [DisplayOrder(39)]
        public void _PropertyNodeListSize(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The size of the node list")]
                ref int                         o_size
        ) {
            // Blocks, then unboxes the size.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListSize(
                    i_name, 
                    o_size, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The reply must hold a boxed int; a boxed long would not unbox to int.
			o_size = (int) gcb[0];
        } //end _PropertyNodeListSize
        
        /// <summary>
        /// Removes the entry at i_index; the valid range of the index is checked on the remote
        /// side, not here.
        /// </summary>
        private void _PropertyNodeListDelete(string i_name, int i_index, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListDelete", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Delete entry in node list (internal use only)
        /// </summary>
        [Help("Delete entry in node list (internal use only)")]
        [DisplayOrder(40)]
        public void _PropertyNodeListDelete(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("Index of entry to be deleted")]
                int                         i_index
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the indexed delete.
            _PropertyNodeListDelete(
                    i_name, 
                    i_index, 
                    i_callBack, false);
        } //end _PropertyNodeListDelete
        
        /// <summary>
        ///   Delete entry in node list (internal use only)
        /// </summary>
        [Help("Delete entry in node list (internal use only)")]
        [DisplayOrder(40)]
        public void _PropertyNodeListDelete(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("Index of entry to be deleted")]
                int                         i_index
        ) {
            // Blocks until the entry is removed.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListDelete(
                    i_name, 
                    i_index, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyNodeListDelete
        
        /// <summary>
        /// Removes the first node-list entry; only the list name is sent.
        /// </summary>
        private void _PropertyNodeListPopHead(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListPopHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Delete first entry in node list (internal use only)
        /// </summary>
        [Help("Delete first entry in node list (internal use only)")]
        [DisplayOrder(41)]
        public void _PropertyNodeListPopHead(
                [Help("The name of the node list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyNodeListPopHead(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyNodeListPopHead
        
        /// <summary>
        ///   Delete first entry in node list (internal use only)
        /// </summary>
        [Help("Delete first entry in node list (internal use only)")]
        [DisplayOrder(41)]
        public void _PropertyNodeListPopHead(
                [Help("The name of the node list")]
                string                      i_name
        ) {
            // Waits for the head removal.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListPopHead(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyNodeListPopHead
        
        /// <summary>
        /// Removes the last node-list entry; the same single input as _PropertyNodeListPopHead.
        /// </summary>
        private void _PropertyNodeListPopTail(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListPopTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Delete last entry in node list (internal use only)
        /// </summary>
        [Help("Delete last entry in node list (internal use only)")]
        [DisplayOrder(42)]
        public void _PropertyNodeListPopTail(
                [Help("The name of the node list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyNodeListPopTail(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyNodeListPopTail
        
        /// <summary>
        ///   Delete last entry in node list (internal use only)
        /// </summary>
        [Help("Delete last entry in node list (internal use only)")]
        [DisplayOrder(42)]
        public void _PropertyNodeListPopTail(
                [Help("The name of the node list")]
                string                      i_name
        ) {
            // Waits for the tail removal.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListPopTail(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyNodeListPopTail
        
        /// <summary>
        /// Adds a new entry of the given type at the front; there is no output, so the new entry's
        /// id has to be fetched afterwards, for example through _PropertyNodeListGet at index 0.
        /// </summary>
        private void _PropertyNodeListAddHead(string i_name, string i_type, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListAddHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_type,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry in node list in first position (internal use only)
        /// </summary>
        [Help("Add entry in node list in first position (internal use only)")]
        [DisplayOrder(43)]
        public void _PropertyNodeListAddHead(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The type of object to add")]
                string                      i_type
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the head insert.
            _PropertyNodeListAddHead(
                    i_name, 
                    i_type, 
                    i_callBack, false);
        } //end _PropertyNodeListAddHead
        
        /// <summary>
        ///   Add entry in node list in first position (internal use only)
        /// </summary>
        [Help("Add entry in node list in first position (internal use only)")]
        [DisplayOrder(43)]
        public void _PropertyNodeListAddHead(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The type of object to add")]
                string                      i_type
        ) {
            // Waits for the insert to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListAddHead(
                    i_name, 
                    i_type, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyNodeListAddHead
        
        /// <summary>
        /// Like _PropertyNodeListAddHead but appends at the end; the new entry's index is then one
        /// less than the size _PropertyNodeListSize reports.
        /// </summary>
        private void _PropertyNodeListAddTail(string i_name, string i_type, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListAddTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_type,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry in node list in last position (internal use only)
        /// </summary>
        [Help("Add entry in node list in last position (internal use only)")]
        [DisplayOrder(44)]
        public void _PropertyNodeListAddTail(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The type of object to add")]
                string                      i_type
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the tail insert.
            _PropertyNodeListAddTail(
                    i_name, 
                    i_type, 
                    i_callBack, false);
        } //end _PropertyNodeListAddTail
        
        /// <summary>
        ///   Add entry in node list in last position (internal use only)
        /// </summary>
        [Help("Add entry in node list in last position (internal use only)")]
        [DisplayOrder(44)]
        public void _PropertyNodeListAddTail(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The type of object to add")]
                string                      i_type
        ) {
            // Waits for the append to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListAddTail(
                    i_name, 
                    i_type, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyNodeListAddTail
        
        /// <summary>
        /// Both outputs are strings: the entry's id is declared as string here, unlike the Guid ids
        /// of the other child-node calls.
        /// </summary>
        private void _PropertyNodeListGet(string i_name, int i_index, string o_type, string o_id, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyNodeListGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(o_type,          typeof(string),                 eArgumentDirection.kOut);
            // Second output, typed string; it becomes gcb[1].
            req.AddArg(o_id,            typeof(string),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get type and ID for node list entry (internal use only)
        /// </summary>
        [Help("Get type and ID for node list entry (internal use only)")]
        [DisplayOrder(45)]
        public void _PropertyNodeListGet(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The index of the entry")]
                int                         i_index
            ,   [Help("The type of the entry")]
                string                      o_type
            ,   [Help("The id of the entry")]
                string                      o_id
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; type and id arrive through i_callBack.
            _PropertyNodeListGet(
                    i_name, 
                    i_index, 
                    o_type, 
                    o_id, 
                    i_callBack, false);
        } //end _PropertyNodeListGet
        
        /// <summary>
        ///   Get type and ID for node list entry (internal use only)
        /// </summary>
        [Help("Get type and ID for node list entry (internal use only)")]
        [DisplayOrder(45)]
        public void _PropertyNodeListGet(
                [Help("The name of the node list")]
                string                      i_name
            ,   [Help("The index of the entry")]
                int                         i_index
            ,   [Help("The type of the entry")]
                ref string                      o_type
            ,   [Help("The id of the entry")]
                ref string                      o_id
        ) {
            // Blocking form that reads two string outputs.
            var gcb = new GenericCallback(_Context);
			_PropertyNodeListGet(
                    i_name, 
                    i_index, 
                    o_type, 
                    o_id, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The name and index are inputs, so the type is the first output.
			o_type = (string) gcb[0];
			// The id is the second output and is cast to string, not Guid.
			o_id = (string) gcb[1];
        } //end _PropertyNodeListGet
        
        /// <summary>
        /// Despite the "Int" in the name, the value is sent as a 64-bit long.
        /// </summary>
        private void _PropertyIntSet(string i_name, long i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(long),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set value of int property (internal use only)
        /// </summary>
        [Help("Set value of int property (internal use only)")]
        [DisplayOrder(46)]
        public void _PropertyIntSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                long                        i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the integer set.
            _PropertyIntSet(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyIntSet
        
        /// <summary>
        ///   Set value of int property (internal use only)
        /// </summary>
        [Help("Set value of int property (internal use only)")]
        [DisplayOrder(46)]
        public void _PropertyIntSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                long                        i_value
        ) {
            // Waits until the property has been set.
            var gcb = new GenericCallback(_Context);
			_PropertyIntSet(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntSet
        
        /// <summary>
        /// Returns the property as a long output.
        /// </summary>
        private void _PropertyIntGet(string i_name, long o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(long),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get value of int property (internal use only)
        /// </summary>
        [Help("Get value of int property (internal use only)")]
        [DisplayOrder(47)]
        public void _PropertyIntGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                long                        o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form; the value goes only to i_callBack.
            _PropertyIntGet(
                    i_name, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyIntGet
        
        /// <summary>
        ///   Get value of int property (internal use only)
        /// </summary>
        [Help("Get value of int property (internal use only)")]
        [DisplayOrder(47)]
        public void _PropertyIntGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                ref long                        o_value
        ) {
            // Blocks, then unboxes the value.
            var gcb = new GenericCallback(_Context);
			_PropertyIntGet(
                    i_name, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Requires a boxed long in the reply; any other boxed numeric type throws
			// InvalidCastException.
			o_value = (long) gcb[0];
        } //end _PropertyIntGet
        
        /// <summary>
        /// Enum values are sent as a long, so callers convert their enum member to its numeric
        /// value before calling.
        /// </summary>
        private void _PropertyEnumSet(string i_name, long i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyEnumSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(long),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set value of int property (internal use only)
        /// </summary>
        [Help("Set value of int property (internal use only)")]
        [DisplayOrder(48)]
        public void _PropertyEnumSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                long                        i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the enum set.
            _PropertyEnumSet(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyEnumSet
        
        /// <summary>
        ///   Set value of int property (internal use only)
        /// </summary>
        [Help("Set value of int property (internal use only)")]
        [DisplayOrder(48)]
        public void _PropertyEnumSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                long                        i_value
        ) {
            // Waits for the enum set to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyEnumSet(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyEnumSet
        
        /// <summary>
        /// Returns the enum property as a long; turning it back into an enum is left to the caller.
        /// </summary>
        private void _PropertyEnumGet(string i_name, long o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyEnumGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(long),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get value of int property (internal use only)
        /// </summary>
        [Help("Get value of int property (internal use only)")]
        [DisplayOrder(49)]
        public void _PropertyEnumGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                long                        o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyEnumGet(
                    i_name, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyEnumGet
        
        /// <summary>
        ///   Get value of int property (internal use only)
        /// </summary>
        [Help("Get value of int property (internal use only)")]
        [DisplayOrder(49)]
        public void _PropertyEnumGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                ref long                        o_value
        ) {
            // Blocks, then copies the numeric value.
            var gcb = new GenericCallback(_Context);
			_PropertyEnumGet(
                    i_name, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Same long unboxing rule as _PropertyIntGet.
			o_value = (long) gcb[0];
        } //end _PropertyEnumGet
        
        /// <summary>
        /// Sends the value as a double input.
        /// </summary>
        private void _PropertyDoubleSet(string i_name, double i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(double),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set value of int property (internal use only)
        /// </summary>
        [Help("Set value of int property (internal use only)")]
        [DisplayOrder(50)]
        public void _PropertyDoubleSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                double                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the double set.
            _PropertyDoubleSet(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyDoubleSet
        
        /// <summary>
        ///   Set value of int property (internal use only)
        /// </summary>
        [Help("Set value of int property (internal use only)")]
        [DisplayOrder(50)]
        public void _PropertyDoubleSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                double                      i_value
        ) {
            // Waits for the double set to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleSet(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleSet
        
        /// <summary>
        /// Returns the property in a double output slot.
        /// </summary>
        private void _PropertyDoubleGet(string i_name, double o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(double),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get value of double property (internal use only)
        /// </summary>
        [Help("Get value of double property (internal use only)")]
        [DisplayOrder(51)]
        public void _PropertyDoubleGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                double                      o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyDoubleGet(
                    i_name, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyDoubleGet
        
        /// <summary>
        ///   Get value of double property (internal use only)
        /// </summary>
        [Help("Get value of double property (internal use only)")]
        [DisplayOrder(51)]
        public void _PropertyDoubleGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                ref double                      o_value
        ) {
            // Blocks, then unboxes the double.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleGet(
                    i_name, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The reply must hold a boxed double; a boxed float or long would throw
			// InvalidCastException.
			o_value = (double) gcb[0];
        } //end _PropertyDoubleGet
        
        /// <summary>
        /// Name and string value are both inputs.
        /// </summary>
        private void _PropertyStringSet(string i_name, string i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set value of string property (internal use only)
        /// </summary>
        [Help("Set value of string property (internal use only)")]
        [DisplayOrder(52)]
        public void _PropertyStringSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                string                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the string set.
            _PropertyStringSet(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyStringSet
        
        /// <summary>
        ///   Set value of string property (internal use only)
        /// </summary>
        [Help("Set value of string property (internal use only)")]
        [DisplayOrder(52)]
        public void _PropertyStringSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                string                      i_value
        ) {
            // Waits for the string set to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyStringSet(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringSet
        
        /// <summary>
        /// Returns the string property through one output slot.
        /// </summary>
        private void _PropertyStringGet(string i_name, string o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(string),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get value of string property (internal use only)
        /// </summary>
        [Help("Get value of string property (internal use only)")]
        [DisplayOrder(53)]
        public void _PropertyStringGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                string                      o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringGet(
                    i_name, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyStringGet
        
        /// <summary>
        ///   Get value of string property (internal use only)
        /// </summary>
        [Help("Get value of string property (internal use only)")]
        [DisplayOrder(53)]
        public void _PropertyStringGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                ref string                      o_value
        ) {
            // Blocks, then copies the string.
            var gcb = new GenericCallback(_Context);
			_PropertyStringGet(
                    i_name, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// A null reply is kept as null; string casts do not throw on null.
			o_value = (string) gcb[0];
        } //end _PropertyStringGet
        
        /// <summary>
        /// Name and bool value as inputs.
        /// </summary>
        private void _PropertyBooleanSet(string i_name, bool i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyBooleanSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(bool),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set value of bool property (internal use only)
        /// </summary>
        [Help("Set value of bool property (internal use only)")]
        [DisplayOrder(54)]
        public void _PropertyBooleanSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                bool                        i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the bool set.
            _PropertyBooleanSet(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyBooleanSet
        
        /// <summary>
        ///   Set value of bool property (internal use only)
        /// </summary>
        [Help("Set value of bool property (internal use only)")]
        [DisplayOrder(54)]
        public void _PropertyBooleanSet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value to set the property to")]
                bool                        i_value
        ) {
            // Waits for the bool set to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyBooleanSet(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyBooleanSet
        
        /// <summary>
        /// Returns the bool property through one output slot.
        /// </summary>
        private void _PropertyBooleanGet(string i_name, bool o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyBooleanGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(bool),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get value of bool property (internal use only)
        /// </summary>
        [Help("Get value of bool property (internal use only)")]
        [DisplayOrder(55)]
        public void _PropertyBooleanGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                bool                        o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyBooleanGet(
                    i_name, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyBooleanGet
        
        /// <summary>
        ///   Get value of bool property (internal use only)
        /// </summary>
        [Help("Get value of bool property (internal use only)")]
        [DisplayOrder(55)]
        public void _PropertyBooleanGet(
                [Help("The name of the property")]
                string                      i_name
            ,   [Help("The value of the property")]
                ref bool                        o_value
        ) {
            // Blocks, then unboxes the bool.
            var gcb = new GenericCallback(_Context);
			_PropertyBooleanGet(
                    i_name, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The reply must hold a boxed bool; a null throws NullReferenceException on unboxing.
			o_value = (bool) gcb[0];
        } //end _PropertyBooleanGet
        
        /// <summary>
        /// The integer-list operations that follow take the list name first; index-based calls add
        /// an int index, and value-carrying calls use long values.
        /// </summary>
        private void _PropertyIntListEmpty(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListEmpty", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Clear int list (internal use only)
        /// </summary>
        [Help("Clear int list (internal use only)")]
        [DisplayOrder(56)]
        public void _PropertyIntListEmpty(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the integer-list clear.
            _PropertyIntListEmpty(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyIntListEmpty
        
        /// <summary>
        ///   Clear int list (internal use only)
        /// </summary>
        [Help("Clear int list (internal use only)")]
        [DisplayOrder(56)]
        public void _PropertyIntListEmpty(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits until the list is empty.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListEmpty(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListEmpty
        
        /// <summary>
        /// Returns the entry count as an int, while the entries themselves are longs.
        /// </summary>
        private void _PropertyIntListSize(string i_name, int o_size, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListSize", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_size,          typeof(int),                    eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get size of int list (internal use only)
        /// </summary>
        [Help("Get size of int list (internal use only)")]
        [DisplayOrder(57)]
        public void _PropertyIntListSize(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The size of the list")]
                int                         o_size
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyIntListSize(
                    i_name, 
                    o_size, 
                    i_callBack, false);
        } //end _PropertyIntListSize
        
        /// <summary>
        ///   Get size of int list (internal use only)
        /// </summary>
        [Help("Get size of int list (internal use only)")]
        [DisplayOrder(57)]
        public void _PropertyIntListSize(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The size of the list")]
                ref int                         o_size
        ) {
            // Blocks, then unboxes the count.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListSize(
                    i_name, 
                    o_size, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Requires a boxed int.
			o_size = (int) gcb[0];
        } //end _PropertyIntListSize
        
        /// <summary>
        /// The index is an int input; the entry comes back as a long output.
        /// </summary>
        private void _PropertyIntListGet(string i_name, int i_index, long o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(long),                   eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get entry in int list (internal use only)
        /// </summary>
        [Help("Get entry in int list (internal use only)")]
        [DisplayOrder(58)]
        public void _PropertyIntListGet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to get")]
                int                         i_index
            ,   [Help("The value of the entry")]
                long                        o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the entry read.
            _PropertyIntListGet(
                    i_name, 
                    i_index, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyIntListGet
        
        /// <summary>
        ///   Get entry in int list (internal use only)
        /// </summary>
        [Help("Get entry in int list (internal use only)")]
        [DisplayOrder(58)]
        public void _PropertyIntListGet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to get")]
                int                         i_index
            ,   [Help("The value of the entry")]
                ref long                        o_value
        ) {
            // Blocks, then copies the entry value.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListGet(
                    i_name, 
                    i_index, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The name and index are inputs, so the value is at index 0 and must be a boxed long.
			o_value = (long) gcb[0];
        } //end _PropertyIntListGet
        
        /// <summary>
        /// Three inputs in order: name, index, new value; no output.
        /// </summary>
        private void _PropertyIntListSet(string i_name, int i_index, long i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(long),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set entry in int list (internal use only)
        /// </summary>
        [Help("Set entry in int list (internal use only)")]
        [DisplayOrder(59)]
        public void _PropertyIntListSet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to set")]
                int                         i_index
            ,   [Help("The new value of the entry")]
                long                        i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the entry write.
            _PropertyIntListSet(
                    i_name, 
                    i_index, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyIntListSet
        
        /// <summary>
        ///   Set entry in int list (internal use only)
        /// </summary>
        [Help("Set entry in int list (internal use only)")]
        [DisplayOrder(59)]
        public void _PropertyIntListSet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to set")]
                int                         i_index
            ,   [Help("The new value of the entry")]
                long                        i_value
        ) {
            // Waits for the entry write to complete.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListSet(
                    i_name, 
                    i_index, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListSet
        
        /// <summary>
        /// Removes the entry at i_index; later entries shift on the remote side, as the list holds
        /// no gaps.
        /// </summary>
        private void _PropertyIntListDelete(string i_name, int i_index, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListDelete", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Delete entry in int list (internal use only)
        /// </summary>
        [Help("Delete entry in int list (internal use only)")]
        [DisplayOrder(60)]
        public void _PropertyIntListDelete(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to delete")]
                int                         i_index
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyIntListDelete(
                    i_name, 
                    i_index, 
                    i_callBack, false);
        } //end _PropertyIntListDelete
        
        /// <summary>
        ///   Delete entry in int list (internal use only)
        /// </summary>
        [Help("Delete entry in int list (internal use only)")]
        [DisplayOrder(60)]
        public void _PropertyIntListDelete(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to delete")]
                int                         i_index
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListDelete(
                    i_name, 
                    i_index, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListDelete
        
        /// <summary>
        /// Inserts a long value at the front.
        /// </summary>
        private void _PropertyIntListAddHead(string i_name, long i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListAddHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(long),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry at head of int list (internal use only)
        /// </summary>
        [Help("Add entry at head of int list (internal use only)")]
        [DisplayOrder(61)]
        public void _PropertyIntListAddHead(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                long                        i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the head insert.
            _PropertyIntListAddHead(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyIntListAddHead
        
        /// <summary>
        ///   Add entry at head of int list (internal use only)
        /// </summary>
        [Help("Add entry at head of int list (internal use only)")]
        [DisplayOrder(61)]
        public void _PropertyIntListAddHead(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                long                        i_value
        ) {
            // Waits for the insert.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListAddHead(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListAddHead
        
        /// <summary>
        /// Appends a long value at the end.
        /// </summary>
        private void _PropertyIntListAddTail(string i_name, long i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListAddTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(long),                   eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry at tail of int list (internal use only)
        /// </summary>
        [Help("Add entry at tail of int list (internal use only)")]
        [DisplayOrder(62)]
        public void _PropertyIntListAddTail(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                long                        i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the tail append.
            _PropertyIntListAddTail(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyIntListAddTail
        
        /// <summary>
        ///   Add entry at tail of int list (internal use only)
        /// </summary>
        [Help("Add entry at tail of int list (internal use only)")]
        [DisplayOrder(62)]
        public void _PropertyIntListAddTail(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                long                        i_value
        ) {
            // Waits for the append.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListAddTail(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListAddTail
        
        /// <summary>
        /// Removes the first entry without returning it; read it first with _PropertyIntListGet at
        /// index 0 if the value is needed.
        /// </summary>
        private void _PropertyIntListPopHead(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListPopHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Remove entry from head of int list (internal use only)
        /// </summary>
        [Help("Remove entry from head of int list (internal use only)")]
        [DisplayOrder(63)]
        public void _PropertyIntListPopHead(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyIntListPopHead(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyIntListPopHead
        
        /// <summary>
        ///   Remove entry from head of int list (internal use only)
        /// </summary>
        [Help("Remove entry from head of int list (internal use only)")]
        [DisplayOrder(63)]
        public void _PropertyIntListPopHead(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListPopHead(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListPopHead
        
        /// <summary>
        /// Removes the last entry without returning it; its index is the list size minus one.
        /// </summary>
        private void _PropertyIntListPopTail(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyIntListPopTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Remove entry from tail of int list (internal use only)
        /// </summary>
        [Help("Remove entry from tail of int list (internal use only)")]
        [DisplayOrder(64)]
        public void _PropertyIntListPopTail(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyIntListPopTail(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyIntListPopTail
        
        /// <summary>
        ///   Remove entry from tail of int list (internal use only)
        /// </summary>
        [Help("Remove entry from tail of int list (internal use only)")]
        [DisplayOrder(64)]
        public void _PropertyIntListPopTail(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyIntListPopTail(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyIntListPopTail
        
        /// <summary>
        /// The double-list operations mirror the integer-list ones, with double values in place of
        /// long values.
        /// </summary>
        private void _PropertyDoubleListEmpty(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListEmpty", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Clear double list (internal use only)
        /// </summary>
        [Help("Clear double list (internal use only)")]
        [DisplayOrder(65)]
        public void _PropertyDoubleListEmpty(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the double-list clear.
            _PropertyDoubleListEmpty(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyDoubleListEmpty
        
        /// <summary>
        ///   Clear double list (internal use only)
        /// </summary>
        [Help("Clear double list (internal use only)")]
        [DisplayOrder(65)]
        public void _PropertyDoubleListEmpty(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits until the list is empty.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListEmpty(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListEmpty
        
        /// <summary>
        /// Returns the entry count as an int.
        /// </summary>
        private void _PropertyDoubleListSize(string i_name, int o_size, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListSize", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_size,          typeof(int),                    eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get size of double list (internal use only)
        /// </summary>
        [Help("Get size of double list (internal use only)")]
        [DisplayOrder(66)]
        public void _PropertyDoubleListSize(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The size of the list")]
                int                         o_size
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyDoubleListSize(
                    i_name, 
                    o_size, 
                    i_callBack, false);
        } //end _PropertyDoubleListSize
        
        /// <summary>
        ///   Get size of double list (internal use only)
        /// </summary>
        [Help("Get size of double list (internal use only)")]
        [DisplayOrder(66)]
        public void _PropertyDoubleListSize(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The size of the list")]
                ref int                         o_size
        ) {
            // Blocks, then unboxes the count.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListSize(
                    i_name, 
                    o_size, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Requires a boxed int.
			o_size = (int) gcb[0];
        } //end _PropertyDoubleListSize
        
        /// <summary>
        /// Index as an int input, entry as a double output.
        /// </summary>
        private void _PropertyDoubleListGet(string i_name, int i_index, double o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(double),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get entry in double list (internal use only)
        /// </summary>
        [Help("Get entry in double list (internal use only)")]
        [DisplayOrder(67)]
        public void _PropertyDoubleListGet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to get")]
                int                         i_index
            ,   [Help("The value of the entry")]
                double                      o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the entry read.
            _PropertyDoubleListGet(
                    i_name, 
                    i_index, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyDoubleListGet
        
        /// <summary>
        ///   Get entry in double list (internal use only)
        /// </summary>
        [Help("Get entry in double list (internal use only)")]
        [DisplayOrder(67)]
        public void _PropertyDoubleListGet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to get")]
                int                         i_index
            ,   [Help("The value of the entry")]
                ref double                      o_value
        ) {
            // Blocks, then copies the entry value.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListGet(
                    i_name, 
                    i_index, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// The only output, so index 0; it must be a boxed double.
			o_value = (double) gcb[0];
        } //end _PropertyDoubleListGet
        
        /// <summary>
        /// Name, index and new double value, all inputs.
        /// </summary>
        private void _PropertyDoubleListSet(string i_name, int i_index, double i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(double),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set entry in double list (internal use only)
        /// </summary>
        [Help("Set entry in double list (internal use only)")]
        [DisplayOrder(68)]
        public void _PropertyDoubleListSet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to set")]
                int                         i_index
            ,   [Help("The new value of the entry")]
                double                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the entry write.
            _PropertyDoubleListSet(
                    i_name, 
                    i_index, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyDoubleListSet
        
        /// <summary>
        ///   Set entry in double list (internal use only)
        /// </summary>
        [Help("Set entry in double list (internal use only)")]
        [DisplayOrder(68)]
        public void _PropertyDoubleListSet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to set")]
                int                         i_index
            ,   [Help("The new value of the entry")]
                double                      i_value
        ) {
            // Waits for the write.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListSet(
                    i_name, 
                    i_index, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListSet
        
        /// <summary>
        /// Removes the entry at the given index.
        /// </summary>
        private void _PropertyDoubleListDelete(string i_name, int i_index, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListDelete", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Delete entry in double list (internal use only)
        /// </summary>
        [Help("Delete entry in double list (internal use only)")]
        [DisplayOrder(69)]
        public void _PropertyDoubleListDelete(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to delete")]
                int                         i_index
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyDoubleListDelete(
                    i_name, 
                    i_index, 
                    i_callBack, false);
        } //end _PropertyDoubleListDelete
        
        /// <summary>
        ///   Delete entry in double list (internal use only)
        /// </summary>
        [Help("Delete entry in double list (internal use only)")]
        [DisplayOrder(69)]
        public void _PropertyDoubleListDelete(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to delete")]
                int                         i_index
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListDelete(
                    i_name, 
                    i_index, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListDelete
        
        /// <summary>
        /// Inserts a double at the front.
        /// </summary>
        private void _PropertyDoubleListAddHead(string i_name, double i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListAddHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(double),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry at head of double list (internal use only)
        /// </summary>
        [Help("Add entry at head of double list (internal use only)")]
        [DisplayOrder(70)]
        public void _PropertyDoubleListAddHead(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                double                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyDoubleListAddHead(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyDoubleListAddHead
        
        /// <summary>
        ///   Add entry at head of double list (internal use only)
        /// </summary>
        [Help("Add entry at head of double list (internal use only)")]
        [DisplayOrder(70)]
        public void _PropertyDoubleListAddHead(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                double                      i_value
        ) {
            // Waits for the insert.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListAddHead(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListAddHead
        
        /// <summary>
        /// Appends a double at the end, under the operation name "_PropertyDoubleListAddTail".
        /// </summary>
        private void _PropertyDoubleListAddTail(string i_name, double i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListAddTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(double),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry at head of double list (internal use only)
        /// </summary>
        [Help("Add entry at head of double list (internal use only)")]
        [DisplayOrder(71)]
        public void _PropertyDoubleListAddTail(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                double                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the append.
            _PropertyDoubleListAddTail(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyDoubleListAddTail
        
        /// <summary>
        ///   Add entry at head of double list (internal use only)
        /// </summary>
        [Help("Add entry at head of double list (internal use only)")]
        [DisplayOrder(71)]
        public void _PropertyDoubleListAddTail(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                double                      i_value
        ) {
            // Waits for the append.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListAddTail(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListAddTail
        
        /// <summary>
        /// Removes the first entry without returning it.
        /// </summary>
        private void _PropertyDoubleListPopHead(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListPopHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Remove entry from head of double list (internal use only)
        /// </summary>
        [Help("Remove entry from head of double list (internal use only)")]
        [DisplayOrder(72)]
        public void _PropertyDoubleListPopHead(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyDoubleListPopHead(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyDoubleListPopHead
        
        /// <summary>
        ///   Remove entry from head of double list (internal use only)
        /// </summary>
        [Help("Remove entry from head of double list (internal use only)")]
        [DisplayOrder(72)]
        public void _PropertyDoubleListPopHead(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListPopHead(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListPopHead
        
        /// <summary>
        /// Removes the last entry without returning it.
        /// </summary>
        private void _PropertyDoubleListPopTail(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyDoubleListPopTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Remove entry from tail of double list (internal use only)
        /// </summary>
        [Help("Remove entry from tail of double list (internal use only)")]
        [DisplayOrder(73)]
        public void _PropertyDoubleListPopTail(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyDoubleListPopTail(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyDoubleListPopTail
        
        /// <summary>
        ///   Remove entry from tail of double list (internal use only)
        /// </summary>
        [Help("Remove entry from tail of double list (internal use only)")]
        [DisplayOrder(73)]
        public void _PropertyDoubleListPopTail(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyDoubleListPopTail(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyDoubleListPopTail
        
        /// <summary>
        /// The string-list operations follow the same shapes, with string values.
        /// </summary>
        private void _PropertyStringListEmpty(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListEmpty", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Clear string list (internal use only)
        /// </summary>
        [Help("Clear string list (internal use only)")]
        [DisplayOrder(74)]
        public void _PropertyStringListEmpty(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the string-list clear.
            _PropertyStringListEmpty(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyStringListEmpty
        
        /// <summary>
        ///   Clear string list (internal use only)
        /// </summary>
        [Help("Clear string list (internal use only)")]
        [DisplayOrder(74)]
        public void _PropertyStringListEmpty(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits until the list is empty.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListEmpty(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListEmpty
        
        /// <summary>
        /// Returns the entry count as an int.
        /// </summary>
        private void _PropertyStringListSize(string i_name, int o_size, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListSize", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(o_size,          typeof(int),                    eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get size of string list (internal use only)
        /// </summary>
        [Help("Get size of string list (internal use only)")]
        [DisplayOrder(75)]
        public void _PropertyStringListSize(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The size of the list")]
                int                         o_size
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringListSize(
                    i_name, 
                    o_size, 
                    i_callBack, false);
        } //end _PropertyStringListSize
        
        /// <summary>
        ///   Get size of string list (internal use only)
        /// </summary>
        [Help("Get size of string list (internal use only)")]
        [DisplayOrder(75)]
        public void _PropertyStringListSize(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The size of the list")]
                ref int                         o_size
        ) {
            // Blocks, then unboxes the count.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListSize(
                    i_name, 
                    o_size, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// Requires a boxed int.
			o_size = (int) gcb[0];
        } //end _PropertyStringListSize
        
        /// <summary>
        /// Index as an input, entry text as a string output.
        /// </summary>
        private void _PropertyStringListGet(string i_name, int i_index, string o_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListGet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(o_value,         typeof(string),                 eArgumentDirection.kOut);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Get entry in string list (internal use only)
        /// </summary>
        [Help("Get entry in string list (internal use only)")]
        [DisplayOrder(76)]
        public void _PropertyStringListGet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to get")]
                int                         i_index
            ,   [Help("The value of the entry")]
                string                      o_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the entry read.
            _PropertyStringListGet(
                    i_name, 
                    i_index, 
                    o_value, 
                    i_callBack, false);
        } //end _PropertyStringListGet
        
        /// <summary>
        ///   Get entry in string list (internal use only)
        /// </summary>
        [Help("Get entry in string list (internal use only)")]
        [DisplayOrder(76)]
        public void _PropertyStringListGet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to get")]
                int                         i_index
            ,   [Help("The value of the entry")]
                ref string                      o_value
        ) {
            // Blocks, then copies the entry text.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListGet(
                    i_name, 
                    i_index, 
                    o_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
			// A null entry passes through the cast as null.
			o_value = (string) gcb[0];
        } //end _PropertyStringListGet
        
        /// <summary>
        /// Name, index and new text, all inputs.
        /// </summary>
        private void _PropertyStringListSet(string i_name, int i_index, string i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListSet", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Set entry in string list (internal use only)
        /// </summary>
        [Help("Set entry in string list (internal use only)")]
        [DisplayOrder(77)]
        public void _PropertyStringListSet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to set")]
                int                         i_index
            ,   [Help("The new value of the entry")]
                string                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form of the entry write.
            _PropertyStringListSet(
                    i_name, 
                    i_index, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyStringListSet
        
        /// <summary>
        ///   Set entry in string list (internal use only)
        /// </summary>
        [Help("Set entry in string list (internal use only)")]
        [DisplayOrder(77)]
        public void _PropertyStringListSet(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to set")]
                int                         i_index
            ,   [Help("The new value of the entry")]
                string                      i_value
        ) {
            // Waits for the write.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListSet(
                    i_name, 
                    i_index, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListSet
        
        /// <summary>
        /// Removes the entry at the given index.
        /// </summary>
        private void _PropertyStringListDelete(string i_name, int i_index, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListDelete", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_index,         typeof(int),                    eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Delete entry in string list (internal use only)
        /// </summary>
        [Help("Delete entry in string list (internal use only)")]
        [DisplayOrder(78)]
        public void _PropertyStringListDelete(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to delete")]
                int                         i_index
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringListDelete(
                    i_name, 
                    i_index, 
                    i_callBack, false);
        } //end _PropertyStringListDelete
        
        /// <summary>
        ///   Delete entry in string list (internal use only)
        /// </summary>
        [Help("Delete entry in string list (internal use only)")]
        [DisplayOrder(78)]
        public void _PropertyStringListDelete(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The index of the entry to delete")]
                int                         i_index
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListDelete(
                    i_name, 
                    i_index, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListDelete
        
        /// <summary>
        /// Inserts a string at the front.
        /// </summary>
        private void _PropertyStringListAddHead(string i_name, string i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListAddHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry at head of string list (internal use only)
        /// </summary>
        [Help("Add entry at head of string list (internal use only)")]
        [DisplayOrder(79)]
        public void _PropertyStringListAddHead(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                string                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringListAddHead(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyStringListAddHead
        
        /// <summary>
        ///   Add entry at head of string list (internal use only)
        /// </summary>
        [Help("Add entry at head of string list (internal use only)")]
        [DisplayOrder(79)]
        public void _PropertyStringListAddHead(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                string                      i_value
        ) {
            // Waits for the insert.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListAddHead(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListAddHead
        
        /// <summary>
        /// Appends a string at the end.
        /// </summary>
        private void _PropertyStringListAddTail(string i_name, string i_value, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListAddTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            req.AddArg(i_value,         typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Add entry at tail of string list (internal use only)
        /// </summary>
        [Help("Add entry at tail of string list (internal use only)")]
        [DisplayOrder(80)]
        public void _PropertyStringListAddTail(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                string                      i_value
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringListAddTail(
                    i_name, 
                    i_value, 
                    i_callBack, false);
        } //end _PropertyStringListAddTail
        
        /// <summary>
        ///   Add entry at tail of string list (internal use only)
        /// </summary>
        [Help("Add entry at tail of string list (internal use only)")]
        [DisplayOrder(80)]
        public void _PropertyStringListAddTail(
                [Help("The name of the list")]
                string                      i_name
            ,   [Help("The value to add")]
                string                      i_value
        ) {
            // Waits for the append.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListAddTail(
                    i_name, 
                    i_value, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListAddTail
        
        /// <summary>
        /// Removes the first entry without returning it.
        /// </summary>
        private void _PropertyStringListPopHead(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListPopHead", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Remove entry from head of string list (internal use only)
        /// </summary>
        [Help("Remove entry from head of string list (internal use only)")]
        [DisplayOrder(81)]
        public void _PropertyStringListPopHead(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringListPopHead(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyStringListPopHead
        
        /// <summary>
        ///   Remove entry from head of string list (internal use only)
        /// </summary>
        [Help("Remove entry from head of string list (internal use only)")]
        [DisplayOrder(81)]
        public void _PropertyStringListPopHead(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListPopHead(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListPopHead
        
        /// <summary>
        /// Removes the last entry without returning it.
        /// </summary>
        private void _PropertyStringListPopTail(string i_name, ArgumentsCallback i_callBack ,bool i_sync) {
            var context = _Context;
            var req = new Request(this, "_PropertyStringListPopTail", i_sync);
            req.Callback = i_callBack;
            req.AddArg(i_name,          typeof(string),                 eArgumentDirection.kIn);
            context.QueueRequest(req,false);
        }

        /// <summary>
        ///   Remove entry from tail of string list (internal use only)
        /// </summary>
        [Help("Remove entry from tail of string list (internal use only)")]
        [DisplayOrder(82)]
        public void _PropertyStringListPopTail(
                [Help("The name of the list")]
                string                      i_name
        ,    ArgumentsCallback i_callBack 
        ) {
            // Non-blocking form.
            _PropertyStringListPopTail(
                    i_name, 
                    i_callBack, false);
        } //end _PropertyStringListPopTail
        
        /// <summary>
        ///   Remove entry from tail of string list (internal use only)
        /// </summary>
        [Help("Remove entry from tail of string list (internal use only)")]
        [DisplayOrder(82)]
        public void _PropertyStringListPopTail(
                [Help("The name of the list")]
                string                      i_name
        ) {
            // Waits for the removal.
            var gcb = new GenericCallback(_Context);
			_PropertyStringListPopTail(
                    i_name, 
                    gcb.Callback, true);
			gcb.WaitOne();
        } //end _PropertyStringListPopTail
        
        /// <summary>
        /// Returns the static schema, so every instance reports the same node, built once in the
        /// static constructor.
        /// </summary>
        public override SchemaNode _Schema {
            get { return ms_metaSchema; }
        }

        /// <summary>
        /// Returns the shared, read-only metadata map; no instance holds its own copy.
        /// </summary>
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap {
            get { return ms_propertyMetadataMap; }
        }

        #region XProtocolObject types

        /// <summary>
        /// The members have explicit values, 2 and 3, so renumbering them changes what is sent.
        /// default(eSerializationDepth) is 0, which is not a named member.
        /// </summary>
        public enum eSerializationDepth
        {
            /// <summary>
            ///   serialize all data under a node.
            /// </summary>
            [Help("serialize all data under a node.")]
            kDeep = 2
            ,
            /// <summary>
            ///   serialize member nodes and list of nodes as ids.
            /// </summary>
            [Help("serialize member nodes and list of nodes as ids.")]
            kPrefetch = 3
        } //end enum eSerializationDepth
        
        /// <summary>
        /// Pairs a referrer's Guid with a property name. Both backing fields start non-null
        /// (Guid.Empty and String.Empty), but the setters accept any value, including a null name.
        /// </summary>
        public class ReferrerInfo : UdtStruct {
            /// <summary>
            /// Constant 1; the same constant appears on the other struct types in this region.
            /// </summary>
            public const int kVersion = 1;

            /// <summary>
            /// Defaults to Guid.Empty until assigned, so an unfilled entry is recognisable by that
            /// value.
            /// </summary>
            public Guid referrer { get { return m_referrer; } set { m_referrer = value; } } private Guid m_referrer = Guid.Empty;
            public string propertyName { get { return m_propertyName; } set { m_propertyName = value; } } private string m_propertyName = String.Empty;

            /// <summary>
            /// Static and protected, so it is per type, not per entry; it starts at 1.
            /// </summary>
            protected static int       ms_serverClassVersion = 1;
        } //end class ReferrerInfo
        
        /// <summary>
        /// Both constructors defer to UdtList; the second fills the list from any IEnumerable of
        /// ReferrerInfo.
        /// </summary>
        public class ReferrerInfoList : UdtList<ReferrerInfo> {
            public ReferrerInfoList() : base() {}
            public ReferrerInfoList( IEnumerable< ReferrerInfo> collection ) : base( collection ) {}
        } //end class ReferrerInfoList
        
        /// <summary>
        /// List of proxies, used as the output of GetLiveObjects.
        /// </summary>
        public class XProtocolObjectList : UdtList<XProtocolObject> {
            public XProtocolObjectList() : base() {}
            public XProtocolObjectList( IEnumerable< XProtocolObject> collection ) : base( collection ) {}
        } //end class XProtocolObjectList
        
        /// <summary>
        ///   specifies validation to be performed.
        /// </summary>
        public enum eValidateMode
        {
            /// <summary>
            /// Value 100 is explicit; it is the only named member, so the enum's default value 0 is
            /// not a named mode.
            /// </summary>
            [Help("Default Validation.")]
            kDefaultValidation = 100
        } //end enum eValidateMode
        
        /// <summary>
        /// One old-to-new id pair; both ids start as Guid.Empty.
        /// </summary>
        public class IDMappingInfo : UdtStruct {
            public const int kVersion = 1;

            /// <summary>
            /// Guid.Empty until filled, on both sides of the pair.
            /// </summary>
            public Guid oldID { get { return m_oldID; } set { m_oldID = value; } } private Guid m_oldID = Guid.Empty;
            public Guid newID { get { return m_newID; } set { m_newID = value; } } private Guid m_newID = Guid.Empty;

            protected static int       ms_serverClassVersion = 1;
        } //end class IDMappingInfo
        
        /// <summary>
        /// Output type of _SetXmlEx and _SetXmlFileEx.
        /// </summary>
        public class IDMappingList : UdtList<IDMappingInfo> {
            public IDMappingList() : base() {}
            public IDMappingList( IEnumerable< IDMappingInfo> collection ) : base( collection ) {}
        } //end class IDMappingList
        
        /// <summary>
        /// Ids sent as input to _PrefetchListMembers.
        /// </summary>
        public class ObjectIdList : UdtList<Guid> {
            public ObjectIdList() : base() {}
            public ObjectIdList( IEnumerable< Guid> collection ) : base( collection ) {}
        } //end class ObjectIdList
        
        /// <summary>
        /// Same element type as XmlList, but a distinct class; _SaveConfig declares its exclude
        /// list as this type.
        /// </summary>
        public class StringList : UdtList<string> {
            public StringList() : base() {}
            public StringList( IEnumerable< string> collection ) : base( collection ) {}
        } //end class StringList

        /// <summary>
        /// Distinct from StringList although both hold strings; _PrefetchListMembers declares its
        /// output with this type.
        /// </summary>
        public class XmlList : UdtList<string> {
            public XmlList() : base() {}
            public XmlList( IEnumerable< string> collection ) : base( collection ) {}
        } //end class XmlList
        
        /// <summary>
        /// Per-class record of name, version and whether instantiation happens remotely; the
        /// defaults are an empty name, version 1 and true.
        /// </summary>
        public class ClassVersion : UdtStruct {
            public const int kVersion = 1;

            public string name { get { return m_name; } set { m_name = value; } } private string m_name = String.Empty;
            /// <summary>
            /// Defaults to 1, the same starting value as the ms_serverClassVersion fields.
            /// </summary>
            public int version { get { return m_version; } set { m_version = value; } } private int m_version = 1;
            /// <summary>
            /// Defaults to true, while XProtocolObject's own ms_serverInstantiate is set to false
            /// by its static constructor.
            /// </summary>
            public bool serverInstantiate { get { return m_serverInstantiate; } set { m_serverInstantiate = value; } } private bool m_serverInstantiate = true;

            protected static int       ms_serverClassVersion = 1;
        } //end class ClassVersion
        
        /// <summary>
        /// Output type of _GetClassVersionList.
        /// </summary>
        public class ClassVersionList : UdtList<ClassVersion> {
            public ClassVersionList() : base() {}
            public ClassVersionList( IEnumerable< ClassVersion> collection ) : base( collection ) {}
        } //end class ClassVersionList
        #endregion
    }
}
