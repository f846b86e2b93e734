using System;
using Ixlevik.RpFramework.Metaschema;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// The property class for other server objects
    /// </summary>
    [DebuggerDisplay("{m_value}")]
    public class PropertyObject : PropertyBase
    {
        /// <summary>
        /// The current value
        /// </summary>
        protected ServerObjectBase m_value;
        /// <summary>
        /// Taken from the declared property type in the constructor and never changed later.
        /// </summary>
        private Type m_elementType;

        private bool m_assignOnce;

        /// <summary>
        /// Construct a new value based in-place with a default value if provided
        /// </summary>
        /// <param name="parent">the object owning the property</param>
        /// <param name="name">the name of the property</param>
        public PropertyObject(ServerObjectBase parent, String name)
            : base(parent, name)
        {
            // The declared type drives both ElementType and the instance created by default.
            m_elementType = Metadata.Property.PropertyType;

            // polymorphic property does not create instance by default
            if (Metadata.GetAttribute(typeof(PolymorphicAttribute)) == null)
            {
                // Non-polymorphic properties always start with a fresh instance, registered as
                // referenced by the container.
                m_value = PackageManager.CreateObject(m_elementType);
                m_value.AfterRefer(Container, this);
            }
        }

        /// <see cref="!:PropertyBase.Dispose"/>
        public override void Dispose()
        {
            // Assign-once properties keep their value on dispose; others are set to null so the
            // old value is dereferenced.
            if (!AssignOnce)
            {
                Value = null;
            }
        }


        /// <summary>
        /// The referenced server object
        /// </summary>
        public virtual ServerObjectBase Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    return m_value;
                }
            }
            set
            {
                using (Lock l = new Lock(Container.SyncRoot))
                {
                    // Assigning the same reference, including null to null, does nothing and
                    // raises no events.
                    if (!Object.ReferenceEquals(m_value, value))
                    {
                        ExecContext ctx = ExecContext.CurrentContext;

                        // An assign-once property may be set only while empty; replacing or
                        // clearing an existing value throws.
                        if (AssignOnce && m_value != null)
                        {
                            throw new ServerException("Valdelin.XProtocol.ReadOnlyProperty", Name, this.Container.GetType().Name);
                        }

                        ctx.CheckWritePermission(Container);

                        // Order matters: Before hooks on old and new values, then the changing
                        // event, then the swap, then the After hooks, then change recording and
                        // events.
                        ServerObjectBase oldValue = m_value;
                        if (oldValue != null)
                            oldValue.BeforeDerefer(Container, this);
                        if (value != null)
                            value.BeforeRefer(Container, this);
                        Container.RaiseValueChangingEvent(ctx, Name, m_value, value);
                        m_value = value;
                        if (oldValue != null)
                            oldValue.AfterDerefer(Container, this);
                        if (value != null)
                            value.AfterRefer(Container, this);
                        ctx.AddChangedObject(Container);
                        // m_value already equals value here, so the saved oldValue carries
                        // the replaced value.
                        Container.RaiseValueChangeEvent(ctx, Name, oldValue, value);
                        Container.SignalPropertyChanged(Name);
                    }
                }
            }
        }

        /// <summary>
        /// Property to set the assign once field to true or false.
        /// This property is used in the scenario where the value set has to take effect only once.
        /// </summary>
        public bool AssignOnce
        {
            get
            {
                return m_assignOnce;
            }
            set
            {
                m_assignOnce = value;
            }
        }

        /// <summary>
        /// The type of the property object
        /// </summary>
        public Type ElementType
        {
            get
            {
                return m_elementType;
            }
        }
    }

}
