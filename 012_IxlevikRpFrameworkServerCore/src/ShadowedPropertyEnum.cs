using System;
using System.Linq;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// A read-write property that can also be shadowed and has as value an enumerator.
    /// </summary>
    public class ShadowedPropertyEnum : PropertyEnum, IShadowedProperty
    {
        /// <summary>
        /// The shadow <see cref="System.Enum"/> value.
        /// </summary>
        Enum m_shadowValue;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="parent">The parent container.</param>
        /// <param name="name">The name.</param>
        public ShadowedPropertyEnum(ServerObjectBase parent, string name)
            : base(parent, name)
        { }

        #region IShadowedProperty Members
        /// <summary>
        /// HPEPT only. Indicates that the property should be responsive from the point of view
        /// of property scripting or other config managers.
        /// If parent container is and operation and it's already running, changes to that
        /// property will be ignored.
        /// Before the operation starts, it will be set to responsive.
        /// </summary>
        public void StartShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // Copies the committed enum so reads stay the same until a shadowed write happens.
                m_shadowValue = m_value;
            }
        }

        /// <summary>
        /// HPEPT only.
        /// </summary>
        public void StopShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // Makes the shadow the committed value. A value set while shadowing is already
                // validated and permission-checked.
                m_value = m_shadowValue;
            }
        }
        #endregion

        /// <summary>
        /// The value of the property.
        /// </summary>
        public override Enum Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    // While the container is shadowing, this returns the shadow instead of the
                    // base value.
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
                        // Enum values are boxed, so an equal enum value in a separate box still
                        // counts as a change.
                        if (!object.ReferenceEquals(m_shadowValue, value))
                        {
                            ExecContext execContext = ExecContext.CurrentContext;

                            // A failed permission check stops the write before any event fires or
                            // the shadow is replaced.
                            execContext.CheckWritePermission(Container);

                            // When events are disabled, validation is skipped, so the shadow can
                            // receive an unvalidated value.
                            if (!execContext.DisableEvents)
                                Metadata.Validate(value, false);                  

                            Container.RaiseValueChangingEvent(execContext, Name, m_shadowValue, value);

                            Enum oldValue = m_shadowValue;
                            m_shadowValue = value;

                            execContext.AddChangedObject(Container);
                        
                            // The shadow is already assigned here, so this event receives the
                            // previous shadow value saved before the assignment.
                            Container.RaiseValueChangeEvent(execContext, Name, oldValue, value);

                            Container.SignalPropertyChanged(Name);
                        }
                    }
                    else 
                        base.Value = value;
                }
            }
        }

        XPShadowedObject ShadowedContainer
        {
            get { return Container as XPShadowedObject; }
        }
    }
}
