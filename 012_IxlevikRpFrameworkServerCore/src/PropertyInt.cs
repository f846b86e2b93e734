using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Communication;
using Ixlevik.RpFramework.Logging;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
	/// A property of type int
	/// </summary>
	public class PropertyInt : PropertyBase
	{
        #region Construction
		public PropertyInt (ServerObjectBase parent, string name)
			: base (parent, name)
		{
			DefaultValueAttribute defVal =
				(DefaultValueAttribute) Metadata.GetAttribute (typeof (DefaultValueAttribute));
			if (defVal != null) {
				// A DefaultValue attribute in the metadata replaces the initial zero.
				m_value = defVal.LongValue;
			}
		}
        #endregion

		#region Value
        protected long m_value;
        
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <remarks>
		/// The operation is atomic with respect to the lock.
		/// </remarks>
		public virtual long Value
		{
			get
			{
				// For 32 bit systems, this is needed.
				return System.Threading.Interlocked.Read (ref m_value);
			}
			set
			{
				// First, lock the object (atomicity of primitive values).
				using (new Lock (Container.SyncRoot)) {
					// Only generate events if value has changed.
					if ( m_value != value ) {
						ExecContext context = ExecContext.CurrentContext;
						context.CheckWritePermission (Container);

						// Also check value for validity.
						if (!context.DisableEvents) {
							// Validation is skipped while events are disabled.
							Metadata.Validate (value, false);
						}

						// Raised before the value is stored, so handlers still read the old value;
						// the change event after the exchange sees the new one.
						Container.RaiseValueChangingEvent ( context, Name, m_value, value );
						// Then, instantly update value to make it visible;
						// Note: This changes behavior for all references of this callback
						//       who do not lock the channel and then call the callback
						//       (changing this is not trivial).
						long oldValue = System.Threading.Interlocked.Exchange (ref m_value, value);
						context.AddChangedObject ( Container );
						Container.RaiseValueChangeEvent ( context, Name, oldValue, value );

						// Signal this property as changed
						Container.SignalPropertyChanged (Name);
					}
				}
			}
		}
		#endregion
	}
}
