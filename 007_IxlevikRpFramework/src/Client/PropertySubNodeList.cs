/*
 * Maintains an ordered list of client objects owned by a container property, with a typed generic
 * wrapper on top. Inserting an element adds this list as a reference and subscribes to the
 * element's ObjectChanged and RemoteObjectChanged; removing it reverses all three steps. Apart
 * from Clone, every insert and remove goes through insertAt and removeAt, which must run while the
 * container's _SyncRoot is held. After the lock, public mutators call SyncAll when AutoSync is
 * set, then raise ListChanged and FirePropertyChange, unless _InternalUpdate is set. Changes to an
 * element, or to the container itself, become ItemChanged or Reset notices for ListChanged
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;
using System.Collections;

namespace Ixlevik.RpFramework.Client
{
    #region SubNodeList
    /// <summary>
    /// Keeps its own ArrayList rather than the InnerList used by the value-list properties. It
    /// implements IList through typed public members plus explicit object-based members that cast
    /// and forward to them.
    /// </summary>
    public class PropertySubNodeList : PropertyBase, IList, IRemoteList, ICloneable, IDisposable
    {
        /// <summary>
        /// Protected so the generic subclass can enumerate it directly.
        /// </summary>
        protected ArrayList m_list = new ArrayList();
        private Type m_type;
        private bool m_disposed = false;
        /// <summary>
        /// These delegates are built once in the constructor and reused for every subscribe and
        /// unsubscribe. The first two attach to elements; the parent handler attaches to the
        /// container.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler m_changeHandler = null;
        private EventHandler m_remoteChangedHandler = null;
        private EventHandler m_parentChangeHandler = null;

        /// <summary>
        /// Backing delegate for ListChanged. Null means there are no subscribers, and that also
        /// decides whether the container's RemoteObjectChanged is hooked.
        /// </summary>
        private System.ComponentModel.ListChangedEventHandler m_listChangedEvent = null;

        /// <summary>
        /// The element type is stored as given and reported by ElementType; insertAt does not check
        /// elements against it.
        /// </summary>
        public PropertySubNodeList( ClientObjectBase container, string name, Type type )
            : base( container, name )
        {
            m_type = type;
            m_changeHandler = new System.ComponentModel.PropertyChangedEventHandler( onObjectChanged );
            m_parentChangeHandler = new EventHandler( onParentObjectChanged );
            m_remoteChangedHandler = new EventHandler( onRemoteObjectChanged );
        }

        /// <summary>
        /// The clone shares the container, Name and element objects with this list, but gets a
        /// shallow copy of m_list taken under the lock. It calls no AddReference and subscribes to
        /// no element events.
        /// </summary>
        public object Clone()
        {
            ClientObjectBase container = Container;
            PropertySubNodeList p = new PropertySubNodeList( container, Name, ElementType );
            lock( container._SyncRoot )
            {
                p.m_list = m_list.Clone() as System.Collections.ArrayList;
            }
            return p;
        }

        /// <summary>
        /// The first subscriber hooks the container's RemoteObjectChanged to onParentObjectChanged,
        /// and removing the last one unhooks it. For example, two adds hook it once, and only the
        /// second remove unhooks it. A null Container skips the hook, but the subscriber is still
        /// stored.
        /// </summary>
        public event System.ComponentModel.ListChangedEventHandler ListChanged
        {
            add
            {
                ClientObjectBase container = Container;
                if( m_listChangedEvent == null && container != null )
                {
                    container.RemoteObjectChanged += m_parentChangeHandler;
                }
                m_listChangedEvent += value;
            }
            remove
            {
                ClientObjectBase container = Container;
                m_listChangedEvent -= value;
                if( m_listChangedEvent == null && container != null )
                {
                    container.RemoteObjectChanged -= m_parentChangeHandler;
                }
            }
        }

        public Type ElementType
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Builds an array of i_type, not of ElementType. Array.SetValue throws
        /// InvalidCastException for an element the array cannot hold, and the final (object[]) cast
        /// needs i_type to be a reference type.
        /// </summary>
        public object[] ToArray( Type i_type )
        {
            lock( Container._SyncRoot )
            {
                Array result = Array.CreateInstance( i_type, m_list.Count );
                for( int count = 0; count < m_list.Count; count++ )
                {
                    result.SetValue( m_list[count], count );
                }
                return (object[])result;
            }
        }

        /// <summary>
        /// Searches linearly by _ObjectId through IndexOf(Guid), whose nested lock is reentrant on
        /// the same thread. Returns null when no element matches.
        /// </summary>
        public ClientObjectBase Find( Guid i_objectId )
        {
            ClientObjectBase result = null;
            lock( Container._SyncRoot )
            {
                int i = IndexOf( i_objectId );
                if( i >= 0 )
                {
                    result = (ClientObjectBase)m_list[ i ];
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first index whose element has this _ObjectId, or -1. Count re-enters the
        /// same lock on each pass of the loop.
        /// </summary>
        public int IndexOf( Guid i_objectId )
        {
            int result = -1;
            ClientObjectBase container = Container;
            // To fix exception caused by Container being null
            if( container == null )
                return -1;

            lock( container._SyncRoot )
            {
                for( int i = 0; i < Count; i++ )
                {
                    ClientObjectBase item = (ClientObjectBase)m_list[ i ];
                    if( item._ObjectId == i_objectId )
                    {
                        result = i;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes only the first element with the id, then raises ItemDeleted at its old index
        /// after the lock. When none matches, the list is still marked Dirty and _SetChanged is
        /// called (outside _InternalUpdate), but no notice is raised.
        /// </summary>
        public void Remove( Guid i_objectId )
        {
            int index = -1;
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                bool removed = false;
                for( int i = 0; i < Count; i++ )
                {
                    ClientObjectBase item = (ClientObjectBase)m_list[ i ];
                    if( item._ObjectId == i_objectId )
                    {
                        index = i;
                        removeAt( i );
                        removed = true;
                        break;
                    }
                }
                if( !removed )
                {
                    if( !container._InternalUpdate )
                    {
                        Dirty = true;
                        container._SetChanged();
                    }
                }
            }
            if( index >= 0 )
            {
                NotifyConsumers( new System.ComponentModel.ListChangedEventArgs(
                        System.ComponentModel.ListChangedType.ItemDeleted, index ) );
            }
        }

        /// <summary>
        /// Dispose only records m_disposed, once; the finalizer calls it as well.
        /// </summary>
        public void Dispose()
        {
            if( !m_disposed )
            {
                m_disposed = true;
            }
        }
        ~PropertySubNodeList()
        {
            Dispose();
        }

        /// <summary>
        /// Subscribers run synchronously on the calling thread; nothing happens when there are
        /// none.
        /// </summary>
        private void FireListChanged( System.ComponentModel.ListChangedEventArgs i_arg )
        {
            if( m_listChangedEvent != null )
            {
                m_listChangedEvent( this, i_arg );
            }
        }

        /// <summary>
        /// Reports an element change as ItemChanged at the element's current index, passing that
        /// index as both the new and the old index. Changes from an object no longer in the list,
        /// or with no ListChanged subscriber, are dropped.
        /// </summary>
        private void onElementChanged( ClientObjectBase i_element )
        {
            ClientObjectBase container = Container;
            if( m_listChangedEvent != null )
            {
                if( container != null )
                {
                    int index = IndexOf( i_element._ObjectId );
                    if( index >= 0 )
                    {
                        FireListChanged( new System.ComponentModel.ListChangedEventArgs(
                            System.ComponentModel.ListChangedType.ItemChanged, index, index ) );
                    }
                    // Keep alive till event is fired
                    GC.KeepAlive( container );
                }
            }
        }

        /// <summary>
        /// Element RemoteObjectChanged and ObjectChanged both funnel into onElementChanged. The
        /// sender must be a ClientObjectBase, or the cast throws.
        /// </summary>
        private void onRemoteObjectChanged( object i_sender, EventArgs i_arg )
        {
            onElementChanged( (ClientObjectBase)i_sender );
        }

        private void onObjectChanged( object i_sender, System.ComponentModel.PropertyChangedEventArgs i_args )
        {
            onElementChanged( (ClientObjectBase)i_sender );
        }

        /// <summary>
        /// Handles a change on the container itself. When listeners are present, the container's
        /// _Prefetch runs before a single Reset notice at index 0, so listeners treat the whole
        /// list as changed.
        /// </summary>
        private void onParentObjectChanged( object i_sender, EventArgs i_arg )
        {
            ClientObjectBase container = Container;
            if( m_listChangedEvent != null )
            {
                if( container != null )
                {
                    // Refresh list elements
                    container._Prefetch();
                    FireListChanged( new System.ComponentModel.ListChangedEventArgs(
                        System.ComponentModel.ListChangedType.Reset, 0 ) );
                }
            }
        }

        /// <summary>
        /// Shared tail of the removal paths. With _InternalUpdate clear, it calls SyncAll if
        /// AutoSync is set, then raises ListChanged, then calls FirePropertyChange with false, so
        /// AutoSync is acted on here through SyncAll rather than passed on.
        /// </summary>
        private void NotifyConsumers( System.ComponentModel.ListChangedEventArgs i_arg )
        {
            ClientObjectBase container = Container;
            if( !container._InternalUpdate )
            {
                if( AutoSync )
                {
                    container._Context.SyncAll();
                }

                FireListChanged( i_arg );
                container.FirePropertyChange( Name, false );
            }
        }

        #region IList Members

        public bool IsReadOnly
        {
            get
            {
                return m_list.IsReadOnly;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return m_list.IsFixedSize;
            }
        }

        /// <summary>
        /// Reported as true. Code that needs several calls to stay consistent can lock SyncRoot,
        /// the same container._SyncRoot that the locking members here use.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        public int Count
        {
            get
            {
                lock( Container._SyncRoot )
                {
                    return m_list.Count;
                }
            }
        }

        public object SyncRoot
        {
            get
            {
                return Container._SyncRoot;
            }
        }

        /// <summary>
        /// The setter replaces an element by calling removeAt and then insertAt at the same index.
        /// The old object loses its reference and handlers, the new one gains them, and a single
        /// ItemChanged is raised rather than a delete plus an add.
        /// </summary>
        public ClientObjectBase this[ int i_index ]
        {
            get
            {
                lock( Container._SyncRoot )
                {
                    return (ClientObjectBase)m_list[ i_index ];
                }
            }
            set
            {
                bool different = false;
                ClientObjectBase container = Container;
                lock( container._SyncRoot )
                {
                    // if items are equal, dirty is not set, so avoiding increment of m_transactionId
                    if( m_list[ i_index ] != value )
                    {
                        different = true;
                        removeAt( i_index );
                        insertAt( i_index, value );
                    }
                }
                // Notification needs both a real change and a clear _InternalUpdate; SyncAll runs
                // first when AutoSync is set.
                if( !container._InternalUpdate )
                {
                    if( different )
                    {
                        if( AutoSync )
                        {
                            container._Context.SyncAll();
                        }
                        FireListChanged( new System.ComponentModel.ListChangedEventArgs(
                            System.ComponentModel.ListChangedType.ItemChanged, i_index ) );
                        container.FirePropertyChange( Name, false );
                    }
                }
            }
        }

        /// <summary>
        /// The caller must hold the container's _SyncRoot. Undoes everything insertAt set up for
        /// the element, then removes it. The finally block marks Dirty and calls _SetChanged even
        /// if the element lookup throws for a bad index. No notice is raised here.
        /// </summary>
        private void removeAt( int i_index )
        {
            ClientObjectBase container = Container;
            container._GetWriteLock();
            try
            {
                ClientObjectBase value = (ClientObjectBase)m_list[ i_index ];
                value.RemoveReference( this );

                value.ObjectChanged -= this.m_changeHandler;
                value.RemoteObjectChanged -= this.m_remoteChangedHandler;
                m_list.RemoveAt( i_index );
            }
            finally
            {
                if( !container._InternalUpdate )
                {
                    Dirty = true;
                    container._SetChanged();
                }
            }
        }

        /// <summary>
        /// Raises ItemDeleted at the removed index after the lock is released.
        /// </summary>
        public void RemoveAt( int i_index )
        {
            lock( Container._SyncRoot )
            {
                removeAt( i_index );
            }
            NotifyConsumers( new System.ComponentModel.ListChangedEventArgs(
                System.ComponentModel.ListChangedType.ItemDeleted, i_index ) );
        }

        /// <summary>
        /// The caller must hold the container's _SyncRoot. Null and objects from another _Context
        /// are rejected before _GetWriteLock or any change. The element then gains this list's
        /// reference, is inserted, and gets both change handlers, in that order.
        /// </summary>
        private void insertAt( int i_index, ClientObjectBase i_obj )
        {
            if( i_obj == null )
            {
                throw new ArgumentNullException( "i_obj" );
            }

            ClientObjectBase container = Container;
            if( container._Context != i_obj._Context )
            {
                throw new ArgumentException( string.Format( "Object {0}:{1} belongs to the different TransactionContext {2}. Current is {3}",
                    i_obj.GetType().Name, i_obj._ObjectId, i_obj._Context.GetHashCode(), container._Context.GetHashCode() ) );
            }

            container._GetWriteLock();

            Type iobj_type = i_obj.GetType();

            i_obj.AddReference( this );

            m_list.Insert( i_index, i_obj );

            i_obj.ObjectChanged += this.m_changeHandler;
            i_obj.RemoteObjectChanged += this.m_remoteChangedHandler;

            if( !container._InternalUpdate )
            {
                Dirty = true;
                container._SetChanged();
            }
        }

        /// <summary>
        /// Raises ItemAdded at i_index. For example, inserting at 0 into a list of two reports
        /// index 0 and shifts the others to 1 and 2.
        /// </summary>
        public void Insert( int i_index, ClientObjectBase i_obj )
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                insertAt( i_index, i_obj );
            }

            if( !container._InternalUpdate )
            {
                if( AutoSync )
                {
                    container._Context.SyncAll();
                }

                FireListChanged( new System.ComponentModel.ListChangedEventArgs(
                    System.ComponentModel.ListChangedType.ItemAdded, i_index ) );
                container.FirePropertyChange( Name, false );
            }
        }

        /// <summary>
        /// Finds the element with m_list.IndexOf, which matches by Equals. As in Remove(Guid), a
        /// missing element marks Dirty without raising any notice.
        /// </summary>
        public void Remove( ClientObjectBase i_value )
        {
            int index = -1;
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                index = m_list.IndexOf( i_value );
                if( index >= 0 )
                {
                    removeAt( index );
                }
                else
                {
                    if( !container._InternalUpdate )
                    {
                        Dirty = true;
                        container._SetChanged();
                    }
                }
            }
            if( index >= 0 )
            {
                NotifyConsumers( new System.ComponentModel.ListChangedEventArgs(
                        System.ComponentModel.ListChangedType.ItemDeleted, index ) );
            }
        }

        public bool Contains( ClientObjectBase i_value )
        {
            lock( Container._SyncRoot )
            {
                return m_list.Contains( i_value );
            }
        }

        /// <summary>
        /// Removes from index 0 until the list is empty, so each element passes through removeAt,
        /// then raises one Reset. For example, three elements give three removeAt calls and one
        /// notice. An empty list is only marked Dirty.
        /// </summary>
        public void Clear()
        {
            int beforeCount = 0;
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                beforeCount = m_list.Count;
                while( m_list.Count > 0 )
                {
                    removeAt( 0 );
                }
                if( beforeCount == 0 )
                {
                    if( !container._InternalUpdate )
                    {
                        Dirty = true;
                        container._SetChanged();
                    }
                }
            }
            if( beforeCount > 0 )
            {
                NotifyConsumers( new System.ComponentModel.ListChangedEventArgs(
                    System.ComponentModel.ListChangedType.Reset, 0 ) );
            }
        }

        public int IndexOf( ClientObjectBase i_value )
        {
            lock( Container._SyncRoot )
            {
                return m_list.IndexOf( i_value );
            }
        }

        /// <summary>
        /// Appends at consecutive indices starting from the old Count; for example, Count 2 plus
        /// three values fills indices 2, 3 and 4. It raises one Reset instead of an ItemAdded per
        /// value, even for an empty batch. A rejected item throws from insertAt and leaves earlier
        /// items in place, with nothing raised.
        /// </summary>
        public void AddRange( IEnumerable<ClientObjectBase> i_values )
        {
            int index = 0;
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                index = m_list.Count;
                foreach( ClientObjectBase value in i_values )
                {
                    insertAt( index++, value );
                }
            }

            if( !container._InternalUpdate )
            {
                if( AutoSync )
                {
                    container._Context.SyncAll();
                }

                FireListChanged( new System.ComponentModel.ListChangedEventArgs(
                    System.ComponentModel.ListChangedType.Reset, 0 ) );
                container.FirePropertyChange( Name, false );
            }

        }

        /// <summary>
        /// Returns the new element's index, which is the Count before adding, and raises ItemAdded
        /// there.
        /// </summary>
        public int Add( ClientObjectBase i_value )
        {
            int index = 0;
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                index = m_list.Count;
                insertAt( index, i_value );
            }

            if( !container._InternalUpdate )
            {
                if( AutoSync )
                {
                    container._Context.SyncAll();
                }

                FireListChanged( new System.ComponentModel.ListChangedEventArgs(
                    System.ComponentModel.ListChangedType.ItemAdded, index ) );
                container.FirePropertyChange( Name, false );
            }
            return index;
        }

        public void CopyTo( Array array, int index )
        {
            lock( Container._SyncRoot )
            {
                m_list.CopyTo( array, index );
            }
        }

        /// <summary>
        /// Returns m_list's enumerator without locking. ArrayList enumerators throw
        /// InvalidOperationException if the list changes during enumeration, so hold SyncRoot while
        /// iterating when other threads may write.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        #endregion

        #region IList Members

        /// <summary>
        /// The explicit IList members cast to ClientObjectBase and forward to the typed members, so
        /// an argument of another type throws InvalidCastException. The getter reads m_list without
        /// locking.
        /// </summary>
        object IList.this[ int i_index ]
        {
            get
            {
                return m_list[ i_index ];
            }
            set
            {
                this[ i_index ] = (ClientObjectBase)value;
            }
        }

        int IList.Add( object i_value )
        {
            return Add( (ClientObjectBase)i_value );
        }

        void IList.Insert( int i_index, object i_value )
        {
            Insert( i_index, (ClientObjectBase)i_value );
        }

        bool IList.Contains( object i_value )
        {
            return Contains( (ClientObjectBase)i_value );
        }

        int IList.IndexOf( object i_value )
        {
            return IndexOf( (ClientObjectBase)i_value );
        }

        void IList.Remove( object i_value )
        {
            Remove( (ClientObjectBase)i_value );
        }
        #endregion
    }

    /// <summary>
    /// Typed view over the same list. Each member casts through object between T and
    /// ClientObjectBase, so a T that is not a ClientObjectBase fails with InvalidCastException at
    /// run time.
    /// </summary>
    public class PropertySubNodeList<T> : PropertySubNodeList, IList<T> where T : class
    {
        public PropertySubNodeList( ClientObjectBase i_container, string i_name )
            : base( i_container, i_name, typeof( T ) )
        {
        }

        new public T this[ int i_index ]
        {
            get
            {
                return (T)(object)base[ i_index ];
            }
            set
            {
                base[ i_index ] = (ClientObjectBase)(object)value;
            }
        }

        /// <summary>
        /// base.ToArray(typeof(T)) creates a real T[], so the cast back succeeds.
        /// </summary>
        public T[] ToArray()
        {
            return (T[])(object)base.ToArray( typeof( T ) );
        }

        public void Insert( int i_index, T i_value )
        {
            base.Insert( i_index, (ClientObjectBase)(object)i_value );
        }

        /// <summary>
        /// Cast is lazy, so each item is converted as the base loop reaches it, inside the lock.
        /// </summary>
        public void AddRange( IEnumerable<T> i_values )
        {
            base.AddRange( i_values.Cast<ClientObjectBase>() );
        }

        public void Add( T i_value )
        {
            base.Add( (ClientObjectBase)(object)i_value );
        }

        public bool Contains( T i_value )
        {
            return base.Contains( (ClientObjectBase)(object)i_value );
        }

        public int IndexOf( T i_value )
        {
            return base.IndexOf( (ClientObjectBase)(object)i_value );
        }

        /// <summary>
        /// Holds the lock across the lookup and RemoveAt so the index cannot go stale. The lock is
        /// reentrant, so RemoveAt's notification runs while this lock is still held.
        /// </summary>
        public bool Remove( T i_value )
        {
            lock( Container._SyncRoot )
            {
                int index = IndexOf( i_value );
                if( index >= 0 )
                {
                    RemoveAt( index );
                    return true;
                }
                return false;
            }
        }

        public T Get( int i_index )
        {
            return this[i_index];
        }

        #region IList<T> Members

        public void CopyTo( T[] array, int arrayIndex )
        {
            base.CopyTo( array, arrayIndex );
        }

        /// <summary>
        /// Wraps m_list in a lazy Cast with no lock, so the enumeration rules of the base
        /// GetEnumerator apply.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            return (IEnumerator<T>)m_list.Cast<T>().GetEnumerator();
        }
        #endregion
    }
    #endregion
}
