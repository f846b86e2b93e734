/*
 * Keeps a second copy of a string property so that edits can be staged apart from the stored
 * value. StartShadowing copies the stored value into the shadow copy. While the container reports
 * NeedToShadow, reads and writes of Value use that copy instead of the base property.
 * StopShadowing writes the shadow copy back into the stored value and clears it. Every access
 * holds a lock on the container's SyncRoot.
 */
using System;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// String property that supports shadowing.
    /// </summary>
    public class ShadowedPropertyString : PropertyString, IShadowedProperty
    {
        /// <summary>
        /// Holds the staged value between StartShadowing and StopShadowing, and is set to null when
        /// shadowing stops.
        /// </summary>
        private string m_shadowValue;

        public ShadowedPropertyString(ServerObjectBase parent, string name)
            : base(parent, name)
        { }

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
                // Copies the value straight into m_value, so this commit runs no permission check,
                // validation or change events.
                m_value = m_shadowValue;
                m_shadowValue = null;
            }
        }

        public override string Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                    {
                        return m_shadowValue;
                    }
                    else
                    {
                        return base.Value;
                    }
                }
            }
            set
            {
                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                    {
                        // Assigning an equal string does nothing: there is no permission check, no
                        // event and no change signal.
                        if (m_shadowValue != value)
                        {
                            // get the execution context
                            ExecContext ec = ExecContext.CurrentContext;

                            // check permission
                            ec.CheckWritePermission(Container);

                            // validate metadata
                            if (!ec.DisableEvents)
                            {
                                // Validation is skipped when the context disables events, while
                                // the changing event still gets the old shadow value before it is
                                // replaced.
                                Metadata.Validate(value, false);
                            }

                            // trigger event ?
                            Container.RaiseValueChangingEvent(
                                ec,
                                Name,
                                m_shadowValue,
                                value);

                            // update the value
                            string oldValue = m_shadowValue;
                            m_shadowValue = value;

                            ec.AddChangedObject(Container);

                            // trigger event ?
                            Container.RaiseValueChangeEvent(
                                ec,
                                Name,
                                oldValue,
                                value);

                            // signal the change
                            Container.SignalPropertyChanged(Name);
                        }
                    }
                    else
                    {
                        // Outside shadowing, the base property handles the write with its own
                        // rules.
                        base.Value = value;
                    }
                }
            }
        }

        private XPShadowedObject ShadowedContainer
        {
            // This is null when the container is not an XPShadowedObject.
            get { return Container as XPShadowedObject; }
        }
    }
}
