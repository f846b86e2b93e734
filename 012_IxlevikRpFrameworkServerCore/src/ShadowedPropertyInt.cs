using System;
using System.Linq;
using System.Threading;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// A property which allows for shadowing (store an arbitrary 64-bit signed integer value)
    /// </summary>
    /// <remarks>
	/// <chapterinfo>
	/// <export_to_hlad>1</export_to_hlad>
	/// <link>RP_framework:server/advanced</link>
	/// </chapterinfo>
	/// <category>Server Components</category> 
	/// 
	/// \n
	/// <h2>Description</h2>
	/// A shadowed property is the same as a %ref PropertyInt, and it is added to
	/// classes that are XPShadowedObject. When an object changes during a shadowed
	/// state, the changed values will be stored in the shadow values, and the current
	/// values will not be modified. This allows to configure the current state an right
	/// after, as an atomic operation, have all the shadowed properties commited.
	/// \n
    /// </remarks>
    public class ShadowedPropertyInt : PropertyInt, IShadowedProperty
    {
        protected Int64 m_shadowValue;

        public ShadowedPropertyInt(ServerObjectBase parent, string name)
            : base(parent, name)
        {
        }

        public void StartShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // Staging starts from the current value, so a property never set while staged is
                // written back unchanged when staging stops.
                m_shadowValue = m_value;
            }
        }

        public void StopShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // The staged value replaces the current one directly, without permission checks,
                // validation or change events; those ran when each staged value was set.
                m_value = m_shadowValue;
            }
        }

        private XPShadowedObject ShadowedContainer
        {
            get
            {
                // The cast yields null for a container that is not an XPShadowedObject, and the
                // Value accessors then fail on NeedToShadow.
                return Container as XPShadowedObject;
            }
        }

        public override Int64 Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    // When marked for shadowing we need to write/read from the shadow variable
                    if (ShadowedContainer.NeedToShadow)
                        return m_shadowValue;

                    // If not marked for shadowing we just use the current variable
                    return base.Value;
                }
            }
                
            set
            {
                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                    {
                        // Writing the value already staged does nothing: no permission check, no
                        // events, and the container is not recorded as changed.
                        if (m_shadowValue != value)
                        {
                            ExecContext execContext = ExecContext.CurrentContext;

                            execContext.CheckWritePermission(Container);

                            if (!execContext.DisableEvents)
                            {
                                // Validation is skipped when events are disabled, but the
                                // permission check above still applies.
                                Metadata.Validate(value, false); // New value
                            }
                            // The changing event fires before the shadow copy is written, so
                            // handlers still read the old staged value through this property.
                            Container.RaiseValueChangingEvent(execContext, Name, m_shadowValue, value);
                            Int64 oldValue = m_shadowValue;
                            m_shadowValue = value;
                            execContext.AddChangedObject(Container);
                            Container.RaiseValueChangeEvent(execContext, Name, oldValue, value);

                            Container.SignalPropertyChanged(Name);
                        }
                    }
                    else
                    {
                        base.Value = value;
                    }
                }
            }
        }
    }
}
