/*
 * Declares two translator contracts that turn XML elements into values and values back into XML:
 * one that works through an IBinder and writes RemoteObjectChange entries, and one that works on
 * plain values.
 */
using System;
using System.Xml;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
	interface IMTranslator
	{
		object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue);
		void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change);
	}

	public interface ITranslator
	{
		object Read(XmlElement i_response, Type i_type, object i_oldValue);
		void Write(XmlWriter i_xmlWriter, object i_value);
	}

	public delegate void OnReceivedHandler(object i_sender, XmlReader i_xml);
}
