/*
 * Holds one MVValueSequence property of a client object, which must be declared with a
 * DefaultValueAttribute supplying its starting sequence. The setter rejects null and treats a
 * value as new when its runtime type differs or object.Equals says it differs. For a new value it
 * validates, calls _GetWriteLock, marks Dirty and calls _SetChanged under the container's
 * _SyncRoot, then fires FirePropertyChange after the lock block. _InternalUpdate skips everything
 * but the assignment.
 */
using System;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;
using MultiValue;

namespace Ixlevik.RpFramework.Client
{
    public class PropertyMVSequence : PropertyBase
    {
        private MVValueSequence m_value = null;

        public PropertyMVSequence( ClientObjectBase container, string name )
            : base( container, name )
        {
            DefaultValueAttribute def = Metadata.GetAttribute( typeof( DefaultValueAttribute ) ) as DefaultValueAttribute;
            // Construction fails with an InvalidOperationException naming the container type and
            // the property when no DefaultValueAttribute is present.
            if( def == null )
            {
                throw new System.InvalidOperationException(
                    string.Format( "{0}.{1} does not have default multivalue.", Container.GetType().Name, Name ) );
            }
            m_value = def.MVSequenceValue;
        }

        public MVValueSequence Value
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
                    if( value == null )
                    {
                        throw new ClientException( "MV Sequence cannot be null." );
                    }
                    // The type test runs first, so a sequence of another runtime type replaces the
                    // stored one even if Equals would call them equal. m_value can be null only
                    // when the default supplied none.
                    if( ( m_value == null ) || m_value.GetType() != value.GetType() || !object.Equals( m_value, value ) )
                    {
                        if( !container._InternalUpdate )
                        {
                            Metadata.Validate( value, false );
                        }

                        container._GetWriteLock();
                        m_value = value;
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
}
