/*
 * Converts enum values to and from XML text for whatever enum type the caller passes.
 * Serialization writes the underlying number, and Enum.Parse accepts either that number or a
 * member name when reading back.
 */
using System;
using System.Xml;

using Ixlevik.RpFramework.Communication;

namespace Ixlevik.RpFramework.Server.Core
{
	internal class EnumSerializer : ITypeSerializer
	{
		
		public object GetOrCreateObject( DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
		{
			return i_oldValue;
		}
		
		public object Deserialize(DeserializationContext i_context, XmlFrwElement i_response, Type i_type, object i_oldValue)
		{
			return Enum.Parse( i_type, i_response.InnerText ); 
		}
		
        public object Deserialize(DeserializationContext i_context, XmlElement i_response, Type i_type, object i_oldValue)
		{
			return Enum.Parse( i_type, i_response.InnerText ); 
		}
		
		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, Object i_value)
		{
			// Format "d" writes the numeric value, so a member whose value is 2 becomes "2", which
			// Enum.Parse maps back to the same member.
			i_xmlWriter.WriteString(((Enum)i_value).ToString("d"));
		}
	}
}
