/*
 * Converts remote-object property values between managed .NET values and XML elements, in both
 * directions. ManagedTypeTranslator keeps static tables that map a type to an IMTranslator.
 * GetTranslator chooses a translator by exact type, then falls back to enum, MVValueSequence or
 * remote-object handling; the list overload chooses by the list's element type. Each Write emits
 * one element named after the changed property, and Read parses that element's text or its
 * children. RemoteObjectTranslator.Read resolves an object through the binder, then walks its
 * child elements, fetching a translator for each matching property and assigning the parsed value;
 * list translators clear and refill the existing list in place.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using MultiValue;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client;
namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
    public class ManagedTypeTranslator
    {
        /// <summary>
        /// Scalar translators keyed by exact Type, so only Int64, String, Boolean and Double are
        /// found here; any other type, such as Int32, falls through to the checks in
        /// GetTranslator(Type).
        /// </summary>
        static Hashtable ms_translators = new Hashtable();
        /// <summary>
        /// List translators keyed by IRemoteList.ElementType; Boolean has no entry, so a list of
        /// Boolean goes to the remote-object list translator.
        /// </summary>
        static Hashtable ms_listTranslators = new Hashtable();

        /// <summary>
        /// Both tables are filled in the static constructor, so they are complete before any
        /// GetTranslator call reads them.
        /// </summary>
        static ManagedTypeTranslator()
        {
            ms_translators[typeof(Int64)] = new IntTranslator();
            ms_translators[typeof(String)] = new StringTranslator();
            ms_translators[typeof(Boolean)] = new BoolTranslator();
            ms_translators[typeof(Double)] = new DoubleTranslator();
          
            ms_listTranslators[typeof(Int64)] = new IntListTranslator();
            ms_listTranslators[typeof(String)] = new StringListTranslator();
            ms_listTranslators[typeof(Double)] = new DoubleListTranslator();
        }

        /// <summary>
        /// Private so the class cannot be instantiated; all access goes through the static
        /// GetTranslator overloads.
        /// </summary>
        private ManagedTypeTranslator()
        {
        }

        /// <summary>
        /// The translators have no fields, so one shared instance of each serves every call.
        /// </summary>
        static RemoteObjectListTranslator ms_listTranslator = new RemoteObjectListTranslator();
        static RemoteObjectTranslator ms_objectTranslator = new RemoteObjectTranslator();
        static EnumTranslator ms_enumTranslator = new EnumTranslator();
        static MVSequenceTranslator ms_mvsTranslator = new MVSequenceTranslator();

        private class IntTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // XmlConvert reads XML Schema integer text and throws FormatException on malformed
                // text or OverflowException beyond the Int64 range.
                return XmlConvert.ToInt64(i_response.InnerText);
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
               i_xmlWriter.WriteStartElement(i_change.PropertyName);
               i_xmlWriter.WriteAttributeString("type", "Int");
               // The unboxing cast needs a boxed long exactly; a boxed int here throws
               // InvalidCastException.
               i_xmlWriter.WriteString(XmlConvert.ToString((Int64)i_change.Value));
               i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class EnumTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // i_type must be the enum type itself, which RemoteObjectTranslator supplies as
                // the property type. Enum.Parse accepts the numeric text that Write sends, so "2"
                // parses back to the member whose value is 2.
                return Enum.Parse(i_type, i_response.InnerText);
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
               i_xmlWriter.WriteStartElement(i_change.PropertyName);
               // This writes the type name of the enum value being sent.
               i_xmlWriter.WriteAttributeString("type", i_change.Value.GetType().FullName);
               // Format "d" writes the underlying integer, not the member name, so only numbers
               // travel in the element text.
               i_xmlWriter.WriteString(((Enum)i_change.Value).ToString("d"));
               i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class MVSequenceTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // Skips text and whitespace nodes and parses only the first element child; i_type
                // and i_oldValue play no part.
                for (XmlNode currentNode = i_response.FirstChild; currentNode != null;
                     currentNode = currentNode.NextSibling)
                {
                    XmlElement resultElement = currentNode as XmlElement;
                    if (resultElement != null)
                    {
                        // The reader is built on that child alone, so the parser sees only its
                        // subtree.
                        XmlNodeReader reader = new XmlNodeReader(currentNode);
                        return MVXml.ParseMultiValue(reader);
                    }
                }
                
                // Reached when the property element has no element child at all.
                throw new InvalidOperationException("MV Xml is not found");
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
               i_xmlWriter.WriteStartElement(i_change.PropertyName);
               // The sequence XML is nested inside the property element, which is where Read looks
               // for its first element child.
               MVXml.GenerateXml(i_xmlWriter, (MVValueSequence)i_change.Value);               
               i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class StringTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // InnerText joins all descendant text, so an empty element reads back as the empty
                // string.
                return i_response.InnerText;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
               i_xmlWriter.WriteStartElement(i_change.PropertyName);
               i_xmlWriter.WriteAttributeString("type", "String");
               // A null or empty string leaves the element with no text, which Read then returns
               // as the empty string.
               i_xmlWriter.WriteString((String)i_change.Value);
               i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class BoolTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // Parsed as Int16 and compared with zero, so "1" and "5" both give true and "0"
                // gives false, while text such as "true" throws FormatException.
                return XmlConvert.ToInt16(i_response.InnerText) != 0;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
               i_xmlWriter.WriteStartElement(i_change.PropertyName);
               i_xmlWriter.WriteAttributeString("type", "Bool");
               // Written as 1 or 0 so that Read's integer parse accepts it.
               i_xmlWriter.WriteString((Boolean)i_change.Value ? "1" : "0");
               i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class DoubleTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // XmlConvert uses the culture-independent XML Schema form, so tokens such as "INF"
                // and "NaN" written by Write parse back.
                return XmlConvert.ToDouble(i_response.InnerText);
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
               i_xmlWriter.WriteStartElement(i_change.PropertyName);
               i_xmlWriter.WriteAttributeString("type", "Double");
               i_xmlWriter.WriteString(XmlConvert.ToString((Double)i_change.Value));
               i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class IntListTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // The list passed as the old value is cleared and refilled rather than replaced,
                // so it must be a non-null IList, and code that holds that list sees the new
                // contents.
                IList list = (IList)i_oldValue;
                list.Clear();
                for (XmlNode childNode = i_response.FirstChild; childNode != null; 
                     childNode = childNode.NextSibling)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        XmlElement element = (XmlElement)childNode;
                        // Only children named "Int" are kept; for <Int>3</Int><X/><Int>4</Int> the
                        // list becomes [3, 4].
                        if (element.Name == "Int")
                        {
                            list.Add(XmlConvert.ToInt64(element.InnerText));
                        }
                    }
                }
                return list;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
                IList list = (IList)i_change.Value;
                i_xmlWriter.WriteStartElement(i_change.PropertyName);
                i_xmlWriter.WriteAttributeString("type", "IntList");
                // Each entry is cast to Int64 as it is enumerated, so a boxed int in the list
                // throws InvalidCastException partway through writing.
                foreach(Int64 val in list)
                {
                    i_xmlWriter.WriteElementString("Int", XmlConvert.ToString(val));
                }
                i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class StringListTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // Refills the caller's list in place, the same way the Int list reader does.
                IList list = (IList)i_oldValue;
                list.Clear();
                for (XmlNode childNode = i_response.FirstChild; childNode != null; 
                     childNode = childNode.NextSibling)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        XmlElement element = (XmlElement)childNode;
                        // Children with any other name are skipped.
                        if (element.Name == "String")
                        {
                            list.Add(element.InnerText);
                        }
                    }
                }
                return list;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
                IList list = (IList)i_change.Value;
                i_xmlWriter.WriteStartElement(i_change.PropertyName);
                i_xmlWriter.WriteAttributeString("type", "StringList");
                // Each entry is cast to string; a non-string entry throws InvalidCastException.
                foreach(string val in list)
                {
                    i_xmlWriter.WriteElementString("String", val);
                }
                i_xmlWriter.WriteEndElement();
            }

            #endregion
        }

        private class DoubleListTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                // Refills the caller's list in place; only children named "Double" are parsed.
                IList list = (IList)i_oldValue;
                list.Clear();
                for (XmlNode childNode = i_response.FirstChild; childNode != null; 
                     childNode = childNode.NextSibling)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        XmlElement element = (XmlElement)childNode;
                        if (element.Name == "Double")
                        {
                            list.Add(XmlConvert.ToDouble(element.InnerText));
                        }
                    }
                }
                return list;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
                IList list = (IList)i_change.Value;
                i_xmlWriter.WriteStartElement(i_change.PropertyName);
                i_xmlWriter.WriteAttributeString("type", "DoubleList");
                // Entries must be boxed doubles, and each is written with the same
                // culture-independent XmlConvert form that Read parses.
                foreach(double val in list)
                {
                    i_xmlWriter.WriteElementString("Double", XmlConvert.ToString(val));
                }
                i_xmlWriter.WriteEndElement();
            }

            #endregion
        }
        

        private class RemoteObjectTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                IRemoteObject remote = null;
                // GetAttribute gives an empty string when the attribute is missing, which the
                // Length checks below rely on.
                string remoteObjectId = i_response.GetAttribute("objectid");
                Guid id = Guid.Empty;
                string remoteObjectType = i_response.GetAttribute("type");

                // The loop below treats each element reached by GetChildElement and GetNextElement
                // as one property, matched by element name.
                XmlElement attributeElement = XmlUtilities.GetChildElement(i_response, null);

                if (remoteObjectId.Length > 0)
                {
                    // The Guid constructor throws FormatException if the objectid text is
                    // malformed.
                    id = new Guid(remoteObjectId);
                }

                // Without both a type name and a non-empty id the method returns null. Write
                // records a null reference as Guid.Empty, so it reads back as null.
                if (remoteObjectType.Length > 0 && id != Guid.Empty)
                {
                    Type t = i_factory.GetType(remoteObjectType);
                    remote = i_factory.GetObject(t, id);
                    // The object's runtime type replaces the type the binder resolved, so
                    // properties declared on a derived class are found too.
                    t = remote.GetType();
                    if (attributeElement != null)
                    {
                        // Every property assignment happens between these two calls; the finally
                        // block makes sure _EndInternalUpdate runs even if a translator throws
                        // partway through.
                        remote._BeginInternalUpdate();
                        try
                        {
                            while (attributeElement != null)
                            {
                                // A child element whose name matches no public property is skipped
                                // without error.
                                PropertyInfo info = t.GetProperty(attributeElement.Name);
                                if (info != null)
                                {
                                    // The current value is read first, so a list property can be
                                    // detected by its runtime value and refilled in place by its
                                    // list translator.
                                    Object oldVal = info.GetValue(remote, null);
                                    IMTranslator tempTran;
                                    // first, see if this is a list
                                    if (oldVal is IRemoteList)
                                    {
                                        tempTran = ManagedTypeTranslator.GetTranslator((IRemoteList)oldVal);
                                    }
                                    else
                                    {
                                        tempTran = ManagedTypeTranslator.GetTranslator(info.PropertyType);
                                    }
                                    // Recursive dispatch: a property that holds another remote
                                    // object comes back through this same Read method.
                                    oldVal = tempTran.Read(i_factory, attributeElement, info.PropertyType, oldVal);
                                    // For a read-only list property the refill has already updated
                                    // the list; for a read-only scalar the parsed value is
                                    // dropped.
                                    if (info.CanWrite)
                                    {
                                        info.SetValue(remote, oldVal, null);
                                    }
                                }
                                attributeElement = XmlUtilities.GetNextElement(attributeElement, null);
                            }
                        }
                        finally
                        {
                            remote._EndInternalUpdate();
                        }
                    }
                }
                return remote;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
                IRemoteObject robj = (IRemoteObject)i_change.Value;
                // The type name comes from the change's declared type, not from the runtime type
                // of the referenced object.
                string typeName = TypeTranslator.GetTypeName(i_change.Type);
                Guid id = Guid.Empty;
                if (robj != null)
                {
                    id = robj._ObjectId;
                }
                i_xmlWriter.WriteStartElement(i_change.PropertyName);
                i_xmlWriter.WriteAttributeString("type", typeName);
                i_xmlWriter.WriteAttributeString("objectid", XmlConvert.ToString(id));
                i_xmlWriter.WriteEndElement();
            }
            #endregion
        }

        private class RemoteObjectListTranslator : IMTranslator
        {
            #region IMTranslator Members

            public object Read(IBinder i_factory, XmlElement i_response, Type i_type, object i_oldValue)
            {
                IList list = (IList)i_oldValue;
                list.Clear();
                // The item translator is looked up once and reused for every child element.
                IMTranslator tempTranslator = ManagedTypeTranslator.GetTranslator(typeof(IRemoteObject));
                for (XmlNode node = i_response.FirstChild; node != null; node = node.NextSibling)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // Each child is read with no old value, so its "type" and "objectid"
                        // attributes alone choose the object; a child without a usable id adds a
                        // null entry.
                        Object obj = tempTranslator.Read(i_factory, (XmlElement)node, typeof(IRemoteObject), null);
                        list.Add(obj);
                    }
                }
                return list;
            }

            public void Write(IBinder i_factory, XmlWriter i_xmlWriter, RemoteObjectChange i_change)
            {
                IList list = (IList)i_change.Value;
                i_xmlWriter.WriteStartElement(i_change.PropertyName);
                i_xmlWriter.WriteAttributeString("type", "ListNode");
                // Each element is written with its own runtime type name as both element name and
                // type attribute. On reading, the element name is ignored and only the attributes
                // are used. A null entry in the list is skipped.
                foreach (IRemoteObject t in list)
                {
                    if (t == null)
                    {
                        continue;
                    }
                    string typeName = TypeTranslator.GetTypeName(t.GetType());
                    i_xmlWriter.WriteStartElement(typeName);
                    i_xmlWriter.WriteAttributeString("type", typeName);
                    i_xmlWriter.WriteAttributeString("objectid", XmlConvert.ToString(t._ObjectId));
                    i_xmlWriter.WriteEndElement();
                }
                i_xmlWriter.WriteEndElement();
            }
            #endregion
        }

        internal static IMTranslator GetTranslator(IRemoteList i_list)
        {
            // The Hashtable indexer returns null for a missing key, so any element type outside
            // the table, such as a remote-object class, gets the shared
            // RemoteObjectListTranslator.
            IMTranslator tempTran = ms_listTranslators[i_list.ElementType] as IMTranslator;
            if (tempTran == null)
            {
                tempTran = ms_listTranslator;
            }
            return tempTran;
        }

        /// <summary>
        /// Checks run in order: the exact-type table, then any enum type, then MVValueSequence or a
        /// type derived from it. Every other type, Int32 included, is handled as a remote object
        /// reference.
        /// </summary>
        internal static IMTranslator GetTranslator(Type i_type)
        {
            IMTranslator tempTran = ms_translators[i_type] as IMTranslator;
            if (tempTran == null)
            {
                if (typeof(Enum).IsAssignableFrom(i_type))
                {
                    tempTran = ms_enumTranslator;
                }
                else if (typeof(MVValueSequence).IsAssignableFrom(i_type))
                {
                    tempTran = ms_mvsTranslator;
                }
                else
                {
                    tempTran = ms_objectTranslator;
                }
            }
            return tempTran;
        }
    }
}
