using System;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// The base class for all property sets
    /// </summary>
    public abstract class PropertyBase : IProperty, IDisposable
    {
        /// <summary>
        /// Metadata for the current property
        /// </summary>
        private PropertyMetadata m_metadata;

        /// <summary>
        /// Weak reference to the object owning the property
        /// </summary>
        private WeakReference m_parentRef;

        /// <summary>
        /// Generic constructor for a property
        /// </summary>
        /// <param name="parent">the parent of the property</param>
        /// <param name="name">the name of the property</param>
        protected PropertyBase(ServerObjectBase parent, String name)
        {
            // Only a weak reference is kept, so a property does not keep its owner alive;
            // Container returns null once the owner is collected.
            m_parentRef = new WeakReference(parent);
            // The name must exist in the owner's metadata map or the dictionary lookup throws.
            m_metadata = parent._MetadataMap[name];
        }

        /// <summary>
        /// Property name
        /// </summary>
        public String Name
        {
            get
            {
                // The name comes from the metadata, not from the constructor argument.
                return m_metadata.Property.Name;
            }
        }

        /// <summary>
        /// The object containing the property
        /// </summary>
        public ServerObjectBase Container
        {
            get
            {
                return (ServerObjectBase)this.m_parentRef.Target;
            }
        }

        /// <see cref="o:IProperty.Metadata"/>
        public PropertyMetadata Metadata
        {
            get
            {
                return m_metadata;
            }
        }

        /// <see cref="o:IProperty.schema"/>
        public Schema schema
        {
            get
            {
                // Looked up again on every read through the container's schema.
                return this.Container.schema.FindProperty(m_metadata.Property.Name);
            }
        }

        /// <summary>
        /// Dispose the property managed memory
        /// </summary>
        public virtual void Dispose()
        {
        }

    }

}
