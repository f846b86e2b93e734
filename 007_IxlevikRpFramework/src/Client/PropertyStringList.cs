/*
 * Exposes a list-valued client property of strings kept in the inherited InnerList, with
 * ElementType reporting typeof(string). Reads take the container's _SyncRoot. Writes also call
 * _GetWriteLock, then mark the property Dirty and call _SetChanged, and after leaving the lock
 * call FirePropertyChange with AutoSync. Neither of those last steps runs while _InternalUpdate is
 * set. Mutators do not compare contents, so a completed call is always reported as a change, even
 * one that leaves the list as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;

namespace Ixlevik.RpFramework.Client
{
    #region StringList
    public class PropertyStringList : PropertyCollectionBase, IRemoteList, ICloneable
    {
        public PropertyStringList( ClientObjectBase container, string name )
            : base( container, name )
        {
        }

        /// <summary>
        /// Builds a second list on the same container and Name and copies the element references
        /// into its own InnerList. Strings are immutable, so neither list can later alter the
        /// other's elements.
        /// </summary>
        public object Clone()
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                PropertyStringList p = new PropertyStringList( container, Name );
                p.InnerList.AddRange( InnerList );
                return p;
            }
        }

        public Type ElementType
        {
            get
            {
                return typeof( string );
            }
        }

        /// <summary>
        /// The getter casts each element with (string), which every mutator in this class satisfies
        /// because they accept only strings.
        /// </summary>
        public string this[ int i_index ]
        {
            get
            {
                lock( Container._SyncRoot )
                {
                    return (string)InnerList[ i_index ];
                }
            }
            set
            {
                ClientObjectBase container = Container;
                lock( container._SyncRoot )
                {
                    container._GetWriteLock();
                    // Replacing an element with an equal string still marks Dirty and notifies. A
                    // bad index throws here after _GetWriteLock, leaving Dirty and notification
                    // untouched.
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
        /// The InnerList.Add result is taken while locked and handed back after FirePropertyChange
        /// has run.
        /// </summary>
        public int Add( string i_value )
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

        public void Insert( int i_index, string i_value )
        {
            ClientObjectBase container = Container;
            lock( container._SyncRoot )
            {
                container._GetWriteLock();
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
        /// Copies the elements into a new string[] while locked, so callers get a snapshot.
        /// </summary>
        public string[] ToArray()
        {
            lock( Container._SyncRoot )
            {
                return (string[])InnerList.ToArray( typeof( string ) );
            }
        }

        /// <summary>
        /// Read-only copy: it locks but neither calls _GetWriteLock nor marks anything;
        /// InnerList.CopyTo does the bounds checking.
        /// </summary>
        public void CopyTo( string[] i_array )
        {
            lock( Container._SyncRoot )
            {
                InnerList.CopyTo( i_array );
            }
        }

        public void CopyTo( string[] i_array, int i_start )
        {
            lock( Container._SyncRoot )
            {
                InnerList.CopyTo( i_array, i_start );
            }
        }

        /// <summary>
        /// Copies i_count elements starting at position i_from into i_array at i_start. For
        /// example, i_from 1, i_start 0 and i_count 2 copy elements 1 and 2 into slots 0 and 1.
        /// </summary>
        public void CopyTo( int i_from, string[] i_array, int i_start, int i_count )
        {
            lock( Container._SyncRoot )
            {
                InnerList.CopyTo( i_from, i_array, i_start, i_count );
            }
        }

        public void AddRange( string[] i_array )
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

        /// <summary>
        /// Inserts the whole array at i_index in one InnerList call, so a batch yields a single
        /// Dirty mark and a single FirePropertyChange.
        /// </summary>
        public void InsertRange( int i_index, string[] i_array )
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
        /// Even when i_count is 0, a successful call marks the property Dirty and fires a change.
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
