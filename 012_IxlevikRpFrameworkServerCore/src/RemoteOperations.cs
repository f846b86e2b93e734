/*
 * Four ITypeSerializer implementations map values to and from XML element text: byte arrays as
 * Base64, user-defined types through the value's own Serialize and Deserialize, server objects as
 * their Guid id resolved through ServerObjectBroker, and file transfers as a numeric id resolved
 * through FileTransferContext. In each, GetOrCreateObject returns the old value unchanged, so any
 * creation happens in Deserialize. Each has Deserialize overloads for XmlElement and XmlFrwElement
 * that behave alike, except that the server-object overload for XmlFrwElement treats empty text as
 * no object.
 */
using System;
using System.Xml;
using Ixlevik.RpFramework.Server.Marshaller;
using MultiValue;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Communication;

namespace Ixlevik.RpFramework.Server.Core
{
#region BytesSerializer

internal class BytesSerializer : ITypeSerializer
{
	public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
	{
		return i_oldValue;
	}

	public object Deserialize(DeserializationContext i_context, XmlElement i_response, Type i_type, object i_oldValue)
	{
		// For example, the Base64 text "AQID" decodes to the bytes 1, 2, 3.
		return Convert.FromBase64String(i_response.InnerText);
	}
	
	public object Deserialize(DeserializationContext i_context, XmlFrwElement i_response, Type i_type, object i_oldValue)
	{
		return Convert.FromBase64String(i_response.InnerText);
	}

	public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value)
	{
		i_xmlWriter.WriteString(Convert.ToBase64String((byte[])i_value));
	}
}

#endregion


#region UdtSerializer

internal class UdtSerializer : ITypeSerializer
{
	public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
	{
		return i_oldValue;
	}

	public object Deserialize(DeserializationContext i_context, XmlElement i_response, Type i_type, object i_oldValue)
	{
		IUserDefinedType value = (IUserDefinedType)i_oldValue;
		if(value == null)
		{
			// With no old value, a new instance is made through the type's public parameterless
			// constructor; otherwise the old instance is filled in place.
			value = (IUserDefinedType)Activator.CreateInstance(i_type);
		}
		value.Deserialize(i_context, i_response);
		return value;
	}
	
	public object Deserialize(DeserializationContext i_context, XmlFrwElement i_response, Type i_type, object i_oldValue)
	{
		IUserDefinedType value = (IUserDefinedType)i_oldValue;
		if(value == null)
		{
			value = (IUserDefinedType)Activator.CreateInstance(i_type);
		}
		value.Deserialize(i_context, i_response);
		return value;
	}

	public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value)
	{
		IUserDefinedType value = (IUserDefinedType)i_value;
		value.Serialize(i_context, i_xmlWriter);
	}
}

#endregion

#region SrvObjSerializer

internal class SrvObjSerializer : ITypeSerializer
{
	public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
	{
		return i_oldValue;
	}

	public object Deserialize(DeserializationContext i_context, XmlElement i_response, Type i_type, object i_oldValue)
	{
		// Guid.Empty stands for a null reference, matching what Serialize writes for null.
		Guid id = XmlConvert.ToGuid(i_response.InnerText);
		if(id != Guid.Empty)
		{
			return ServerObjectBroker.GetObject(id);
		}
		else
		{
			return null;
		}
	}
	
	public object Deserialize(DeserializationContext i_context, XmlFrwElement i_response, Type i_type, object i_oldValue)
	{
		Guid id = Guid.Empty;
		
		// Empty text is treated as Guid.Empty here, and so returns null.
		if(i_response.InnerText.Length > 0)
		{
			id = XmlConvert.ToGuid(i_response.InnerText);
		}
	
		if(id != Guid.Empty)
		{
			return ServerObjectBroker.GetObject(id);
		}
		else
		{
			return null;
		}
	}
	
	public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value)
	{
		ServerObjectBase obj = (ServerObjectBase)i_value;
		if(obj != null)
		{
			XPChannel channel = ExecContext.CurrentContext.Channel;
			
			if(channel != null)
			{
				// Registering marks the object as in use by this channel, and lets that channel's
				// GetObject find it.
				channel.RegisterObject(obj);
			}

			i_xmlWriter.WriteString(XmlConvert.ToString(obj.objectId));
		}
		else
		{
			// Null is written as Guid.Empty, which both Deserialize overloads map back to null.
			i_xmlWriter.WriteString(XmlConvert.ToString(Guid.Empty));
		}
	}
}

#endregion

#region FileSerializer

internal class FileSerializer : ITypeSerializer
{
	public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
	{
		return i_oldValue;
	}

	public object Deserialize(DeserializationContext i_context, XmlElement i_response, Type i_type, object i_oldValue)
	{
		// The id is resolved through FileTransferContext.FindContext; the length attribute written
		// by Serialize is not read back.
		long id = XmlConvert.ToInt64(i_response.InnerText);
		return FileTransferContext.FindContext(id);
	}
	
	public object Deserialize(DeserializationContext i_context, XmlFrwElement i_response, Type i_type, object i_oldValue)
	{
		long id = XmlConvert.ToInt64(i_response.InnerText);
		return FileTransferContext.FindContext(id);
	}

	public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value)
	{
		FileTransferContext fc = (FileTransferContext)i_value;
		// The length attribute must be written before the id text, because an XmlWriter does not
		// accept attributes after element content.
		i_xmlWriter.WriteAttributeString("length",XmlConvert.ToString(fc.Length));
		i_xmlWriter.WriteString(XmlConvert.ToString(fc.id));
	}
}



#endregion

}
//namespace
