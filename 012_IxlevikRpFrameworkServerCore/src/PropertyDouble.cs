using System;
using Ixlevik.RpFramework.Metaschema;
using System.Threading;
using System.Diagnostics;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// The property class for double values
    /// </summary>
    [DebuggerDisplay("{Value}")]
    public class PropertyDouble : PropertyBase
    {
        /// <summary>
        /// The current value
        /// </summary>
        protected Double m_value;

        /// <summary>
        /// The property constructor
        /// </summary>
        /// <param name="parent">the object owning the property</param>
        /// <param name="name">the name of the property</param>
        public PropertyDouble(ServerObjectBase parent, String name)
            : base(parent, name)
        {
            // Without a DefaultValue attribute the value stays 0.0.
            DefaultValueAttribute defaultValue = (DefaultValueAttribute)this.Metadata.GetAttribute(typeof(DefaultValueAttribute));
            if (defaultValue != null)
                m_value = defaultValue.DoubleValue;
        }

        /// <see cref="o:Double.Value"/>
        public virtual Double Value
        {
            get
            {
                // Used as an atomic read: the exchange only happens when the value equals its own
                // negation, which is 0.0 or -0.0, and then stores the same value, so the returned
                // value is unchanged.
                return Interlocked.CompareExchange(ref this.m_value, this.m_value, -this.m_value);
            }
            set
            {
                using (Lock l = new Lock(Container.SyncRoot))
                {
                    // Equal values skip the check and events; a NaN never equals itself, so
                    // assigning NaN always runs the full path.
                    if (this.m_value != value)
                    {
                        ExecContext ctx = ExecContext.CurrentContext;
                        ctx.CheckWritePermission(Container);
                        // Validation against the metadata is skipped while events are disabled on
                        // the context.
                        if (!ctx.DisableEvents)
                            this.Metadata.Validate(value, false);
                        Container.RaiseValueChangingEvent(ctx, Name, m_value, value);
                        Double oldValue = Interlocked.Exchange(ref this.m_value, value);
                        ctx.AddChangedObject(Container);
                        // The field already holds the new value, so the previous value is taken
                        // from the exchange.
                        Container.RaiseValueChangeEvent(ctx, Name, oldValue, value);
                        Container.SignalPropertyChanged(Name);
                    }
                }
            }
        }
    }
}
