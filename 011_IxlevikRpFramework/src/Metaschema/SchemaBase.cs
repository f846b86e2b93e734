using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixlevik.RpFramework.Metaschema
{
    /// <summary>
    /// Base of every schema: a node schema describes a whole type, the others one property of it,
    /// through that property's metadata.
    /// </summary>
    public abstract class Schema
    {
        public enum eType
        {
            kNode,
            kSubNode,
            kSubnodeList,
            kBoolean,
            kInt,
            kDouble,
            kString,
            kEnum,
            kMVSequence,
            kIntList,
            kDoubleList,
            kStringList
        }

        /// <summary>
        /// A named choice of the property's ChoicesAttribute.
        /// </summary>
        public class Choice : ChoicesAttribute.Choice
        {
            internal Choice(ChoicesAttribute.Choice choice) : base(choice.Name, choice.Value, choice.Description) { }
        }

        /// <summary>
        /// Node schemas by short type name, filled by the SchemaNode constructor.
        /// </summary>
        protected static readonly Hashtable ms_schemaCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Null for a node schema.
        /// </summary>
        protected readonly PropertyMetadata m_property;

        protected Schema(PropertyMetadata property)
        {
            m_property = property;
        }

        /// <summary>
        /// A node schema keeps its type itself (SchemaNode), so there is no property here.
        /// </summary>
        protected Schema(Type type)
        {
        }

        public abstract eType SchemaType { get; }

        /// <summary>
        /// Runs the property's validation attributes; throws SchemaValidationException on a bad
        /// value. A node schema has nothing to validate.
        /// </summary>
        public void Validate(object value)
        {
            if (m_property != null)
                m_property.Validate(value, false);
        }

        /// <summary>
        /// The choices of the property's ChoicesAttribute, empty without one.
        /// </summary>
        public IList<Choice> Choices
        {
            get
            {
                List<Choice> choices = new List<Choice>();
                ChoicesAttribute att = m_property == null ? null : m_property.GetAttribute(typeof(ChoicesAttribute)) as ChoicesAttribute;
                if (att != null)
                {
                    foreach (ChoicesAttribute.Choice c in att.Choices)
                        choices.Add(new Choice(c));
                }
                return choices.AsReadOnly();
            }
        }

        /// <summary>
        /// The node schema of the type with this short name, or null when no class of that name
        /// has built its schema yet.
        /// </summary>
        public static SchemaNode GetMetaSchemaNode(string type)
        {
            return ms_schemaCache[type] as SchemaNode;
        }
    }
}
