/*
 * Holds one string-valued property of a server object and routes every change through the current
 * ExecContext for locking, validation, events and change tracking.
 */
namespace Ixlevik.RpFramework.Server.Core
{
    using Ixlevik.RpFramework.Metaschema;
    using System;

    public class PropertyString : PropertyBase
    {
        protected string m_value;

        public PropertyString(ServerObjectBase parent, string name) : base(parent, name)
        {
            // Starts empty unless the metadata carries a DefaultValueAttribute, whose StringValue
            // replaces it.
            this.m_value = string.Empty;
            DefaultValueAttribute attribute = (DefaultValueAttribute)Metadata.GetAttribute(typeof(DefaultValueAttribute));
            if (attribute != null)
            {
                this.m_value = attribute.StringValue;
            }
        }

        public virtual string Value
        {
            get
            {
                return this.m_value;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(string.Format("{0}.{1} can not have null value.", Container.GetType().Name, Name));
                }
                using (new Lock(base.Container.SyncRoot))
                {
                    // An equal value returns without touching the context: no lock, event or
                    // change record. Otherwise write permission and validation run before the
                    // changing event, so a throw there leaves the old value in place. Validation
                    // is skipped while events are disabled. AddChangedObject follows the
                    // assignment and comes before the change event.
                    if (this.m_value != value)
                    {
                        ExecContext current = ExecContext.CurrentContext;
                        current.CheckWritePermission(base.Container);
                        if (!current.DisableEvents)
                        {
                            base.Metadata.Validate(value, false);
                        }
                        base.Container.RaiseValueChangingEvent(current, base.Name, this.m_value, value);
                        string oldValue = this.m_value;
                        this.m_value = value;
                        current.AddChangedObject(base.Container);
                        base.Container.RaiseValueChangeEvent(current, base.Name, oldValue, value);
                        base.Container.SignalPropertyChanged(base.Name);
                    }
                }
            }
        }
    }
}
