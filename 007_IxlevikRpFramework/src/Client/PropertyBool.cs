/*
 * Holds one boolean property of a client object, starting from the metadata's
 * DefaultValueAttribute if present and from false otherwise. Reads and writes lock the container's
 * _SyncRoot. A real change is validated, calls _GetWriteLock, marks the property Dirty and calls
 * _SetChanged, and FirePropertyChange follows once the lock block ends. With _InternalUpdate set,
 * only the stored value changes.
 */
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;

namespace Ixlevik.RpFramework.Client
{
    #region Bool
    public class PropertyBool : PropertyBase
    {
        private bool m_value = false;

        public PropertyBool( ClientObjectBase container, string name )
            : base( container, name )
        {
            DefaultValueAttribute def = Metadata.GetAttribute( typeof( DefaultValueAttribute ) ) as DefaultValueAttribute;
            if( def != null )
            {
                m_value = def.BoolValue;
            }
        }

        public bool Value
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
                // Read-only properties throw here, before any lock is taken or any state is
                // touched.
                ThrowIfReadOnly();

                ClientObjectBase container = Container;
                lock( container._SyncRoot )
                {
                    if( m_value != value )
                    {
                        if( !container._InternalUpdate )
                        {
                            Metadata.Validate( value, false );
                        }

                        container._GetWriteLock();
                        bool oldValue = m_value;
                        m_value = value;
                        if( !container._InternalUpdate )
                        {
                            Dirty = true;
                            container._SetChanged();
                        }
                    }
                }
                // Dirty is read after the lock block. While it stays true from an earlier change,
                // assigning an equal value still calls FirePropertyChange.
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
