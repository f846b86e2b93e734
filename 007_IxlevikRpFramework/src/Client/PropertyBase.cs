/*
 * Common state for single-value properties of a ClientObjectBase: a weak link to the owning
 * object, the metadata found by name in its map, and the dirty flag that GetChangeSet reads and
 * clears.
 */
using System;
using System.ComponentModel;
using Ixlevik.RpFramework.Metaschema;


namespace Ixlevik.RpFramework.Client
{
    public abstract class PropertyBase : Property
    {
        /// <summary>
        /// Weak, so the property doesn't keep its owner alive; Container returns null once the
        /// owner is collected.
        /// </summary>
        private WeakReference m_containerRef;
        private PropertyMetadata m_metadata;
        /// <summary>
        /// Starts true, so a new property counts as changed until a prefetch or a change set clears
        /// it.
        /// </summary>
        private bool m_dirty = true;

        public PropertyBase(ClientObjectBase container, String name)
        {
            m_containerRef = container.GetWeakReference();
            // The indexer throws KeyNotFoundException when the name is not in the map.
            m_metadata = container._MetadataMap[name];
        }

        public String Name 
        {
            get{
                return m_metadata.Property.Name;
            }
        }

        public ClientObjectBase Container
        {
            get
            {
                return m_containerRef.Target as ClientObjectBase;
            }
        }

        public bool Dirty
        {
            get
            {
                return m_dirty;
            }

            set
            {
                m_dirty = value;
            }
        }

        public PropertyMetadata Metadata
        {
            get
            {
                return m_metadata;
            }
        }

        public bool AutoSync
        {
            get
            {
                return m_metadata.GetAttribute(typeof(SynchronizedAttribute)) != null;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return m_metadata.GetAttribute(typeof(System.ComponentModel.ReadOnlyAttribute)) != null;
            }
        }
        /// <summary>
        /// Internal updates may write read-only properties so that server data can be loaded.
        /// </summary>
        protected void ThrowIfReadOnly()
        {
            if (Container._InternalUpdate)
                return;
            if (ReadOnly)
                throw new ClientException(
                    String.Format(
                        "Property {0} is readonly.",
                        Name));
        }
    }
}
