/*
 * Enum-valued property that holds its value as a boxed Enum of the type given by the metadata. Its
 * setter validates, locks and marks the property dirty in the same way as the other property
 * types.
 */
using System;
using Ixlevik.RpFramework.Metaschema;


namespace Ixlevik.RpFramework.Client
{
    public class PropertyEnum : PropertyBase
    {
        private Enum m_value;
        private Type m_type;

        public PropertyEnum(ClientObjectBase container, String name)
            : base(container, name)
        {
            m_type = Metadata.Property.PropertyType;

            DefaultValueAttribute attr = (DefaultValueAttribute)
                Metadata.GetAttribute(typeof(DefaultValueAttribute));
            
            // The default is stored as a long and narrowed to int before conversion; without a
            // default attribute the value stays null.
            if (attr != null)
                m_value = (Enum) Enum.ToObject(m_type, (int)attr.LongValue);
        }

        public Enum Value
        {
            get
            {
                lock (Container._SyncRoot)
                {
                    return m_value;
                }
            }

            set
            {
                ThrowIfReadOnly();
                ClientObjectBase container = Container;
                lock (container._SyncRoot)
                {
                    if (m_value != value)
                    {
                        if (!container._InternalUpdate)
                            Metadata.Validate(value, false);
                        container._GetWriteLock();
                        Enum oldvalue = m_value;
                        m_value = value;
                        if (!container._InternalUpdate)
                        {
                            Dirty = true;
                            container._SetChanged();
                        }
                    }
                }
                // Raised outside the lock whenever the property is still dirty, which includes an
                // earlier change not yet collected by GetChangeSet.
                if (Dirty && !container._InternalUpdate)
                    container.FirePropertyChange(Name, this.AutoSync);
            }
        }
    }
}
