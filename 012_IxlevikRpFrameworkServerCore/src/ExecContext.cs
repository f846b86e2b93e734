/*
 * Tracks the per-thread state of one server operation: which context is active, which objects were
 * write-locked and changed, and which change notifications are held back. Each constructor pushes
 * the new context into a named thread data slot and remembers the one it replaced. Dispose flushes
 * and then restores that earlier context, so contexts nest and must be disposed in reverse order
 * of creation, normally through using blocks. Property setters call CurrentContext,
 * CheckWritePermission and AddChangedObject, and route handler calls through ProcessEvent. Flush
 * then releases the temporary locks, runs delayed handlers and sends ChangeEvent for each changed
 * object to every channel other than the one that owns the change.
 */
namespace Ixlevik.RpFramework.Server.Core
{
    using Ixlevik.RpFramework.Logging;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Threading;

    public class ExecContext : IDisposable
    {
        private const string kTLSExecContextSlot = "TLSExecContextSlot";
        private const string kTRACE_EXECCONTEXT = "TRACE_EXECCONTEXT";
        private const string kTRACE_WRITELOCK = "TRACE_WRITELOCK";
        /// <summary>
        /// Shared by all contexts and set through the internal ChangeEvent property;
        /// PopulateChangedObjects does nothing while it is null.
        /// </summary>
        private static XProtocolEvent ms_changeEvent;
        /// <summary>
        /// Per-thread slot holding the innermost active context; allocated once in the static
        /// constructor.
        /// </summary>
        private static LocalDataStoreSlot ms_tslSlot;
        /// <summary>
        /// When true, locks and changes are attributed to m_remoteChannel instead of the server
        /// instance; see AddChangedObject and CheckWritePermission.
        /// </summary>
        private bool m_channelWriteLock;
        /// <summary>
        /// FIFO queue of Imitable entries, filled by ProcessEvent while m_delayEvents is set and
        /// drained by EmitEvents.
        /// </summary>
        private ArrayList m_delayedchangeEvents;
        private bool m_delayEvents;
        private bool m_disableEvents;
        private bool m_disposed;
        /// <summary>
        /// Objects whose lock CheckWritePermission newly obtained in this context; every Flush
        /// releases them and clears the list.
        /// </summary>
        private ArrayList m_tempWriteLocks;
        private ServerObjectBase m_changedByClientObject;
        /// <summary>
        /// Maps each changed object to the IWriteOwner that changed it. The map is keyed by object,
        /// so adding the same object twice keeps one entry with the latest owner.
        /// </summary>
        private Hashtable m_changedObjects = new Hashtable();
        private XPChannel m_remoteChannel;
        private XPSession m_session;
        /// <summary>
        /// The context that was current on this thread when this one was created; restored on
        /// Dispose, and null for the outermost context.
        /// </summary>
        private ExecContext m_previous;

        static ExecContext()
        {
            ms_changeEvent = null;
            ms_tslSlot = Thread.AllocateNamedDataSlot("TLSExecContextSlot");
            GC.SuppressFinalize(ms_tslSlot);
        }

        public ExecContext(XPSession i_session)
        {
            this.m_session = i_session;
            // Read before SetData below so the outer context is kept. The unsafe getter returns
            // null instead of throwing when there is no outer context.
            this.m_previous = CurrentContextUnsafe;
            this.m_delayedchangeEvents = new ArrayList();
            this.m_tempWriteLocks = new ArrayList();
            Thread.SetData(ms_tslSlot, this);
        }

        /// <summary>
        /// Channel-bound context: it takes the channel's session, lets ChannelWriteLock attribute
        /// ownership to the channel, and makes DisableEvents follow the channel's EventsDisabled.
        /// </summary>
        public ExecContext(XPChannel i_channel) : this(i_channel.Session)
        {
            this.m_remoteChannel = i_channel;
        }

        public void AddChangedObject(ServerObjectBase i_object)
        {
            IWriteOwner owner = null;
            if (!this.m_channelWriteLock)
            {
                owner = XPServer.Instance;
            }
            else
            {
                owner = this.m_remoteChannel;
            }
            // Recorded here and only broadcast later by PopulateChangedObjects, so several changes
            // to one object in one context produce one notification per channel.
            this.m_changedObjects[i_object] = owner;
            if (Log.TraceEnabled("TRACE_SYNC"))
            {
                Log.Trace("TRACE_SYNC", "Srv Changed    {0}:{1}", new object[] { i_object.GetType().Name, i_object.objectId });
            }
        }

        /// <summary>
        /// Takes the write lock on i_object for the current owner before a change is made. kFailed
        /// throws a ServerException naming both owners. kObtained records the object so Flush
        /// releases it. Any other result returns without recording the object.
        /// </summary>
        public void CheckWritePermission(ServerObjectBase i_object)
        {
            IWriteOwner tempLockHolder;
            IWriteOwner owner = null;
            if (!this.m_channelWriteLock)
            {
                owner = XPServer.Instance;
            }
            else
            {
                owner = this.m_remoteChannel;
            }
            WriteLockable.eLockResult result = i_object.Lock(owner, out tempLockHolder, 0x2710);
            switch (result)
            {
                case WriteLockable.eLockResult.kFailed:
                    if (Log.TraceEnabled("TRACE_WRITELOCK"))
                    {
                        Log.Trace("TRACE_WRITELOCK", "CheckWritePermission is about to throw failed to get write lock expcetion. type {0}, object {1}, current owner {2}, failed owner {3}", new object[] { i_object.typeName, i_object, tempLockHolder.LockOwnerId, owner.LockOwnerId });
                    }
                    throw new ServerException("Valdelin.TestServer.FailedToGetWriteLock", new object[] { i_object.typeName, i_object.objectId, owner.LockOwnerId, tempLockHolder.LockOwnerId });

                case WriteLockable.eLockResult.kObtained:
                    this.m_tempWriteLocks.Add(i_object);
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// m_disposed is set before Flush, so a second call does nothing. The finally block
        /// restores the previous context even if Flush throws, which keeps the thread slot correct
        /// for the enclosing using block.
        /// </summary>
        public void Dispose()
        {
            if (!this.m_disposed)
            {
                this.m_disposed = true;
                try
                {
                    this.Flush();
                }
                finally
                {
                    Thread.SetData(ms_tslSlot, this.m_previous);
                    this.m_previous = null;
                    this.m_session = null;
                }
            }
        }

        /// <summary>
        /// Each entry is removed before it runs, so a throwing handler is not replayed and the
        /// remaining entries stay queued. Count is re-read on every pass, so handlers that queue
        /// more events while DelayEvents is still set are run in the same call.
        /// </summary>
        public void EmitEvents()
        {
            while (this.m_delayedchangeEvents.Count > 0)
            {
                Imitable item = this.m_delayedchangeEvents[0] as Imitable;
                this.m_delayedchangeEvents.RemoveAt(0);
                item.Emit();
            }
        }

        /// <summary>
        /// With a channel, each temporarily locked object is first fully released for that channel,
        /// and then delayed events run. The finally block always broadcasts changed objects, calls
        /// ReleaseLock on every temporary lock and empties the list, even if a release or a handler
        /// throws.
        /// </summary>
        public void Flush()
        {
            try
            {
                if (this.m_remoteChannel != null)
                {
                    foreach (ServerObjectBase lockedObject in this.m_tempWriteLocks)
                    {
                        lockedObject.FullReleaseLock(this.m_remoteChannel);
                    }
                }
                this.EmitEvents();
            }
            finally
            {
                this.PopulateChangedObjects();
                foreach (ServerObjectBase lockedObject in this.m_tempWriteLocks)
                {
                    lockedObject.ReleaseLock();
                }
                this.m_tempWriteLocks.Clear();
            }
        }

        internal void ReportChangedByClient(ServerObjectBase obj)
        {
            // Only one object is remembered: a later report replaces the earlier one, and
            // IsChangedByClient compares by reference.
            this.m_changedByClientObject = obj;
        }

        public bool IsChangedByClient(ServerObjectBase obj)
        {
            return ReferenceEquals(this.m_changedByClientObject, obj);
        }

        public bool IsLicensed(string i_featureId)
        {
            // Throws after Dispose, which clears m_session, or when the context was built with a
            // null session.
            if (this.m_session == null)
            {
                throw new InvalidOperationException("Session is undefined");
            }
            return this.m_session.IsLicensed(i_featureId);
        }

        /// <summary>
        /// Sends ChangeEvent with the object's id to every channel except the stored owner, so the
        /// channel that made a change is not told of it. Disposed objects are skipped. The map is
        /// cleared only when ChangeEvent is set and something changed. Example: A owned by the
        /// server and B owned by channel 2, with channels 1 and 2 open, sends A to both channels
        /// and B to channel 1 only.
        /// </summary>
        public void PopulateChangedObjects()
        {
            if ((ms_changeEvent != null) && (this.m_changedObjects.Count > 0))
            {
                XPChannel[] channels = XPChannel.GetChannels();
                // One argument array is reused for every emit; its single slot is overwritten for
                // each object.
                object[] i_args = new object[1];
                Log.Trace("TRACE_SYNC", "Srv Populate Changed Objects", new object[0]);
                foreach (DictionaryEntry entry in this.m_changedObjects)
                {
                    IWriteOwner changeOwner = entry.Value as IWriteOwner;
                    ServerObjectBase changedObject = entry.Key as ServerObjectBase;
                    if (!changedObject.Disposed)
                    {
                        i_args[0] = changedObject.objectId;
                        foreach (XPChannel channel in channels)
                        {
                            if (!ReferenceEquals(changeOwner, channel))
                            {
                                if (Log.TraceEnabled("TRACE_SYNC"))
                                {
                                    Log.Trace("TRACE_SYNC", "Srv Invalidate {0}:{1}", new object[] { changedObject.GetType().Name, changedObject.objectId });
                                }
                                channel.EmitOneEvent(ChangeEvent, i_args);
                            }
                        }
                    }
                }
                this.m_changedObjects.Clear();
            }
        }

        public void ProcessEvent(ValueChangeHandler i_handler, ServerObjectBase i_object, ValueChangeEvent i_event)
        {
            // Drops the call when the handler is null or events are disabled. Otherwise it runs
            // the handler now or, with DelayEvents set, queues it for EmitEvents. The two
            // overloads below follow the same rule.
            if ((i_handler != null) && !this.DisableEvents)
            {
                if (!this.m_delayEvents)
                {
                    i_handler(i_object, i_event);
                }
                else
                {
                    this.m_delayedchangeEvents.Add(new ValueChange(i_handler, i_object, i_event));
                }
            }
        }

        public void ProcessEvent(ListChangedEventHandler i_handler, object i_object, ListChangedEventArgs i_event)
        {
            if ((i_handler != null) && !this.DisableEvents)
            {
                if (!this.m_delayEvents)
                {
                    i_handler(i_object, i_event);
                }
                else
                {
                    this.m_delayedchangeEvents.Add(new ListChange(i_handler, i_object, i_event));
                }
            }
        }

        public void ProcessEvent(ReferenceChangeHandler i_handler, ServerObjectBase i_object, ReferenceChangeEvent i_event)
        {
            if ((i_handler != null) && !this.DisableEvents)
            {
                if (!this.m_delayEvents)
                {
                    i_handler(i_object, i_event);
                }
                else
                {
                    this.m_delayedchangeEvents.Add(new ReferenceChange(i_handler, i_object, i_event));
                }
            }
        }

        internal static XProtocolEvent ChangeEvent
        {
            get
            {
                return ms_changeEvent;
            }
            set
            {
                ms_changeEvent = value;
            }
        }

        public bool ChannelWriteLock
        {
            get
            {
                return this.m_channelWriteLock;
            }
            set
            {
                this.m_channelWriteLock = value;
            }
        }

        public static ExecContext CurrentContext
        {
            get
            {
                // Throws when no context is active on this thread; code that may run outside one
                // should use CurrentContextUnsafe.
                ExecContext data = Thread.GetData(ms_tslSlot) as ExecContext;
                if (data == null)
                {
                    throw new InvalidOperationException("Call must be wrapped in a 'using (new ExecContext())' block");
                }
                return data;
            }
        }

        public static ExecContext CurrentContextUnsafe
        {
            get
            {
                return (Thread.GetData(ms_tslSlot) as ExecContext);
            }
        }

        public XPChannel Channel
        {
            get
            {
                return this.m_remoteChannel;
            }
        }

        public bool DelayEvents
        {
            get
            {
                return this.m_delayEvents;
            }
            set
            {
                this.m_delayEvents = value;
            }
        }

        /// <summary>
        /// Events count as disabled if either this context's flag or the channel's EventsDisabled
        /// is set. The setter leaves the local flag untouched while the channel disables events.
        /// </summary>
        public bool DisableEvents
        {
            get
            {
                bool flag = false;
                if (this.m_remoteChannel != null)
                {
                    flag = this.m_remoteChannel.EventsDisabled;
                }
                return (this.m_disableEvents || flag);
            }
            set
            {
                bool flag = false;
                if (this.m_remoteChannel != null)
                {
                    flag = this.m_remoteChannel.EventsDisabled;
                }
                if (!flag)
                {
                    this.m_disableEvents = value;
                }
            }
        }

        private bool Finalizing
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public XPSession Session
        {
            get
            {
                return this.m_session;
            }
        }

        /// <summary>
        /// Common shape of a queued handler call, so EmitEvents can replay value, list and
        /// reference changes from one queue.
        /// </summary>
        private interface Imitable
        {
            void Emit();
        }

        private struct ListChange : ExecContext.Imitable
        {
            private System.ComponentModel.ListChangedEventHandler m_handler;
            private object m_object;
            private System.ComponentModel.ListChangedEventArgs m_event;
            public ListChange(System.ComponentModel.ListChangedEventHandler i_handler, object i_object, System.ComponentModel.ListChangedEventArgs i_event)
            {
                this.m_handler = i_handler;
                this.m_object = i_object;
                this.m_event = i_event;
            }

            public void Emit()
            {
                this.m_handler(this.m_object, this.m_event);
            }
        }

        private struct ReferenceChange : ExecContext.Imitable
        {
            private ReferenceChangeHandler m_handler;
            private ServerObjectBase m_object;
            private ReferenceChangeEvent m_event;
            public ReferenceChange(ReferenceChangeHandler i_handler, ServerObjectBase i_object, ReferenceChangeEvent i_event)
            {
                this.m_handler = i_handler;
                this.m_object = i_object;
                this.m_event = i_event;
            }

            public void Emit()
            {
                this.m_handler(this.m_object, this.m_event);
            }
        }

        private struct ValueChange : ExecContext.Imitable
        {
            private ValueChangeHandler m_handler;
            private ServerObjectBase m_object;
            private ValueChangeEvent m_event;
            public ValueChange(ValueChangeHandler i_handler, ServerObjectBase i_object, ValueChangeEvent i_event)
            {
                this.m_handler = i_handler;
                this.m_object = i_object;
                this.m_event = i_event;
            }

            public void Emit()
            {
                this.m_handler(this.m_object, this.m_event);
            }
        }
    }
}
