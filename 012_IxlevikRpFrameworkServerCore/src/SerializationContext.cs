/*
 * Carries the settings and state of one serialization pass: a depth limit taken from the requested
 * serialization depth, the current depth, a set of objects already written and a list of excluded
 * properties. Register and IsSerialized together track which objects were written, and IsIncluded
 * checks a property against the exclude list. Flags record output meant for storage and whether
 * obsolete members are included.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Ixlevik.RpFramework.Server.Core
{
    public class SerializationContext
    {
        /// <summary>
        /// One exclusion rule: a property name on a declaring type, which also applies to subtypes
        /// of that type.
        /// </summary>
        private class _ExcludeProperty
        {
            public readonly Type DeclaringType;
            public readonly string PropertyName;

            public _ExcludeProperty(Type i_type, string i_property)
            {
                DeclaringType = i_type;
                PropertyName = i_property;
            }

            public _ExcludeProperty(string i_propertyFullName)
            {
                // The name is split at the last dot, so "A.B.Order.Total" gives type "A.B.Order"
                // and property "Total"; a name with no dot throws.
                int pos = i_propertyFullName.LastIndexOf('.');
                if (pos == -1)
                    throw new ServerException("Valdelin.PropertyFullDescription.Error");
                string prop = i_propertyFullName.Substring(pos + 1);
                string type = i_propertyFullName.Substring(0, pos);
                // The declaring type is resolved through PackageManager from its full name.
                DeclaringType = PackageManager.GetType(type);
                PropertyName = prop;
            }

            public bool IsExcluded(Type i_type, string i_property)
            {
                // Because of IsAssignableFrom, a rule on a base type also excludes that property
                // on every derived type.
                return (this.DeclaringType.IsAssignableFrom(i_type) && this.PropertyName == i_property);
            }
        }

        /// <summary>
        /// Keys are the objects themselves, so whether an object counts as already written depends
        /// on its Equals and GetHashCode.
        /// </summary>
        private Hashtable m_serializedObjects = new Hashtable();
        /// <summary>
        /// Without a depth argument the limit stays unbounded.
        /// </summary>
        private int maxDepth = int.MaxValue;
        private int m_depth;
        private ArrayList m_excludeList = new ArrayList();

        public readonly bool forStorage;
        public readonly bool includeObsolete;
        public readonly XmlSerializer serializer;

        public SerializationContext(XmlSerializer i_serializer)
        {
            this.serializer = i_serializer;
        }

        public SerializationContext(XmlSerializer i_serializer, XProtocolObjectSkeleton.eSerializationDepth i_depth) : this(i_serializer)
        {
            // kDeep leaves the limit unbounded and kPrefetch sets it to 1; any other value keeps
            // the default of int.MaxValue.
            switch (i_depth)
            {
                case  XProtocolObjectSkeleton.eSerializationDepth.kDeep:
                maxDepth = Int32.MaxValue;
                break;
                case XProtocolObjectSkeleton.eSerializationDepth.kPrefetch:
                maxDepth = 1;
                break;
            }
            
        }

        public SerializationContext(XmlSerializer i_serializer, XProtocolObjectSkeleton.eSerializationDepth i_depth,
            bool i_obsoletes) : this(i_serializer, i_depth)
        {
            this.includeObsolete = i_obsoletes;
        }

        public SerializationContext(XmlSerializer i_serializer, XProtocolObjectSkeleton.eSerializationDepth i_depth,
            bool i_obsoletes, bool i_forStorage) : this(i_serializer, i_depth, i_obsoletes)
        {
            this.forStorage = i_forStorage;
        }

        public int MaxDepth
        {
            get
            {
                return maxDepth;
            }
            set
            {
                maxDepth = value;
            }
        }

        public int depth
        {
            get
            {
                return m_depth;
            }
            set
            {
                m_depth = value;
            }
        }

        public void Register(object i_object)
        {
            m_serializedObjects[i_object] = i_object;
        }

        public bool IsSerialized(object i_object)
        {
            return m_serializedObjects.Contains(i_object);
        }

        public void ExcludeProperty(string i_fullPropertyName)
        {
            m_excludeList.Add(new _ExcludeProperty(i_fullPropertyName));
        }

        /// <summary>
        /// Scans the exclude list in order; a property is included unless some rule matches it.
        /// </summary>
        public bool IsIncluded(Type i_type, string i_property)
        {
            foreach (_ExcludeProperty ep in m_excludeList)
            {
                if (ep.IsExcluded(i_type, i_property))
                    return false;
            }
            return true;
        }
    }
}
