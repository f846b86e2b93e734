/*
 * Exposes a list-valued client property whose elements are long integers boxed in the inherited
 * InnerList, and reports typeof(long) as its ElementType. All access locks the container's
 * _SyncRoot. Mutators follow one sequence: call _GetWriteLock, change InnerList, then mark Dirty
 * and call _SetChanged unless _InternalUpdate is set. Once the lock block ends they call
 * FirePropertyChange with AutoSync, again only when _InternalUpdate is clear. Contents are never
 * compared, so a call that completes is always treated as a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;

namespace Ixlevik.RpFramework.Client
{
    #region IntList
    public class PropertyIntList : PropertyCollectionBase, IRemoteList, ICloneable
    {
        public PropertyIntList( ClientObjectBase container, string name )
            : base( container, name )
        {
        }

        /// <summary>
        /// The clone shares the container and Name but owns a separate InnerList holding the same
        /// long values. Because the elements are values, later edits to either list do not show in
        /// the other.
        /// </summary>
        public object Clone()
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                PropertyIntList p = new PropertyIntList( container, Name );
                p.InnerList.AddRange( InnerList );
                return p;
            }
        }

        public Type ElementType
        {
            get
            {
                return typeof( long );
            }
        }

        /// <summary>
        /// The getter's (long) unbox needs each stored element to be exactly a boxed long. The
        /// mutators here accept only long, so an int never reaches InnerList through this class.
        /// </summary>
        public long this[ int i_index ]
        {
            get
            {
                lock( Container._SyncRoot )
                {
                    return (long)InnerList[ i_index ];
                }
            }
            set
            {
                ClientObjectBase container = Container;
                lock( container._SyncRoot )
                {
                    container._GetWriteLock();
                    // Assigning the value already present still counts as a change. An
                    // out-of-range index throws here after _GetWriteLock, before Dirty is touched.
                    InnerList[ i_index ] = value;
                    if( !container._InternalUpdate )
                    {
                        Dirty = true;
                        container._SetChanged();
                    }
                }
                if( !container._InternalUpdate )
                {
                    container.FirePropertyChange( Name, AutoSync );
                }
            }
        }

        /// <summary>
        /// The InnerList.Add result is taken inside the lock and returned only after notification
        /// has run.
        /// </summary>
        public int Add( long i_value )
        {
            int result = 0;
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                result = InnerList.Add( i_value );
                if( !container._InternalUpdate )
                {
                    Dirty = true;
                    container._SetChanged();
                }
            }
            if( !container._InternalUpdate )
            {
                container.FirePropertyChange( Name, AutoSync );
            }
            return result;
        }

        public void Insert( int i_index, long i_value )
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                // Inserting at Count appends. Any other index shifts later elements up by one; for
                // example, inserting 9 at index 1 into [4, 5] gives [4, 9, 5].
                InnerList.Insert( i_index, i_value );
                if( !container._InternalUpdate )
                {
                    Dirty = true;
                    container._SetChanged();
                }
            }
            if( !container._InternalUpdate )
            {
                container.FirePropertyChange( Name, AutoSync );
            }
        }

        /// <summary>
        /// Returns a fresh long[] snapshot taken under the lock.
        /// </summary>
        public long[] ToArray()
        {
            lock( Container._SyncRoot )
            {
                return (long[])InnerList.ToArray( typeof( long ) );
            }
        }

        public void CopyTo( long[] i_array )
        {
            lock( Container._SyncRoot )
            {
                InnerList.CopyTo( i_array );
            }
        }

        public void CopyTo( long[] i_array, int i_start )
        {
            lock( Container._SyncRoot )
            {
                InnerList.CopyTo( i_array, i_start );
            }
        }

        public void CopyTo( int i_from, long[] i_array, int i_start, int i_count )
        {
            lock( Container._SyncRoot )
            {
                InnerList.CopyTo( i_from, i_array, i_start, i_count );
            }
        }

        /// <summary>
        /// The whole array is added in one InnerList call, so a batch produces one Dirty mark and
        /// one FirePropertyChange rather than one per element.
        /// </summary>
        public void AddRange( long[] i_array )
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                InnerList.AddRange( i_array );
                if( !container._InternalUpdate )
                {
                    Dirty = true;
                    container._SetChanged();
                }
            }
            if( !container._InternalUpdate )
            {
                container.FirePropertyChange( Name, AutoSync );
            }
        }

        public void InsertRange( int i_index, long[] i_array )
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                InnerList.InsertRange( i_index, i_array );
                if( !container._InternalUpdate )
                {
                    Dirty = true;
                    container._SetChanged();
                }
            }
            if( !container._InternalUpdate )
            {
                container.FirePropertyChange( Name, AutoSync );
            }
        }

        /// <summary>
        /// Removing zero elements still marks the property Dirty and fires a change, provided
        /// InnerList accepts the index.
        /// </summary>
        public void RemoveRange( int i_index, int i_count )
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
                InnerList.RemoveRange( i_index, i_count );
                if( !container._InternalUpdate )
                {
                    Dirty = true;
                    container._SetChanged();
                }
            }
            if( !container._InternalUpdate )
            {
                container.FirePropertyChange( Name, AutoSync );
            }
        }
    }
    #endregion
}
