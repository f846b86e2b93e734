/*
 * Converts server objects, their property values and lists of them to and from XML, for both
 * in-memory XmlElement trees and streamed Communication.XmlFrwElement input. XmlManagedSerializer,
 * reached through its Instance singleton, maps between .NET types and the type names written into
 * the XML, and picks an ITypeSerializer for each type. Those serializers call back through the
 * serializer held by the context to handle nested values. On writing, ObjMngSerializer emits an
 * object's id and version as attributes, then one child element per chosen property carrying a
 * type attribute, while ObjectListMngSerializer wraps each list entry in an element named after
 * its class. On reading, objects are first resolved or created from their objectid and then get
 * their properties, and the list serializers refill the existing instance passed as the old value
 * rather than building a new one.
 */
namespace Ixlevik.RpFramework.Server.Core {
	using System;
	using System.Xml;
	using System.Reflection;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using Ixlevik.RpFramework.Metaschema;

	#region ManagedXmlSerializer

	/// <summary>
	/// Base resolver that keeps the three lookup tables below, which a subclass constructor fills,
	/// and provides the element-walking helpers that ObjMngSerializer uses to read properties.
	/// </summary>
	public class XmlSerializer {
		/// <summary>
		/// Message passed to Assert.Verify when no serializer is found; {0} receives the Name of
		/// the last type tried.
		/// </summary>
		public const string kTypeSerializerError = "Unknown serializer for type : {0}";
		const string kSkeleton = "Skeleton";

        /// <summary>
        /// UTF-8 encoding constructed with false, so it writes no byte-order mark before the text.
        /// </summary>
        public static readonly UTF8Encoding utf8NoPrefix = new UTF8Encoding(false);
		private static readonly int kSkeletonLen = kSkeleton.Length;

		/// <summary>
		/// Maps a .NET Type to its ITypeSerializer; GetTypeSerializer searches it along the
		/// base-type chain, so one entry also serves every derived type.
		/// </summary>
		protected Hashtable m_translators  = new Hashtable();
		/// <summary>
		/// Maps a .NET Type to the name written in type attributes; GetIxlevikTypeName adds entries
		/// the first time it sees a type.
		/// </summary>
		protected Hashtable m_sysToIxlevik    = new Hashtable();
		/// <summary>
		/// Reverse table, name to .NET Type, consulted first by GetManagedType; names that miss it
		/// are resolved through PackageManager and are not stored here.
		/// </summary>
		protected Hashtable m_ixlevikToSys    = new Hashtable();

		protected XmlSerializer() {}

		/// <summary>
		/// Interfaces are treated as ServerObjectBase. Otherwise the exact type is looked up, then
		/// each base type in turn, so a class deriving from PropertyIntList finds the
		/// PropertyIntList entry. If the chain ends without a match, Assert.Verify is given false
		/// with the name of the root type reached, System.Object for a class, and null is returned
		/// if that call comes back.
		/// </summary>
		public virtual ITypeSerializer GetTypeSerializer(Type i_type) {
			if (i_type.IsInterface) {
				i_type = typeof(ServerObjectBase);
			}
			ITypeSerializer t = (ITypeSerializer)m_translators[i_type];
			while (t == null && i_type.BaseType != null) {
				i_type = i_type.BaseType;
				t = (ITypeSerializer)m_translators[i_type];
			}
			if (t == null)	{
				Assert.Verify(false, string.Format(kTypeSerializerError, i_type.Name));
			}
			return t;
		}

		/// <summary>
		/// Resolves a name read from an element name or type attribute: first the built-in table,
		/// then PackageManager.GetType with false as its second argument. A name neither of them
		/// knows is logged, and null is returned, which ObjectListMngSerializer treats as a signal
		/// to skip that element.
		/// </summary>
		public virtual Type GetManagedType(Assembly i_root, string i_type) {
			Type t = (Type)m_ixlevikToSys[i_type];
			// Type used first time.
			if (t == null)
			{
				t = PackageManager.GetType(i_type, false);
			}
			if (t == null)
			{
				Log.Error("Unknown RPF type {0}", i_type);
			}
			return t;
		}

		/// <summary>
		/// Any MVValueSequence subtype is named mvsequence without being cached. Any other unmapped
		/// type uses its full name with every occurrence of Skeleton removed, not only a suffix:
		/// Demo.Shapes.CircleSkeleton becomes Demo.Shapes.Circle, and a namespace such as
		/// Demo.Skeletons would become Demo.s.
		/// </summary>
		public virtual string GetIxlevikTypeName(Type i_type) {
			string t = (string)m_sysToIxlevik[i_type];
			if (t == null) {
				if (typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_type)) {
					t = "mvsequence";
				} else {
					t = i_type.FullName;
					t = t.Replace(kSkeleton, "");
					// Type used first time.
					m_sysToIxlevik[i_type] = t;
				}
			}
			return t;
		}

		///////////////////////////////////////////////////////////////////////
		/// Handy method set
		///////////////////////////////////////////////////////////////////////

		public static XmlElement GetChildElement(XmlElement i_parent, string i_name) {
			// Scans direct children only, skipping text, whitespace and comment nodes; a null name
			// accepts the first element of any name, and null is returned when nothing matches or
			// the parent has no children.
			XmlElement el = null;
			XmlNode n = i_parent.FirstChild;
			while (n != null) {
				if (n is XmlElement) {
					XmlElement e = (XmlElement)n;
					if (i_name == null || e.Name == i_name) {
						el = e;
						break;
					}
				}
				n = n.NextSibling;
			}
			return el;
		}

		/// <summary>
		/// Continues a scan started by GetChildElement across later siblings with the same name
		/// filter; a null start element yields null, which ends the property loop in
		/// ObjMngSerializer.Deserialize.
		/// </summary>
		public static XmlElement GetNextElement(XmlElement i_element, string i_name)	{
			XmlElement n = null;
			if (i_element != null) {
				XmlNode node = i_element.NextSibling;
				while (node != null) {
					if (node is XmlElement) {
						XmlElement e = (XmlElement)node;
						if (i_name == null || e.Name == i_name) {
							n = e;
							break;
						}
					}
					node = node.NextSibling;
				}
			}
			return n;
		}
	}

	#region UsualMangedSerializer

	/// <summary>
	/// Concrete resolver that fills the tables with the built-in types and routes whole families of
	/// types to shared serializers before falling back to the table search.
	/// </summary>
	public class XmlManagedSerializer : XmlSerializer {
		/// <summary>
		/// Single shared instances; the list and object ones are also put into the table in the
		/// constructor, so a table hit and an override check return the same object.
		/// </summary>
		ITypeSerializer m_srvSerializer = new ObjMngSerializer();
		ITypeSerializer m_lstSerializer = new ObjectListMngSerializer();
		ITypeSerializer m_enumSerializer = new EnumMngSerializer();
		ITypeSerializer m_mvsSerializer = new MVSequenceMngSerializer();

		//*********************************************************************
		//***						SINGLETON								***
		//*********************************************************************

		static XmlManagedSerializer ms_instance = new XmlManagedSerializer();

		/// <summary>
		/// Process-wide instance created during static field initialisation; the constructor is
		/// protected, so other code reaches this serializer through this property or a subclass.
		/// </summary>
		public static XmlManagedSerializer Instance {
			get { return ms_instance; }
		}

		/// <summary>
		/// The Shadowed list types get their own serializer entries, reusing the same list
		/// serializers, but they have no name entries, so the exact-key lookup in
		/// GetIxlevikTypeName sends them to the FullName fallback.
		/// </summary>
		protected XmlManagedSerializer() {
			m_translators.Add(typeof(long),						new LongSerializer());
			m_translators.Add(typeof(bool),						new BoolSerializer());
			m_translators.Add(typeof(double),					new DoubleSerializer());
			m_translators.Add(typeof(string),					new StringSerializer());
			m_translators.Add(typeof(PropertyIntList),			new IntListMngSerializer());
			m_translators.Add(typeof(PropertyDoubleList),		new DoubleListMngSerializer());
			m_translators.Add(typeof(PropertyStringList),		new StringListMngSerializer());
			m_translators.Add(typeof(ShadowedPropertyIntList),	new IntListMngSerializer());
			m_translators.Add(typeof(ShadowedPropertyDoubleList),new DoubleListMngSerializer());
			m_translators.Add(typeof(ShadowedPropertyStringList),new StringListMngSerializer());
			m_translators.Add(typeof(PropertyObjectList),		m_lstSerializer);
			m_translators.Add(typeof(ServerObjectBase),			m_srvSerializer);

			// Names used when reading: Int stands for a 64-bit long, and ListNode stands for any
			// object list.
			m_ixlevikToSys.Add("Bool",						typeof(bool));
			m_ixlevikToSys.Add("Int",						typeof(long));
			m_ixlevikToSys.Add("Double",					typeof(double));
			m_ixlevikToSys.Add("String",					typeof(string));
			m_ixlevikToSys.Add("IntList",					typeof(PropertyIntList));
			m_ixlevikToSys.Add("StringList",				typeof(PropertyStringList));
			m_ixlevikToSys.Add("DoubleList",				typeof(PropertyDoubleList));
			m_ixlevikToSys.Add("ListNode",					typeof(PropertyObjectList));
			m_ixlevikToSys.Add("mvsequence",				typeof(MultiValue.MVValueSequence));

			// Inverse entries for writing, so a long property is written with type Int and reads
			// back as long.
			m_sysToIxlevik.Add(typeof(bool),				"Bool");
			m_sysToIxlevik.Add(typeof(long),				"Int");
			m_sysToIxlevik.Add(typeof(double),				"Double");
			m_sysToIxlevik.Add(typeof(string),				"String");
			m_sysToIxlevik.Add(typeof(PropertyIntList),	"IntList");
			m_sysToIxlevik.Add(typeof(PropertyStringList),	"StringList");
			m_sysToIxlevik.Add(typeof(PropertyDoubleList),	"DoubleList");
			m_sysToIxlevik.Add(typeof(PropertyObjectList),	"ListNode");
			m_sysToIxlevik.Add(typeof(MultiValue.MVValueSequence),	"mvsequence");
		}

		/// <summary>
		/// These checks run before the table search, and their order settles overlaps: enums and
		/// multi-value sequences come first, then anything assignable to ServerObjectBase or any
		/// interface type, then object lists. Everything else, including primitives and value
		/// lists, goes through the base-chain lookup.
		/// </summary>
		public override ITypeSerializer GetTypeSerializer(Type i_type) {
			if (typeof(Enum).IsAssignableFrom(i_type)) return m_enumSerializer;
			if (typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_type)) return m_mvsSerializer;
			if (typeof(ServerObjectBase).IsAssignableFrom(i_type) || i_type.IsInterface) return m_srvSerializer;
			if (typeof(PropertyObjectList).IsAssignableFrom(i_type)) return m_lstSerializer;
			return base.GetTypeSerializer(i_type);
		}

		/// <summary>
		/// Every PropertyObjectList subtype is written as ListNode, which reads back as
		/// PropertyObjectList. Enums keep their exact FullName, which bypasses both the Skeleton
		/// stripping and the cache.
		/// </summary>
		public override string GetIxlevikTypeName(Type i_type) {
			if (typeof(PropertyObjectList).IsAssignableFrom(i_type)) {
				return "ListNode";
			}
			// Type used seldom.
			if (typeof(Enum).IsAssignableFrom(i_type)) {
				return i_type.FullName;
			}
			return base.GetIxlevikTypeName(i_type);
		}
	}

	#endregion	//UsualMangedSerializer

	#endregion	//ManagedXmlSerializer

	#region EnumSerializer

	/// <summary>
	/// Writes an enum as its underlying number and reads it with Enum.Parse, which accepts either
	/// that number or a member name. A member whose value is 2 is written as 2 and parsed back to
	/// the same member. GetOrCreateObject returns the old value unchanged, since the value is
	/// produced only in Deserialize.
	/// </summary>
	class EnumMngSerializer : ITypeSerializer {
		public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return i_oldValue;
		}

		public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return Enum.Parse(i_type, i_element.InnerText);
		}

        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            return Enum.Parse(i_type, i_element.InnerText);
        }

		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value) {
            // Format d gives the decimal integer value rather than the member name.
            i_xmlWriter.WriteString(((Enum)i_value).ToString("d"));
		}
	}

	#endregion	//EnumSerializer

	#region MVSerializer

    class MVSequenceMngSerializer : ITypeSerializer
    {
        public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
        {
            return i_oldValue;
        }

        /// <summary>
        /// Parses the first child element whose format attribute is not unknown and ignores any
        /// later ones. When there is no such child, a default MVArray is built from MVInt32(0), an
        /// empty string and an MVConfig of kString and 32, so the result is never null.
        /// </summary>
        public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue)
        {
            for (XmlNode n = i_element.FirstChild; n != null; n = n.NextSibling)
            {
                if (n is XmlElement)
                {
                    XmlElement el = (XmlElement)n;
                    // "unknown" happens when the value is assigned with an empty XmlElement
                    if (el.GetAttribute("format") != "unknown")
                    {
                        // A reader over this single child, so the parser sees only its subtree.
                        XmlNodeReader reader = new XmlNodeReader(n);
                        return MultiValue.MVXml.ParseMultiValue(reader);
                    }
                }
            }
            return new MultiValue.MVArray(new MultiValue.MVInt32(0), String.Empty, new MultiValue.MVConfig(MultiValue.MVValueFormat.kString, 32));
        }

        /// <summary>
        /// Streamed variant: it takes the first child element without checking its format
        /// attribute, but still enters and disposes every later child, and it falls back to the
        /// same default MVArray when there are no children.
        /// </summary>
        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            MultiValue.MVValueSequence result = null;
            foreach (Communication.XmlFrwElement e in i_element.ChildElements)
            {
                using (e)
                {
                    if (result == null)
                        using (XmlReader reader = e.GetSubtreeReader())
                            result = MultiValue.MVXml.ParseMultiValue(reader);
                }
            }
            if (result == null)
                result = new MultiValue.MVArray(new MultiValue.MVInt32(0), String.Empty, new MultiValue.MVConfig(MultiValue.MVValueFormat.kString, 32));
            return result;
        }

        /// <summary>
        /// The whole sequence is written by MVXml inside the property element the caller has
        /// already opened.
        /// </summary>
        public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value)
        {
            MultiValue.MVValueSequence seq = (MultiValue.MVValueSequence)i_value;
            MultiValue.MVXml.GenerateXml(i_xmlWriter, seq);
        }
    }

	#endregion

	#region PropertyListSerializer

	/// <summary>
	/// Reads into the existing list passed as the old value, so GetOrCreateObject hands that list
	/// back unchanged. Child element names are not checked, only their text.
	/// </summary>
	public class IntListMngSerializer : ITypeSerializer {
		public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return i_oldValue;
		}

		public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			PropertyIntList l = (PropertyIntList)i_oldValue;
			// Clearing first makes the list hold exactly the XML content; XmlConvert.ToInt64
			// throws on text that is not an integer, at which point the list has already been
			// cleared.
			l.Clear();
			for (XmlNode n = i_element.FirstChild; n != null; n = n.NextSibling)	{
				if (n.NodeType == XmlNodeType.Element) {
					XmlElement e = (XmlElement)n;
					l.Add(XmlConvert.ToInt64(e.InnerText));
				}
			}
			return l;
		}

        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            PropertyIntList l = (PropertyIntList)i_oldValue;
            l.Clear();
            foreach (Communication.XmlFrwElement e in i_element.ChildElements)
            {
                using (e)
                {
                    l.Add(XmlConvert.ToInt64(e.InnerText));
                }
            }

            return l;
        }

		/// <summary>
		/// A list holding 3 and 5 becomes &lt;Int&gt;3&lt;/Int&gt;&lt;Int&gt;5&lt;/Int&gt; inside
		/// the property element.
		/// </summary>
		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value) {
			PropertyIntList l = (PropertyIntList)i_value;
			foreach (long el in l)	{
				i_xmlWriter.WriteElementString("Int", XmlConvert.ToString(el));
			}
		}
	}

	public class DoubleListMngSerializer : ITypeSerializer {
		public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return i_oldValue;
		}

		public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			PropertyDoubleList l = (PropertyDoubleList)i_oldValue;
			l.Clear();
			for (XmlNode n = i_element.FirstChild; n != null; n = n.NextSibling)	{
				if (n.NodeType == XmlNodeType.Element) {
					XmlElement e = (XmlElement)n;
					l.Add(XmlConvert.ToDouble(e.InnerText));
				}
			}
			return l;
		}

        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            PropertyDoubleList l = (PropertyDoubleList)i_oldValue;
            l.Clear();
            foreach (Communication.XmlFrwElement e in i_element.ChildElements)
            {
                using (e)
                {
                    l.Add(XmlConvert.ToDouble(e.InnerText));
                }
            }

            return l;
        }

		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value) {
			PropertyDoubleList l = (PropertyDoubleList)i_value;
			foreach (double el in l) {
				// XmlConvert formats with the invariant culture, so a decimal point is used
				// whatever the locale, and infinities are written as INF and -INF.
				i_xmlWriter.WriteElementString("Double", XmlConvert.ToString(el));
			}
		}
	}

	/// <summary>
	/// Unlike the int and double lists, reading raises one Reset list-changed event after the
	/// refill, unless the current ExecContext disables events.
	/// </summary>
	public class StringListMngSerializer : ITypeSerializer {
		public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return i_oldValue;
		}

		public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			PropertyStringList l = (PropertyStringList)i_oldValue;
			l.Clear();
			for (XmlNode n = i_element.FirstChild; n != null; n = n.NextSibling)	{
				if (n.NodeType == XmlNodeType.Element) {
					XmlElement e = (XmlElement)n;
					// InnerText joins all text inside the element, so any nested markup is
					// flattened into one string.
					l.Add(e.InnerText);
				}
			}
			if (!ExecContext.CurrentContext.DisableEvents) {
				l.FireListChangedEvent(new ListChangedEventArgs(ListChangedType.Reset, 0));
			}
			return l;
		}

        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            PropertyStringList l = (PropertyStringList)i_oldValue;
            l.Clear();
            foreach (Communication.XmlFrwElement e in i_element.ChildElements)
            {
                using (e)
                {
                    l.Add(e.InnerText);
                }
            }
            if (!ExecContext.CurrentContext.DisableEvents)
            {
                l.FireListChangedEvent(new ListChangedEventArgs(ListChangedType.Reset, 0));
            }
            return l;
        }

		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value) {
			PropertyStringList l = (PropertyStringList)i_value;
			foreach (string el in l)	{
				// WriteElementString escapes markup characters, and an empty string becomes an
				// empty element, which reads back as an empty string.
				i_xmlWriter.WriteElementString("String", el);
			}
		}
	}

	#endregion	//PropertyListSerializer

	#region ObjectFactories

	class ObjectListMngSerializer : ITypeSerializer	{
		public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return i_oldValue;
		}

		/// <summary>
		/// Merges the XML into the existing list instead of replacing it. Example: the list holds
		/// [A, B] and the XML has children for B, then C. B resolves by objectid to the existing
		/// object, leaves oldObjs and is deserialized at once. C is new, so its element is kept in
		/// newObjs. A, still in oldObjs, is dropped through Remove. The internal list is then
		/// refilled in XML order: B goes straight into InternalList, while C goes through Add and
		/// only afterwards gets its properties.
		/// </summary>
		public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			PropertyObjectList i_objList = (PropertyObjectList)i_oldValue;
			ArrayList a = new ArrayList();
			Hashtable oldObjs = new Hashtable();
			Hashtable newObjs = new Hashtable();
			foreach (ServerObjectBase o in i_objList) {
				oldObjs[o] = o;
			}
			for (XmlNode n = i_element.FirstChild; n != null; n = n.NextSibling) {
				if (n.NodeType == XmlNodeType.Element)	{
					XmlElement el = (XmlElement)n;
					// Element names are type names; an unknown one is logged and skipped, so an
					// existing object written under that name stays in oldObjs and is removed.
					Type t = i_context.serializer.GetManagedType(i_objList.GetType().Assembly, el.Name);
					if (t == null) continue;
					ITypeSerializer ts = i_context.serializer.GetTypeSerializer(t);
					// Passing null as the old value makes the object serializer resolve the entry
					// by the element's objectid attribute.
					object newObj = ts.GetOrCreateObject(i_context, el, t, null);
					a.Add(newObj);
					if (oldObjs.Contains(newObj)) {
						oldObjs.Remove(newObj);
						ts.Deserialize(i_context, el, t, newObj);
					} else if (!newObjs.ContainsKey(newObj)) {
						// Only the first element seen for a new object is kept for the deferred
						// deserialization.
						newObjs[newObj] = el;
					}
				}
			}
			foreach (DictionaryEntry entry in oldObjs) {
				// Removal goes through the list's own Remove, and it happens before the raw
				// internal list is cleared.
				i_objList.Remove((ServerObjectBase)entry.Key);
			}
			// Clearing and refilling the raw list makes the final order follow the XML; objects
			// that were already present are re-inserted directly rather than through Add.
			i_objList.InternalList.Clear();
			foreach (ServerObjectBase srvObj in a) {
				XmlElement el = (XmlElement)newObjs[srvObj];
				if (el != null) {
					i_objList.Add(srvObj);
					Type t = srvObj.GetType();
					ITypeSerializer ts = i_context.serializer.GetTypeSerializer(t);
					ts.Deserialize(i_context, el, t, srvObj);
				} else {
					i_objList.InternalList.Add(srvObj);
				}
			}
			return i_objList;
		}

        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            PropertyObjectList i_objList = (PropertyObjectList)i_oldValue;
            List<ServerObjectBase> a = new List<ServerObjectBase>();
            HashSet<ServerObjectBase> oldObjs = new HashSet<ServerObjectBase>();
            HashSet<ServerObjectBase> newObjs = new HashSet<ServerObjectBase>();
            foreach (ServerObjectBase o in i_objList)
            {
                oldObjs.Add(o);
            }
            foreach (Communication.XmlFrwElement el in i_element.ChildElements)
            {
                using (el)
                {
                    Type t = i_context.serializer.GetManagedType(i_objList.GetType().Assembly, el.Name);

                    if (t == null)
                        continue;

                    ObjMngSerializer ts = i_context.serializer.GetTypeSerializer(t) as ObjMngSerializer;
                    // The object is resolved straight from the objectid attribute of the streamed
                    // element.
                    ServerObjectBase newObj = (ServerObjectBase)ts.GetOrCreateObject(i_context, el.GetAttribute("objectid"), t, null);

                    a.Add(newObj);
                    
                    if (oldObjs.Contains(newObj))
                    {
                        oldObjs.Remove(newObj);
                    }
                    else
                    {
                        newObjs.Add(newObj);
                    }
                    // Each element is disposed when its using block ends, so every object, old or
                    // new, is deserialized here while its element is open. New objects therefore
                    // already carry their properties when they reach Add below.
                    ts.Deserialize(i_context, el, t, newObj);
                }
            }
            foreach (ServerObjectBase srvObj in oldObjs)
            {
                i_objList.Remove(srvObj);
            }
            i_objList.InternalList.Clear();
            foreach (ServerObjectBase srvObj in a)
            {
                if (newObjs.Contains(srvObj)) 
                {
                    i_objList.Add(srvObj);

                }
                else
                {
                    i_objList.InternalList.Add(srvObj);
                }
                
            }
            return i_objList;
        }

		/// <summary>
		/// The container's SyncRoot is held for the whole walk. Each entry becomes an element named
		/// by its class FullName with a matching type attribute, and the object serializer then
		/// adds the objectid, the version and the properties; on reading, GetManagedType resolves
		/// that element name.
		/// </summary>
		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value) {
			PropertyObjectList i_objList = (PropertyObjectList)i_value;
            using (Lock l = new Lock(i_objList.Container.SyncRoot))
            {
                foreach (ServerObjectBase srvObj in i_objList)
                {
                    Type t = srvObj.GetType();
                    ITypeSerializer ts = i_context.serializer.GetTypeSerializer(t);
                    i_xmlWriter.WriteStartElement(t.FullName);
                    i_xmlWriter.WriteAttributeString("type", t.FullName);
                    ts.Serialize(i_context, i_xmlWriter, srvObj);
                    i_xmlWriter.WriteEndElement();
                }
            }
		}
	}

	/// <summary>
	/// Resolves server objects by id and copies their public properties to and from XML child
	/// elements.
	/// </summary>
	public class ObjMngSerializer : ITypeSerializer	{
		/// <summary>
		/// Returns null for an empty string or Guid.Empty. Lookup order: objects already met in
		/// this deserialization pass, then the broker's live object unless a copy is requested,
		/// then a fresh instance from PackageManager. With createCopy, the object keeps the id it
		/// was created with but is registered in the context under the XML id, so later references
		/// to that id in the same pass resolve to the copy.
		/// </summary>
		public object GetOrCreateObject(DeserializationContext i_context, string idString, Type i_type, object i_oldValue) {
			Guid id = Guid.Empty;
			if (idString.Length > 0) {
				// XmlConvert.ToGuid throws on text that is not a GUID.
				id = XmlConvert.ToGuid(idString);
			}
			if (id == Guid.Empty) return null;
			ServerObjectBase srvObj = i_context.GetDeserialized(id);
			if (srvObj == null	 && !i_context.createCopy) {
				srvObj = ServerObjectBroker.GetObject(id);
			}
			if (srvObj == null) {
				srvObj = PackageManager.CreateObject(i_type);
			}
			Assert.Verify(srvObj != null);
			if (!i_context.createCopy) {
				srvObj.SetObjectId(id);
			}
			// Each result is registered with both the broker and the context, including objects
			// that were found there.
			ServerObjectBroker.RegisterObject(srvObj);
			i_context.Register(id, srvObj);
			return srvObj;
		}

		public object GetOrCreateObject(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
			return GetOrCreateObject(i_context, i_element.GetAttribute("objectid"), i_type, i_oldValue);
		}

		/// <summary>
		/// A null object, as produced for a missing or empty id, passes through as null. Under the
		/// object's SyncRoot, each child element is matched by name to a public instance property.
		/// Elements with no matching property are skipped, and so are runtime-only properties while
		/// events are disabled. The PropertyDeserializer that the context supplies for the property
		/// applies the value.
		/// </summary>
		public object Deserialize(DeserializationContext i_context, XmlElement i_element, Type i_type, object i_oldValue) {
            ServerObjectBase srvObj = (ServerObjectBase)i_oldValue;

            if (srvObj == null) return null;

            ExecContext ec = ExecContext.CurrentContext;
            using (Lock l = new Lock(srvObj.SyncRoot))
            {
                // The runtime type replaces the requested one, so properties declared only on a
                // subclass are found.
                i_type = srvObj.GetType();
                for (XmlElement el = XmlSerializer.GetChildElement(i_element, null); el != null; el = XmlSerializer.GetNextElement(el, null))
                {
                    PropertyInfo property = i_type.GetProperty(el.Name, BindingFlags.Public | BindingFlags.Instance);

                    if (property == null)
                        continue;

                    if (ec.DisableEvents && isRuntimeOnly(property))
                        continue;

                    PropertyDeserializer pd = i_context.GetPropertyDeserializer(property);
                    pd.Resolve(srvObj, property, el);
                    
                }
            }
            return srvObj;
		}

        /// <summary>
        /// Same steps for streamed input, with each child disposed after its property has been
        /// resolved.
        /// </summary>
        public object Deserialize(DeserializationContext i_context, Communication.XmlFrwElement i_element, Type i_type, object i_oldValue)
        {
            ServerObjectBase srvObj = (ServerObjectBase)i_oldValue;
            
            if (srvObj == null) return null;

            ExecContext ec = ExecContext.CurrentContext;
            using (Lock l = new Lock(srvObj.SyncRoot))
            {
                i_type = srvObj.GetType();
                foreach (Communication.XmlFrwElement el in i_element.ChildElements)
                {
                    using (el)
                    {
                        PropertyInfo property = i_type.GetProperty(el.Name, BindingFlags.Public | BindingFlags.Instance);

                        if (property == null)
                            continue;

                        if (ec.DisableEvents && isRuntimeOnly(property))
                            continue;

                        PropertyDeserializer pd = i_context.GetPropertyDeserializer(property);
                        pd.Resolve(srvObj, property, el);
                    }
                }
            }
            return srvObj;
        }
        
		/// <summary>
		/// Only properties marked SerializableProperty are written.
		/// </summary>
		private static bool isSerializable(PropertyInfo i_property) {
			return Attribute.GetCustomAttribute(i_property, typeof(SerializableProperty)) != null;
		}

		/// <summary>
		/// Runtime-only properties are left out of storage output and are skipped on read while
		/// events are disabled.
		/// </summary>
		private static bool isRuntimeOnly(PropertyInfo i_property) {
			return Attribute.GetCustomAttribute(i_property, typeof(RuntimeOnlyAttribute)) != null;
		}

        /// <summary>
        /// Marks references that storage output writes as an id only, through the MaxDepth change
        /// below.
        /// </summary>
        private static bool isWeakReference(PropertyInfo i_property)
        {
            return Attribute.GetCustomAttribute(i_property, typeof(WeakReferenceAttribute)) != null;
        }

        private static bool isObsolete(PropertyInfo i_property)
        {
            return Attribute.GetCustomAttribute(i_property, typeof(ObsoleteAttribute)) != null;
        }

		/// <summary>
		/// Writes into an element the caller has already opened. A null object becomes just an
		/// objectid attribute of Guid.Empty, which GetOrCreateObject reads back as null.
		/// </summary>
		public void Serialize(SerializationContext i_context, XmlTextWriter i_xmlWriter, object i_value) {
			ServerObjectBase srvObj = (ServerObjectBase)i_value;
			if (srvObj == null)	{
				i_xmlWriter.WriteAttributeString("objectid", XmlConvert.ToString(Guid.Empty));
				return;
			}
            using (Lock l = new Lock(srvObj.SyncRoot))
            {
                i_xmlWriter.WriteAttributeString("objectid", XmlConvert.ToString(srvObj.objectId));
                
                Version ver = srvObj.GetType().Assembly.GetName().Version;
                string verText = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
                i_xmlWriter.WriteAttributeString("version", verText);
                if (ExecContext.CurrentContext.Channel != null)
                {
                    ExecContext.CurrentContext.Channel.RegisterObject(srvObj);
                }
                // An object already written in this context, or one reached at MaxDepth, gets only
                // its id and version attributes. This stops cycles and bounds nesting, and the
                // depth counter is restored once the properties are written.
                if (!i_context.IsSerialized(srvObj) && i_context.depth < i_context.MaxDepth)
                {
                    i_context.depth++;
                    i_context.Register(srvObj);
                    Type t = srvObj.GetType();
                    PropertyInfo[] propInfoList = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (PropertyInfo propInfo in propInfoList)
                    {
                        if (isSerializable(propInfo))
                        {
                            // Filters, in order: storage output drops runtime-only properties,
                            // obsolete ones are dropped unless includeObsolete is set, and the
                            // context can exclude a property by type and name.
                            if (!i_context.forStorage || !isRuntimeOnly(propInfo))
                            {
                                if (i_context.includeObsolete || !isObsolete(propInfo))
                                {
                                    if (i_context.IsIncluded(t, propInfo.Name))
                                    {
                                        // The serializer is chosen from the declared property
                                        // type, while the type attribute names the value's runtime
                                        // type, or the declared type when the value is null.
                                        ITypeSerializer ts = i_context.serializer.GetTypeSerializer(propInfo.PropertyType);
                                        object propValue = propInfo.GetValue(srvObj, null);
                                        Type type = propInfo.PropertyType;
                                        if (propValue != null)
                                        {
                                            type = propValue.GetType();
                                        }
                                        i_xmlWriter.WriteStartElement(propInfo.Name);
                                        string tName = i_context.serializer.GetIxlevikTypeName(type);
                                        i_xmlWriter.WriteAttributeString("type", tName);
                                        int oldDepth = i_context.MaxDepth;
                                        // For storage, a weak reference is written with MaxDepth
                                        // 0. Depth is already at least 1 here, so the referenced
                                        // object fails the depth test and gets only its id and
                                        // version; MaxDepth is restored right after.
                                        if (i_context.forStorage && isWeakReference(propInfo))
                                        {
                                            i_context.MaxDepth = 0;
                                        }
                                        ts.Serialize(i_context, i_xmlWriter, propValue);
                                        i_context.MaxDepth = oldDepth;
                                        i_xmlWriter.WriteEndElement();
                                    }
                                }
                            }
                        }
                    }
                    i_context.depth--;
                }
            }
		}
	}
	#endregion	//ObjectFactories
}
