/*
 * Lets a type write itself to an XmlTextWriter and read itself back from an XmlElement or an
 * XmlFrwElement.
 */
using System.Xml;

namespace Ixlevik.RpFramework.Server.Core {
	public interface IUserDefinedType {
		void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter);
		
		void Deserialize(DeserializationContext i_context, XmlElement i_response);
        void Deserialize(DeserializationContext i_context, Ixlevik.RpFramework.Communication.XmlFrwElement i_response);
	}

}
