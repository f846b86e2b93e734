/*
 * Describes the properties of node classes as typed schema objects built by reflection. A
 * SchemaNode holds a map from property name to PropertyMetadata, and ToSchema turns each entry
 * into a schema chosen by the property's .NET type: scalars, enums, value sequences, lists keyed
 * by the element type of their Item indexer, or sub-nodes. The boolean and string schemas read
 * their defaults and limits from attributes on the property. The node resolves dotted paths across
 * nested nodes to validate values, and renders its serialized properties as an XML metaschema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Xml;
using MultiValue;

namespace Ixlevik.RpFramework.Metaschema
{
    public class SchemaBoolean : Schema
    {
        internal SchemaBoolean(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kBoolean; } }

        /// <summary>
        /// False when the property has no DefaultValueAttribute; otherwise the attribute's
        /// BoolValue.
        /// </summary>
        public bool Default
        {
            get
            {
                DefaultValueAttribute dva = m_property.GetAttribute(typeof(DefaultValueAttribute)) as DefaultValueAttribute;
                return dva != null && dva.BoolValue;
            }
        }
    }

    public class SchemaString : Schema
    {
        internal SchemaString(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kString; } }

        public int MinLength { get { return 0; } }

        /// <summary>
        /// int.MaxValue when no ValidationMaxLengthAttribute is present, otherwise the attribute's
        /// limit cast to int.
        /// </summary>
        public int MaxLength
        {
            get 
            {
                ValidationMaxLengthAttribute att = m_property.GetAttribute(typeof(ValidationMaxLengthAttribute)) as ValidationMaxLengthAttribute;
                if (att != null)
                    return (int)att.MaxLength;
                else
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Empty when the property carries no ValidationRegExAttribute; RegExpError reads the same
        /// attribute for its message format.
        /// </summary>
        public string RegExpression
        {
            get
            {
                ValidationRegExAttribute vra = m_property.GetAttribute(typeof(ValidationRegExAttribute)) as ValidationRegExAttribute;
                if (vra != null)
                {
                    return vra.RegExpression;
                }
                else return String.Empty;
            }
        }

        public string RegExpError
        {
            get
            {
                ValidationRegExAttribute vra = m_property.GetAttribute(typeof(ValidationRegExAttribute)) as ValidationRegExAttribute;
                if (vra != null)
                {
                    return vra.ErrorMessageFormat;
                }
                else return String.Empty;
            }
        }
        /// <summary>
        /// An empty string, not null, when no DefaultValueAttribute is present.
        /// </summary>
        public string Default
        {
            get
            {
                DefaultValueAttribute dva = m_property.GetAttribute(typeof(DefaultValueAttribute)) as DefaultValueAttribute;
                if (dva != null)
                    return dva.StringValue;
                else
                    return String.Empty;
            }
        }
    }

    /// <summary>
    /// Each list schema uses its element type's schema as its base and adds fixed list length
    /// bounds of 0 to int.MaxValue.
    /// </summary>
    public class SchemaIntList : SchemaInt,ISchemaList
    {
        internal SchemaIntList(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kIntList; } }
        public int MinListLength { get { return 0; } }
        public int MaxListLength { get { return int.MaxValue; } }
    }

    public class SchemaDoubleList : SchemaDouble, ISchemaList
    {
        internal SchemaDoubleList(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kDoubleList; } }
        public int MinListLength { get { return 0; } }
        public int MaxListLength { get { return int.MaxValue; } }
    }

    public class SchemaStringList : SchemaString, ISchemaList
    {
        internal SchemaStringList(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kStringList; } }
        public int MinListLength { get { return 0; } }
        public int MaxListLength { get { return int.MaxValue; } }
    }
    public class SchemaNode : Schema
    {
        Type m_type;
        ReadOnlyDictionary<string, PropertyMetadata> m_metadataMap;
        public SchemaNode(Type type, ReadOnlyDictionary<string, PropertyMetadata> map) : base(type)
        {
            m_type = type;
            m_metadataMap = map;

            // Registers this node in ms_schemaCache, keyed by its type's short name.
            ms_schemaCache[NodeType] = this;
        }
        public override Schema.eType SchemaType { get { return Schema.eType.kNode; } }

        public string NodeType { get { return m_type.Name; } }
        public string BaseType { get { return m_type.BaseType.Name; } }

        /// <summary>
        /// Builds a new schema object on each call, or returns null when the map has no such name.
        /// </summary>
        public Schema FindProperty(string i_name)
        {
            PropertyMetadata data = null;
            Schema schema = null;
            if (m_metadataMap.TryGetValue(i_name, out data))
            {
                return ToSchema(data);
            }
            return schema;
        }

        /// <summary>
        /// The tests run in order and the first match wins: only long maps to SchemaInt and only
        /// double to SchemaDouble, and MVValueSequence is tested before IList. For an IList the
        /// element type comes from the public Item indexer, so a List&lt;string&gt; property gives
        /// SchemaStringList and a List&lt;Foo&gt; gives SchemaSubnodeList with Foo as its node
        /// type. Any other type, including an IList with no Item property, becomes a SchemaSubnode.
        /// </summary>
        static Schema ToSchema(PropertyMetadata propData)
        {
            if (propData.Property.PropertyType == typeof(long))
                return new SchemaInt(propData);
            else if (propData.Property.PropertyType == typeof(double))
                return new SchemaDouble(propData);
            else if (propData.Property.PropertyType == typeof(string))
                return new SchemaString(propData);
            else if (propData.Property.PropertyType == typeof(bool))
                return new SchemaBoolean(propData);
            else if (propData.Property.PropertyType.IsEnum)
                return new SchemaEnum(propData);
            else if (propData.Property.PropertyType == typeof(MVValueSequence))
                return new SchemaMVSequence(propData);
            else if (typeof(IList).IsAssignableFrom(propData.Property.PropertyType))
            {
                PropertyInfo[] properties = propData.Property.PropertyType.GetProperties();
                foreach (PropertyInfo info in properties)
                {
                    if (info.Name == "Item")
                    {
                        if (info.PropertyType == typeof(long))
                            return new SchemaIntList(propData);
                        else if (info.PropertyType == typeof(double))
                            return new SchemaDoubleList(propData);
                        else if (info.PropertyType == typeof(string))
                            return new SchemaStringList(propData);
                        else
                            return new SchemaSubnodeList(propData, info.PropertyType);
                    }
                }
            }
            return new SchemaSubnode(propData);
        }
        /// <summary>
        /// Dotted path lookup. For example, "a.b.c" resolves "a" and "b" as nodes and then looks up
        /// "c" in the last one. Null is returned as soon as an intermediate step does not resolve
        /// to a SchemaNode.
        /// </summary>
        public Schema GetMetaSchema(string i_path)
        {
            Schema schema = null;
            string[] path = i_path.Split(".".ToCharArray()); // reflsr.slAdr.slFsmAdr  => reflsr slAdr slFsmAdr

            SchemaNode node = this;
            // Every segment but the last must lead to a node. A sub-node property is resolved
            // through GetMetaSchemaNode by its node type name, and any other schema ends the walk
            // with null. A path with no dot skips the loop and is looked up directly in this node.
            for (int i = 0; i < path.Length - 1 && node != null; ++i)
            {
                Schema temp = node.FindProperty(path[i]);
                node = null;
                if (temp is SchemaNode) //slAdr
                {
                    node = (SchemaNode)temp;
                }
                else if (temp is SchemaSubnode)
                {
                    node = GetMetaSchemaNode(((SchemaSubnode)temp).NodeType);
                }
            }

            if (node != null)
            {
                schema = node.FindProperty(path[path.Length - 1]);
            }
            return schema;
        }

        /// <summary>
        /// A path that does not resolve is not validated at all; otherwise the resolved schema's
        /// Validate may throw.
        /// </summary>
        public void ValidateValue(string i_path, object i_value)
        {
            Schema metaSchema = GetMetaSchema(i_path);
            if (metaSchema != null)
            {
                metaSchema.Validate(i_value);
            }
        }

        /// <summary>
        /// Returns the message of any exception thrown during validation, or an empty string when
        /// the value passes or the path does not resolve.
        /// </summary>
        public string GetValidationError(string i_path, object i_value)
        {
            try
            {
                ValidateValue(i_path, i_value);
            } catch (Exception exc)
            {
                return exc.Message;
            }
            return String.Empty;
        }

        public bool ServerInstantiate { get { return false; } }
        public int Version { get { return 1; } }
        /// <summary>
        /// The XML definition of the class sent by GetClassMetaSchema: the node type, its base and
        /// version, and the name and schema type of each property that is serialized
        /// (SerializableProperty), with the node type of sub-nodes.
        /// </summary>
        public string MetaSchema
        {
            get
            {
                StringWriter text = new StringWriter();
                using (XmlTextWriter writer = new XmlTextWriter(text))
                {
                    writer.WriteStartElement("metaschema");
                    writer.WriteAttributeString("type", NodeType);
                    writer.WriteAttributeString("base", BaseType);
                    writer.WriteAttributeString("version", Version.ToString());
                    // Properties appear in the map's enumeration order. A serialized string
                    // property named Title yields a property element with name Title and type
                    // kString; a sub-node or sub-node list also gets a nodeType attribute.
                    foreach (string name in m_metadataMap.Keys)
                    {
                        if (m_metadataMap[name].GetAttribute(typeof(SerializableProperty)) == null)
                            continue;
                        Schema schema = FindProperty(name);
                        writer.WriteStartElement("property");
                        writer.WriteAttributeString("name", name);
                        writer.WriteAttributeString("type", schema.SchemaType.ToString());
                        if (schema is SchemaSubnode)
                            writer.WriteAttributeString("nodeType", ((SchemaSubnode)schema).NodeType);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                // The using block closes the writer before the text is read, so all elements have
                // been flushed into it.
                return text.ToString();
            }
        }
        public SchemaNode BaseSchema { get { return null; } }
    }

    public class SchemaSubnode : Schema
    {
        internal SchemaSubnode(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kSubNode; } }

        /// <summary>
        /// The declared type name of the property; SchemaSubnodeList overrides it with the list's
        /// element type.
        /// </summary>
        public virtual string NodeType { get { return m_property.Property.PropertyType.Name; } }

        /// <summary>
        /// True when the property carries a PolymorphicAttribute.
        /// </summary>
        public bool polymorphic { get { return m_property.GetAttribute(typeof(PolymorphicAttribute)) != null; } }
    }
    
    public class SchemaSubnodeList : SchemaSubnode, ISchemaList
    {
        /// <summary>
        /// Element type taken from the list's Item indexer in ToSchema.
        /// </summary>
        Type m_subtype;
        internal SchemaSubnodeList(PropertyMetadata data, Type subtype) : base(data) { m_subtype = subtype; }

        public override eType SchemaType { get { return eType.kSubnodeList; } }
        public int MinListLength { get { return 0; } }
        public int MaxListLength { get { return int.MaxValue; } }

        public override string NodeType { get { return m_subtype.Name; } }
    }
}
