/*
 * String property that never holds null: it starts as String.Empty or the metadata default, and
 * its setter rejects null before taking any lock.
 */
using System;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Client
{ 
    public class PropertyString : PropertyBase
    {
        private string m_value = String.Empty;

        public PropertyString(ClientObjectBase container, String name)
            : base(container, name)
        {
            DefaultValueAttribute attr = (DefaultValueAttribute)
                Metadata.GetAttribute(typeof(DefaultValueAttribute));

            if (attr != null)
                m_value = attr.StringValue;
        }


        public String Value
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
                if (value == null)
                    throw new ClientException("string cannot be null.");

                ClientObjectBase container = Container;
                lock (container._SyncRoot)
                {
                    // String != compares contents, so assigning an equal string changes nothing
                    // inside the lock.
                    if (m_value != value)
                    {
                        if (!container._InternalUpdate)
                            Metadata.Validate(value, false);
                        container._GetWriteLock();
                        string oldvalue = m_value;
                        m_value = value;
                        if (!container._InternalUpdate)
                        {
                            Dirty = true;
                            container._SetChanged();
                        }
                    }
                }
                // Raised outside the lock whenever the property is still dirty, even when this
                // assignment changed nothing.
                if (Dirty && !container._InternalUpdate)
                    container.FirePropertyChange(Name, this.AutoSync);
            }
        }
    }
}
