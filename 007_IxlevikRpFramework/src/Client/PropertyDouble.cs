/*
 * Holds one double property of a client object, starting from the metadata's DefaultValueAttribute
 * if present and from 0 otherwise. The setter follows the same sequence as the other scalar
 * properties: it locks, validates, marks the property Dirty and then notifies.
 */
using System;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client;
namespace Ixlevik.RpFramework.Client {
    #region Double
    public class PropertyDouble : PropertyBase
    {
        private double m_value = 0.0F;

        public PropertyDouble( ClientObjectBase container, string name )
            : base( container, name )
        {
            DefaultValueAttribute def = Metadata.GetAttribute( typeof( DefaultValueAttribute ) ) as DefaultValueAttribute;
            if( def != null )
            {
                m_value = def.DoubleValue;
            }
        }

        public double Value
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
                    // Double inequality is used here. NaN never equals itself, so assigning NaN
                    // over a stored NaN counts as a change and validates, dirties and notifies
                    // every time. 0.0 and -0.0 compare equal, so swapping one for the other is
                    // ignored.
                    if( m_value != value )
                    {
                        // Validation runs before _GetWriteLock and the assignment, so anything it
                        // throws leaves m_value unchanged.
                        if( !container._InternalUpdate )
                        {
                            Metadata.Validate( value, false );
                        }

                        container._GetWriteLock();
                        double oldValue = m_value;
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
    #endregion
}
