using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Ixlevik.RpFramework.Communication;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Marshaller;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// Base of every server object: its id in the ServerObjectBroker, its lock, the references other
    /// objects hold to it through their properties, change events, traversal of the objects it owns,
    /// and XML (de)serialization through the managed serializer.
    /// </summary>
    public abstract class ServerObjectBase : AnonymousAccess, ISrvRemoteObject, IDisposable
    {
        /// <summary>Objects constructed and not yet disposed.</summary>
        internal static long ms_liveObjectCount = 0;

        /// <summary>Objects constructed and not yet finalized by the garbage collector.</summary>
        internal static long ms_liveGCObjectCount = 0;

        /// <summary>Set by PackageManager.CreateObject once the constructor has returned.</summary>
        internal bool m_constructed = false;

        private Guid m_objectId = Guid.NewGuid();
        private readonly Lockable m_syncRoot = new Lockable();
        private readonly List<ReferenceInfo> m_references = new List<ReferenceInfo>();
        private bool m_disposed = false;

        public event ValueChangeHandler ValueChanging;
        public event ValueChangeHandler ValueChanged;
        public event ReferenceChangeHandler ReferenceAdded;
        public event ReferenceChangeHandler ReferenceRemoved;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Called for each object visited by Foreach; returning false stops the walk.</summary>
        public delegate bool ForeachHandler(ServerObjectBase i_obj);

        /// <summary>One property of another object that refers to this object.</summary>
        public class ReferenceInfo
        {
            private readonly WeakReference m_referrer;
            private readonly string m_propertyName;
            private readonly bool m_weak;

            internal ReferenceInfo(ServerObjectBase i_referrer, PropertyBase i_property)
            {
                m_referrer = new WeakReference(i_referrer);
                m_propertyName = i_property.Name;
                m_weak = i_property.Metadata.GetAttribute(typeof(WeakReferenceAttribute)) != null;
            }

            /// <summary>Null once the referring object has been collected.</summary>
            public ServerObjectBase Referrer { get { return m_referrer.Target as ServerObjectBase; } }
            public string PropertyName { get { return m_propertyName; } }
            public bool IsWeak { get { return m_weak; } }
        }

        protected ServerObjectBase()
        {
            Interlocked.Increment(ref ms_liveObjectCount);
            Interlocked.Increment(ref ms_liveGCObjectCount);
            ServerObjectBroker.RegisterObject(this);
        }

        ~ServerObjectBase()
        {
            Interlocked.Decrement(ref ms_liveGCObjectCount);
        }

        #region Identity

        public Guid objectId { get { return m_objectId; } }

        /// <summary>The RPF type name: the full type name without "Skeleton".</summary>
        public string typeName { get { return XmlManagedSerializer.Instance.GetIxlevikTypeName(GetType()); } }

        /// <summary>Moves the object to the given id in the broker and in every channel.</summary>
        internal void SetObjectId(Guid i_id)
        {
            Guid oldId = m_objectId;
            m_objectId = i_id;
            ServerObjectBroker.ChangeObjectId(oldId, this);
        }

        public override Lockable SyncRoot { get { return m_syncRoot; } }

        public void Lock()
        {
            SyncRoot.Lock();
        }

        public void Unlock()
        {
            SyncRoot.Unlock();
        }

        public bool Disposed { get { return m_disposed; } }

        #endregion

        #region Remote protocol

        public abstract SchemaNode schema { get; }

        public abstract ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap { get; }

        public abstract XRemoteMethod GetRemoteMethod(string i_fingerprint);

        public abstract bool EventMatcher(IRequest i_request);

        /// <summary>Called by PackageManager.CreateObject after the constructor has returned.</summary>
        internal virtual void InitOnce()
        {
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Disposes the object's properties (releasing the objects they refer to) and removes the
        /// object from the broker and from every channel. Later calls do nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;

            for (Type t = GetType(); t != typeof(ServerObjectBase); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    PropertyBase property = field.GetValue(this) as PropertyBase;
                    if (property != null)
                        property.Dispose();
                }
            }

            ServerObjectBroker.UnregisterObject(this);
            Interlocked.Decrement(ref ms_liveObjectCount);
        }

        #endregion

        #region Change events

        public virtual void SignalPropertyChanged(string i_propertyName)
        {
            ExecContext context = ExecContext.CurrentContextUnsafe;
            if (PropertyChanged != null && (context == null || !context.DisableEvents))
                PropertyChanged(this, new PropertyChangedEventArgs(i_propertyName));
        }

        public void RaiseValueChangingEvent(ExecContext i_context, string i_propertyName, object i_oldValue, object i_newValue)
        {
            i_context.ProcessEvent(ValueChanging, this, new ValueChangeEvent(i_propertyName, i_oldValue, i_newValue));
        }

        public void RaiseValueChangeEvent(ExecContext i_context, string i_propertyName, object i_oldValue, object i_newValue)
        {
            i_context.ProcessEvent(ValueChanged, this, new ValueChangeEvent(i_propertyName, i_oldValue, i_newValue));
        }

        #endregion

        #region References

        /// <summary>Called before a property of i_referrer is set to this object.</summary>
        public virtual void BeforeRefer(ServerObjectBase i_referrer, PropertyBase i_property)
        {
        }

        /// <summary>Records that the property of i_referrer now holds this object.</summary>
        public virtual void AfterRefer(ServerObjectBase i_referrer, PropertyBase i_property)
        {
            lock (m_references)
            {
                m_references.Add(new ReferenceInfo(i_referrer, i_property));
            }
            onReferenceChanged(ReferenceAdded, i_referrer, i_property, true);
        }

        /// <summary>Called before a property of i_referrer stops holding this object.</summary>
        public virtual void BeforeDerefer(ServerObjectBase i_referrer, PropertyBase i_property)
        {
        }

        /// <summary>Forgets the reference that the property of i_referrer held.</summary>
        public virtual void AfterDerefer(ServerObjectBase i_referrer, PropertyBase i_property)
        {
            string name = i_property.Name;
            lock (m_references)
            {
                int index = m_references.FindIndex(r => r.Referrer == i_referrer && r.PropertyName == name);
                if (index >= 0)
                    m_references.RemoveAt(index);
            }
            onReferenceChanged(ReferenceRemoved, i_referrer, i_property, false);
        }

        private void onReferenceChanged(ReferenceChangeHandler i_handler, ServerObjectBase i_referrer, PropertyBase i_property, bool i_added)
        {
            ExecContext context = ExecContext.CurrentContextUnsafe;
            if (context != null)
                context.ProcessEvent(i_handler, this, new ReferenceChangeEvent(i_referrer, i_property));
            if (XPServerRemote.Server != null && i_referrer != null)
                XPServerRemote.Server.FireReferenceChangedEvent(this, i_referrer, i_property.Name, i_added);
        }

        public ReferenceInfo[] GetReferences()
        {
            return GetReferences(false);
        }

        public ReferenceInfo[] GetReferences(bool i_includeWeak)
        {
            lock (m_references)
            {
                return m_references.FindAll(r => i_includeWeak || !r.IsWeak).ToArray();
            }
        }

        /// <summary>The first referrer of the given type, searched upwards through strong references.</summary>
        public ServerObjectBase GetAncestor(Type i_type)
        {
            return GetAncestor(i_type, false);
        }

        public ServerObjectBase GetAncestor(Type i_type, bool i_includeWeakRefs)
        {
            return getAncestor(i_type, i_includeWeakRefs, new HashSet<ServerObjectBase>());
        }

        /// <summary>The direct referrer of the given type, or null.</summary>
        public ServerObjectBase GetParent(Type i_type, bool i_includeWeakRefs)
        {
            foreach (ReferenceInfo reference in GetReferences(i_includeWeakRefs))
            {
                ServerObjectBase referrer = reference.Referrer;
                if (referrer != null && i_type.IsInstanceOfType(referrer))
                    return referrer;
            }
            return null;
        }

        private ServerObjectBase getAncestor(Type i_type, bool i_includeWeakRefs, HashSet<ServerObjectBase> i_visited)
        {
            i_visited.Add(this);
            ServerObjectBase parent = GetParent(i_type, i_includeWeakRefs);
            if (parent != null)
                return parent;

            foreach (ReferenceInfo reference in GetReferences(false))
            {
                ServerObjectBase referrer = reference.Referrer;
                if (referrer != null && !i_visited.Contains(referrer))
                {
                    ServerObjectBase result = referrer.getAncestor(i_type, i_includeWeakRefs, i_visited);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        #endregion

        #region Traversal

        public bool Foreach(bool i_includeSelf, Type i_type, ForeachHandler i_handler)
        {
            return Foreach(new Hashtable(), i_includeSelf, new Type[0], i_type, i_handler);
        }

        /// <summary>
        /// Calls i_handler for this object (if i_includeSelf) and for every object it owns, through
        /// its serializable properties, that is of type i_type. Weak references and properties carrying one of
        /// i_excludedAttributes are not followed; i_generations holds the objects already visited.
        /// Returns false when the handler stopped the walk.
        /// </summary>
        public bool Foreach(Hashtable i_generations, bool i_includeSelf, Type[] i_excludedAttributes, Type i_type, ForeachHandler i_handler)
        {
            if (i_generations.Contains(this))
                return true;
            i_generations[this] = this;

            if (i_includeSelf && i_type.IsInstanceOfType(this) && !i_handler(this))
                return false;

            List<ServerObjectBase> children = new List<ServerObjectBase>();
            using (new Lock(SyncRoot))
            {
                foreach (PropertyMetadata metadata in _MetadataMap.Values)
                {
                    if (metadata.GetAttribute(typeof(SerializableProperty)) == null
                        || metadata.GetAttribute(typeof(WeakReferenceAttribute)) != null)
                        continue;
                    if (Array.Exists(i_excludedAttributes, a => metadata.GetAttribute(a) != null))
                        continue;

                    object value = metadata.Property.GetValue(this, null);
                    if (value is ServerObjectBase)
                    {
                        children.Add((ServerObjectBase)value);
                    }
                    else if (value is PropertyObjectList)
                    {
                        foreach (ServerObjectBase item in (PropertyObjectList)value)
                            children.Add(item);
                    }
                }
            }

            foreach (ServerObjectBase child in children)
            {
                if (!child.Foreach(i_generations, true, i_excludedAttributes, i_type, i_handler))
                    return false;
            }
            return true;
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the object as &lt;rpf&gt;&lt;TypeName type="TypeName" objectid=".." version=".."&gt;
        /// properties&lt;/TypeName&gt;&lt;/rpf&gt;, the form ImportXml and setXML read.
        /// </summary>
        public string getXML(SerializationContext i_context)
        {
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writeXML(i_context, writer);
            return text.ToString();
        }

        public Stream getXMLStream(SerializationContext i_context)
        {
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, XmlSerializer.utf8NoPrefix);
            writeXML(i_context, writer);
            stream.Position = 0;
            return stream;
        }

        private void writeXML(SerializationContext i_context, XmlTextWriter i_writer)
        {
            string name = typeName;
            i_writer.WriteStartElement("rpf");
            i_writer.WriteStartElement(name);
            i_writer.WriteAttributeString("type", name);
            i_context.serializer.GetTypeSerializer(GetType()).Serialize(i_context, i_writer, this);
            i_writer.WriteEndElement();
            i_writer.WriteEndElement();
            i_writer.Flush();
        }

        public void setXML(DeserializationContext i_context, string i_xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(i_xml);
            setXML(i_context, doc);
        }

        /// <summary>
        /// Reads this object's properties from the first element under the root. The id in the XML
        /// is mapped to this object, so references to it inside the document resolve here.
        /// </summary>
        public void setXML(DeserializationContext i_context, XmlDocument i_doc)
        {
            XmlElement element = XmlSerializer.GetChildElement(i_doc.DocumentElement, null);
            Assert.Verify(element != null, "No object in the XML");
            registerXmlId(i_context, element.GetAttribute("objectid"));
            i_context.serializer.GetTypeSerializer(GetType()).Deserialize(i_context, element, GetType(), this);
        }

        /// <summary>Same as setXML, streaming the XML from a file.</summary>
        public void setXMLStream(DeserializationContext i_context, string i_path)
        {
            using (XmlReader reader = XmlReader.Create(i_path, new XmlReaderSettings { XmlResolver = null }))
            using (XmlFrwElement root = new XmlFrwElement(reader))
            {
                foreach (XmlFrwElement element in root.ChildElements)
                {
                    using (element)
                    {
                        registerXmlId(i_context, element.GetAttribute("objectid"));
                        i_context.serializer.GetTypeSerializer(GetType()).Deserialize(i_context, element, GetType(), this);
                    }
                    break;
                }
            }
        }

        private void registerXmlId(DeserializationContext i_context, string i_id)
        {
            if (i_id.Length > 0)
                i_context.Register(XmlConvert.ToGuid(i_id), this);
        }

        /// <summary>The managed data of the object: all levels, or only the first one.</summary>
        public string GetManagedXML(bool i_isDeep)
        {
            return getXML(new SerializationContext(XmlManagedSerializer.Instance,
                i_isDeep ? XProtocolObjectSkeleton.eSerializationDepth.kDeep : XProtocolObjectSkeleton.eSerializationDepth.kPrefetch));
        }

        /// <summary>Sets the managed data of the object; a non-empty id becomes the object's id.</summary>
        public void SetManagedXML(string i_xml, Guid i_objectId)
        {
            if (i_objectId != Guid.Empty)
                SetObjectId(i_objectId);
            setXML(new DeserializationContext(XmlManagedSerializer.Instance, false), i_xml);
        }

        public string GetInternalXML(XProtocolObjectSkeleton.eSerializationDepth i_depth, bool i_forStorage)
        {
            return getXML(new SerializationContext(XmlManagedSerializer.Instance, i_depth, false, i_forStorage));
        }

        public Stream GetInternalXMLStream(XProtocolObjectSkeleton.eSerializationDepth i_depth, bool i_forStorage)
        {
            return getXMLStream(new SerializationContext(XmlManagedSerializer.Instance, i_depth, false, i_forStorage));
        }

        #endregion
    }
}
