/*
 * Keeps a shadow reference to another server object that Value reads and writes while the owning
 * XPShadowedObject reports NeedToShadow, and the base property otherwise. StartShadowing copies
 * the live reference. StopShadowing writes the shadow back and clears it. A shadowed write runs
 * the full reference-change sequence: permission check, derefer and refer callbacks on the old and
 * new targets, change tracking and events. All of this holds the container's SyncRoot lock.
 */
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Ixlevik.RpFramework.Server.Core
{
    using System.Threading;

    public class ShadowedPropertyObject : PropertyObject, IShadowedProperty
    {
        private ServerObjectBase m_shadowValue;

        public ShadowedPropertyObject(ServerObjectBase parent, string name)
            : base(parent, name)
        {
        }

        public void StartShadowing()
        {
            using (new Lock(this.Container.SyncRoot))
            {
                m_shadowValue = m_value;
            }
        }

        public void StopShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // A direct field assignment, so committing runs no refer or derefer callbacks and
                // raises no events.
                m_value = m_shadowValue;
                m_shadowValue = null;
            }
        }

        public override ServerObjectBase Value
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
                using (new Lock(this.Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                    {
                        // The casts force a reference comparison, so assigning the instance
                        // already held does nothing.
                        if ((object)m_shadowValue != (object)value)
                        {
                            ExecContext ctx = ExecContext.CurrentContext;
                            // With AssignOnce, only a null shadow may be set: null to A works, but
                            // a later A to B throws with the property and container type names.
                            if (AssignOnce && m_shadowValue != null)
                                throw new ServerException("Valdelin.XProtocol.ReadOnlyProperty", new object[] { Name, Container.GetType().Name });
                            ctx.CheckWritePermission(Container);

                            ServerObjectBase oldValue = m_shadowValue;
                            // The Before callbacks run while the old reference is still stored and
                            // the After callbacks run once the new one is, so each target sees
                            // both sides of the swap.
                            if (oldValue != null)
                                oldValue.BeforeDerefer(Container, this);
                            if (value != null)
                                value.BeforeRefer(Container, this);
                            // m_shadowValue still holds the old reference here, so the changing
                            // event gets the old and new values.
                            Container.RaiseValueChangingEvent(ctx, Name, m_shadowValue, value);
                            m_shadowValue = value;
                            if (oldValue != null)
                                oldValue.AfterDerefer(Container, this);
                            if (value != null)
                                value.AfterRefer(Container, this);
                            ctx.AddChangedObject(Container);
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
    }
}
