using System;
using System.Linq;

using MultiValue;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// A read-write property that can also be shadowed and has as value a MVValueSequence.
    /// </summary>
    public class ShadowedPropertyMVSequence : PropertyMVSequence, IShadowedProperty
    {
        /// <summary>
        /// The shadow value.
        /// </summary>
        protected MVValueSequence m_shadowValue;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="parent">The parent container.</param>
        /// <param name="name">The name.</param>
        public ShadowedPropertyMVSequence(ServerObjectBase parent, string name)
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
                // Reads and writes see the committed value until the first shadowed write replaces
                // this reference.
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
                // Whatever was last written while shadowing becomes the committed value. If
                // nothing was written, this is the reference copied at start.
                m_value = m_shadowValue;
            }
        }
        #endregion


        /// <summary>
        /// The value of the property.
        /// </summary>
        public override MVValueSequence Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    // The flag is read under the container lock, so a read sees either the shadow
                    // or the committed value, never a mix.
                    if (ShadowedContainer.NeedToShadow)
                        return m_shadowValue;
                    return base.Value;
                }        
            }

            set
            {
                // Null is rejected before the lock in both modes, so the shadow can never hold
                // null through this setter.
                if (value == null)
                    throw new ArgumentNullException(string.Format("{0}.{1} can not have null value.",
                        Container.GetType().Name, Name));

                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                    {
                        // Only a new reference counts as a change. Assigning the same sequence
                        // instance again raises no events and does no checks.
                        if (!object.ReferenceEquals(m_shadowValue, value))
                        {

                            ExecContext execContext = ExecContext.CurrentContext;

                            // The permission check comes before any event or assignment, so a
                            // denied write leaves the shadow unchanged.
                            execContext.CheckWritePermission(Container);

                            if (!execContext.DisableEvents)
                                Metadata.Validate(value, false);                            
                            
                            // The changing event runs before the shadow is replaced and receives
                            // the old value.
                            Container.RaiseValueChangingEvent(execContext, Name, m_shadowValue, value);

                            MVValueSequence oldValue = m_shadowValue;
                            m_shadowValue = value;

                            execContext.AddChangedObject(Container);

                            Container.RaiseValueChangeEvent(execContext, Name, oldValue, value);

                            Container.SignalPropertyChanged(Name);
                        }
                    }
                    else
                        base.Value = value;
                }
            }
        }

        /// <summary>
        /// The result is null if the container is not an XPShadowedObject, and reading NeedToShadow
        /// would then throw.
        /// </summary>
        XPShadowedObject ShadowedContainer
        {
            get { return Container as XPShadowedObject; }
        }
    }
}
