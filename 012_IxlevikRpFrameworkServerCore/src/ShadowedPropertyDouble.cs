/*
 * Keeps a second copy of a double property that reads and writes use while the owning
 * XPShadowedObject reports NeedToShadow, and the base property otherwise. StartShadowing seeds the
 * copy from the live value, and StopShadowing writes it back. Every step holds the container's
 * SyncRoot lock, and Value needs the container to be an XPShadowedObject, since ShadowedContainer
 * is used without a null check.
 */
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Ixlevik.RpFramework.Server.Core
{
    using System.Threading;

    public class ShadowedPropertyDouble : PropertyDouble, IShadowedProperty
    {
        /// <summary>
        /// Not reset by StopShadowing, so it keeps its last value until the next StartShadowing
        /// overwrites it.
        /// </summary>
        private double m_shadowValue;

        public ShadowedPropertyDouble(ServerObjectBase parent, string name)
            : base(parent, name)
        {
        }

        public void StartShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                m_shadowValue = m_value;
            }
        }

        public void StopShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // Assigns the field directly, so committing the shadowed value raises no events
                // and checks no permissions.
                m_value = m_shadowValue;
            }
        }

        #region PropertyDouble Members

        public override double Value
        {
            get
            {
                using (new Lock(this.Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                        return m_shadowValue;
                    return base.Value;
                }
            }

            set
            {
                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                    {
                        // An equal value does nothing: with a shadow of 2.5, writing 2.5 skips the
                        // permission check, validation and all events.
                        if (m_shadowValue != value)
                        {
                            ExecContext ctx = ExecContext.CurrentContext;
                            ctx.CheckWritePermission(Container);
                            // Validation is skipped when the context has events disabled, but the
                            // permission check above still runs.
                            if (!ctx.DisableEvents)
                                Metadata.Validate(value, false);
                            Container.RaiseValueChangingEvent(ctx, Name, m_shadowValue, value);
                            double oldValue = m_shadowValue;
                            m_shadowValue = value;
                            ctx.AddChangedObject(Container);
                            // The old value is kept from before the write, so the event carries
                            // both the previous and the new value.
                            Container.RaiseValueChangeEvent(ctx, Name, oldValue, value);
                            Container.SignalPropertyChanged(Name);
                        }
                    }
                    else
                        base.Value = value;
                }
            }
        }

        private XPShadowedObject ShadowedContainer
        {
            get
            {
                return Container as XPShadowedObject;
            }
        }
        #endregion
    }
}
