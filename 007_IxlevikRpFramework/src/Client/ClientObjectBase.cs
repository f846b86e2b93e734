/*
 * Base class for client-side proxies of remote objects. It holds the object's ID, its transaction
 * context and the flags (new, changed, locked, stale, internal update) that property setters and
 * change collection read and reset. All locking goes through the context's shared data lock, so
 * every object in a context waits on the same monitor. Questions about who references the object
 * (GetParent, GetAncestor, _Property) go through the versioned reference cache. Concrete
 * subclasses supply the schema, the metadata and the remote operations declared abstract here,
 * each in a callback form and a ref-output form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.stubs;

namespace Ixlevik.RpFramework.Client
{
    public abstract partial class ClientObjectBase : IRemoteObject, IDisposable, IIDProvider
    {
        /// <summary>
        /// Null at this level; GetSchema reads a field of this name by reflection.
        /// </summary>
        public static readonly Ixlevik.RpFramework.Metaschema.SchemaNode ms_metaSchema = null; 
        public static readonly ReadOnlyDictionary<string, Ixlevik.RpFramework.Metaschema.PropertyMetadata> ms_propertyMetadataMap = null;

        internal static long ms_prefetchCount = 0;
        internal static bool ms_serverInstantiate = false;
        /// <summary>
        /// Holds the name of the field above as a string.
        /// </summary>
        internal const String kServerInstantiate = "ms_serverInstantiate";
        internal static int ms_serverClassVersion = 1;

        /// <summary>
        /// One incoming reference: the object that holds it and the name of its property. Whether
        /// the reference is weak is fixed at construction from the WeakReferenceAttribute on the
        /// referrer's property metadata. The metadata lookup throws if the referrer has no such
        /// property, which is why GetReferencesFromServer filters with ContainsKey first.
        /// </summary>
        private class ReferenceInfo
        {
            private bool m_weakRef;
            private ClientObjectBase m_referer;
            private string m_property;

            internal ReferenceInfo(ClientObjectBase referer, string property)
            {
                m_referer = referer;
                m_property = property;
                m_weakRef = referer._MetadataMap[property].
                    GetAttribute(typeof(WeakReferenceAttribute)) != null;
            }
            public bool IsWeak { get { return m_weakRef; } }
            public ClientObjectBase Referer { get { return m_referer; } }
            public string PropertyName { get { return m_property; } }
        }
        
        /// <summary>
        /// Cast from ITransactionContext in the constructor, so any other implementation fails
        /// there with InvalidCastException.
        /// </summary>
        internal TransactionContext m_context;
        private Guid m_objectId;
        private bool m_new;
        /// <summary>
        /// The volatile flags are read by getters and by the experimental prefetch without taking
        /// the context lock.
        /// </summary>
        private volatile bool m_changed;
        private string m_typeName;
        private bool m_locked;
        /// <summary>
        /// Starts stale, so the first write lock or prefetch loads data from the server.
        /// </summary>
        private volatile bool m_stale = true;
        private volatile bool m_internalUpdate;
        private bool m_disposed = false;
        /// <summary>
        /// Number of prefetches in flight in _ExplicitPrefetchExperimental, changed only with
        /// Interlocked.
        /// </summary>
        private long m_expPrefetchCount;

        /// <summary>
        /// The client version starts at 0 and the server version at 1, so the first reference query
        /// fetches from the server; equal values mean m_references is current.
        /// </summary>
        private volatile int m_referenceVersionClient;
        private volatile int m_referenceVersionServer = 1;

        private List<ReferenceInfo> m_references = new List<ReferenceInfo>();
        /// <summary>
        /// Created on the first ordered request and then reused; guarded by the static
        /// m_nonrecursiveLock.
        /// </summary>
        private Queue<OrderedEntry> m_orderedQueue;
        /// <summary>
        /// Created lazily and shared by all of this object's properties, which hold the object only
        /// weakly.
        /// </summary>
        private WeakReference m_weakToThis;

        protected ClientObjectBase(ITransactionContext i_context, Guid i_objectId)
        {
            m_context = (TransactionContext)i_context;
            m_objectId = i_objectId;
        }

        /// <summary>
        /// Exceptions are swallowed because one escaping a finalizer ends the process.
        /// </summary>
        ~ClientObjectBase()
        {
            var ctx = m_context;
            try
            {
                if (ctx != null)
                    Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each call made while a context is set removes the object from the context and cancels
        /// finalization. The server is told through _Disposed only on the first call, and only
        /// while the context is open. An object with no context is left as it is.
        /// </summary>
        public void Dispose()
        {
            var firstDispose = false;
            var ctx = m_context;
            if (ctx == null)
                return;
            
            ctx.RemoveObject(m_objectId);
            GC.SuppressFinalize(this);

            if (!m_disposed)
            {
                m_disposed = true;
                firstDispose = true;
            }

            if (firstDispose && !_Context.Closed)
            {
                _Disposed(null);
            }
        }

        /// <summary>
        /// The context's lock, so locking any object locks all objects of that context.
        /// </summary>
        [Browsable(false)]
        public object _SyncRoot
        {
            get
            {
                return m_context.m_managedDataLock;
            }
        }

        internal bool _InternalUpdate
        {
            get
            {
                return m_internalUpdate;
            }
        }

        /// <summary>
        /// Opens a section in which the caller applies server data. The context lock is held until
        /// _EndInternalUpdate, and setters skip read-only checks, validation, write locks, dirty
        /// marks and change events. Both calls must be made on the same thread, since Monitor.Exit
        /// from another thread throws SynchronizationLockException.
        /// </summary>
        public void _BeginInternalUpdate()
        {
            Monitor.Enter(_SyncRoot);
            m_internalUpdate = true;
        }

        /// <summary>
        /// The loaded data now matches the server, so m_changed is cleared before the lock is
        /// released.
        /// </summary>
        public void _EndInternalUpdate()
        {
            m_internalUpdate = false;
            m_changed = false;
            Monitor.Exit(_SyncRoot);
        }

        public Guid _ObjectId
        {
            get
            {
                return m_objectId;
            }
        }

        [Browsable(false)]
        public ITransactionContext _Context
        {
            get
            {
                return m_context;
            }
        }

        /// <summary>
        /// Uses the first cached referrer and reads that referrer's non-public field named "m_"
        /// plus the property name; for a property Items that is field m_Items. Returns null when
        /// there are no references or no such field.
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is a legacy and may lead to unpredictable results, GetAncestor(type)/GetParent(type) must be used instead.", false)]
        public Property _Property
        {
            get
            {
                var references = UpdateGetReferences();
                if (references.Count > 0)
                {
                    var refInfo = references[0];
                    var refEr = refInfo.Referer;
                    if (refEr != null)
                    {
                        var fieldInfo = refEr.GetType().GetField(
                            "m_" + refInfo.PropertyName,
                            BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fieldInfo != null)
                            return fieldInfo.GetValue(refEr) as Property;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Nearest strong referrer that is an XProtocolObject, looking at direct referrers only.
        /// </summary>
        public ClientObjectBase GetParent()
        {
            return GetParent(typeof (XProtocolObject), false);
        }

        public ClientObjectBase GetAncestor(Type i_type)
        {
            return GetAncestor(i_type, false);
        }

        /// <summary>
        /// Searches beyond direct referrers; getAncestor sets the order.
        /// </summary>
        public ClientObjectBase GetAncestor(Type i_type, bool i_includeWeakRefs)
        {
            var result = getAncestor(i_type, i_includeWeakRefs, new HashSet<ClientObjectBase>());
            if (result != null)
                Log.Trace("TRACE_REFS", "GetAncestor  {0}.{1}({2})=ok", GetType().Name, _ObjectId, i_type.Name);
            else
                Log.Trace("TRACE_REFS", "GetAncestor  {0}.{1}({2})=null", GetType().Name, _ObjectId, i_type.Name);
            return result;
        }

        /// <summary>
        /// Looks at direct referrers only and returns the first match in cached order.
        /// </summary>
        public ClientObjectBase GetParent(Type i_type, bool i_includeWeakRefs)
        {
            var references = UpdateGetReferences();

            foreach (var reference in references)
            {
                if ( ! i_includeWeakRefs && reference.IsWeak)
                    continue;

                var referer = reference.Referer;
                if (referer != null)
                {
                    if (i_type.IsAssignableFrom(referer.GetType()))
                        return referer;
                }
            }
            return null;
        }

        public void _GetWriteLock()
        {
            _GetWriteLock(_Context.WriteTimeOut);
        }

        /// <summary>
        /// Takes the write lock once per change cycle. First the remote lock, unless the context
        /// sets DontTakeWriteLock. Then a prefetch, so edits start from current data. Then m_locked
        /// is set, which GetChangeSet clears. Inside an internal update nothing is taken, and in
        /// explicit-prefetch mode the prefetch step does nothing.
        /// </summary>
        public void _GetWriteLock(int i_timeout)
        {
            lock (_SyncRoot)
            {
                if (!m_locked && !_InternalUpdate)
                {
                    if (Log.TraceEnabled("TRACE_SYNC"))
                        Log.Trace("TRACE_SYNC", "Cln Write lock {0}:{1}", GetType().Name, _ObjectId);

                    if (!m_context.DontTakeWriteLock)
                        this._WriteLock(i_timeout);
                    this._Prefetch();
                    m_locked = true;
                }
            }
        }
        public event PropertyChangedEventHandler ObjectChanged;

        public event EventHandler RemoteObjectChanged; 

        internal WeakReference GetWeakReference()
        {
            if (m_weakToThis == null)
                m_weakToThis = new WeakReference(this);
            return m_weakToThis;
        }
        
        /// <summary>
        /// Asks the context once and caches the name under the lock; later calls return the cached
        /// value.
        /// </summary>
        protected virtual String _GetTypeName()
        {
            lock (_SyncRoot)
            {
                if (m_typeName == null)
                    m_typeName = m_context.GetTypeName(this.GetType());
            }
            return m_typeName;
        }

        [Browsable(false)]
        public string _TypeName
        {
            get
            {
                return _GetTypeName();
            }
        }

        [Browsable(false)]
        public string _Version
        {
            get
            {
                // Version of the assembly that defines the concrete type.
                return GetType().GetTypeInfo().Assembly.GetName().Version.ToString();
            }
        }

        [Browsable(false)]
        public bool _New
        {
            get
            {
                return m_new;
            }
        }

        [Browsable(false)]
        internal bool _Locked
        {
            get
            {
                return m_locked;
            }
        }

        [Browsable(false)]
        public bool _Changed
        {
            get
            {
                return m_changed;
            }
        }

        [Browsable(false)]
        public bool _Stale
        {
            get
            {
                return m_stale;
            }
            // Setting true makes the next implicit prefetch reload; unlike _Invalidate, it raises
            // no event.
            set
            {
                m_stale = value;
            }
        }

        /// <summary>
        /// Static methods are not virtual, so a call made through ClientObjectBase always lands
        /// here and throws.
        /// </summary>
        public static ClientObjectBase _Create(ITransactionContext i_context)
        {
            throw new InvalidOperationException("Cannot be called on the ClientObjectBase");
        }

        public static ClientObjectBase _Create(ITransactionContext i_context, Guid i_objectId)
        {
            throw new InvalidOperationException("Cannot be called on the ClientObjectBase");
        }

        [Browsable(false)]
        public abstract SchemaNode _Schema
        {
            [DebuggerStepThrough]
            get;
        }

        /// <summary>
        /// Maps property names to metadata; PropertyBase constructors and ReferenceInfo index it by
        /// name.
        /// </summary>
        [Browsable(false)]
        public abstract ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap { 
            [DebuggerStepThrough]
            get; 
        }

        /// <summary>
        /// Each remote operation below is declared twice: one form takes an ArgumentsCallback with
        /// output placeholders, the other returns its outputs through ref parameters.
        /// </summary>
        public abstract void GetAncestor(
            
                                String i_type,
                                Boolean i_includeWeakRefs,
                                XProtocolObject o_ancestor, 
                                ArgumentsCallback i_callBack);                
         

        public abstract void GetAncestor(
            
								String i_type,
                                Boolean i_includeWeakRefs,
                                ref XProtocolObject o_ancestor);                
         

        public abstract void GetAncestor(
				String i_type,
                                XProtocolObject o_ancestor, 
                                ArgumentsCallback i_callBack);                
         

        public abstract void GetAncestor(
            
								String i_type,
                                ref XProtocolObject o_ancestor);                

        internal abstract void _GetManagedDataXml(

                                Boolean i_isDeep,
                                String o_xml, 
                                ArgumentsCallback i_callBack);                
         

        internal abstract void _GetManagedDataXml(
            
								Boolean i_isDeep,
                                ref String o_xml);                
         
        
        internal abstract void _SetManagedDataXml(

                                String i_xml, 
                                ArgumentsCallback i_callBack);                
         

        internal abstract void _SetManagedDataXml(
        
        						String i_xml);                
         

        internal abstract void _DeleteListMember(

                                String i_listName, 
                                Guid i_targetId, 
                                ArgumentsCallback i_callBack);                
         

        internal abstract void _DeleteListMember(
        
        						String i_listName, 
        						Guid i_targetId);                
         
        
        internal abstract void _AppendListMember(

                                String i_listName, 
                                String i_type, 
                                String i_version, 
                                Guid i_targetId, 
                                String i_xml, 
                                ArgumentsCallback i_callBack);                
         

        internal abstract void _AppendListMember(
        
        						String i_listName, 
        						String i_type, 
        						String i_version, 
        						Guid i_targetId, 
        						String i_xml);                
         


        internal abstract void _PrefetchListMembers(

                                String i_listName, 
                                XProtocolObject.ObjectIdList i_idList, 
                                ref XProtocolObject.XmlList o_xmlList);                
         

        internal abstract void _PrefetchListMembers(
        
        						String i_listName, 
        						XProtocolObject.ObjectIdList i_idList, 
        						XProtocolObject.XmlList o_xmlList, 
        						ArgumentsCallback i_callBack);                
         


        public abstract void _SetXml(

                                String i_xml, 
                                Boolean i_merge, 
                                ArgumentsCallback i_callBack);                
         

        public abstract void _SetXml(
        
        						String i_xml, 
        						Boolean i_merge);                
         
        

        /// <summary>
        /// Used by SetXmlEx; the mapping pairs each old ID with its new one.
        /// </summary>
        internal abstract void _SetXmlEx(

                                String i_xml, 
                                Boolean i_copy, 
                                XProtocolObject.IDMappingList o_mapping, 
                                ArgumentsCallback i_callBack);                
         

        internal abstract void _SetXmlEx(
        
        						String i_xml, 
        						Boolean i_copy, 
        						ref XProtocolObject.IDMappingList o_mapping);                
         


        /// <summary>
        /// Called by _GetWriteLock, with the context's WriteTimeOut unless a timeout is given.
        /// </summary>
        internal abstract void _WriteLock(

                                Int32 i_timeout, 
                                ArgumentsCallback i_callBack);                
         

        internal abstract void _WriteLock(
        
        						Int32 i_timeout);                
         

        /// <summary>
        /// Called by Dispose on the first call while the context is open.
        /// </summary>
        protected abstract void _Disposed(

        );                

        protected abstract void _Disposed(
        
        
                                ArgumentsCallback i_callBack);                
    }
}
