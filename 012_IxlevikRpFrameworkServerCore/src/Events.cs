using System;

namespace Ixlevik.RpFramework.Server.Core {

	[Serializable]
	public class ValueChangeEvent : EventArgs {
		string m_name;

		// Both of these values are serializable. 
		// If old/new value object is not serializable,
		// please subclass and make it serializable.
		object m_old;
		object m_new;

		public ValueChangeEvent(string i_name, object i_oldValue, object i_newValue) {
			m_name = i_name;
			m_old = i_oldValue;
			m_new = i_newValue;

		}
		public string PropertyName {
			get { return m_name; }
		}
		public object OldValue {
			get { return m_old; }
		}
		public object NewValue {
			get { return m_new; }
		}
	}

	/// <summary>
	/// Note that property argument cannot be saved, since it is not serializable.
	/// In the moment, only constructors of Ixlevik.RpFramework.Server.Core can save this event. 
	/// </summary>
	[Serializable]
	public class ReferenceChangeEvent : EventArgs {
		/// <summary>
		/// The referrer and its property are kept together; PropertyName reads the name through the
		/// property each time.
		/// </summary>
		ServerObjectBase m_referrer;
		IProperty m_property;

		public ReferenceChangeEvent(ServerObjectBase i_referencer, IProperty i_property) {
			m_referrer = i_referencer;
			m_property = i_property;
		}
		public string PropertyName {
			// Throws if the event was built with a null property.
			get { return m_property.Name; }
		}
		public ServerObjectBase Referrer {
			get { return m_referrer; }
		}
		public IProperty ReferrerProperty {
			get { return m_property; }
		}
	}
	/// <summary>
	/// Called on the new object when setting a new value for the property.
	/// </summary>
	public delegate void ReferenceChangeHandler(object i_sender, ReferenceChangeEvent i_event);

	/// <summary>
	/// Called whenever the value in a property changes.
	/// </summary>
	public delegate void ValueChangeHandler(object i_sender, ValueChangeEvent i_event);

}
