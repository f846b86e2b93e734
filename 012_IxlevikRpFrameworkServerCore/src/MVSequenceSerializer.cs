/*
 * Converts MVValueSequence values to and from XML by delegating to MVXml, with the sequence nested
 * as a child element of the value element. The two Deserialize overloads walk the children
 * differently, but both parse only the first child element and throw InvalidOperationException
 * when there is none.
 */
using System;
using System.Xml;
using Ixlevik.RpFramework.Communication;
using MultiValue;

namespace Ixlevik.RpFramework.Server.Core
{
    internal class MVSequenceSerializer : ITypeSerializer
    {
        public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
        {
            return i_oldValue;
        }

        public object Deserialize(DeserializationContext i_context, XmlElement i_response, Type i_type, object i_oldValue)
        {
			// Text, whitespace and comment nodes are skipped, and the method returns as soon as
			// the first element is parsed.
			for (XmlNode child = i_response.FirstChild; child != null; child = child.NextSibling)
			{
				if (child is XmlElement)
				{
					XmlNodeReader reader = new XmlNodeReader(child);
					return MVXml.ParseMultiValue(reader);
				}
			}

			throw new InvalidOperationException("MV Xml is not found");
        }

        public object Deserialize(DeserializationContext i_context, XmlFrwElement i_response, Type i_type, object i_oldValue)
        {
            MVValueSequence val = null;
            // Every child entry is disposed, including those after the first; only the first one
            // is parsed.
            foreach (XmlFrwElement entry in i_response.ChildElements)
            {
                using (entry)
                {
                    if (val == null)
                    {
                        // The subtree reader is disposed right after parsing, before the entry
                        // itself is disposed.
                        using (XmlReader reader = entry.GetSubtreeReader())
                            val = MVXml.ParseMultiValue(reader);
                    }
                }
            }

            if (val == null)
                throw new InvalidOperationException("MV Xml node is missed from serialization.");

            return val;
        }

        public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, Object i_value)
        {
            MVXml.GenerateXml(i_xmlWriter, (MVValueSequence)i_value);
        }
    }
}
