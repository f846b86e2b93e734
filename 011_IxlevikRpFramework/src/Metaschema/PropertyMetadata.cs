using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Ixlevik.RpFramework.Metaschema
{
    /// <summary>
    /// The attributes of one public property of a remote class. Client stubs and server skeletons
    /// build a map of these once per class; their property objects look themselves up there by
    /// name.
    /// </summary>
    public class PropertyMetadata
    {
        private readonly Type m_containerType;
        private readonly PropertyInfo m_property;
        private readonly Attribute[] m_attributes;

        private PropertyMetadata(Type containerType, PropertyInfo property)
        {
            m_containerType = containerType;
            m_property = property;
            m_attributes = Attribute.GetCustomAttributes(property, true);
        }

        public PropertyInfo Property
        {
            get { return m_property; }
        }

        /// <summary>
        /// The first attribute of the property that is of the given type (or derives from it), or
        /// null.
        /// </summary>
        public Attribute GetAttribute(Type type)
        {
            foreach (Attribute att in m_attributes)
            {
                if (type.IsInstanceOfType(att))
                    return att;
            }
            return null;
        }

        /// <summary>
        /// Runs every validation attribute of the property on the value. A failure throws
        /// SchemaValidationException, or returns false when dontThrow is set.
        /// </summary>
        public bool Validate(object value, bool dontThrow)
        {
            foreach (Attribute att in m_attributes)
            {
                IPropertyValidator validator = att as IPropertyValidator;
                if (validator != null && !validator.Validate(m_containerType, m_property.Name, value, dontThrow))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Metadata of every public instance property of the type, by property name. Where a
        /// property is hidden by one of the same name, the most derived one is kept.
        /// </summary>
        public static ReadOnlyDictionary<string, PropertyMetadata> GetPropertiesMetadata(Type type)
        {
            Dictionary<string, PropertyMetadata> map = new Dictionary<string, PropertyMetadata>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyMetadata known;
                if (!map.TryGetValue(property.Name, out known) || property.DeclaringType.IsSubclassOf(known.Property.DeclaringType))
                    map[property.Name] = new PropertyMetadata(type, property);
            }
            return new ReadOnlyDictionary<string, PropertyMetadata>(map);
        }
    }
}
