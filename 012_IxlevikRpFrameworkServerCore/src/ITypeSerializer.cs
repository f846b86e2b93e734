/*
 * Converts values of a requested type between objects and XML. The two Deserialize overloads read
 * either an XmlElement or an XmlFrwElement and also take the old value. Serialize writes through
 * an XmlTextWriter.
 */
using System;
using System.Xml;

namespace Ixlevik.RpFramework.Server.Core {
	public interface ITypeSerializer {
		object Deserialize(DeserializationContext i_context,
			XmlElement i_response,
			Type i_type,
			object i_oldValue);
        object Deserialize(DeserializationContext i_context,
            Ixlevik.RpFramework.Communication.XmlFrwElement i_response,
            Type i_type,
            object i_oldValue);
		void Serialize(SerializationContext i_context,
			XmlTextWriter i_xmlWriter,
			object i_value);
		object GetOrCreateObject(DeserializationContext i_context,
			XmlElement i_element,
			Type i_type,
			object i_oldValue);
	}
}
