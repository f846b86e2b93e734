/*
 * Base for list-valued properties built on CollectionBase, with the same container link, metadata
 * and dirty flag as PropertyBase. Its hooks turn each list change into a locked, tracked edit. The
 * pre-change hook enters the container's lock and takes the write lock. The matching completion
 * hook marks the property dirty, registers the change, leaves the lock, and then raises the change
 * event. The lock is therefore held while the base class makes its own change between the two
 * hooks.
 */
using System;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Client
{
    public abstract class PropertyCollectionBase : CollectionBase, Property
    {

        private WeakReference m_containerRef;
        private PropertyMetadata m_metadata;
        /// <summary>
        /// Starts true, so a new list is sent in full by GetChangeSet until it is cleared.
        /// </summary>
        private bool m_dirty = true;

        public PropertyCollectionBase(ClientObjectBase container, String name)
        {
            m_containerRef = container.GetWeakReference();
            m_metadata = container._MetadataMap[name];
        }

        public String Name 
        {
            get{
                return m_metadata.Property.Name;
            }
        }

        public ClientObjectBase Container
        {
            get
            {
                return m_containerRef.Target as ClientObjectBase;
            }
        }

        public bool Dirty
        {
            get
            {
                return m_dirty;
            }

            set
            {
                m_dirty = value;
            }
        }

        public PropertyMetadata Metadata
        {
            get
            {
                return m_metadata;
            }
        }

        public bool AutoSync
        {
            get
            {
                return m_metadata.GetAttribute(typeof(SynchronizedAttribute)) != null;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return m_metadata.GetAttribute(typeof(System.ComponentModel.ReadOnlyAttribute)) != null;
            }
        }

        /// <summary>
        /// Enters the lock that OnClearComplete releases; CollectionBase calls both hooks on the
        /// same thread. _GetWriteLock enters the same monitor again, which works because monitors
        /// are reentrant.
        /// </summary>
        protected override void OnClear()
        {
            ClientObjectBase container = Container;
            Monitor.Enter(container._SyncRoot);
            container._GetWriteLock();
            base.OnClear();
        }

        protected override void OnClearComplete()
        {
            base.OnClearComplete();
            ClientObjectBase container = Container;
            // During an internal update the change is server data, so it is neither marked dirty
            // nor announced.
            if (!container._InternalUpdate)
            {
                Dirty = true;
                container._SetChanged();
            }
            Monitor.Exit(container._SyncRoot);
            // Raised only after this hook's own hold on the lock is released.
            if (!container._InternalUpdate)
            {
                container.FirePropertyChange(Name, AutoSync);
            }
        }

        /// <summary>
        /// Same enter-here, release-on-complete pairing as OnClear and OnClearComplete.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            ClientObjectBase container = Container;
            Monitor.Enter(container._SyncRoot);
            container._GetWriteLock();
            base.OnInsert(index, value);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            ClientObjectBase container = Container;
            if (!container._InternalUpdate)
            {
                Dirty = true;
                container._SetChanged();
            }
            Monitor.Exit(container._SyncRoot);
            if (!container._InternalUpdate)
            {
                container.FirePropertyChange(Name, AutoSync);
            }
        }

        /// <summary>
        /// Same pairing as OnInsert; the lock is released in OnRemoveComplete.
        /// </summary>
        protected override void OnRemove(int index, object value)
        {
            ClientObjectBase container = Container;
            Monitor.Enter(container._SyncRoot);
            container._GetWriteLock();
            base.OnRemove(index, value);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            ClientObjectBase container = Container;
            if (!container._InternalUpdate)
            {
                Dirty = true;
                container._SetChanged();
            }
            Monitor.Exit(container._SyncRoot);
            if (!container._InternalUpdate)
            {
                container.FirePropertyChange(Name, AutoSync);
            }
        }

        /// <summary>
        /// Same pairing; the lock is released in OnSetComplete.
        /// </summary>
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            ClientObjectBase container = Container;

            Monitor.Enter(container._SyncRoot);
            container._GetWriteLock();
            base.OnSet(index, oldValue, newValue);
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            base.OnSetComplete(index, oldValue, newValue);
            ClientObjectBase container = Container;
            if (!container._InternalUpdate)
            {
                Dirty = true;
                container._SetChanged();
            }
            Monitor.Exit(container._SyncRoot);
            if (!container._InternalUpdate)
            {
                container.FirePropertyChange(Name, AutoSync);
            }
        }
    }
}
