using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using Ixlevik.RpFramework.Server.Marshaller;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;
using System.Collections;
using Ixlevik.RpFramework.Communication;

using MultiValue;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary> 
    /// Base class for all Rp Framework struct types. 
    /// </summary> 
    public class UdtStruct : IUserDefinedType
    {
        /// <summary> 
        /// Serializes this Rp Framework struct type. 
        /// </summary> 
        public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter)
        {
            Type thisType = this.GetType();

            // Get the list of members that are accessible all instance properties 
            PropertyInfo[] members;
            // The order of properties is not guaranteed. Reading matches members by name, so the
            // written order does not matter.
            members = thisType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            object propertyValue;
            Type elementType;
            ITypeSerializer typeSerializer;
            string typeName;

            foreach (PropertyInfo wMemberInfo in members)
            {
                // Get the member value 
                propertyValue = wMemberInfo.GetValue(this, null);

                // Get the C# type of the property value 
                elementType = propertyValue != null ? propertyValue.GetType() : wMemberInfo.PropertyType;

                // Get the serializer for this type 
                typeSerializer = i_context.serializer.GetTypeSerializer(elementType);

                // Get the Ixlevik type name 
                typeName = i_context.serializer.GetIxlevikTypeName(elementType);

                // Serialize the member 
                i_xmlWriter.WriteStartElement("member");
                i_xmlWriter.WriteAttributeString("name", wMemberInfo.Name);
                i_xmlWriter.WriteAttributeString("type", typeName);

                typeSerializer.Serialize(i_context, i_xmlWriter, wMemberInfo.GetValue(this, null));

                i_xmlWriter.WriteEndElement();
            }
        }

        /// <summary> 
        /// Deserializes from the specified element this Rp Framework struct type. 
        /// </summary> 
        public void Deserialize(DeserializationContext i_context, XmlElement i_parent)
        {
            Type thisType = this.GetType();

            // Deserialize the members 
            XmlElement wMemberElem = XmlSerializer.GetChildElement(i_parent, "member");
            while (wMemberElem != null)
            {
                // Extract the member name 
                string memberName = wMemberElem.GetAttribute("name");

                PropertyInfo wPropInfo = thisType.GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
                // An element whose name has no matching public instance property is skipped
                // without error. This lets unknown members be ignored.
                if (wPropInfo != null)
                {
                    // Extract the type to deserialize the member 
                    // into. Look for the type attribute. If it exists use it 
                    // otherwise use the type of the member. The type attribute exists 
                    // only when the member is an UdtStruct type 
                    Type         wMemberType = null;
                    string  typeName = wMemberElem.GetAttribute("type");
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        // The type name is resolved only within the assembly that declares the
                        // property type. If it is not found there, the declared property type is
                        // used instead.
                        wMemberType = XmlUdtSerializer.Instance.GetManagedType(wPropInfo.PropertyType.Assembly, typeName);
                    }

                    if (wMemberType == null)
                    {
                        wMemberType = wPropInfo.PropertyType;
                    }

                    ITypeSerializer typeSerializer = i_context.serializer.GetTypeSerializer(wMemberType);
                    // The property's current value is passed in, so the serializer can fill the
                    // existing instance rather than create a new one.
                    object mem = typeSerializer.Deserialize(i_context, wMemberElem, wMemberType,
                            wPropInfo.GetValue(this, null));

                    wPropInfo.SetValue(this, mem, null);
                }

                wMemberElem = XmlSerializer.GetNextElement(wMemberElem, "member");
            }
        }

        public void Deserialize(DeserializationContext i_context, XmlFrwElement i_parent)
        {
            Type thisType = this.GetType();

            // Deserialize the members 
            foreach (XmlFrwElement wMemberElem in i_parent.ChildElements)
            {
                // Each child element is disposed once its member has been read, including when it
                // is skipped.
                using (wMemberElem)
                {
                    // Extract the member name 
                    string memberName = wMemberElem.GetAttribute("name");

                    PropertyInfo wPropInfo = thisType.GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
                    if (wPropInfo != null)
                    {
                        // Extract the type to deserialize the member 
                        // into. Look for the type attribute. If it exists use it 
                        // otherwise use the type of the member. The type attribute exists 
                        // only when the member is an UdtStruct type 
                        Type memberType = null;
                        string typeName = wMemberElem.GetAttribute("type");
                        if (!string.IsNullOrEmpty(typeName))
                        {
                            memberType = XmlUdtSerializer.Instance.GetManagedType(wPropInfo.PropertyType.Assembly, typeName);
                        }

                        if (memberType == null)
                        {
                            memberType = wPropInfo.PropertyType;
                        }

                        ITypeSerializer typeSerializer = i_context.serializer.GetTypeSerializer(memberType);
                        object mem = typeSerializer.Deserialize(i_context, wMemberElem, memberType,
                                wPropInfo.GetValue(this, null));

                        wPropInfo.SetValue(this, mem, null);
                    }
                }
            }
        }
    }

    /// <summary> 
    /// Base class for all Rp Framework list types. 
    /// </summary> 
    public class UdtList<T> : List<T>, IUserDefinedType, IUdtList, ICloneable
    {
        public UdtList() : base()
        {
        }

        public UdtList(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary> 
        /// Gets the type of elements contained in the list 
        /// </summary> 
        public Type ElementType
        {
            get
            {
                return typeof(T);
            }
        }

        /// <summary> 
        /// Serializes this Rp Framework list. 
        /// </summary> 
        public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter)
        {
            // Get the C# type  of the element 
            // and obtain the serializer for it 
            ITypeSerializer typeSerializer = i_context.serializer.GetTypeSerializer(ElementType);

            foreach (T wElement in this)
            {
                // The type name comes from each item's runtime type, so a subclass of T is
                // recorded. The serializer, however, is always the one chosen for T.
                Type wType = wElement != null ? wElement.GetType() : ElementType;
                string typeName = i_context.serializer.GetIxlevikTypeName(wType);

                i_xmlWriter.WriteStartElement("item");
                i_xmlWriter.WriteAttributeString("type", typeName);

                typeSerializer.Serialize(i_context, i_xmlWriter, wElement);

                i_xmlWriter.WriteEndElement();
            }
        }

        /// <summary> 
        /// Deserializes from the specified element this Rp Framework list. 
        /// </summary> 
        public void Deserialize(DeserializationContext i_context, XmlElement i_parent)
        {
            ITypeSerializer typeSerializer = i_context.serializer.GetTypeSerializer(ElementType);

            // The list is cleared first, so reading replaces its contents instead of appending to
            // them.
            Clear();

            XmlElement wItemElem = XmlSerializer.GetChildElement(i_parent, "item");
            while (wItemElem != null)
            {
                // When the "type" attribute is missing, or names a type not found in T's assembly,
                // the item is read as T.
                Type wObjectType = null;
                string typeName = wItemElem.GetAttribute("type");
                if (!string.IsNullOrEmpty(typeName))
                {
                    wObjectType = XmlUdtSerializer.Instance.GetManagedType(ElementType.Assembly, typeName);
                }

                if (wObjectType == null)
                {
                    wObjectType = ElementType;
                }

                // Items have no existing value to fill, so null is passed. The result must be
                // castable to T.
                Add((T)typeSerializer.Deserialize(i_context, wItemElem, wObjectType, null));
                wItemElem = XmlSerializer.GetNextElement(wItemElem, "item");
            }
        }

        public void Deserialize(DeserializationContext i_context, XmlFrwElement i_parent)
        {
            ITypeSerializer typeSerializer = i_context.serializer.GetTypeSerializer(ElementType);

            Clear();

            // Every child element is read as an item. Element names are not checked, unlike the
            // XmlElement overload.
            foreach (XmlFrwElement wItemElem in i_parent.ChildElements)
            {
                // Each item element is disposed after it has been added.
                using (wItemElem)
                {
                    Type wObjectType = null;
                    string typeName = wItemElem.GetAttribute("type");
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        wObjectType = XmlUdtSerializer.Instance.GetManagedType(ElementType.Assembly, typeName);
                    }

                    if (wObjectType == null)
                    {
                        wObjectType = ElementType;
                    }

                    Add((T)typeSerializer.Deserialize(i_context, wItemElem, wObjectType, null));
                }
            }
        }

        public override string ToString()
        {
            StringBuilder wResult = new StringBuilder();
            bool wFirst = true;

            // The output uses the runtime type name. For example, a UdtList<int> holding 1 and 2
            // prints "UdtList`1(  [1], [2])", and an empty one prints "UdtList`1( )".
            wResult.Append(this.GetType().Name + "( ");
            foreach(T wItem in this)
            {
                if (!wFirst)
                    wResult.Append(", [");
                else
                    wResult.Append(" [");

                wFirst = false;

                // Null items print as "<null>" rather than throwing.
                if (wItem == null)
                    wResult.Append("<null>");
                else
                    wResult.Append(wItem.ToString());

                wResult.Append("]");
            }
            wResult.Append(")");

            return wResult.ToString();
        }

        /// <summary> 
        /// Creates a new object that is a copy of the current instance. 
        /// </summary> 
        public Object Clone()
        {
            // Creates a new list 
            UdtList<T> wResult = (UdtList<T>)Activator.CreateInstance(this.GetType());

            foreach (T wItem in this)
            {
                // Items that implement ICloneable are copied. All other items, including value
                // types that do not implement it, are added as they are, so reference items are
                // shared between the two lists.
                if (wItem is ICloneable)
                    wResult.Add((T)((ICloneable)wItem).Clone());
                else
                    wResult.Add(wItem);
            }
            return wResult;
        }

    }
} 
