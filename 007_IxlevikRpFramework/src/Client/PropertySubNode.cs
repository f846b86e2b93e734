/*
 * Holds a single reference from a container object to another client object in the same
 * transaction context. It keeps reference counts with AddReference and RemoveReference as the
 * target changes. For a property without PolymorphicAttribute the constructor may create the
 * target immediately; polymorphic properties start empty. The setter works under the container's
 * _SyncRoot, marks Dirty, calls _SetChanged and then fires FirePropertyChange after the lock
 * block; these steps are skipped under _InternalUpdate.
 */
using System;
using System.Reflection;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;

namespace Ixlevik.RpFramework.Client
{
    #region SubNode
    public class PropertySubNode : PropertyBase
    {
        private ClientObjectBase m_value = null;
        private Type m_baseType;

        public PropertySubNode( ClientObjectBase container, string name )
            : base( container, name )
        {
            // The declared type of the property is the type that gets created when a default
            // target is made.
            m_baseType = Metadata.Property.PropertyType;

            // create container
            if( !Polymorphic )
            {
                // Looks up a static field named ms_serverInstantiate on the container's runtime
                // type. If it exists and holds true, no target is created here and Value starts
                // null. A missing field means the target is created, and a field that is not bool
                // makes the cast throw.
                FieldInfo f = container.GetType().GetField( "ms_serverInstantiate",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );

                bool autoInstantiate = ( f != null ) && (bool)f.GetValue( null );
                if( !autoInstantiate )
                {
                    m_value = container._Context.CreateNewObject( m_baseType );
                    m_value.AddReference( this );
                }
            }
        }

        bool Polymorphic
        {
            get
            {
                return Metadata.GetAttribute( typeof( PolymorphicAttribute ) ) != null;
            }
        }

        public ClientObjectBase Value
        {
            get
            {
                lock( Container._SyncRoot )
                {
                    return m_value;
                }
            }
            set
            {
                ThrowIfReadOnly();

                ClientObjectBase container = Container;
                lock( container._SyncRoot )
                {
                    // Null is allowed and clears the reference. A target from another _Context is
                    // rejected before any state changes.
                    if( value != null && container._Context != value._Context )
                    {
                        throw new ArgumentException( string.Format( "Object {0}:{1} belongs to the different TransactionContext {2}. Current is {3}",
                            value.GetType().Name, value._ObjectId, value._Context.GetHashCode(), container._Context.GetHashCode() ) );
                    }
                    if( m_value != value )
                    {
                        container._GetWriteLock();
                        // The old target loses this property's reference before the new target
                        // gains one, so assigning null only releases.
                        if( m_value != null )
                        {
                            m_value.RemoveReference( this );
                        }

                        ClientObjectBase oldValue = m_value;
                        m_value = value;
                        if( m_value != null )
                        {
                            m_value.AddReference( this );
                        }

                        if( !container._InternalUpdate )
                        {
                            Dirty = true;
                            container._SetChanged();
                        }
                    }
                }
                if( Dirty )
                {
                    if( !container._InternalUpdate )
                    {
                        container.FirePropertyChange( Name, AutoSync );
                    }
                }
            }
        }
    }
    #endregion
}
