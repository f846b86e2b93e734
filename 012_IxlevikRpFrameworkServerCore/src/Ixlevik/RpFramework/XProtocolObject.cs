/*
 * Implements the server side of a remote object protocol: finding referrers and ancestors, taking
 * write locks, moving object state as XML to and from clients, loading and saving configurations,
 * validation, typed property and list access by name, block-wise file transfer, and live-object
 * counts. Most methods are thin adapters that turn base-class helpers such as GetReferences,
 * GetObjectList, GetManagedXML and Foreach into out-parameter results. The client sync mutators
 * share one ExecContext sequence: set ChannelWriteLock and DelayEvents, report the client change,
 * mutate, clear the flag, then Flush. The XML import methods hold the SyncRoot lock and disable
 * events before they deserialize. File transfers are addressed by a numeric context id from
 * creation until the context is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Server.Core;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework
{
	/// <summary>
	/// Concrete implementation of the operations the skeleton declares as overridable, plus static
	/// helpers that do not need an instance.
	/// </summary>
	public class XProtocolObject : XProtocolObjectSkeleton
	{
		public XProtocolObject()
		{
		}

		/// <summary>
		/// Builds a new list on every call from GetReferences(). Entries with a null Referrer are
		/// skipped, so the list can be shorter than refs. Each kept entry pairs the referrer's
		/// objectId with the property name it refers through.
		/// </summary>
		public override void GetReferrers(out XProtocolObjectSkeleton.ReferrerInfoList o_referrerList)
		{
			o_referrerList = new XProtocolObjectSkeleton.ReferrerInfoList();
			ServerObjectBase.ReferenceInfo[] refs = GetReferences();

			foreach (ServerObjectBase.ReferenceInfo reference in refs)
			{
				// There might be weak references this way, but don't care for them for now, 
				// no-one wants them
				if (reference.Referrer != null)
				{
					XProtocolObjectSkeleton.ReferrerInfo referrerInfo = new XProtocolObjectSkeleton.ReferrerInfo();
					referrerInfo.referrer = reference.Referrer.objectId;
					referrerInfo.propertyName = reference.PropertyName;
					o_referrerList.Add(referrerInfo);
				}
			}
		}

		/// <summary>
		/// Same as the parameterless overload, except that i_includeWeak is passed on to
		/// GetReferences. Null-referrer entries are still dropped.
		/// </summary>
		public override void GetReferrers(out XProtocolObjectSkeleton.ReferrerInfoList o_referrerList, bool i_includeWeak)
		{
			o_referrerList = new XProtocolObjectSkeleton.ReferrerInfoList();
			ServerObjectBase.ReferenceInfo[] refs = GetReferences(i_includeWeak);

			foreach (ServerObjectBase.ReferenceInfo reference in refs)
			{
				// There might be weak references this way, but don't care for them for now, 
				// no-one wants them
				if (reference.Referrer != null)
				{
					XProtocolObjectSkeleton.ReferrerInfo referrerInfo = new XProtocolObjectSkeleton.ReferrerInfo();
					referrerInfo.referrer = reference.Referrer.objectId;
					referrerInfo.propertyName = reference.PropertyName;
					o_referrerList.Add(referrerInfo);
				}
			}
		}

		/// <summary>
		/// The `as` cast yields null both when no ancestor of the resolved type exists and when the
		/// ancestor is not an XProtocolObject. Either case falls back to the server root, unlike
		/// the internal overload below.
		/// </summary>
		public override void GetAncestor(string i_type, out XProtocolObject o_ancestor)
		{
			Type type;

			type = PackageManager.GetType(i_type);
			o_ancestor = GetAncestor(type) as XProtocolObject;
			if (o_ancestor == null)
			{
				o_ancestor = XPServerRemote.Server;	// Orfeu interface wants the server root if we can't find an ancestor known to serializer
			}
		}
		
		/// <summary>
		/// No fallback here: o_ancestor stays null when nothing is found or the match is not an
		/// XProtocolObject.
		/// </summary>
		internal override void GetAncestor(string i_type, bool includeWeakRefs, out XProtocolObject o_ancestor)
		{
			Type type;

			type = PackageManager.GetType(i_type);
			o_ancestor = GetAncestor(type, includeWeakRefs) as XProtocolObject;
		}
		
		/// <summary>
		/// Same resolution as the internal GetAncestor, but asks for the direct parent of the given
		/// type. The result is null on a miss.
		/// </summary>
		internal override void GetParent(string i_type, bool includeWeakRefs, out XProtocolObject o_ancestor)
		{
			Type type;

			type = PackageManager.GetType(i_type);
			o_ancestor = GetParent(type, includeWeakRefs) as XProtocolObject;
		}

		
		/// <summary>
		/// The lock attempt runs inside an Unlock scope on SyncRoot, which is disposed when the
		/// block ends, including when it throws. Only a kFailed result raises an error. The
		/// exception carries this object's type name and id, the requesting channel's owner id, and
		/// the owner id reported back by Lock.
		/// </summary>
		internal override void _WriteLock(int i_timeout)
		{
			using (Unlock ulock = new Unlock(SyncRoot))
			{
				ExecContext context = ExecContext.CurrentContext;
				IWriteOwner lockOwner;

				if (Lock(context.Channel, out lockOwner, i_timeout) == WriteLockable.eLockResult.kFailed)
				{
					throw new ServerException("Aptixia.TestServer.FailedToGetWriteLock", typeName, objectId, 
						context.Channel.LockOwnerId, lockOwner.LockOwnerId);
				}
			}
		}

		/// <summary>
		/// Produces one ClassVersion per record from PackageManager. The type is translated to its
		/// serializer name, while version and serverInstantiate are copied unchanged. An empty
		/// record array gives an empty list.
		/// </summary>
		internal static void _GetClassVersionList(out XProtocolObjectSkeleton.ClassVersionList versionList)
		{
			PackageManager.UserDefinedTypeVersion[] versions = PackageManager.GetClassVersionList();

			versionList = new XProtocolObjectSkeleton.ClassVersionList();
			XProtocolObjectSkeleton.ClassVersion versionInfo;
			foreach (PackageManager.UserDefinedTypeVersion version in versions)
			{
				versionInfo = new XProtocolObjectSkeleton.ClassVersion();
				versionInfo.name = XmlManagedSerializer.Instance.GetIxlevikTypeName(version.type);
				versionInfo.version = version.version;
				versionInfo.serverInstantiate = version.serverInstantiate;
				versionList.Add(versionInfo);
			}
		}

		/// <summary>
		/// The TraceEnabled check comes before Log.Trace, so the message is only formatted when
		/// TRACE_SYNC tracing is on. isDeep is passed straight to GetManagedXML.
		/// </summary>
		internal override void _GetManagedDataXml(bool isDeep, out string xml)
		{
			if (Log.TraceEnabled("TRACE_SYNC"))
				Log.Trace("TRACE_SYNC", "Srv Fetch data {0}:{1}", GetType().Name, objectId);
			xml = this.GetManagedXML(isDeep);
		}

		/// <summary>
		/// Unregisters this object from the calling channel first, then fully releases any lock
		/// that same channel holds on it.
		/// </summary>
		internal override void _Disposed()
		{
			ExecContext context = ExecContext.CurrentContext;

			context.Channel.UnregisterObject(this);
			FullReleaseLock(context.Channel);
		}

		/// <summary>
		/// Applies client-sent XML to this object while the channel write flag is set and events
		/// are delayed.
		/// </summary>
		internal override void _SetManagedDataXml(string xml)
		{
			if (Log.TraceEnabled("TRACE_SYNC"))
				Log.Trace("TRACE_SYNC", "Srv Flush data {0}:{1}", GetType().Name, objectId);

			ExecContext context = ExecContext.CurrentContext;
			try
			{
				context.ChannelWriteLock = true;
				context.DelayEvents = true;
				context.ReportChangedByClient(this);
				// Guid.Empty is passed as the id argument here, whereas _AppendListMember passes
				// the client's object id.
				SetManagedXML(xml, System.Guid.Empty);
				context.ChannelWriteLock = false;
			}
			catch
			{
				// On any failure, a single ChangeEvent carrying this object's id is emitted before
				// the exception is rethrown unchanged.
				context.Channel.EmitOneEvent(ExecContext.ChangeEvent, new object[] { this.objectId });
				throw;
			}
			finally
			{
				// The finally block runs on success and failure alike: the flag is cleared, the
				// channel's lock is fully released, and the context is flushed.
				context.ChannelWriteLock = false;
				FullReleaseLock(context.Channel);
				context.Flush();
			}
		}

		/// <summary>
		/// Appends an object described by client XML to the named object list, using the same
		/// ExecContext sequence as _DeleteListMember.
		/// </summary>
		internal override void _AppendListMember(string listName, string typeName, string version, Guid clientObjectId, string xml)
		{
			ExecContext context = ExecContext.CurrentContext;

			context.ChannelWriteLock = true;
			context.DelayEvents = true;
			context.ReportChangedByClient(this);

			PropertyObjectList objectList = GetObjectList(listName);
			// If the broker already knows clientObjectId, that object is reused. Otherwise a new
			// object is created from typeName. Either way, the XML is then applied with
			// clientObjectId.
			ServerObjectBase obj = ServerObjectBroker.GetObject(clientObjectId);
			if (obj == null)
			{
				obj = PackageManager.CreateObject(typeName);
			}
			// WARNING: This might create ServerExceptions
			obj.SetManagedXML(xml, clientObjectId);
			// Add comes after SetManagedXML, so an object whose XML fails to apply is never added
			// to the list.
			objectList.Add(obj);

			context.ChannelWriteLock = false;
			context.Flush();
		}

		/// <summary>
		/// Removes the member with the given id from the named list inside the usual write-flag,
		/// delayed-event and Flush sequence.
		/// </summary>
		internal override void _DeleteListMember(string listName, Guid id)
		{
			ExecContext context = ExecContext.CurrentContext;

			context.ChannelWriteLock = true;
			context.DelayEvents = true;
			context.ReportChangedByClient(this);

			PropertyObjectList objectList = GetObjectList(listName);
			objectList.RemoveById(id);

			context.ChannelWriteLock = false;
			context.Flush();
		}

		/// <summary>
		/// Returns one deep XML string per requested id, in idList order. Each id is turned into a
		/// position with IndexOf and then fetched by index. An empty idList gives an empty xmlList.
		/// </summary>
		internal override void _PrefetchListMembers(string listName, XProtocolObjectSkeleton.ObjectIdList idList, out XProtocolObjectSkeleton.XmlList xmlList)
		{
			int index;
			PropertyObjectList objectList = GetObjectList(listName);
			xmlList = new XProtocolObjectSkeleton.XmlList();
			ServerObjectBase obj;
			foreach (Guid id in idList)
			{
				index = objectList.IndexOf(id);
				obj = objectList[index];
				xmlList.Add(obj.GetManagedXML(true));
			}
		}

		/// <summary>
		/// Serializes while holding the SyncRoot lock, so the XML is produced under this object's
		/// lock.
		/// </summary>
		public override void _GetXml(XProtocolObjectSkeleton.eSerializationDepth i_depth, bool i_forPersistentStorage, out string o_xml)
		{
			using (new Lock(SyncRoot))
			{
				o_xml = GetInternalXML(i_depth, i_forPersistentStorage); // Includes transient
			}
		}

		/// <summary>
		/// Same as _GetXml, but the stream is wrapped in a FileDownloadContext. _ReadFileBlock
		/// finds download contexts by id and reads them in chunks.
		/// </summary>
		public override void _GetXmlFile(XProtocolObjectSkeleton.eSerializationDepth i_depth, bool i_forPersistentStorage, out FileTransferContext o_xml)
		{
			using (new Lock(SyncRoot))
			{
				Stream xmlFileStream;
				xmlFileStream = GetInternalXMLStream(i_depth, i_forPersistentStorage);
				o_xml = new FileDownloadContext(xmlFileStream);
			}
		}

		/// <summary>
		/// Disables events on the current context, then deserializes with a plain
		/// DeserializationContext. i_copy is passed through unchanged.
		/// </summary>
		public override void _SetXml(string i_xml, bool i_copy)
		{
			using (new Lock(SyncRoot))
			{
				ExecContext context = ExecContext.CurrentContext;
				context.DisableEvents = true;
				DeserializationContext deserializationContext = new DeserializationContext(XmlManagedSerializer.Instance, i_copy);
				setXML(deserializationContext, i_xml);
			}
		}

		/// <summary>
		/// Differs from _SetXml only in the deserialization context: a ResolveWeakReferencesContext
		/// is used instead of the plain one.
		/// </summary>
		public override void _SetXmlKeepWeakReferences(string i_xml, bool i_copy)
		{
			using (new Lock(SyncRoot))
			{
				ExecContext context = ExecContext.CurrentContext;
				context.DisableEvents = true;
				DeserializationContext deserializationContext = new ResolveWeakReferencesContext(XmlManagedSerializer.Instance, i_copy);
				setXML(deserializationContext, i_xml);
			}
		}

		/// <summary>
		/// The transfer context is cast to FileUploadContext, the kind that
		/// _CreateFileTransferContext makes and _WriteFileBlock writes to. Deserialization reads
		/// from that context's file path.
		/// </summary>
		public override void _SetXmlFile(FileTransferContext i_xml, bool i_copy)
		{
			using (new Lock(SyncRoot))
			{
				ExecContext context = ExecContext.CurrentContext;
				context.DisableEvents = true;
				DeserializationContext deserializationContext = new DeserializationContext(XmlManagedSerializer.Instance, i_copy);
				FileUploadContext uploadContext = i_xml as FileUploadContext;
				setXMLStream(deserializationContext, uploadContext.GetFilePath());
			}
		}

		/// <summary>
		/// After deserializing, reports only the objects whose id changed. Each dictionary key
		/// becomes oldID, and the resulting object's objectId becomes newID. Example: XML id A
		/// loaded as an object with id B yields one entry {A, B}. An id kept as is yields nothing,
		/// so the list is empty when no ids changed.
		/// </summary>
		public override void _SetXmlEx(string i_xml, bool i_copy, out XProtocolObjectSkeleton.IDMappingList o_mapping)
		{
			using (new Lock(SyncRoot))
			{
				ExecContext context = ExecContext.CurrentContext;
				context.DisableEvents = true;
				DeserializationContext desContext = new DeserializationContext(XmlManagedSerializer.Instance, i_copy);
				setXML(desContext, i_xml);
				o_mapping = new XProtocolObjectSkeleton.IDMappingList();
				foreach (KeyValuePair<Guid, ServerObjectBase> pair in desContext.DeserializedObjects)
				{
					XProtocolObjectSkeleton.IDMappingInfo info = new XProtocolObjectSkeleton.IDMappingInfo();
					if (pair.Key != pair.Value.objectId)
					{
						info.oldID = pair.Key;
						info.newID = pair.Value.objectId;
						o_mapping.Add(info);
					}
				}
			}
		}

		/// <summary>
		/// File-based counterpart of _SetXmlEx, with the same path lookup as _SetXmlFile and the
		/// same changed-id mapping.
		/// </summary>
		public override void _SetXmlFileEx(FileTransferContext i_xml, bool i_copy, out XProtocolObjectSkeleton.IDMappingList o_mapping)
		{
			using (new Lock(SyncRoot))
			{
				ExecContext context = ExecContext.CurrentContext;
				context.DisableEvents = true;
				DeserializationContext desContext = new DeserializationContext(XmlManagedSerializer.Instance, i_copy);
				FileUploadContext uploadContext = i_xml as FileUploadContext;
				setXMLStream(desContext, uploadContext.GetFilePath());
				o_mapping = new XProtocolObjectSkeleton.IDMappingList();
				foreach (KeyValuePair<Guid, ServerObjectBase> pair in desContext.DeserializedObjects)
				{
					XProtocolObjectSkeleton.IDMappingInfo info = new XProtocolObjectSkeleton.IDMappingInfo();
					if (pair.Key != pair.Value.objectId)
					{
						info.oldID = pair.Key;
						info.newID = pair.Value.objectId;
						o_mapping.Add(info);
					}
				}
			}
		}
		
		/// <summary>
		/// Foreach callback that disposes every visited object except this one. It always returns
		/// true.
		/// </summary>
		private bool ForeachDispose(ServerObjectBase i_obj)
		{
			if (i_obj != this)
				i_obj.Dispose();
			return true;
		}

		/// <summary>
		/// Before the saved configuration is applied, objects reached through Foreach are disposed.
		/// The walk starts with a fresh generations table, excludes self, skips
		/// RuntimeOnlyAttribute members and is filtered by XProtocolObject. Disposal must finish
		/// first, because _SetXml then rebuilds the state with i_copy false.
		/// </summary>
		public override void _LoadConfig(string i_savedConfig)
		{
			Hashtable foreachGenerations = new Hashtable();
			bool includeSelf = false;
			Type[] excludedAttributes = new Type[] { typeof(RuntimeOnlyAttribute) };

			// Destroy all resources owned by this.
			Foreach(foreachGenerations, includeSelf, excludedAttributes, typeof(XProtocolObject), 
				new ServerObjectBase.ForeachHandler(this.ForeachDispose));
			_SetXml(i_savedConfig, false);
		}

		/// <summary>
		/// Same dispose-then-load order as _LoadConfig, with the configuration taken from an
		/// uploaded file through _SetXmlFile.
		/// </summary>
		public override void _LoadConfigFile(FileTransferContext i_savedConfig)
		{
			Hashtable foreachGenerations = new Hashtable();
			bool includeSelf = false;
			Type[] excludedAttributes = new Type[] { typeof(RuntimeOnlyAttribute) };

			// Destroy all resources owned by this.
			Foreach(foreachGenerations, includeSelf, excludedAttributes, typeof(XProtocolObject),
				new ServerObjectBase.ForeachHandler(this.ForeachDispose));
			_SetXmlFile(i_savedConfig, false);
		}

		/// <summary>
		/// Serializes at kDeep depth, skipping every property named in i_excludeList. An empty list
		/// excludes nothing.
		/// </summary>
		public override void _SaveConfig(XProtocolObjectSkeleton.StringList i_excludeList, out string o_xml)
		{
			SerializationContext context = new SerializationContext(
				XmlManagedSerializer.Instance, XProtocolObjectSkeleton.eSerializationDepth.kDeep, false, true);

			foreach (string propertyName in i_excludeList)
			{
				context.ExcludeProperty(propertyName);
			}
			o_xml = getXML(context);
		}

		/// <summary>
		/// Builds the same deep, filtered context as _SaveConfig, but returns the XML stream
		/// wrapped in a download context for block reads.
		/// </summary>
		public override void _SaveConfigFile(XProtocolObjectSkeleton.StringList i_excludeList, out FileTransferContext o_xml)
		{
			SerializationContext context = new SerializationContext(
				XmlManagedSerializer.Instance, XProtocolObjectSkeleton.eSerializationDepth.kDeep, false, true);

			foreach (string propertyName in i_excludeList)
			{
				context.ExcludeProperty(propertyName);
			}
			o_xml = new FileDownloadContext(getXMLStream(context));
		}
		
		/// <summary>
		/// Creates a temporary object of the named type, captures its deep XML and disposes it. The
		/// caller receives the XML of a freshly created instance, and no object is kept.
		/// ChannelWriteLock is set before the object is created.
		/// </summary>
		internal static void _GetInstantiationXml(string i_typeName, string i_version, 
			out string o_xml)
		{
			ExecContext context = ExecContext.CurrentContext;

			context.ChannelWriteLock = true;
			ServerObjectBase tempObject = PackageManager.CreateObject(i_typeName);
			o_xml = tempObject.GetManagedXML(true);
			tempObject.Dispose();
		}

		internal override void _GetThisId(out Guid o_id)
		{
			o_id = objectId;
		}

		/// <summary>
		/// Returns Guid.Empty when the property holds no object.
		/// </summary>
		internal override void _GetPropertyObjectId(string i_name, out Guid o_id)
		{
			o_id = Guid.Empty;
			ServerObjectBase obj = GetObject(i_name);
			if (obj != null)
				o_id = obj.objectId;
		}

		/// <summary>
		/// When the property holds no object, o_type is an empty string and o_id is Guid.Empty.
		/// </summary>
		internal override void _GetPropertyObjectIdAndType(string i_name, out Guid o_id, out string o_type)
		{
			o_type = "";
			o_id = Guid.Empty;
			ServerObjectBase obj = GetObject(i_name);
			if (obj != null)
			{
				o_id = obj.objectId;
				o_type = obj.typeName;
			}
		}

		/// <summary>
		/// Foreach callback object that runs OnValidate on each visited object with the configured
		/// mode and records each failure as a ServerException.
		/// </summary>
		public class Validator
		{
			/// <summary>
			/// Every failure is recorded before the collect flag is checked. A ServerException is
			/// rethrown as is. A schema validation error is wrapped in a ValidationException, and
			/// any other exception goes through WrapSystemException. When collecting, the walk goes
			/// on, because true is returned.
			/// </summary>
			internal bool OnForeach(ServerObjectBase i_obj)
			{
				try
				{
					(i_obj as XProtocolObject).OnValidate(m_mode);
				}
				catch (ServerException se)
				{
					m_errors.Add(se);
					if (!m_collect) throw;
				}
				catch (Ixlevik.RpFramework.Metaschema.SchemaValidationException sve)
				{
					ValidationException se = new ValidationException(sve);
					m_errors.Add(se);
					if (!m_collect) throw se;
				}
				catch (Exception e)
				{
					ServerException se = ServerException.WrapSystemException(e);
					m_errors.Add(se);
					if (!m_collect) throw se;
				}
				return true;
			}

			/// <summary>
			/// kDefaultValidation applies unless the internal constructor supplies another mode.
			/// </summary>
			private XProtocolObjectSkeleton.eValidateMode m_mode = XProtocolObjectSkeleton.eValidateMode.kDefaultValidation;
			private bool m_collect;
			/// <summary>
			/// Failures are stored in the order the objects were visited.
			/// </summary>
			private ArrayList m_errors = new ArrayList();

			public Validator(bool i_collect)
			{
				m_collect = i_collect;
			}

			internal Validator(bool i_collect, XProtocolObjectSkeleton.eValidateMode i_mode)
				: this(i_collect)
			{
				m_mode = i_mode;
			}

			public bool Collect { get { return m_collect; } }
			/// <summary>
			/// Each read copies the recorded failures into a new typed array.
			/// </summary>
			public ServerException[] Errors { get { return (ServerException[])m_errors.ToArray(typeof(ServerException)); } }
		}

		/// <summary>
		/// Uses a non-collecting Validator, so the first failing object ends the walk and its
		/// exception reaches the caller.
		/// </summary>
		public override void _Validate(XProtocolObjectSkeleton.eValidateMode i_mode)
		{
			Validator validator = new Validator(false, i_mode);			// Always throw on error
			Foreach(true, typeof(XProtocolObject), new ServerObjectBase.ForeachHandler(validator.OnForeach));
		}

		/// <summary>
		/// Does nothing here, so an object passes validation unless a subclass overrides this hook
		/// and throws.
		/// </summary>
		protected virtual void OnValidate(XProtocolObjectSkeleton.eValidateMode i_mode)
		{
		}

		/// <summary>
		/// Resolves i_type within this object's own assembly, unlike GetAncestor's name-only
		/// lookup. Both the type and the created object are asserted non-null. The new object is
		/// then assigned to the property, and its id is returned.
		/// </summary>
		internal override void _PropertyNodeInstantiate(string i_name, string i_type, out Guid o_id)
		{
			Type type = PackageManager.GetType(this.GetType().Assembly, i_type);
			Assert.Verify(type != null, "Unknown type: {0}", i_type);
			ServerObjectBase obj = PackageManager.CreateObject(type);
			Assert.Verify(obj != null);
			SetObject(i_name, obj);
			o_id = obj.objectId;
		}

		/// <summary>
		/// Binds an existing object, found by id through the broker, to the property and reports
		/// its type name.
		/// </summary>
		internal override void _PropertyNodeBind(string i_name, Guid i_id, out string o_type)
		{
			ServerObjectBase obj = ServerObjectBroker.GetObject(i_id);
			SetObject(i_name, obj);
			o_type = obj.typeName;
		}

		/// <summary>
		/// Same lookup and empty defaults as _GetPropertyObjectIdAndType, returned in a different
		/// parameter order.
		/// </summary>
		internal override void _PropertyNodeCharacterizationData(string i_name, out string o_type, out Guid o_id)
		{
			o_type = "";			// Fail to Orfeu as an empty node
			o_id = Guid.Empty;
			ServerObjectBase obj = GetObject(i_name);
			if (obj != null)
			{
				o_id = obj.objectId;
				o_type = obj.typeName;
			}
		}

		/// <summary>
		/// The scalar accessors forward to the base typed getters and setters by property name.
		/// Integers and enums travel as long, so the base helpers decide the range checks.
		/// </summary>
		internal override void _PropertyIntSet(string i_name, long i_value)
		{
			SetInt(i_name, i_value);
		}
		
		internal override void _PropertyIntGet(string i_name, out long o_value)
		{
			o_value = GetInt(i_name);
		}

		internal override void _PropertyEnumSet(string i_name, long i_value)
		{
			SetEnum(i_name, i_value);
		}

		internal override void _PropertyEnumGet(string i_name, out long o_value)
		{
			o_value = GetEnum(i_name);
		}

		internal override void _PropertyDoubleSet(string i_name, double i_value)
		{
			SetDouble(i_name, i_value);
		}

		internal override void _PropertyDoubleGet(string i_name, out double o_value)
		{
			o_value = GetDouble(i_name);
		}

		internal override void _PropertyStringSet(string i_name, string i_value)
		{
			SetString(i_name, i_value);
		}

		internal override void _PropertyStringGet(string i_name, out string o_value)
		{
			o_value = GetString(i_name);
		}

		internal override void _PropertyBooleanSet(string i_name, bool i_value)
		{
			SetBoolean(i_name, i_value);
		}

		internal override void _PropertyBooleanGet(string i_name, out bool o_value)
		{
			o_value = GetBoolean(i_name);
		}

		/// <summary>
		/// The node-list operations fetch the named PropertyObjectList on every call. Pop
		/// operations remove index 0 or Count - 1.
		/// </summary>
		internal override void _PropertyNodeListEmpty(string i_name)
		{
			PropertyObjectList list = GetObjectList(i_name);
			list.Clear();
		}

		internal override void _PropertyNodeListSize(string i_name, out int o_size)
		{
			PropertyObjectList list = GetObjectList(i_name);
			o_size = list.Count;
		}

		internal override void _PropertyNodeListDelete(string i_name, int i_index)
		{
			PropertyObjectList list = GetObjectList(i_name);
			list.RemoveAt(i_index);
		}

		internal override void _PropertyNodeListPopHead(string i_name)
		{
			PropertyObjectList list = GetObjectList(i_name);
			list.RemoveAt(0);
		}

		internal override void _PropertyNodeListPopTail(string i_name)
		{
			PropertyObjectList list = GetObjectList(i_name);
			list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Creates a fresh object of the given type, resolved in this assembly, and inserts it at
		/// position 0. Its id is not returned, so callers read it back with _PropertyNodeListGet.
		/// </summary>
		internal override void _PropertyNodeListAddHead(string i_name, string i_type)
		{
			Type type = PackageManager.GetType(this.GetType().Assembly, i_type);
			Assert.Verify(type != null, "Unknown type: {0}", i_type);
			ServerObjectBase obj = PackageManager.CreateObject(type);
			Assert.Verify(obj != null);
			PropertyObjectList list = GetObjectList(i_name);
			list.Insert(0, obj);
		}

		/// <summary>
		/// Same creation steps as _PropertyNodeListAddHead, but the new object is appended at the
		/// end.
		/// </summary>
		internal override void _PropertyNodeListAddTail(string i_name, string i_type)
		{
			Type type = PackageManager.GetType(this.GetType().Assembly, i_type);
			Assert.Verify(type != null, "Unknown type: {0}", i_type);
			ServerObjectBase obj = PackageManager.CreateObject(type);
			Assert.Verify(obj != null);
			PropertyObjectList list = GetObjectList(i_name);
			list.Add(obj);
		}

		/// <summary>
		/// The id is returned as a string through XmlConvert.ToString, unlike the Guid
		/// out-parameters of the other property calls.
		/// </summary>
		internal override void _PropertyNodeListGet(string i_name, int i_index, out string o_type, out string o_id)
		{
			PropertyObjectList list = GetObjectList(i_name);
			ServerObjectBase obj = list[i_index];
			o_id = System.Xml.XmlConvert.ToString(obj.objectId);
			o_type = obj.typeName;
		}

		/// <summary>
		/// Integer list operations mirror the node-list ones, holding long values. Set replaces the
		/// value at an index, while AddHead and AddTail insert.
		/// </summary>
		internal override void _PropertyIntListEmpty(string i_name)
		{
			PropertyIntList list = GetIntList(i_name);
			list.Clear();
		}

		internal override void _PropertyIntListSize(string i_name, out int o_size)
		{
			PropertyIntList list = GetIntList(i_name);
			o_size = list.Count;
		}

		internal override void _PropertyIntListGet(string i_name, int i_index, out long o_value)
		{
			PropertyIntList list = GetIntList(i_name);
			o_value = list[i_index];
		}

		internal override void _PropertyIntListSet(string i_name, int i_index, long i_value)
		{
			PropertyIntList list = GetIntList(i_name);
			list[i_index] = i_value;
		}

		internal override void _PropertyIntListDelete(string i_name, int i_index)
		{
			PropertyIntList list = GetIntList(i_name);
			list.RemoveAt(i_index);
		}

		internal override void _PropertyIntListAddHead(string i_name, long i_value)
		{
			PropertyIntList list = GetIntList(i_name);
			list.Insert(0, i_value);
		}

		internal override void _PropertyIntListAddTail(string i_name, long i_value)
		{
			PropertyIntList list = GetIntList(i_name);
			list.Add(i_value);
		}

		internal override void _PropertyIntListPopHead(string i_name)
		{
			PropertyIntList list = GetIntList(i_name);
			list.RemoveAt(0);
		}

		internal override void _PropertyIntListPopTail(string i_name)
		{
			PropertyIntList list = GetIntList(i_name);
			list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Double list operations follow the same pattern as the integer list ones, holding double
		/// values.
		/// </summary>
		internal override void _PropertyDoubleListEmpty(string i_name)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list.Clear();
		}

		internal override void _PropertyDoubleListSize(string i_name, out int o_size)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			o_size = list.Count;
		}

		internal override void _PropertyDoubleListGet(string i_name, int i_index, out double o_value)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			o_value = list[i_index];
		}

		internal override void _PropertyDoubleListSet(string i_name, int i_index, double i_value)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list[i_index] = i_value;
		}

		internal override void _PropertyDoubleListDelete(string i_name, int i_index)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list.RemoveAt(i_index);
		}

		internal override void _PropertyDoubleListAddHead(string i_name, double i_value)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list.Insert(0, i_value);
		}

		internal override void _PropertyDoubleListAddTail(string i_name, double i_value)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list.Add(i_value);
		}

		internal override void _PropertyDoubleListPopHead(string i_name)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list.RemoveAt(0);
		}

		internal override void _PropertyDoubleListPopTail(string i_name)
		{
			PropertyDoubleList list = GetDoubleList(i_name);
			list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// String list operations follow the same pattern, holding string values.
		/// </summary>
		internal override void _PropertyStringListEmpty(string i_name)
		{
			PropertyStringList list = GetStringList(i_name);
			list.Clear();
		}

		internal override void _PropertyStringListSize(string i_name, out int o_size)
		{
			PropertyStringList list = GetStringList(i_name);
			o_size = list.Count;
		}

		internal override void _PropertyStringListGet(string i_name, int i_index, out string o_value)
		{
			PropertyStringList list = GetStringList(i_name);
			o_value = list[i_index];
		}

		internal override void _PropertyStringListSet(string i_name, int i_index, string i_value)
		{
			PropertyStringList list = GetStringList(i_name);
			list[i_index] = i_value;
		}

		internal override void _PropertyStringListDelete(string i_name, int i_index)
		{
			PropertyStringList list = GetStringList(i_name);
			list.RemoveAt(i_index);
		}

		internal override void _PropertyStringListAddHead(string i_name, string i_value)
		{
			PropertyStringList list = GetStringList(i_name);
			list.Insert(0, i_value);
		}

		internal override void _PropertyStringListAddTail(string i_name, string i_value)
		{
			PropertyStringList list = GetStringList(i_name);
			list.Add(i_value);
		}

		internal override void _PropertyStringListPopHead(string i_name)
		{
			PropertyStringList list = GetStringList(i_name);
			list.RemoveAt(0);
		}

		internal override void _PropertyStringListPopTail(string i_name)
		{
			PropertyStringList list = GetStringList(i_name);
			list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Creates an upload context for the named source and returns its id. Later block writes
		/// and the final close address the context by this id.
		/// </summary>
		internal static void _CreateFileTransferContext(string source, 
			out long o_id)
		{
			FileTransferContext context = new FileUploadContext(source);
			o_id = context.id;
		}

		/// <summary>
		/// Looks the context up by id as an upload and appends this block's bytes to it.
		/// </summary>
		internal override void _WriteFileBlock(long i_id, byte[] i_data)
		{
			FileUploadContext context = FileTransferContext.FindContext(i_id) as FileUploadContext;
			context.Write(i_data);
		}

		/// <summary>
		/// Looks the context up by id as a download and returns its source along with the next
		/// block, read with an i_maxBytes limit.
		/// </summary>
		internal static void _ReadFileBlock(long i_id, int i_maxBytes, 
			out string o_source, out byte[] o_data)
		{
			FileDownloadContext context = FileTransferContext.FindContext(i_id) 
				as FileDownloadContext;
			o_source = context.Source;
			o_data = context.Read(i_maxBytes);
		}

		/// <summary>
		/// Disposing the looked-up context ends the transfer for that id.
		/// </summary>
		internal static void _CloseFileTransferContext(long i_id)
		{
			FileTransferContext context = FileTransferContext.FindContext(i_id);
			context.Dispose();
		}

		/// <summary>
		/// Reports ms_liveGCObjectCount, which is a different counter from the ms_liveObjectCount
		/// used by GetRegisteredObjectCount.
		/// </summary>
		public static void GetLiveObjectCount(out long o_count)
		{
			o_count = ServerObjectBase.ms_liveGCObjectCount;
		}

		/// <summary>
		/// Fills the list from the broker, then appends the server root as the final entry.
		/// </summary>
		public static void GetLiveObjects(out XProtocolObjectSkeleton.XProtocolObjectList o_objList)
		{
			o_objList = new XProtocolObjectSkeleton.XProtocolObjectList();
			ServerObjectBroker.GetLiveObjects(o_objList);
			o_objList.Add(XPServerRemote.Server);
		}

		public static void GetRegisteredObjectCount(out long o_count)
		{
			o_count = ServerObjectBase.ms_liveObjectCount;
		}
	}
}
