/*
 * Chooses how each property is read back during deserialization: a property with
 * WeakReferenceAttribute whose type maps to an ObjMngSerializer goes to one shared
 * WeakReferenceDeserializer, and every other property gets the base context's choice.
 */
using System;
using System.Reflection;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
    public class ResolveWeakReferencesContext : DeserializationContext
    {
        PropertyDeserializer weakRefDeserializer;

        /// <summary>
        /// Same as the two-argument constructor with i_copy set to false.
        /// </summary>
        public ResolveWeakReferencesContext(XmlSerializer i_serializer) : this (i_serializer, false)
        {
        }
        public ResolveWeakReferencesContext(XmlSerializer i_serializer, bool i_copy)
            : base(i_serializer, i_copy)
        {
            weakRefDeserializer = new WeakReferenceDeserializer(this);
        }

        internal override PropertyDeserializer GetPropertyDeserializer(PropertyInfo i_property)
        {
            ITypeSerializer ser = serializer.GetTypeSerializer(i_property.PropertyType);
            // Both tests must pass; a weak-reference attribute on a property of another serializer
            // kind still uses the base deserializer.
            if (ser is ObjMngSerializer && isWeakReference(i_property))
            {               
                return weakRefDeserializer;
            }
            return base.GetPropertyDeserializer(i_property);
        }

        private bool isWeakReference(PropertyInfo i_property)
        {
            return Attribute.GetCustomAttribute(i_property, typeof(WeakReferenceAttribute)) != null;
        }
    }
}
