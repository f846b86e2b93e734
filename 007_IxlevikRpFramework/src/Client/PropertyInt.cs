/*
 * Integer property stored as a long. Its setter can keep a corrected value from validation and
 * still report the failure to the caller.
 */
using System;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Client
{
    public class PropertyInt : PropertyBase
    {
        private long m_value;

        public PropertyInt(ClientObjectBase container, String name)
            : base(container, name)
        {
            DefaultValueAttribute attr = (DefaultValueAttribute)
                Metadata.GetAttribute(typeof(DefaultValueAttribute));

            if (attr != null)
                m_value = attr.LongValue;
        }


        public long Value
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
                SchemaValidationException toThrow = null;
                
                ThrowIfReadOnly();
                ClientObjectBase container = Container;
                lock (container._SyncRoot)
                {
                    if (m_value != value)
                    {
                        if (!container._InternalUpdate)
                        {
                            try
                            {
                                Metadata.Validate(value, false);
                            }
                            catch (SchemaValidationException e)
                            {
                                // Without a corrected value the exception propagates before
                                // anything changes. With one, the corrected value is stored and
                                // announced, and the exception is thrown again at the end. E.g.
                                // setting 150 when validation supplies CorrectValue 100 leaves 100
                                // stored, and the caller still gets the exception. The unboxing
                                // cast requires CorrectValue to be a boxed long.
                                if (e.CorrectValue == null)
                                    throw;
                                value = (long)e.CorrectValue;
                                toThrow = e;
                            }
                        }
                        container._GetWriteLock();
                        long oldvalue = m_value;
                        m_value = value;
                        if (!container._InternalUpdate)
                        {
                            Dirty = true;
                            container._SetChanged();
                        }
                    }
                }
                // Raised outside the lock whenever the property is still dirty, and before the
                // deferred validation exception is thrown.
                if (Dirty && !container._InternalUpdate)
                {
                    container.FirePropertyChange(Name, this.AutoSync);
                }
                if (toThrow != null)
                    throw toThrow;
            }
        }
    }
}
