/*
 * Keeps the objects rebuilt in one deserialization pass, keyed by Guid, so later steps can find
 * them by id. Register stores an object and raises DeserializedObjectAdded for subscribers, and
 * GetDeserialized reads one back. The context also carries the serializer, a copy flag and one
 * property deserializer that is built around the context itself.
 */
using System;
using System.Collections.Generic;

namespace Ixlevik.RpFramework.Server.Core
{
	public class DeserializedObjectEventArgs : EventArgs
	{
		public Guid Id { get; set; }
		public DeserializedObjectEventArgs(Guid i_id)
		{
			Id = i_id;
		}
	}

	public class DeserializationContext
	{
		public event EventHandler<DeserializedObjectEventArgs> DeserializedObjectAdded;

		// guid to object mapping
		private Dictionary<Guid, ServerObjectBase> m_deserializedObjects = new Dictionary<Guid, ServerObjectBase>();

		public readonly XmlSerializer serializer;
		public readonly bool createCopy;
		public IDictionary<Guid, ServerObjectBase> DeserializedObjects { get { return m_deserializedObjects; } }
		
		public DeserializationContext(XmlSerializer i_serializer)
		{
			// initialize the property deserializer
			propertyDeserializer = new StrongReferenceDeserializer(this);
			this.serializer = i_serializer;
		}

		public DeserializationContext(XmlSerializer i_serializer, bool i_copy)
			: this(i_serializer)
		{
			this.createCopy = i_copy;
		}
		
		/// <summary>
		/// A repeated id replaces the earlier object, and the event is raised again for it.
		/// </summary>
		internal void Register(Guid i_id, ServerObjectBase i_object)
		{
			m_deserializedObjects[i_id] = i_object;
			RaiseEvent(DeserializedObjectAdded, new DeserializedObjectEventArgs(i_id));
		}

		private void RaiseEvent<T>(EventHandler<T> i_handler, T i_args) where T : EventArgs
		{
			if (i_handler == null) return;
			i_handler(this, i_args);
		}

		/// <summary>
		/// Returns null for an id that was never registered, because TryGetValue leaves obj at
		/// null.
		/// </summary>
		public ServerObjectBase GetDeserialized(Guid i_id)
		{
			ServerObjectBase obj = null;
			m_deserializedObjects.TryGetValue(i_id, out obj);
			return obj;
		}
		
		private PropertyDeserializer propertyDeserializer;

		/// <summary>
		/// Every property gets the same shared deserializer here and the property argument is not
		/// used; a derived class can override this to choose one per property.
		/// </summary>
		internal virtual PropertyDeserializer GetPropertyDeserializer(System.Reflection.PropertyInfo property)
		{
			return propertyDeserializer;
		}
	}
}
