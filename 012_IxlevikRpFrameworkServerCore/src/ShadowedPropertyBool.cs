namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// Temporary class used for shadowing attribute values.
    /// A ShadowProperty is created for every attribute of a XPShadowedObject.
    /// </summary>
    public class ShadowedPropertyBool : PropertyBool, IShadowedProperty
    {
        /// <summary>
        /// Pending copy of the value; read and written only while the container reports
        /// NeedToShadow.
        /// </summary>
        private bool m_shadowValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShadowedPropertyBool(ServerObjectBase parent, string name)
            : base(parent, name)
        {
        }

        /// <summary>
        /// Used to inform the property that the shadowing will begin.
        /// </summary>
        public void StartShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // Seeds the pending copy from the real value, so reads made before any write
                // return the real value.
                m_shadowValue = m_value;
            }
        }

        /// <summary>
        /// Use to inform the property that the shadowing has stopped. Should be called after commit/rollback has completed.
        /// </summary>
        public void StopShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                // Writes the field directly instead of going through base.Value, so the held value
                // lands without a further permission check, validation or change event.
                m_value = m_shadowValue;
            }
        }

        /// <summary>
        /// Overrides PropertyBool::Value
        /// </summary>
        public override bool Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                        return m_shadowValue;
                    else
                        return base.Value;
                }
            }

            set
            {
                using (new Lock(Container.SyncRoot))
                {
                    // The mode is checked inside the lock, so a read or write sees the same mode
                    // as Start/StopShadowing, which take the same lock.
                    if (ShadowedContainer.NeedToShadow)
                    {
                        // we are shadowing

                        if (m_shadowValue != value)
                        {
                            // the value changed
                            ExecContext currentContext = ExecContext.CurrentContext;
                            // check permission
                            currentContext.CheckWritePermission(Container);

                            // Validation is skipped when events are disabled for the current
                            // context; the permission check above is not.
                            if (!currentContext.DisableEvents)
                            {
                                // validate the value
                                Metadata.Validate(value, false);
                            }

                            // invoke OnValueChanging
                            Container.RaiseValueChangingEvent(currentContext, Name, m_shadowValue, value);

                            // save the value in the shadow
                            bool oldValue = m_shadowValue;
                            m_shadowValue = value;
                            // Records the container as changed in the current context once the new
                            // value is stored.
                            currentContext.AddChangedObject(Container);

                            // invoke OnValueChanged
                            Container.RaiseValueChangeEvent(currentContext, Name, oldValue, value);

                            // invoke NotifyPropertyChanged
                            Container.SignalPropertyChanged(Name);
                        }
                    }
                    else
                    {
                        // normal case : just change the real value
                        base.Value = value;
                    }
                }
            }
        }

        private XPShadowedObject ShadowedContainer
        {
            get
            {
                // Value requires the container to be an XPShadowedObject; any other container
                // gives null here.
                return Container as XPShadowedObject;
            }
        }
    }
}
