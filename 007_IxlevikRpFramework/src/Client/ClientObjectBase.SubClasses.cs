/*
 * Supplies the state tracking behind a client-side proxy of a remote object: it collects dirty
 * Property fields into a change set, reloads data through the transaction context (prefetch),
 * raises change events, walks the graph of objects that reference this one, and runs ordered
 * requests one at a time. Property fields are found by reflection and cached per type.
 * GetChangeSet and the prefetch methods reset the changed, locked and new flags that _SetNewState,
 * _SetChanged and _GetWriteLock set. The list of incoming references is cached and fetched from
 * the server again only when a version counter has moved. Ordered requests share one queue per
 * object, which a single pool work item drains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Metaschema;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using Ixlevik;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.stubs;

namespace Ixlevik.RpFramework.Client
{
    public abstract partial class ClientObjectBase
    {
        /// <summary>
        /// Reflected instance fields for each concrete type, shared by all instances and guarded by
        /// locking the dictionary itself.
        /// </summary>
        private static Dictionary<Type, FieldInfo[]> ms_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Marks every Property-typed field of this object clean; used after a prefetch has
        /// replaced local values with server data.
        /// </summary>
        private void ClearDirty()
        {
            FieldInfo[] fields = GetCachedFields(GetType());
            foreach (FieldInfo fieldInfo in fields)
            {
                Property property = fieldInfo.GetValue(this) as Property;
                if (property != null)
                {
                    property.Dirty = false;
                }
            }
        }

        /// <summary>
        /// The lookup and the store take the lock separately so reflection runs outside it. If two
        /// threads miss at the same time, both call GetFields and the later store wins.
        /// </summary>
        private static FieldInfo[] GetCachedFields(Type type)
        {
            FieldInfo[] fieldInfos;
            lock (ms_fields)
            {
                if (ms_fields.TryGetValue(type, out fieldInfos))
                    return fieldInfos;
            }
            // GetFields does not return private fields declared in base classes, so a Property
            // held in such a field is never seen here.
            fieldInfos = type.GetFields(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            lock (ms_fields)
            {
                ms_fields[type] = fieldInfos;
            }
            return fieldInfos;
        }
        /// <summary>
        /// Builds the payload sent to the server: one RemoteObjectChange for each Property field
        /// that is dirty, or for every Property field when the object is new. It then clears the
        /// dirty marks and the changed, locked and new flags so the next edit starts a fresh cycle.
        /// That next edit registers with the context again and takes the write lock again. Runs
        /// under the context-wide lock so no setter can interleave.
        /// </summary>
        internal RemoteObjectChangeSet GetChangeSet()
        {
            lock (_SyncRoot)
            {
                Type type = GetType();
                FieldInfo[] fieldInfos = GetCachedFields(type);
                List<RemoteObjectChange> changeArray = new List<RemoteObjectChange>();
                foreach (FieldInfo fieldInfo in fieldInfos)
                {
                    Property property = fieldInfo.GetValue(this) as Property;
                    if (property != null)
                    {
                        if (property.Dirty || m_new)
                        {
                            // The value is read through the public property whose name matches the
                            // Property's metadata name, so each such field needs a matching public
                            // property on the concrete type.
                            PropertyInfo propertyInfo = type.GetProperty(property.Name);
                            Type fieldType = propertyInfo.PropertyType;
                            Object value = propertyInfo.GetValue(this, null);

                            if (value != null)
                            {
                                // corner case - this is mandated by how marshalling of IRemoteLists works 
                                fieldType = value.GetType();
                                // The list is cloned so the change set keeps a snapshot that later
                                // edits to the live list cannot alter; this needs every
                                // IRemoteList implementation to be ICloneable.
                                IRemoteList valHolder = value as IRemoteList;
                                if (valHolder != null)
                                {
                                    value = ((ICloneable)valHolder).Clone();
                                }
                            }

                            changeArray.Add(
                                new RemoteObjectChange(property.Name,
                                                       fieldType,
                                                       value));
                            property.Dirty = false;

                        }
                    }
                }
                // With m_locked cleared, the next property set calls _GetWriteLock in full and
                // takes the remote write lock again.
                m_changed = false;
                m_locked = false;
                m_new = false;
                return new RemoteObjectChangeSet(
                    this,
                    changeArray.ToArray());
            }
        }

        /// <summary>
        /// Marks the local data as out of date so the next _Prefetch reloads it. Only the first
        /// call after a reload does anything, so listeners get one RemoteObjectChanged per stale
        /// period, raised on a pool thread rather than on the caller's thread.
        /// </summary>
        public void _Invalidate()
        {
            if (m_stale)
                return;

            m_stale = true;

            if (RemoteObjectChanged != null)
            {
                ThreadPool.QueueUserWorkItem(AsyncRemoteChangeNotify);
            }
        }

        /// <summary>
        /// Thread-pool callback that raises ObjectChanged; a state object that is not
        /// PropertyChangedEventArgs reaches handlers as null.
        /// </summary>
        private void AsyncObjectChangeNotify(object i_obj)
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this, i_obj as PropertyChangedEventArgs);
            }
        }

        private void AsyncRemoteChangeNotify(object i_obj)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null to invoke.
            EventHandler changed = RemoteObjectChanged;
            if (changed != null)
            {
                changed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Puts a newly created object into the state GetChangeSet expects for a first upload. It
        /// is new, so every property is sent. It is changed and registered with the context. It is
        /// locked, so setters skip the remote write lock. It is not stale, so no prefetch tries to
        /// load it.
        /// </summary>
        internal void _SetNewState()
        {
            m_new = true;
            m_changed = true;
            m_stale = false;
            m_locked = true;
            m_context.AddNewObject(this);
        }

        /// <summary>
        /// Setters call this after releasing the lock. With i_synchronize, which setters take from
        /// the Synchronized attribute, the context first syncs everything pending. Then listeners
        /// on this object are told, and then those on the context.
        /// </summary>
        internal void FirePropertyChange(string i_propertyName, bool i_synchronize)
        {
            if (i_synchronize)
                m_context.SyncAll();

            if (this.ObjectChanged != null)
            {
                this.ObjectChanged(this,
                    new PropertyChangedEventArgs(i_propertyName));
            }

            m_context.FirePropertyChange(this, i_propertyName);
        }

        /// <summary>
        /// Only the first change after a reset registers the object with the context, so the
        /// context's list gets no duplicates. GetChangeSet, the prefetch methods and
        /// _EndInternalUpdate reset the flag.
        /// </summary>
        internal void _SetChanged()
        {
            lock (_SyncRoot)
            {
                if (!m_changed)
                {
                    m_changed = true;
                    m_context.AddChangedObject(this);
                }
            }
        }

        /// <summary>
        /// Implicit reload used by _GetWriteLock; it does nothing when the context is in
        /// explicit-prefetch mode, where callers must use _ExplicitPrefetch.
        /// </summary>
        public void _Prefetch()
        {
            if (m_context.ExplicitPrefetch)
                return;

            _ExplicitPrefetch();
        }

        /// <summary>
        /// Reloads only when stale and not inside an internal update. m_stale is cleared before the
        /// reload, so a nested call on the same thread (the lock is reentrant) finds the object
        /// fresh and returns. Afterwards the changed flag and all dirty marks are cleared, since
        /// the local values now come from the server.
        /// </summary>
        public void _ExplicitPrefetch()
        {
            lock (_SyncRoot)
            {
                if (m_stale && !m_internalUpdate)
                {
                    m_stale = false;
                    m_context.Prefetch(this, false);
                    ms_prefetchCount++;
                    m_changed = false;
                    ClearDirty();
                }
            }
        }

        /// <summary>
        /// Runs without the context lock and counts the prefetches in progress. It returns early
        /// only when none is running and the object is not stale. So a call made while another
        /// prefetch is in flight reloads again, even if m_stale is already false. The finally keeps
        /// the counter balanced when Prefetch throws.
        /// </summary>
        public void _ExplicitPrefetchExperimental()
        {
            if (0 == this.m_expPrefetchCount && !m_stale)
                return;

            Interlocked.Increment(ref m_expPrefetchCount);
            m_stale = false;
            try
            {
                m_context.Prefetch(this, false);
            }
            finally
            {
                Interlocked.Decrement(ref m_expPrefetchCount);
            }
        }

        /// <summary>
        /// Unlike _ExplicitPrefetch, it reloads whether or not the object is stale, and it passes
        /// true as the second Prefetch argument.
        /// </summary>
        public void _PrefetchAll()
        {
            if (m_context.ExplicitPrefetch)
                return;

            lock (_SyncRoot)
            {
                m_stale = false;
                m_context.Prefetch(this, true);
                ms_prefetchCount++;
                m_changed = false;
            }
        }
        /// <summary>
        /// Number of reloads done by _ExplicitPrefetch and _PrefetchAll across all objects.
        /// </summary>
        public static long _GetPrefetchCount()
        {
            return ms_prefetchCount;
        }
        /// <summary>
        /// Reads the schema from a public static field named ms_metaSchema, found by reflection on
        /// the given type. A type without that field is rejected with ClientException, and a field
        /// holding null yields null.
        /// </summary>
        public static SchemaNode GetSchema(Type i_type)
        {
            FieldInfo fieldInfo = i_type.GetField("ms_metaSchema");
            if (fieldInfo == null)
            {
                throw new ClientException("Not a managed type :" + i_type.FullName);
            }
            return (SchemaNode)fieldInfo.GetValue(null);
        }

        /// <summary>
        /// Applies XML through the remote _SetXmlEx call and turns the returned old-to-new ID pairs
        /// into a dictionary; if an old ID repeats, the last pair wins. It relies on the call
        /// filling the mapping list.
        /// </summary>
        public Dictionary<Guid, Guid> SetXmlEx(string i_xml, bool i_copy)
        {
            XProtocolObject.IDMappingList mapping = null;
            _SetXmlEx(i_xml, i_copy, ref mapping);

            var result = new Dictionary<Guid, Guid>();
            foreach (XProtocolObject.IDMappingInfo entry in mapping)
            {
                result[entry.oldID] = entry.newID;
            }
            return result;
        }


        /// <summary>
        /// Called when a Property starts pointing at this object. It bumps the server reference
        /// version so the cached referrer list is fetched again, except while the referring
        /// container is applying an internal update. A container that has been collected reads as
        /// null and also bumps the version.
        /// </summary>
        internal void AddReference(Property prop)
        {
            var container = prop.Container;
            if (container == null || !container._InternalUpdate)
            {
                Log.Trace("TRACE_REFS", "References Dirty + {0}:{1}", GetType().Name, _ObjectId);
                ServerReferencesChanged();
            }
        }

        /// <summary>
        /// Counterpart of AddReference for a Property that stops pointing at this object.
        /// </summary>
        internal void RemoveReference(Property prop)
        {
            var container = prop.Container;
            if (container == null || !container._InternalUpdate)
            {
                Log.Trace("TRACE_REFS", "References Dirty + {0}:{1}", GetType().Name, _ObjectId);
                ServerReferencesChanged();
            }
        }

        /// <summary>
        /// Interlocked, so concurrent bumps are not lost. Any bump makes the client and server
        /// versions differ, which UpdateGetReferences treats as a stale cache.
        /// </summary>
        internal void ServerReferencesChanged()
        {
            Interlocked.Increment(ref m_referenceVersionServer);
        }

        /// <summary>
        /// Asks the server for this object's referrers. It keeps only those already loaded in the
        /// context whose metadata contains the referring property, because the ReferenceInfo
        /// constructor indexes that map.
        /// </summary>
        private List<ReferenceInfo> GetReferencesFromServer()
        {
            Log.Trace("TRACE_REFS", "Get References {0}:{1}", GetType().Name, _ObjectId);
            XProtocolObject.ReferrerInfoList refInfoList = null;
            ((XProtocolObject)this).GetReferrers(ref refInfoList, true);
            var result = new List<ReferenceInfo>(refInfoList.Count);
            foreach (XProtocolObject.ReferrerInfo cinfo in refInfoList)
            {
                var referrer = _Context.FindObject(cinfo.referrer);
                if (referrer != null && referrer._MetadataMap.ContainsKey(cinfo.propertyName))
                    result.Add(new ReferenceInfo(referrer, cinfo.propertyName));
            }
            return result;
        }

        private List<ReferenceInfo> UpdateGetReferences()
        {
            m_context.EnsureReferenceChangeEventSubscribed();
            // Versioned cache refresh. The server version is copied before the fetch, and the
            // result is stored only if no bump happened in the meantime; otherwise the loop
            // fetches again. E.g. the copy is 3, a reference changes during the fetch and the
            // version becomes 4, the check fails, and the next pass fetches with 4. If another
            // thread stored a list first, this thread's list is dropped.
            while (m_referenceVersionClient != m_referenceVersionServer)
            {
                var currentVersionCopy = m_referenceVersionServer;
                var newReferences = GetReferencesFromServer();
                lock (m_nonrecursiveLock)
                {
                    if (m_referenceVersionClient != m_referenceVersionServer && currentVersionCopy == m_referenceVersionServer)
                    {
                        m_references = newReferences;
                        m_referenceVersionClient = currentVersionCopy;
                    }
                }
            }
            return m_references;
        }

        /// <summary>
        /// First looks for a direct referrer of the requested type, considering weak ones only when
        /// asked. Then it recurses depth-first through strong referrers only, so weak references
        /// are never walked through. i_visited stops cycles in the reference graph.
        /// </summary>
        private ClientObjectBase getAncestor(Type i_type, bool i_includeWeakRefs, HashSet<ClientObjectBase> i_visited)
        {
            i_visited.Add(this);
            var references = UpdateGetReferences();

            foreach (var reference in references)
            {
                if (!i_includeWeakRefs && reference.IsWeak)
                    continue;

                var referer = reference.Referer;
                if (referer != null && i_type.IsAssignableFrom(referer.GetType()))
                    return referer;
            }

            foreach (var reference in references)
            {
                if (reference.IsWeak)
                    continue;

                var referer = reference.Referer;
                if (referer != null && !i_visited.Contains(referer))
                {
                    var result = referer.getAncestor(i_type, i_includeWeakRefs, i_visited);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs requests for this object in arrival order on the client pool. A non-empty queue
        /// means a drain is already running, so the request is only queued. Otherwise it is queued
        /// and one EmitOrderedEvents work item is started after the lock is released.
        /// </summary>
        internal void ProcessOrdered(Request request, IResponse response)
        {
            bool postJob = false;
            lock (m_nonrecursiveLock)
            {
                if (m_orderedQueue != null && m_orderedQueue.Count != 0)
                {
                    m_orderedQueue.Enqueue(new OrderedEntry { Request = request, Response = response });
                    return;
                }

                if (m_orderedQueue == null)
                    m_orderedQueue = new Queue<OrderedEntry>();

                m_orderedQueue.Enqueue(new OrderedEntry { Request = request, Response = response });
                postJob = true;
            }
            if (postJob)
                RequestBase.ClientThreadPool.QueueUserWorkItem(EmitOrderedEvents);
        }

        private class OrderedEntry
        {
            public Request Request { get; set; }
            public IResponse Response { get; set; }
        }

        /// <summary>
        /// Static, so one lock serves every object: it guards the ordered queues and the storing of
        /// new reference lists. No request processing or server call happens while it is held.
        /// </summary>
        private static readonly object m_nonrecursiveLock = new object();

        /// <summary>
        /// The entry being processed stays at the head (peeked, and dequeued only afterwards), so
        /// the queue stays non-empty and ProcessOrdered won't start a second drain. Processing runs
        /// outside the lock so new requests can be queued meanwhile. The loop ends once the queue
        /// is empty after a dequeue under the lock; the next request to arrive then starts a new
        /// work item.
        /// </summary>
        private void EmitOrderedEvents(object i_response)
        {
            while (true)
            {
                OrderedEntry entry;
                lock (m_nonrecursiveLock)
                {
                    if (m_orderedQueue.Count == 0)
                    {
                        Log.Error("Invalid Ordered Events queue state. Empty on enter.");
                        return;
                    }
                    entry = m_orderedQueue.Peek();
                }

                entry.Request.ProcessWithError(entry.Response);

                lock (m_nonrecursiveLock)
                {
                    entry = m_orderedQueue.Dequeue();
                    if (m_orderedQueue.Count == 0)
                    {
                        return;
                    }
                }
            }
        }
    }
}
