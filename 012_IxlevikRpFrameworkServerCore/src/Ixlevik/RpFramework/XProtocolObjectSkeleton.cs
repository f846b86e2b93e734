/*
 * Maps remote request fingerprints to handlers that drive an abstract server object. The static
 * constructor fills ms_Methods with one XRemoteMethod per fingerprint, and GetRemoteMethod or
 * GetRemoteMethodStatic looks one up. Each handler reads positional arguments from the IRequest,
 * calls ReleaseArgs, invokes either an abstract member that a subclass implements or a static
 * member of XProtocolObject, then calls BeginResponse, adds the out values with AddRetval in
 * parameter order and calls EndAndSendResponse. Instance handlers hold a Lock on the object's
 * SyncRoot for that whole sequence, while the kStatic ones take no lock and ignore i_object. The
 * same constructor builds the shared metadata map and schema.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;

using Ixlevik.RpFramework.Server.Marshaller;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;

namespace Ixlevik.RpFramework
{
	//-----------------------------------------------------------------
	// XProtocolObjectSkeleton
	//-----------------------------------------------------------------
    public abstract class XProtocolObjectSkeleton: ServerObjectBase
    {
		// metaschema
		public static readonly SchemaNode ms_metaSchema;
		/// <summary>
		/// Shared by every instance through _MetadataMap. Because the field is static readonly,
		/// only the static constructor can assign it. It is filled from
		/// PropertyMetadata.GetPropertiesMetadata(typeof(XProtocolObjectSkeleton)), and that must
		/// happen before ms_metaSchema is built, because the SchemaNode constructor takes this map
		/// as its second argument.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;

		//-------------------------------------------------------------
		// public enum types
		//-------------------------------------------------------------

		
		#region eSerializationDepth

        public enum eSerializationDepth : int
        {
            /// <summary>
            /// The integer values are set explicitly and no member has the value 0, so
            /// default(eSerializationDepth) names neither kDeep nor kPrefetch. A value of this type
            /// arrives as argument 0 of the _GetXml and _GetXmlFile handlers, cast from whatever
            /// GetArg returns.
            /// </summary>
            [HelpAttribute("serialize all data under a node.")] kDeep = 2,
            [HelpAttribute("serialize member nodes and list of nodes as ids.")] kPrefetch = 3
        }

		#endregion
		
		#region eValidateMode

        /// <summary>
        /// Has a single member with value 100, so default(eValidateMode) is 0 and names no member.
        /// The _Validate handler reads it as argument 0 and passes it through unchanged.
        /// </summary>
        public enum eValidateMode : int
        {
            [HelpAttribute("Default Validation.")] kDefaultValidation = 100
        }

		#endregion
		
		
		//-------------------------------------------------------------
		// public struct types
		//-------------------------------------------------------------

		
		#region ReferrerInfo

        public class ReferrerInfo : UdtStruct
        {
            /// <summary>
            /// The backing fields start as Guid.Empty and an empty string, so a freshly constructed
            /// ReferrerInfo has no null member. Both setters store whatever they are given, null
            /// included.
            /// </summary>
            public System.Guid referrer
            {
                get { return m_referrer; }
                set { m_referrer = value; }
            }

            public string propertyName
            {
                get { return m_propertyName; }
                set { m_propertyName = value; }
            }

            private System.Guid m_referrer = System.Guid.Empty;
            private string m_propertyName = "";
        }
		
		#endregion
		
		#region ReferrerInfoList

        /// <summary>
        /// An empty subclass that exists only as a distinct named type. Both GetReferrers handlers
        /// pass typeof(ReferrerInfoList) to AddRetval, so the response is described by this type
        /// rather than by the generic UdtList.
        /// </summary>
        public class ReferrerInfoList : UdtList<ReferrerInfo>
        {
        }
		
		#endregion
		
		#region XProtocolObjectList

        /// <summary>
        /// The result type of the GetLiveObjects handler, which hands typeof(XProtocolObjectList)
        /// to AddRetval along with the value.
        /// </summary>
        public class XProtocolObjectList : UdtList<XProtocolObject>
        {
        }
		
		#endregion
		
		#region IDMappingInfo

        /// <summary>
        /// Pairs an old id with a new one, both starting at Guid.Empty. Lists of these come back as
        /// the out value of _SetXmlEx and _SetXmlFileEx.
        /// </summary>
        public class IDMappingInfo : UdtStruct
        {
            public System.Guid oldID
            {
                get { return m_oldID; }
                set { m_oldID = value; }
            }

            public System.Guid newID
            {
                get { return m_newID; }
                set { m_newID = value; }
            }

            private System.Guid m_oldID = System.Guid.Empty;
            private System.Guid m_newID = System.Guid.Empty;
        }
		
		#endregion
		
		#region IDMappingList

        /// <summary>
        /// The type named in the AddRetval calls of the two Ex deserialization handlers, and the
        /// out type of their abstract methods.
        /// </summary>
        public class IDMappingList : UdtList<IDMappingInfo>
        {
        }
		
		#endregion
		
		#region ObjectIdList

        /// <summary>
        /// Carries a list of Guids in, as argument 1 of the _PrefetchListMembers handler, which
        /// casts it straight from GetArg.
        /// </summary>
        public class ObjectIdList : UdtList<System.Guid>
        {
        }
		
		#endregion
		
		#region StringList

        /// <summary>
        /// The exclude list that _SaveConfig and _SaveConfigFile receive as argument 0.
        /// </summary>
        public class StringList : UdtList<string>
        {
        }
		
		#endregion
		
		#region XmlList

        /// <summary>
        /// Has the same element type as StringList but is a separate class. The prefetch handler
        /// names typeof(XmlList) when it adds its result, so a StringList cannot stand in for it
        /// wherever the exact type is checked.
        /// </summary>
        public class XmlList : UdtList<string>
        {
        }
		
		#endregion
		
		
		//-------------------------------------------------------------
		// public class types
		//-------------------------------------------------------------

		
		#region ClassVersion

        public class ClassVersion : UdtStruct
        {
            /// <summary>
            /// Defaults are an empty name, version 1 and serverInstantiate true, so an entry that
            /// is added without setting those members reports version 1 and true. Lists of these
            /// are the result of the _GetClassVersionList handler.
            /// </summary>
            public string name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public int version
            {
                get { return m_version; }
                set { m_version = value; }
            }

            public bool serverInstantiate
            {
                get { return m_serverInstantiate; }
                set { m_serverInstantiate = value; }
            }

            private string m_name = "";
            private int m_version = 1;
            private bool m_serverInstantiate = true;
        }
		
		#endregion
		
		#region ClassVersionList

        /// <summary>
        /// The out type of XProtocolObject._GetClassVersionList, and the type passed to AddRetval
        /// by handler 19.
        /// </summary>
        public class ClassVersionList : UdtList<ClassVersion>
        {
        }
		
		#endregion
		
		
		//-------------------------------------------------------------
		// public constructors
		//-------------------------------------------------------------

        public XProtocolObjectSkeleton()
        {
        }
		
		
		//-------------------------------------------------------------
		// public properties
		//-------------------------------------------------------------

		// schema
        public override SchemaNode schema { get { return ms_metaSchema; } }

		// propertyMetadataMap
		public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap { get { return ms_propertyMetadataMap; } }
		
		
		//-------------------------------------------------------------
		// public methods
		//-------------------------------------------------------------

        public static XRemoteMethod GetRemoteMethodStatic(string i_fingerprint)
        {
            // The Hashtable indexer returns null for a key it does not hold, and a cast of null
            // gives null, so an unknown fingerprint comes back as null rather than throwing; a
            // null fingerprint makes the indexer throw ArgumentNullException. For example,
            // "_SetXml/in_string/in_bool" yields the XRemoteMethod that wraps Xml__SetXml_3.
            return (XRemoteMethod) ms_Methods[i_fingerprint];
        }
        
        /// <summary>
        /// Reads the same static table as GetRemoteMethodStatic, so every instance resolves a
        /// fingerprint to the same static handler unless a subclass overrides this again. The
        /// handler then receives the concrete instance as i_object.
        /// </summary>
        public override XRemoteMethod GetRemoteMethod(string i_fingerprint)
        {
            return (XRemoteMethod) ms_Methods[i_fingerprint];
        }
		
		
		
        //-------------------------------------------------------------
		// public abstract methods
		//-------------------------------------------------------------

        // XML serialization
        //-------------------
        public abstract void _GetXml(eSerializationDepth i_depth, bool i_forPersistentStorage, out string o_xml);
        /// <summary>
        /// The two getters differ only in how the XML is returned. Their handlers read the depth at
        /// index 0 and the flag at index 1, and return either a string or a FileTransferContext.
        /// </summary>
        public abstract void _GetXmlFile(eSerializationDepth i_depth, bool i_forPersistentStorage, out FileTransferContext o_xml);

        // XML deserialization
        //---------------------
        public abstract void _SetXml(string i_xml, bool i_copy);
        /// <summary>
        /// In every setter of this group the bool comes from argument 1 of its handler unchanged.
        /// The Ex variants below also return an IDMappingList, which their handlers add as the only
        /// return value.
        /// </summary>
        public abstract void _SetXmlKeepWeakReferences(string i_xml, bool i_copy);
        public abstract void _SetXmlFile(FileTransferContext i_xml, bool i_copy);
        public abstract void _SetXmlEx(string i_xml, bool i_copy, out IDMappingList o_mapping);
        public abstract void _SetXmlFileEx(FileTransferContext i_xml, bool i_copy, out IDMappingList o_mapping);

        /// <summary>
        /// Each takes its single input from argument 0; the file variant's handler keeps the
        /// FileTransferContext alive until after BeginResponse.
        /// </summary>
        public abstract void _LoadConfig(string i_savedConfig);
        public abstract void _LoadConfigFile(FileTransferContext i_savedConfig);

        /// <summary>
        /// The StringList comes from argument 0. One variant returns the result as a string, the
        /// other as a FileTransferContext.
        /// </summary>
        public abstract void _SaveConfig(StringList i_excludeList, out string o_xml);
        public abstract void _SaveConfigFile(StringList i_excludeList, out FileTransferContext o_xml);

        
        /// <summary>
        /// An internal abstract member can only be overridden by a type in the same assembly.
        /// Remote callers still reach it through the "_Disposed" fingerprint, because the private
        /// handler that calls it lives inside this class.
        /// </summary>
        internal abstract void _Disposed();

        
        // managed data serialization
        //-------------------------------------
        internal abstract void _GetManagedDataXml(bool i_isDeep, out string o_xml);
        /// <summary>
        /// Registered as kSync, while its getter _GetManagedDataXml is registered as kDefault.
        /// </summary>
        internal abstract void _SetManagedDataXml(string i_xml);
        
        
        // list manipulation services
        //-------------------------------------------------------------
        internal abstract void _AppendListMember(string i_listName, string i_objecType, string i_Version, System.Guid i_clientObjectId, string i_xml);
        /// <summary>
        /// Argument 0 is the list name and argument 1 the Guid. _AppendListMember above takes five
        /// arguments, with the client Guid at position 3.
        /// </summary>
        internal abstract void _DeleteListMember(string i_listName, System.Guid i_id);
        /// <summary>
        /// The ids arrive as an ObjectIdList at index 1, and the XML comes back as one XmlList.
        /// </summary>
        internal abstract void _PrefetchListMembers(string i_listName, ObjectIdList i_idList, out XmlList o_xmlList);

        /// <summary>
        /// Reached through the "_Validate/in_eValidateMode" fingerprint while the handler holds the
        /// object's lock.
        /// </summary>
        public abstract void _Validate(eValidateMode i_mode);
        
        /// <summary>
        /// The two overloads have separate fingerprints. In the one with the bool, the out list is
        /// listed before in_bool, and its handler reads the bool at index 1 to match that position.
        /// </summary>
        public abstract void GetReferrers(out ReferrerInfoList o_referrerList);
        public abstract void GetReferrers(out ReferrerInfoList o_referrerList, bool i_includeWeak);

        /// <summary>
        /// The public overload takes only a type name. The internal overload and GetParent also
        /// take a bool at index 1, and all three hand the result back as an XProtocolObject out
        /// value.
        /// </summary>
        public abstract void GetAncestor(string i_type, out XProtocolObject o_ancestor);
        internal abstract void GetAncestor(string i_type, bool i_includeWeakRefs, out XProtocolObject o_ancestor);
        internal abstract void GetParent(string i_type, bool i_includeWeakRefs, out XProtocolObject o_ancestor);

        // services for transfering data in multiple chunks
        //--------------------------------------------------
        internal abstract void _WriteFileBlock(long i_id, byte[] i_data);
        /// <summary>
        /// Called while the handler already holds a Lock on this object's SyncRoot, so anything
        /// this method waits on with the timeout runs inside that lock.
        /// </summary>
        internal abstract void _WriteLock(int i_timeout);
        
        // invariant: a node is always defined on server for having unique id
        // i.e. clients don't choose its value
        // one of the reasons: level of indirection
        internal abstract void _GetThisId(out System.Guid o_id);
        
        /// <summary>
        /// Returns one Guid. The variant below returns the Guid first and the type string second,
        /// and its handler adds them in that order.
        /// </summary>
        internal abstract void _GetPropertyObjectId(string i_name, out System.Guid o_id);
        internal abstract void _GetPropertyObjectIdAndType(string i_name, out System.Guid o_id, out string o_type);
        
        /// <summary>
        /// Instantiate returns the new Guid, Bind returns a type string, and CharacterizationData
        /// returns the type before the id, which is the reverse of _GetPropertyObjectIdAndType.
        /// </summary>
        internal abstract void _PropertyNodeInstantiate(string i_name, string i_type, out System.Guid o_id);
        internal abstract void _PropertyNodeBind(string i_name, System.Guid i_id, out string o_type);
        internal abstract void _PropertyNodeCharacterizationData(string i_name, out string o_type, out System.Guid o_id);

        /// <summary>
        /// Node lists take a type name where the value lists take a value. They have no Set
        /// operation, and _PropertyNodeListGet returns both the type and the id as strings, not as
        /// a Guid.
        /// </summary>
        internal abstract void _PropertyNodeListEmpty(string i_name);
        internal abstract void _PropertyNodeListSize(string i_name, out int o_size);
        internal abstract void _PropertyNodeListDelete(string i_name, int i_index);
        
        internal abstract void _PropertyNodeListPopHead(string i_name);
        internal abstract void _PropertyNodeListPopTail(string i_name);
        internal abstract void _PropertyNodeListAddHead(string i_name, string i_type);
        internal abstract void _PropertyNodeListAddTail(string i_name, string i_type);
        internal abstract void _PropertyNodeListGet(string i_name, int i_index, out string o_type, out string o_id);

        /// <summary>
        /// Integer and enum properties both travel as long. Their handlers read the value at index
        /// 1 and return it as typeof(long).
        /// </summary>
        internal abstract void _PropertyIntSet(string i_name, long i_value);
        internal abstract void _PropertyIntGet(string i_name, out long o_value);
        internal abstract void _PropertyEnumSet(string i_name, long i_value);
        internal abstract void _PropertyEnumGet(string i_name, out long o_value);
        internal abstract void _PropertyDoubleSet(string i_name, double i_value);
        internal abstract void _PropertyDoubleGet(string i_name, out double o_value);
        internal abstract void _PropertyStringSet(string i_name, string i_value);
        internal abstract void _PropertyStringGet(string i_name, out string o_value);
        internal abstract void _PropertyBooleanSet(string i_name, bool i_value);
        internal abstract void _PropertyBooleanGet(string i_name, out bool o_value);

        /// <summary>
        /// Each value-list family has the same nine operations (Empty, Size, Get, Set, Delete,
        /// AddHead, AddTail, PopHead, PopTail). Indexes are int, sizes come back as int, and the
        /// values are long here.
        /// </summary>
        internal abstract void _PropertyIntListEmpty(string i_name);
        internal abstract void _PropertyIntListSize(string i_name, out int o_size);
        internal abstract void _PropertyIntListGet(string i_name, int i_index, out long o_value);
        internal abstract void _PropertyIntListSet(string i_name, int i_index, long i_value);
        internal abstract void _PropertyIntListDelete(string i_name, int i_index);
        internal abstract void _PropertyIntListAddHead(string i_name, long i_value);
        internal abstract void _PropertyIntListAddTail(string i_name, long i_value);
        internal abstract void _PropertyIntListPopHead(string i_name);
        internal abstract void _PropertyIntListPopTail(string i_name);

        /// <summary>
        /// The same nine operations as the integer list family, with double values; indexes and
        /// sizes stay int.
        /// </summary>
        internal abstract void _PropertyDoubleListEmpty(string i_name);
        internal abstract void _PropertyDoubleListSize(string i_name, out int o_size);
        internal abstract void _PropertyDoubleListGet(string i_name, int i_index, out double o_value);
        internal abstract void _PropertyDoubleListSet(string i_name, int i_index, double i_value);
        internal abstract void _PropertyDoubleListDelete(string i_name, int i_index);
        internal abstract void _PropertyDoubleListAddHead(string i_name, double i_value);
        internal abstract void _PropertyDoubleListAddTail(string i_name, double i_value);
        internal abstract void _PropertyDoubleListPopHead(string i_name);
        internal abstract void _PropertyDoubleListPopTail(string i_name);
        
        /// <summary>
        /// The same nine operations again, with string values; Get and Set take the index at
        /// position 1 and, for Set, the value at position 2.
        /// </summary>
        internal abstract void _PropertyStringListEmpty(string i_name);
        internal abstract void _PropertyStringListSize(string i_name, out int o_size);
        internal abstract void _PropertyStringListGet(string i_name, int i_index, out string o_value);
        internal abstract void _PropertyStringListSet(string i_name, int i_index, string i_value);
        internal abstract void _PropertyStringListDelete(string i_name, int i_index);
        internal abstract void _PropertyStringListAddHead(string i_name, string i_value);
        internal abstract void _PropertyStringListAddTail(string i_name, string i_value);
        internal abstract void _PropertyStringListPopHead(string i_name);
        internal abstract void _PropertyStringListPopTail(string i_name);
		
		
		//-------------------------------------------------------------
		// private methods
		//-------------------------------------------------------------

        
        #region GetRemoteMethodStatic xml
		
		private static void Xml__GetXml_1(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				// Every locking handler follows this sequence: read the arguments, release them,
				// call the implementation, begin the response, add the out values, then end and
				// send. Argument indexes follow the fingerprint, here depth at 0 and flag at 1 for
				// "_GetXml/in_eSerializationDepth/in_bool/out_string". The Lock is disposed when
				// the using block exits, whether normally or by exception.
				eSerializationDepth in_eSerializationDepth;
				bool in_bool;
				string out_string;

				// GetArg returns object, so a value of another type throws InvalidCastException
				// here, before the implementation runs and before any response is begun.
				in_eSerializationDepth = (eSerializationDepth) i_context.GetArg(typeof(eSerializationDepth), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				// Called only after the last GetArg and before the implementation runs. Every
				// handler in this class keeps this order, even those that read no arguments at
				// all.
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._GetXml(in_eSerializationDepth, in_bool, out out_string);

				// Begins the response only after _GetXml has returned, so an exception from the
				// implementation leaves no response started by this handler.
				i_context.BeginResponse();

				// Return values are added in the order of the method's out parameters; here there
				// is a single string.
				i_context.AddRetval(out_string, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Matches _GetXml in argument layout and locking, but the result is a FileTransferContext,
		/// declared to AddRetval as typeof(FileTransferContext).
		/// </summary>
		private static void Xml__GetXmlFile_2(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				eSerializationDepth in_eSerializationDepth;
				bool in_bool;
				FileTransferContext out_file;

				in_eSerializationDepth = (eSerializationDepth) i_context.GetArg(typeof(eSerializationDepth), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._GetXmlFile(in_eSerializationDepth, in_bool, out out_file);

				i_context.BeginResponse();

				i_context.AddRetval(out_file, typeof(FileTransferContext));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The implementation has no out values, so nothing is added between BeginResponse and
		/// EndAndSendResponse.
		/// </summary>
		private static void Xml__SetXml_3(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string in_string;
				bool in_bool;

				in_string = (string) i_context.GetArg(typeof(string), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SetXml(in_string, in_bool);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The same layout as _SetXml, a string at 0 and a bool at 1, routed to the
		/// weak-reference-keeping variant.
		/// </summary>
		private static void Xml__SetXmlKeepWeakReferences_4(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string in_string;
				bool in_bool;

				in_string = (string) i_context.GetArg(typeof(string), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SetXmlKeepWeakReferences(in_string, in_bool);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Argument 0 here is a FileTransferContext rather than a string; the bool still comes from
		/// index 1.
		/// </summary>
		private static void Xml__SetXmlFile_5(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				FileTransferContext in_file;
				bool in_bool;

				in_file = (FileTransferContext) i_context.GetArg(typeof(FileTransferContext), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SetXmlFile(in_file, in_bool);

				i_context.BeginResponse();
				// GC.KeepAlive keeps in_file reachable up to this call, so the garbage collector
				// cannot treat it as unreachable while _SetXmlFile and BeginResponse are running.
				GC.KeepAlive(in_file);

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Like _SetXml, but the implementation reports an IDMappingList, which becomes the only
		/// return value.
		/// </summary>
		private static void Xml__SetXmlEx_6(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string in_string;
				bool in_bool;
				IDMappingList out_mapping;

				in_string = (string) i_context.GetArg(typeof(string), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SetXmlEx(in_string, in_bool, out out_mapping);

				i_context.BeginResponse();

				// The mapping list is sent as typeof(IDMappingList), and it is the only out value
				// of this handler.
				i_context.AddRetval(out_mapping, typeof(IDMappingList));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Combines the file input of _SetXmlFile with the mapping output of _SetXmlEx.
		/// </summary>
		private static void Xml__SetXmlFileEx_7(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				FileTransferContext in_file;
				bool in_bool;
				IDMappingList out_mapping;

				in_file = (FileTransferContext) i_context.GetArg(typeof(FileTransferContext), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SetXmlFileEx(in_file, in_bool, out out_mapping);

				i_context.BeginResponse();
				// Placed after BeginResponse and before the mapping is added, so in_file stays
				// reachable through the implementation call and the start of the response.
				GC.KeepAlive(in_file);

				i_context.AddRetval(out_mapping, typeof(IDMappingList));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Takes one string at index 0 and returns nothing.
		/// </summary>
		private static void Xml__LoadConfig_8(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string in_string;

				in_string = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._LoadConfig(in_string);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The file counterpart of _LoadConfig, with the FileTransferContext at index 0.
		/// </summary>
		private static void Xml__LoadConfigFile_9(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				FileTransferContext in_file;

				in_file = (FileTransferContext) i_context.GetArg(typeof(FileTransferContext), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._LoadConfigFile(in_file);

				i_context.BeginResponse();
				// As in the other file-input handlers, this keeps the incoming FileTransferContext
				// reachable until the response has begun.
				GC.KeepAlive(in_file);

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The exclude list is argument 0; the saved configuration returns as a string.
		/// </summary>
		private static void Xml__SaveConfig_10(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				StringList in_StringList;
				string out_string;

				// Casts to the named StringList type, so a value of another list type, XmlList
				// included, would fail this cast.
				in_StringList = (StringList) i_context.GetArg(typeof(StringList), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SaveConfig(in_StringList, out out_string);

				i_context.BeginResponse();

				i_context.AddRetval(out_string, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The same input as _SaveConfig, with the result returned as a FileTransferContext.
		/// </summary>
		private static void Xml__SaveConfigFile_11(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				StringList in_StringList;
				FileTransferContext out_file;

				in_StringList = (StringList) i_context.GetArg(typeof(StringList), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SaveConfigFile(in_StringList, out out_file);

				i_context.BeginResponse();

				i_context.AddRetval(out_file, typeof(FileTransferContext));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic internal_serialization
		
		
		/// <summary>
		/// The method takes no arguments, yet ReleaseArgs is still called before the
		/// implementation, keeping the common sequence.
		/// </summary>
		private static void Xml__Disposed_12(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._Disposed();

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic internal_data_serialization
		
		
		/// <summary>
		/// The single bool at index 0 becomes i_isDeep of _GetManagedDataXml.
		/// </summary>
		private static void Xml__GetManagedDataXml_13(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				bool in_bool;
				string out_string;

				in_bool = (bool) i_context.GetArg(typeof(bool), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._GetManagedDataXml(in_bool, out out_string);

				i_context.BeginResponse();

				i_context.AddRetval(out_string, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The lock and call sequence match the other setters; only its registration differs, as
		/// kSync.
		/// </summary>
		private static void Xml__SetManagedDataXml_14(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_string;

				is_string = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._SetManagedDataXml(is_string);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic classFactory
		
		
		/// <summary>
		/// Takes no lock and never uses i_object: both strings are read by position and passed to a
		/// static member of XProtocolObject. This handler is registered as kStatic.
		/// </summary>
		private static void Xml__GetInstantiationXml_15(ServerObjectBase i_object, IRequest i_context)
		{
			string in_string = (string) i_context.GetArg(typeof(string), 0);
			string in_string0 = (string) i_context.GetArg(typeof(string), 1);
			i_context.ReleaseArgs();

			string out_string;
			// The two strings keep their request order, with index 0 as the first argument and
			// index 1 as the second.
			XProtocolObject._GetInstantiationXml(in_string, in_string0, out out_string);

			i_context.BeginResponse();

			i_context.AddRetval(out_string, typeof(string));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}

		
		#endregion
		
		#region GetRemoteMethodStatic list_services
		
		
		/// <summary>
		/// Five arguments are read in fingerprint order
		/// "in_string/in_string/in_string/in_guid/in_string", so the client object id sits at index
		/// 3 and the XML at index 4.
		/// </summary>
		private static void Xml__AppendListMember_16(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_listName;
				string is_objectType;
				string is_Version;
				System.Guid id_clientObjectId;
				string is_xml;

				is_listName = (string) i_context.GetArg(typeof(string), 0);
				is_objectType = (string) i_context.GetArg(typeof(string), 1);
				is_Version = (string) i_context.GetArg(typeof(string), 2);
				// The fingerprint names this slot in_guid, and GetArg is asked for System.Guid to
				// match.
				id_clientObjectId = (System.Guid) i_context.GetArg(typeof(System.Guid), 3);
				is_xml = (string) i_context.GetArg(typeof(string), 4);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._AppendListMember(is_listName, is_objectType, is_Version, id_clientObjectId, is_xml);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Reads the list name at 0 and a Guid at 1, and sends an empty response after the
		/// deletion.
		/// </summary>
		private static void Xml__DeleteListMember_17(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_listName;
				System.Guid id_id;

				is_listName = (string) i_context.GetArg(typeof(string), 0);
				id_id = (System.Guid) i_context.GetArg(typeof(System.Guid), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._DeleteListMember(is_listName, id_id);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns one XmlList for the ObjectIdList it is given, as a single return value.
		/// </summary>
		private static void Xml__PrefetchListMembers_18(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_listName;
				ObjectIdList in_ObjectIdList;
				XmlList out_XmlList;

				is_listName = (string) i_context.GetArg(typeof(string), 0);
				// Index 1 must hold an ObjectIdList, matching "in_ObjectIdList" in the
				// fingerprint.
				in_ObjectIdList = (ObjectIdList) i_context.GetArg(typeof(ObjectIdList), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PrefetchListMembers(is_listName, in_ObjectIdList, out out_XmlList);

				i_context.BeginResponse();

				i_context.AddRetval(out_XmlList, typeof(XmlList));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic XXX
		
		
		/// <summary>
		/// A static service like _GetInstantiationXml, so there is no lock; ReleaseArgs is still
		/// called although nothing is read.
		/// </summary>
		private static void Xml__GetClassVersionList_19(ServerObjectBase i_object, IRequest i_context)
		{
			i_context.ReleaseArgs();

			ClassVersionList out_ClassVersionList;
			XProtocolObject._GetClassVersionList(out out_ClassVersionList);

			i_context.BeginResponse();

			i_context.AddRetval(out_ClassVersionList, typeof(ClassVersionList));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}

		
		#endregion
		
		#region GetRemoteMethodStatic generic_services
		
		
		/// <summary>
		/// Returns a count as long, declared to AddRetval as typeof(long), without locking any
		/// object.
		/// </summary>
		private static void Xml_GetLiveObjectCount_20(ServerObjectBase i_object, IRequest i_context)
		{
			i_context.ReleaseArgs();

			long out_int64;
			XProtocolObject.GetLiveObjectCount(out out_int64);

			i_context.BeginResponse();

			i_context.AddRetval(out_int64, typeof(long));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}
		
		/// <summary>
		/// Returns an XProtocolObjectList from a static member, with no lock and no use of
		/// i_object.
		/// </summary>
		private static void Xml_GetLiveObjects_21(ServerObjectBase i_object, IRequest i_context)
		{
			i_context.ReleaseArgs();

			XProtocolObjectList out_XProtocolObjectList;
			XProtocolObject.GetLiveObjects(out out_XProtocolObjectList);

			i_context.BeginResponse();

			i_context.AddRetval(out_XProtocolObjectList, typeof(XProtocolObjectList));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}
		
		/// <summary>
		/// The same shape as GetLiveObjectCount, calling a different static counter.
		/// </summary>
		private static void Xml_GetRegisteredObjectCount_22(ServerObjectBase i_object, IRequest i_context)
		{
			i_context.ReleaseArgs();

			long out_int64;
			XProtocolObject.GetRegisteredObjectCount(out out_int64);

			i_context.BeginResponse();

			i_context.AddRetval(out_int64, typeof(long));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}

		
		#endregion
		
		#region GetRemoteMethodStatic semanticValidation
		
		
		/// <summary>
		/// The mode arrives at index 0 and is cast to eValidateMode.
		/// </summary>
		private static void Xml__Validate_23(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				eValidateMode in_eValidateMode;

				in_eValidateMode = (eValidateMode) i_context.GetArg(typeof(eValidateMode), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._Validate(in_eValidateMode);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic referenceCounting
		
		
		/// <summary>
		/// Nothing is read before ReleaseArgs, because this overload's only parameter is an out
		/// value.
		/// </summary>
		private static void Xml_GetReferrers_24(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				ReferrerInfoList out_ReferrerInfoList;
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object).GetReferrers(out out_ReferrerInfoList);

				i_context.BeginResponse();

				i_context.AddRetval(out_ReferrerInfoList, typeof(ReferrerInfoList));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml_GetReferrers_25(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				ReferrerInfoList out_ReferrerInfoList;
				bool in_bool;

				// Index 1 matches the position of in_bool in
				// "GetReferrers/out_ReferrerInfoList/in_bool", where the out list takes the first
				// slot.
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object).GetReferrers(out out_ReferrerInfoList, in_bool);

				i_context.BeginResponse();

				i_context.AddRetval(out_ReferrerInfoList, typeof(ReferrerInfoList));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Reads only the type name, at index 0, and returns the ancestor found by the public
		/// two-argument overload.
		/// </summary>
		private static void Xml_GetAncestor_26(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_type;
				XProtocolObject out_ancestor;

				is_type = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object).GetAncestor(is_type, out out_ancestor);

				i_context.BeginResponse();

				i_context.AddRetval(out_ancestor, typeof(XProtocolObject));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Uses the internal overload, with the type at 0 and the bool at 1, matching
		/// "GetAncestor/in_string/in_bool/out_XProtocolObject".
		/// </summary>
		private static void Xml_GetAncestor_27(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_type;
				XProtocolObject out_ancestor;
				bool in_bool;

				is_type = (string) i_context.GetArg(typeof(string), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object).GetAncestor(is_type, in_bool, out out_ancestor);

				i_context.BeginResponse();

				i_context.AddRetval(out_ancestor, typeof(XProtocolObject));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The same argument layout as the three-argument GetAncestor, but it calls GetParent; the
		/// local is still named out_ancestor.
		/// </summary>
		private static void Xml_GetParent_28(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_type;
				XProtocolObject out_ancestor;
				bool in_bool;

				is_type = (string) i_context.GetArg(typeof(string), 0);
				in_bool = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object).GetParent(is_type, in_bool, out out_ancestor);

				i_context.BeginResponse();

				i_context.AddRetval(out_ancestor, typeof(XProtocolObject));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic overwriteControl
		
		
		/// <summary>
		/// Static, with no lock. The long it returns has the same type as the first argument of
		/// _WriteFileBlock, _ReadFileBlock and _CloseFileTransferContext.
		/// </summary>
		private static void Xml__CreateFileTransferContext_29(ServerObjectBase i_object, IRequest i_context)
		{
			string in_string = (string) i_context.GetArg(typeof(string), 0);
			i_context.ReleaseArgs();

			long out_int64;
			XProtocolObject._CreateFileTransferContext(in_string, out out_int64);

			i_context.BeginResponse();

			i_context.AddRetval(out_int64, typeof(long));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}
        
		/// <summary>
		/// Unlike the other handlers that take a long as their first argument, this one locks the
		/// target object and calls an instance member; it is registered as kSync.
		/// </summary>
		private static void Xml__WriteFileBlock_30(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				long in_int64;
				byte[] in_byte;

				in_int64 = (long) i_context.GetArg(typeof(long), 0);
				// The byte array fills the "in_octets" slot at index 1.
				in_byte = (byte[]) i_context.GetArg(typeof(byte[]), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._WriteFileBlock(in_int64, in_byte);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		/// <summary>
		/// Static, with no lock. It reads a long at 0 and an int at 1, the "in_int32" slot, and
		/// returns a string followed by a byte array.
		/// </summary>
		private static void Xml__ReadFileBlock_31(ServerObjectBase i_object, IRequest i_context)
		{
			long in_int64 = (long) i_context.GetArg(typeof(long), 0);
			int in_int = (int) i_context.GetArg(typeof(int), 1);
			i_context.ReleaseArgs();

			string out_string;
			byte[] out_byte;
			XProtocolObject._ReadFileBlock(in_int64, in_int, out out_string, out out_byte);

			i_context.BeginResponse();

			// The two out values are added in the order of the out parameters of _ReadFileBlock,
			// the string first and the bytes second.
			i_context.AddRetval(out_string, typeof(string));
			i_context.AddRetval(out_byte, typeof(byte[]));

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}
		
		/// <summary>
		/// Reads only the long at index 0, calls the static close, and sends an empty response.
		/// </summary>
		private static void Xml__CloseFileTransferContext_32(ServerObjectBase i_object, IRequest i_context)
		{
			long in_int64 = (long) i_context.GetArg(typeof(long), 0);
			i_context.ReleaseArgs();

			XProtocolObject._CloseFileTransferContext(in_int64);

			i_context.BeginResponse();

			// if no exception, provoque transmission
			i_context.EndAndSendResponse();
		}

		
		#endregion
		
		#region GetRemoteMethodStatic lockControl
		
		
		/// <summary>
		/// The timeout arrives as an int at index 0 and is handed to _WriteLock while SyncRoot is
		/// already held.
		/// </summary>
		private static void Xml__WriteLock_33(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				int in_int;

				in_int = (int) i_context.GetArg(typeof(int), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._WriteLock(in_int);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion
		
		#region GetRemoteMethodStatic propertySerialization
		
		
		/// <summary>
		/// Takes no arguments and returns the object's Guid as typeof(System.Guid).
		/// </summary>
		private static void Xml__GetThisId_34(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				i_context.ReleaseArgs();

				System.Guid out_guid;
				((XProtocolObjectSkeleton)(object) i_object)._GetThisId(out out_guid);

				i_context.BeginResponse();

				i_context.AddRetval(out_guid, typeof(System.Guid));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The property name at index 0 maps to a Guid out value.
		/// </summary>
		private static void Xml__GetPropertyObjectId_35(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				System.Guid out_guid;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._GetPropertyObjectId(is_name, out out_guid);

				i_context.BeginResponse();

				i_context.AddRetval(out_guid, typeof(System.Guid));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns two values, the Guid then the type string, in the order of the out parameters of
		/// _GetPropertyObjectIdAndType.
		/// </summary>
		private static void Xml__GetPropertyObjectIdAndType_36(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				System.Guid out_guid;
				string out_string;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._GetPropertyObjectIdAndType(is_name, out out_guid, out out_string);

				i_context.BeginResponse();

				// Swapping these two calls would reverse the order of the values in the response
				// relative to the fingerprint "out_guid/out_string".
				i_context.AddRetval(out_guid, typeof(System.Guid));
				i_context.AddRetval(out_string, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The name at 0 and the type at 1 are passed on, and the resulting Guid is returned.
		/// </summary>
		private static void Xml__PropertyNodeInstantiate_37(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string is_type;
				System.Guid out_guid;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				is_type = (string) i_context.GetArg(typeof(string), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeInstantiate(is_name, is_type, out out_guid);

				i_context.BeginResponse();

				i_context.AddRetval(out_guid, typeof(System.Guid));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The Guid at index 1 is bound under the name at index 0, and the type string that the
		/// implementation reports is returned.
		/// </summary>
		private static void Xml__PropertyNodeBind_38(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				System.Guid id_id;
				string out_string;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				id_id = (System.Guid) i_context.GetArg(typeof(System.Guid), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeBind(is_name, id_id, out out_string);

				i_context.BeginResponse();

				i_context.AddRetval(out_string, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Here the string comes before the Guid in the response, matching "out_string/out_guid" in
		/// its fingerprint.
		/// </summary>
		private static void Xml__PropertyNodeCharacterizationData_39(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string out_string;
				System.Guid out_guid;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeCharacterizationData(is_name, out out_string, out out_guid);

				i_context.BeginResponse();

				// The order is string then Guid, the reverse of handler 36.
				i_context.AddRetval(out_string, typeof(string));
				i_context.AddRetval(out_guid, typeof(System.Guid));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The node-list handlers that follow take only the list name at index 0, plus an int index
		/// or a type name at index 1 where needed.
		/// </summary>
		private static void Xml__PropertyNodeListEmpty_40(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListEmpty(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyNodeListSize_41(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int out_int;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListSize(is_name, out out_int);

				i_context.BeginResponse();

				i_context.AddRetval(out_int, typeof(int));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The int index at position 1 is passed through without any range check in this handler;
		/// bounds are left to the implementation.
		/// </summary>
		private static void Xml__PropertyNodeListDelete_42(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListDelete(is_name, ii_index);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyNodeListPopHead_43(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListPopHead(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyNodeListPopTail_44(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListPopTail(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Argument 1 is a type name, not a value; AddTail below reads the same layout.
		/// </summary>
		private static void Xml__PropertyNodeListAddHead_45(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string is_type;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				is_type = (string) i_context.GetArg(typeof(string), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListAddHead(is_name, is_type);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyNodeListAddTail_46(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string is_type;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				is_type = (string) i_context.GetArg(typeof(string), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListAddTail(is_name, is_type);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns two strings, type first and id second, in the order of the out parameters of
		/// _PropertyNodeListGet.
		/// </summary>
		private static void Xml__PropertyNodeListGet_47(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				string out_string;
				string out_string0;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyNodeListGet(is_name, ii_index, out out_string, out out_string0);

				i_context.BeginResponse();

				// The first return value is the type and the second, added next, is the id as a
				// string.
				i_context.AddRetval(out_string, typeof(string));
				i_context.AddRetval(out_string0, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The value is read as long at index 1, matching "in_int64".
		/// </summary>
		private static void Xml__PropertyIntSet_48(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				long ii_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_value = (long) i_context.GetArg(typeof(long), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntSet(is_name, ii_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The value comes back as typeof(long), the same type used to set it.
		/// </summary>
		private static void Xml__PropertyIntGet_49(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				long out_int64;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntGet(is_name, out out_int64);

				i_context.BeginResponse();

				i_context.AddRetval(out_int64, typeof(long));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Enum values travel as long, just like integers, so any long value reaches
		/// _PropertyEnumSet unchanged.
		/// </summary>
		private static void Xml__PropertyEnumSet_50(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				long in_int64;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				in_int64 = (long) i_context.GetArg(typeof(long), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyEnumSet(is_name, in_int64);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns the enum value as long, the same type the setter accepts.
		/// </summary>
		private static void Xml__PropertyEnumGet_51(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				long out_int64;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyEnumGet(is_name, out out_int64);

				i_context.BeginResponse();

				i_context.AddRetval(out_int64, typeof(long));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Reads a double at index 1 and passes it through unchanged.
		/// </summary>
		private static void Xml__PropertyDoubleSet_52(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				double id_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				id_value = (double) i_context.GetArg(typeof(double), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleSet(is_name, id_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns a double declared as typeof(double).
		/// </summary>
		private static void Xml__PropertyDoubleGet_53(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				double out_double;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleGet(is_name, out out_double);

				i_context.BeginResponse();

				i_context.AddRetval(out_double, typeof(double));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Both arguments are strings; the name is at 0 and the value at 1.
		/// </summary>
		private static void Xml__PropertyStringSet_54(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string is_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				is_value = (string) i_context.GetArg(typeof(string), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringSet(is_name, is_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns one string as typeof(string).
		/// </summary>
		private static void Xml__PropertyStringGet_55(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string out_string;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringGet(is_name, out out_string);

				i_context.BeginResponse();

				i_context.AddRetval(out_string, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The bool at index 1 fills "in_bool".
		/// </summary>
		private static void Xml__PropertyBooleanSet_56(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				bool ib_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ib_value = (bool) i_context.GetArg(typeof(bool), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyBooleanSet(is_name, ib_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Returns one bool as typeof(bool).
		/// </summary>
		private static void Xml__PropertyBooleanGet_57(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				bool out_bool;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyBooleanGet(is_name, out out_bool);

				i_context.BeginResponse();

				i_context.AddRetval(out_bool, typeof(bool));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// From here on, each list handler reads the list name at 0. Get, Delete and Set also read
		/// an int index at 1, and Set reads its value at 2.
		/// </summary>
		private static void Xml__PropertyIntListEmpty_58(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListEmpty(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Sizes come back as int, matching "out_int32", for the int, double and string lists
		/// alike.
		/// </summary>
		private static void Xml__PropertyIntListSize_59(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int out_int;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListSize(is_name, out out_int);

				i_context.BeginResponse();

				i_context.AddRetval(out_int, typeof(int));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The index is an int while the element comes back as long.
		/// </summary>
		private static void Xml__PropertyIntListGet_60(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				long out_int64;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListGet(is_name, ii_index, out out_int64);

				i_context.BeginResponse();

				i_context.AddRetval(out_int64, typeof(long));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The three arguments are read in fingerprint order "in_string/in_int32/in_int64": name,
		/// index, value.
		/// </summary>
		private static void Xml__PropertyIntListSet_61(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				long ii_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				ii_value = (long) i_context.GetArg(typeof(long), 2);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListSet(is_name, ii_index, ii_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyIntListDelete_62(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListDelete(is_name, ii_index);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The value is read as long at index 1; AddTail uses the same layout.
		/// </summary>
		private static void Xml__PropertyIntListAddHead_63(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				long ii_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_value = (long) i_context.GetArg(typeof(long), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListAddHead(is_name, ii_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyIntListAddTail_64(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				long ii_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_value = (long) i_context.GetArg(typeof(long), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListAddTail(is_name, ii_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// PopHead and PopTail read only the name and return nothing, so the removed element is
		/// never sent back.
		/// </summary>
		private static void Xml__PropertyIntListPopHead_65(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListPopHead(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyIntListPopTail_66(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyIntListPopTail(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The double-list handlers mirror the integer-list handlers, with double values at index 1
		/// or 2.
		/// </summary>
		private static void Xml__PropertyDoubleListEmpty_67(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListEmpty(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListSize_68(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int out_int;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListSize(is_name, out out_int);

				i_context.BeginResponse();

				i_context.AddRetval(out_int, typeof(int));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListGet_69(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				double out_double;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListGet(is_name, ii_index, out out_double);

				i_context.BeginResponse();

				i_context.AddRetval(out_double, typeof(double));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Name at 0, int index at 1 and double value at 2, following
		/// "in_string/in_int32/in_double".
		/// </summary>
		private static void Xml__PropertyDoubleListSet_70(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				double id_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				id_value = (double) i_context.GetArg(typeof(double), 2);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListSet(is_name, ii_index, id_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListDelete_71(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListDelete(is_name, ii_index);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListAddHead_72(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				double id_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				id_value = (double) i_context.GetArg(typeof(double), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListAddHead(is_name, id_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListAddTail_73(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				double id_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				id_value = (double) i_context.GetArg(typeof(double), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListAddTail(is_name, id_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListPopHead_74(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListPopHead(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyDoubleListPopTail_75(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyDoubleListPopTail(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The string-list handlers mirror the other list families, with string values.
		/// </summary>
		private static void Xml__PropertyStringListEmpty_76(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListEmpty(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyStringListSize_77(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int out_int;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListSize(is_name, out out_int);

				i_context.BeginResponse();

				i_context.AddRetval(out_int, typeof(int));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyStringListGet_78(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				string out_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListGet(is_name, ii_index, out out_value);

				i_context.BeginResponse();

				i_context.AddRetval(out_value, typeof(string));

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// Name, index and value are read at 0, 1 and 2, so two of the three arguments are strings
		/// and are told apart only by position.
		/// </summary>
		private static void Xml__PropertyStringListSet_79(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;
				string is_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				is_value = (string) i_context.GetArg(typeof(string), 2);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListSet(is_name, ii_index, is_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyStringListDelete_80(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				int ii_index;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				ii_index = (int) i_context.GetArg(typeof(int), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListDelete(is_name, ii_index);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyStringListAddHead_81(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string is_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				is_value = (string) i_context.GetArg(typeof(string), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListAddHead(is_name, is_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyStringListAddTail_82(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;
				string is_value;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				is_value = (string) i_context.GetArg(typeof(string), 1);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListAddTail(is_name, is_value);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		private static void Xml__PropertyStringListPopHead_83(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListPopHead(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}
		
		/// <summary>
		/// The last handler of the table. Like every PopHead and PopTail handler, it sends an empty
		/// response.
		/// </summary>
		private static void Xml__PropertyStringListPopTail_84(ServerObjectBase i_object, IRequest i_context)
		{
			// acquire lock
			using (new Lock(i_object.SyncRoot))
			{
				string is_name;

				is_name = (string) i_context.GetArg(typeof(string), 0);
				i_context.ReleaseArgs();

				((XProtocolObjectSkeleton)(object) i_object)._PropertyStringListPopTail(is_name);

				i_context.BeginResponse();

				// if no exception, provoque transmission
				i_context.EndAndSendResponse();
			}
		}

		
		#endregion

        /// <summary>
        /// Returns false for every request, whatever its content.
        /// </summary>
        public override Boolean EventMatcher(IRequest i_context)
        {
            return false;
        }

		// class info
		public static Server.Core.PackageManager.ClassInfo _classInfo
		{
			// Builds new objects on every read, a fresh ArrayList and a fresh ClassInfo. It
			// registers only the three struct types, each at version 1 with false, and none of the
			// list types.
			get
			{
				ArrayList udtVersions = new ArrayList();
				udtVersions.Add(new Server.Core.PackageManager.UserDefinedTypeVersion(typeof(ReferrerInfo), 1, false));
				udtVersions.Add(new Server.Core.PackageManager.UserDefinedTypeVersion(typeof(IDMappingInfo), 1, false));
				udtVersions.Add(new Server.Core.PackageManager.UserDefinedTypeVersion(typeof(ClassVersion), 1, false));
				// The ClassInfo describes typeof(XProtocolObject), not this abstract skeleton, at
				// version 1.
				return new Server.Core.PackageManager.ClassInfo(null, typeof(XProtocolObject), 1, false, udtVersions, "");
			}
		}
		
		
		//-------------------------------------------------------------
		// protected static fields
		//-------------------------------------------------------------

        protected static readonly Hashtable ms_Methods = null;
		
		
		//-------------------------------------------------------------
		// class constructor
		//-------------------------------------------------------------

        static XProtocolObjectSkeleton()
		{
			// initialize methods
			//--------------------
			ms_Methods = new Hashtable();
						
			// xml serialization/deserialization manipulation
			//----------------------------------------------
			ms_Methods.Add("_GetXml/in_eSerializationDepth/in_bool/out_string", new XRemoteMethod("_GetXml/in_eSerializationDepth/in_bool/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__GetXml_1)));
			// Each key is the method name followed by one "/in_" or "/out_" segment per parameter,
			// and the same string is given to XRemoteMethod. Hashtable.Add throws
			// ArgumentException for a key that is already present, and an exception in a static
			// constructor surfaces as TypeInitializationException, so every fingerprint must be
			// unique.
			ms_Methods.Add("_GetXmlFile/in_eSerializationDepth/in_bool/out_file", new XRemoteMethod("_GetXmlFile/in_eSerializationDepth/in_bool/out_file", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__GetXmlFile_2)));
			ms_Methods.Add("_SetXml/in_string/in_bool", new XRemoteMethod("_SetXml/in_string/in_bool", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SetXml_3)));
			ms_Methods.Add("_SetXmlKeepWeakReferences/in_string/in_bool", new XRemoteMethod("_SetXmlKeepWeakReferences/in_string/in_bool", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SetXmlKeepWeakReferences_4)));
			ms_Methods.Add("_SetXmlFile/in_file/in_bool", new XRemoteMethod("_SetXmlFile/in_file/in_bool", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SetXmlFile_5)));
			ms_Methods.Add("_SetXmlEx/in_string/in_bool/out_IDMappingList", new XRemoteMethod("_SetXmlEx/in_string/in_bool/out_IDMappingList", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SetXmlEx_6)));
			ms_Methods.Add("_SetXmlFileEx/in_file/in_bool/out_IDMappingList", new XRemoteMethod("_SetXmlFileEx/in_file/in_bool/out_IDMappingList", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SetXmlFileEx_7)));
			ms_Methods.Add("_LoadConfig/in_string", new XRemoteMethod("_LoadConfig/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__LoadConfig_8)));
			ms_Methods.Add("_LoadConfigFile/in_file", new XRemoteMethod("_LoadConfigFile/in_file", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__LoadConfigFile_9)));
			ms_Methods.Add("_SaveConfig/in_StringList/out_string", new XRemoteMethod("_SaveConfig/in_StringList/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SaveConfig_10)));
			ms_Methods.Add("_SaveConfigFile/in_StringList/out_file", new XRemoteMethod("_SaveConfigFile/in_StringList/out_file", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__SaveConfigFile_11)));
			ms_Methods.Add("_Disposed", new XRemoteMethod("_Disposed", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__Disposed_12)));
			
			// xml internal data serialization manipulation
			//---------------------------------------------
			ms_Methods.Add("_GetManagedDataXml/in_bool/out_string", new XRemoteMethod("_GetManagedDataXml/in_bool/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__GetManagedDataXml_13)));
			// One of the four kSync entries, together with _AppendListMember, _DeleteListMember
			// and _WriteFileBlock.
			ms_Methods.Add("_SetManagedDataXml/in_string", new XRemoteMethod("_SetManagedDataXml/in_string", XRemoteMethod.eMethodType.kSync, new XRemoteMethod.XRemoteMethodHandler(Xml__SetManagedDataXml_14)));
			
			// XProtocolObject factory methods
			//--------------------
			ms_Methods.Add("_GetInstantiationXml/in_string/in_string/out_string", new XRemoteMethod("_GetInstantiationXml/in_string/in_string/out_string", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml__GetInstantiationXml_15)));
			
			// delete/insert manipulation
			//------------------------------------
			ms_Methods.Add("_AppendListMember/in_string/in_string/in_string/in_guid/in_string", new XRemoteMethod("_AppendListMember/in_string/in_string/in_string/in_guid/in_string", XRemoteMethod.eMethodType.kSync, new XRemoteMethod.XRemoteMethodHandler(Xml__AppendListMember_16)));
			// kSync like _AppendListMember, while _PrefetchListMembers on the next line is
			// kDefault.
			ms_Methods.Add("_DeleteListMember/in_string/in_guid", new XRemoteMethod("_DeleteListMember/in_string/in_guid", XRemoteMethod.eMethodType.kSync, new XRemoteMethod.XRemoteMethodHandler(Xml__DeleteListMember_17)));
			ms_Methods.Add("_PrefetchListMembers/in_string/in_ObjectIdList/out_XmlList", new XRemoteMethod("_PrefetchListMembers/in_string/in_ObjectIdList/out_XmlList", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PrefetchListMembers_18)));
			
			// build info
			//--------------------
			ms_Methods.Add("_GetClassVersionList/out_ClassVersionList", new XRemoteMethod("_GetClassVersionList/out_ClassVersionList", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml__GetClassVersionList_19)));
			
			// generic services
			//--------------------
			ms_Methods.Add("GetLiveObjectCount/out_int64", new XRemoteMethod("GetLiveObjectCount/out_int64", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml_GetLiveObjectCount_20)));
			// The eight kStatic entries are exactly the handlers that take no lock and call
			// XProtocolObject statics instead of an instance member.
			ms_Methods.Add("GetLiveObjects/out_XProtocolObjectList", new XRemoteMethod("GetLiveObjects/out_XProtocolObjectList", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml_GetLiveObjects_21)));
			ms_Methods.Add("GetRegisteredObjectCount/out_int64", new XRemoteMethod("GetRegisteredObjectCount/out_int64", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml_GetRegisteredObjectCount_22)));
			
			// semantic validation
			//--------------------
			ms_Methods.Add("_Validate/in_eValidateMode", new XRemoteMethod("_Validate/in_eValidateMode", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__Validate_23)));
			
			// referrer counting
			//--------------------
			ms_Methods.Add("GetReferrers/out_ReferrerInfoList", new XRemoteMethod("GetReferrers/out_ReferrerInfoList", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml_GetReferrers_24)));
			ms_Methods.Add("GetReferrers/out_ReferrerInfoList/in_bool", new XRemoteMethod("GetReferrers/out_ReferrerInfoList/in_bool", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml_GetReferrers_25)));
			ms_Methods.Add("GetAncestor/in_string/out_XProtocolObject", new XRemoteMethod("GetAncestor/in_string/out_XProtocolObject", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml_GetAncestor_26)));
			ms_Methods.Add("GetAncestor/in_string/in_bool/out_XProtocolObject", new XRemoteMethod("GetAncestor/in_string/in_bool/out_XProtocolObject", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml_GetAncestor_27)));
			ms_Methods.Add("GetParent/in_string/in_bool/out_XProtocolObject", new XRemoteMethod("GetParent/in_string/in_bool/out_XProtocolObject", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml_GetParent_28)));
			
			// overwrite control mgmt
			//--------------------
			ms_Methods.Add("_CreateFileTransferContext/in_string/out_int64", new XRemoteMethod("_CreateFileTransferContext/in_string/out_int64", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml__CreateFileTransferContext_29)));

			//--------------------
			ms_Methods.Add("_WriteFileBlock/in_int64/in_octets", new XRemoteMethod("_WriteFileBlock/in_int64/in_octets", XRemoteMethod.eMethodType.kSync, new XRemoteMethod.XRemoteMethodHandler(Xml__WriteFileBlock_30)));
			// The in_int32 and out_octets segments correspond to the int read at index 1 and the
			// byte[] added last.
			ms_Methods.Add("_ReadFileBlock/in_int64/in_int32/out_string/out_octets", new XRemoteMethod("_ReadFileBlock/in_int64/in_int32/out_string/out_octets", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml__ReadFileBlock_31)));
			ms_Methods.Add("_CloseFileTransferContext/in_int64", new XRemoteMethod("_CloseFileTransferContext/in_int64", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(Xml__CloseFileTransferContext_32)));
			
			// lock control mgmt
			//--------------------
			ms_Methods.Add("_WriteLock/in_int32", new XRemoteMethod("_WriteLock/in_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__WriteLock_33)));
			
			// node handle level and inhibition
			//--------------------
			ms_Methods.Add("_GetThisId/out_guid", new XRemoteMethod("_GetThisId/out_guid", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__GetThisId_34)));
			// These fingerprints spell the Guid type as guid, the int as int32, the long as int64
			// and the byte array as octets.
			ms_Methods.Add("_GetPropertyObjectId/in_string/out_guid", new XRemoteMethod("_GetPropertyObjectId/in_string/out_guid", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__GetPropertyObjectId_35)));
			ms_Methods.Add("_GetPropertyObjectIdAndType/in_string/out_guid/out_string", new XRemoteMethod("_GetPropertyObjectIdAndType/in_string/out_guid/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__GetPropertyObjectIdAndType_36)));
			
			// property tree
			//--------------------
			ms_Methods.Add("_PropertyNodeInstantiate/in_string/in_string/out_guid", new XRemoteMethod("_PropertyNodeInstantiate/in_string/in_string/out_guid", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeInstantiate_37)));
			// Has the same segment order as its handler: name at 0, then the Guid at 1, then the
			// string out value.
			ms_Methods.Add("_PropertyNodeBind/in_string/in_guid/out_string", new XRemoteMethod("_PropertyNodeBind/in_string/in_guid/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeBind_38)));
			ms_Methods.Add("_PropertyNodeCharacterizationData/in_string/out_string/out_guid", new XRemoteMethod("_PropertyNodeCharacterizationData/in_string/out_string/out_guid", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeCharacterizationData_39)));
			ms_Methods.Add("_PropertyNodeListEmpty/in_string", new XRemoteMethod("_PropertyNodeListEmpty/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListEmpty_40)));
			ms_Methods.Add("_PropertyNodeListSize/in_string/out_int32", new XRemoteMethod("_PropertyNodeListSize/in_string/out_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListSize_41)));
			ms_Methods.Add("_PropertyNodeListDelete/in_string/in_int32", new XRemoteMethod("_PropertyNodeListDelete/in_string/in_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListDelete_42)));
			ms_Methods.Add("_PropertyNodeListPopHead/in_string", new XRemoteMethod("_PropertyNodeListPopHead/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListPopHead_43)));
			ms_Methods.Add("_PropertyNodeListPopTail/in_string", new XRemoteMethod("_PropertyNodeListPopTail/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListPopTail_44)));
			ms_Methods.Add("_PropertyNodeListAddHead/in_string/in_string", new XRemoteMethod("_PropertyNodeListAddHead/in_string/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListAddHead_45)));
			ms_Methods.Add("_PropertyNodeListAddTail/in_string/in_string", new XRemoteMethod("_PropertyNodeListAddTail/in_string/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListAddTail_46)));
			ms_Methods.Add("_PropertyNodeListGet/in_string/in_int32/out_string/out_string", new XRemoteMethod("_PropertyNodeListGet/in_string/in_int32/out_string/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyNodeListGet_47)));

			// node values
			//------------
			ms_Methods.Add("_PropertyIntSet/in_string/in_int64", new XRemoteMethod("_PropertyIntSet/in_string/in_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntSet_48)));
			// Setters and getters are registered in pairs, and all of them are kDefault.
			ms_Methods.Add("_PropertyIntGet/in_string/out_int64", new XRemoteMethod("_PropertyIntGet/in_string/out_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntGet_49)));
			ms_Methods.Add("_PropertyEnumSet/in_string/in_int64", new XRemoteMethod("_PropertyEnumSet/in_string/in_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyEnumSet_50)));
			ms_Methods.Add("_PropertyEnumGet/in_string/out_int64", new XRemoteMethod("_PropertyEnumGet/in_string/out_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyEnumGet_51)));
			ms_Methods.Add("_PropertyDoubleSet/in_string/in_double", new XRemoteMethod("_PropertyDoubleSet/in_string/in_double", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleSet_52)));
			ms_Methods.Add("_PropertyDoubleGet/in_string/out_double", new XRemoteMethod("_PropertyDoubleGet/in_string/out_double", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleGet_53)));
			ms_Methods.Add("_PropertyStringSet/in_string/in_string", new XRemoteMethod("_PropertyStringSet/in_string/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringSet_54)));
			ms_Methods.Add("_PropertyStringGet/in_string/out_string", new XRemoteMethod("_PropertyStringGet/in_string/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringGet_55)));
			ms_Methods.Add("_PropertyBooleanSet/in_string/in_bool", new XRemoteMethod("_PropertyBooleanSet/in_string/in_bool", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyBooleanSet_56)));
			ms_Methods.Add("_PropertyBooleanGet/in_string/out_bool", new XRemoteMethod("_PropertyBooleanGet/in_string/out_bool", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyBooleanGet_57)));
			
			// node value lists
			//------------
			ms_Methods.Add("_PropertyIntListEmpty/in_string", new XRemoteMethod("_PropertyIntListEmpty/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListEmpty_58)));
			// Each list family registers nine fingerprints, and all of them are kDefault.
			ms_Methods.Add("_PropertyIntListSize/in_string/out_int32", new XRemoteMethod("_PropertyIntListSize/in_string/out_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListSize_59)));
			ms_Methods.Add("_PropertyIntListGet/in_string/in_int32/out_int64", new XRemoteMethod("_PropertyIntListGet/in_string/in_int32/out_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListGet_60)));
			ms_Methods.Add("_PropertyIntListSet/in_string/in_int32/in_int64", new XRemoteMethod("_PropertyIntListSet/in_string/in_int32/in_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListSet_61)));
			ms_Methods.Add("_PropertyIntListDelete/in_string/in_int32", new XRemoteMethod("_PropertyIntListDelete/in_string/in_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListDelete_62)));
			ms_Methods.Add("_PropertyIntListAddHead/in_string/in_int64", new XRemoteMethod("_PropertyIntListAddHead/in_string/in_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListAddHead_63)));
			ms_Methods.Add("_PropertyIntListAddTail/in_string/in_int64", new XRemoteMethod("_PropertyIntListAddTail/in_string/in_int64", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListAddTail_64)));
			ms_Methods.Add("_PropertyIntListPopHead/in_string", new XRemoteMethod("_PropertyIntListPopHead/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListPopHead_65)));
			ms_Methods.Add("_PropertyIntListPopTail/in_string", new XRemoteMethod("_PropertyIntListPopTail/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyIntListPopTail_66)));
			ms_Methods.Add("_PropertyDoubleListEmpty/in_string", new XRemoteMethod("_PropertyDoubleListEmpty/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListEmpty_67)));
			ms_Methods.Add("_PropertyDoubleListSize/in_string/out_int32", new XRemoteMethod("_PropertyDoubleListSize/in_string/out_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListSize_68)));
			ms_Methods.Add("_PropertyDoubleListGet/in_string/in_int32/out_double", new XRemoteMethod("_PropertyDoubleListGet/in_string/in_int32/out_double", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListGet_69)));
			ms_Methods.Add("_PropertyDoubleListSet/in_string/in_int32/in_double", new XRemoteMethod("_PropertyDoubleListSet/in_string/in_int32/in_double", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListSet_70)));
			ms_Methods.Add("_PropertyDoubleListDelete/in_string/in_int32", new XRemoteMethod("_PropertyDoubleListDelete/in_string/in_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListDelete_71)));
			ms_Methods.Add("_PropertyDoubleListAddHead/in_string/in_double", new XRemoteMethod("_PropertyDoubleListAddHead/in_string/in_double", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListAddHead_72)));
			ms_Methods.Add("_PropertyDoubleListAddTail/in_string/in_double", new XRemoteMethod("_PropertyDoubleListAddTail/in_string/in_double", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListAddTail_73)));
			ms_Methods.Add("_PropertyDoubleListPopHead/in_string", new XRemoteMethod("_PropertyDoubleListPopHead/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListPopHead_74)));
			ms_Methods.Add("_PropertyDoubleListPopTail/in_string", new XRemoteMethod("_PropertyDoubleListPopTail/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyDoubleListPopTail_75)));
			ms_Methods.Add("_PropertyStringListEmpty/in_string", new XRemoteMethod("_PropertyStringListEmpty/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListEmpty_76)));
			ms_Methods.Add("_PropertyStringListSize/in_string/out_int32", new XRemoteMethod("_PropertyStringListSize/in_string/out_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListSize_77)));
			ms_Methods.Add("_PropertyStringListGet/in_string/in_int32/out_string", new XRemoteMethod("_PropertyStringListGet/in_string/in_int32/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListGet_78)));
			ms_Methods.Add("_PropertyStringListSet/in_string/in_int32/in_string", new XRemoteMethod("_PropertyStringListSet/in_string/in_int32/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListSet_79)));
			ms_Methods.Add("_PropertyStringListDelete/in_string/in_int32", new XRemoteMethod("_PropertyStringListDelete/in_string/in_int32", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListDelete_80)));
			ms_Methods.Add("_PropertyStringListAddHead/in_string/in_string", new XRemoteMethod("_PropertyStringListAddHead/in_string/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListAddHead_81)));
			ms_Methods.Add("_PropertyStringListAddTail/in_string/in_string", new XRemoteMethod("_PropertyStringListAddTail/in_string/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListAddTail_82)));
			ms_Methods.Add("_PropertyStringListPopHead/in_string", new XRemoteMethod("_PropertyStringListPopHead/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListPopHead_83)));
			ms_Methods.Add("_PropertyStringListPopTail/in_string", new XRemoteMethod("_PropertyStringListPopTail/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(Xml__PropertyStringListPopTail_84)));
			
            // initialize metaschema
			//----------------------
			ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XProtocolObjectSkeleton));
            // Must run after the metadata map is assigned, since the map is passed in here. The
            // schema describes typeof(XProtocolObject), and the schema property returns this
            // single instance for every object.
            ms_metaSchema = new SchemaNode(typeof(XProtocolObject), ms_propertyMetadataMap);
		}

	}
}
