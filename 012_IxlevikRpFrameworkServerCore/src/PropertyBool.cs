/*
 * Holds a boolean property value for a server object, starting from its metadata's
 * DefaultValueAttribute, or false when none exists. The setter, under the container's lock, checks
 * write permission, validates unless events are disabled, and raises changing and changed events
 * around the store.
 */
using Ixlevik.RpFramework.Metaschema;


namespace Ixlevik.RpFramework.Server.Core
{
	public class PropertyBool : PropertyBase
	{
		public PropertyBool(ServerObjectBase parent, string name)
			: base(parent, name)
		{
			DefaultValueAttribute attr = (DefaultValueAttribute) Metadata.GetAttribute(typeof(DefaultValueAttribute));
			if (attr != null)
			{
				m_value = attr.BoolValue;
			}
		}

		public virtual bool Value
		{
			get
			{
				return m_value;
			}
			set
			{
				using (Lock l = new Lock(Container.SyncRoot))
				{
					// Setting the current value does nothing: no permission check, events or
					// change record.
					if (m_value != value)
					{
						ExecContext context = ExecContext.CurrentContext;
						context.CheckWritePermission(Container);

						if (false == context.DisableEvents)
						{
							Metadata.Validate(value, false);
						}

						Container.RaiseValueChangingEvent(context, Name, m_value, value);
						bool oldValue = m_value;
						m_value = value;
						context.AddChangedObject(Container);
						Container.RaiseValueChangeEvent(context, Name, oldValue, value);
						Container.SignalPropertyChanged(Name);
					}
				}
			}
		}

		protected bool m_value;
	}
}
