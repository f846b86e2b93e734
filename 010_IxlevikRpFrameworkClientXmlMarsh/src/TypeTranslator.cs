/*
 * Maps between runtime types and the type names used on the wire, and picks a translator that
 * reads or writes a value of a given type as XML. Fixed tables cover the primitive types. Any
 * other type falls through an ordered chain of checks to the enum, multi-value sequence, remote
 * object, list, remote file or general object translators. The list and object translators call
 * back into their parent TypeTranslator to resolve each element's type name and translator, so
 * nested values are handled one level at a time. Type names the fixed table does not know are
 * resolved through the IBinder and cached.
 */
using System;
using System.Collections;
using MultiValue;
using System.Xml;
using Ixlevik.RpFramework.Client.Marshaller;
using System.Reflection;
using System.Collections.Generic;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
	/// <summary>
	/// Each instance owns its own name-to-type cache, while the type-to-name cache is static and
	/// shared by all instances.
	/// </summary>
	public class TypeTranslator
	{
		internal readonly IBinder ObjectFactory;
		private const string kSubsSuffix = "stubs";
		/// <summary>
		/// Keyed by exact Type, so only a value whose type is exactly one of the registered keys is
		/// found here; other types go through the assignability chain in GetTranslator.
		/// </summary>
		private Hashtable m_translators = new Hashtable();
		private EnumTranslator m_enumTranslator;
		private MVSequenceTranslator m_mvsTranslator;
		private ListTranslator m_listTranslator;
		private ObjectTranslator m_objTranslator;
		private RemoteObjectTranslator m_robjTranslator;
		private RemoteFileTranslator m_fileTranslator;
		/// <summary>
		/// Instance cache from wire name to Type, guarded by a lock in GetType; it starts with the
		/// fixed names and grows with every name the factory resolves.
		/// </summary>
		private Hashtable m_ixlevikToSys = new Hashtable();
		//synchronized because GetTypeName may be called by different threads and it modifies this hash
		private static Hashtable ms_sysToIxlevik = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Seeds the shared name table once per process. The names must stay in step with
		/// m_ixlevikToSys, so that a type written under a name is read back as the same type.
		/// </summary>
		static TypeTranslator()
		{
			ms_sysToIxlevik.Add(typeof(sbyte), "int8");
			ms_sysToIxlevik.Add(typeof(short), "int16");
			ms_sysToIxlevik.Add(typeof(int), "int32");
			ms_sysToIxlevik.Add(typeof(long), "int64");
			ms_sysToIxlevik.Add(typeof(bool), "bool");
			ms_sysToIxlevik.Add(typeof(double), "double");
			ms_sysToIxlevik.Add(typeof(string), "string");
			ms_sysToIxlevik.Add(typeof(Guid), "guid");
			ms_sysToIxlevik.Add(typeof(byte[]), "octets");
		}

		/// <summary>
		/// The list, object, remote object and file translators receive this instance so they can
		/// resolve nested types through it.
		/// </summary>
		public TypeTranslator(IBinder i_factory)
		{
			ObjectFactory = i_factory;

			m_enumTranslator = new EnumTranslator();
			m_mvsTranslator = new MVSequenceTranslator();
			m_listTranslator = new ListTranslator(this);
			m_objTranslator = new ObjectTranslator(this);
			m_robjTranslator = new RemoteObjectTranslator(this);
			m_fileTranslator = new RemoteFileTranslator(this);

			m_translators.Add(typeof(sbyte), new SByteTranslator());
			m_translators.Add(typeof(short), new ShortTranslator());
			m_translators.Add(typeof(int), new IntTranslator());
			m_translators.Add(typeof(long), new LongTranslator());
			m_translators.Add(typeof(bool), new BoolTranslator());
			m_translators.Add(typeof(double), new DoubleTranslator());
			m_translators.Add(typeof(string), new StringTranslator());
			m_translators.Add(typeof(Guid), new GuidTranslator());
			m_translators.Add(typeof(byte[]), new BytesTranslator());
			m_translators.Add(typeof(ByteArrayList), new ByteArrayTranslator());
			// The key is the Enum base type, so concrete enum types miss this entry and are served
			// by m_enumTranslator through the IsAssignableFrom check instead.
			m_translators.Add(typeof(Enum), new EnumTranslator());

			m_ixlevikToSys.Add("int8", typeof(sbyte));
			m_ixlevikToSys.Add("int16", typeof(short));
			m_ixlevikToSys.Add("int32", typeof(int));
			m_ixlevikToSys.Add("int64", typeof(long));
			m_ixlevikToSys.Add("bool", typeof(bool));
			m_ixlevikToSys.Add("double", typeof(double));
			m_ixlevikToSys.Add("string", typeof(string));
			m_ixlevikToSys.Add("guid", typeof(Guid));
			m_ixlevikToSys.Add("octets", typeof(byte[]));
			// "mvsequence" is registered here, but "file" is not, so a "file" name is resolved
			// through ObjectFactory.GetType.
			m_ixlevikToSys.Add("mvsequence", typeof(MVValueSequence));
		}

		/// <summary>
		/// The order of the checks decides ties: any interface type, including list interfaces such
		/// as IList itself, goes to the remote object translator, because that test runs before the
		/// IList test. Every branch assigns a translator, so the result is non-null.
		/// </summary>
		public ITranslator GetTranslator(Type i_type)
		{
			ITranslator res = m_translators[i_type] as ITranslator;
			if (res == null)
			{
				if (typeof(Enum).IsAssignableFrom(i_type))
				{
					res = m_enumTranslator;
				}
				else if (typeof(MVValueSequence).IsAssignableFrom(i_type))
				{
					res = m_mvsTranslator;
				}
				else if (i_type.IsInterface || typeof(IRemoteObject).IsAssignableFrom(i_type))
				{
					res = m_robjTranslator;
				}
				else if (typeof(IList).IsAssignableFrom(i_type))
				{
					res = m_listTranslator;
				}
				else if (typeof(IRemoteFile).IsAssignableFrom(i_type))
				{
					res = m_fileTranslator;
				}
				else
				{
					res = m_objTranslator;
				}
			}
			return res;
		}

		/// <summary>
		/// Cached names come from the static table. For other types the name is built and then
		/// stored. Remote files become "file" and multi-value sequences become "mvsequence". Any
		/// other type drops the last kSubsSuffix.Length (5) characters of its namespace and appends
		/// the rest of its full name. For example, namespace "A.Bstubs" with full name "A.Bstubs.C"
		/// gives "A.B" plus "C", which is "A.BC".
		/// </summary>
		public static string GetTypeName(Type i_type)
		{
			string name = (string)ms_sysToIxlevik[i_type];

			if (name == null)
			{
				if (typeof(IRemoteFile).IsAssignableFrom(i_type))
				{
					name = "file";
				}
				else if (typeof(MVValueSequence).IsAssignableFrom(i_type))
				{
					name = "mvsequence";
				}
				else
				{
					string playgroundName = i_type.Namespace.Remove(i_type.Namespace.Length - kSubsSuffix.Length, kSubsSuffix.Length);
					string typeName = i_type.FullName.Substring(i_type.Namespace.Length + 1);
					name = playgroundName + typeName;					
				}
				ms_sysToIxlevik[i_type] = name;
			}
			return name;
		}

		/// <summary>
		/// Only successful lookups are cached. A name the factory cannot resolve goes back to the
		/// factory on every call, and the call throws unless i_nothrow is true, in which case it
		/// returns null.
		/// </summary>
		public Type GetType(string i_type, bool i_nothrow)
		{
            lock (m_ixlevikToSys)
            {
                Type res = (Type)m_ixlevikToSys[i_type];
                if (res == null)
                {
                    res = ObjectFactory.GetType(i_type);
                    if (res != null)
                    {
                        m_ixlevikToSys[i_type] = res;
                    }
                    else if (!i_nothrow)
                    {
                        throw new Exception(String.Format("Unable to find class type {0}", i_type));
                    }
                }
                return res;
            }
		}

		#region Base Type Translators

		class SByteTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return XmlConvert.ToSByte(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(XmlConvert.ToString((sbyte)i_value));
			}
		}

		class ShortTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return XmlConvert.ToInt16(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(XmlConvert.ToString((short)i_value));
			}
		}

		class IntTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return XmlConvert.ToInt32(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(XmlConvert.ToString((int)i_value));
			}
		}

		class LongTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return XmlConvert.ToInt64(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(XmlConvert.ToString((long)i_value));
			}
		}

		/// <summary>
		/// Booleans travel as integers. "1" or any nonzero value reads as true, and text such as
		/// "true" fails in XmlConvert.ToInt16. Writing always produces "1" or "0".
		/// </summary>
		class BoolTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return (XmlConvert.ToInt16(i_response.InnerText) != 0);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString((bool)i_value ? "1" : "0");
			}
		}

		class DoubleTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return XmlConvert.ToDouble(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(XmlConvert.ToString((double)i_value));
			}
		}

		class StringTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return i_response.InnerText;
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString((string)i_value);
			}
		}

		class GuidTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return XmlConvert.ToGuid(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(XmlConvert.ToString((Guid)i_value));
			}
		}

		/// <summary>
		/// The presence of the hex attribute alone selects hex decoding. When it is absent, the
		/// text is decoded as base64.
		/// </summary>
		class BytesTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				if (i_response.HasAttribute(XmlConstants.kTagHexFormat))
				{
					return RpfConvert.StringToByteArray(i_response.InnerText);
				}
				return Convert.FromBase64String(i_response.InnerText);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				// The attribute is written before the string content, because XmlWriter accepts
				// attributes only before an element's content starts.
				if (Log.TraceEnabled("DISABLE_BASE64"))
				{
					i_xmlWriter.WriteAttributeString(XmlConstants.kTagHexFormat, "1");
					i_xmlWriter.WriteString(RpfConvert.ByteArrayToString((byte[])i_value));
				}
				else
				{
					byte[] bytes = (byte[])i_value;
					i_xmlWriter.WriteString(Convert.ToBase64String(bytes, 0, bytes.Length));
				}
			}
		}

		/// <summary>
		/// Uses the same encoding rules as BytesTranslator, but copies the decoded bytes into a
		/// ByteArrayList and converts them back to an array before writing.
		/// </summary>
		class ByteArrayTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				ByteArrayList res = new ByteArrayList();

				if (i_response.HasAttribute(XmlConstants.kTagHexFormat))
				{
					res.AddRange(RpfConvert.StringToByteArray(i_response.InnerText));
				}
				else
				{
					res.AddRange(Convert.FromBase64String(i_response.InnerText));
				}
				return res;
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				ByteArrayList val = (ByteArrayList)i_value;
				byte[] bytes = val.ToArray();

				if (Log.TraceEnabled("DISABLE_BASE64"))
				{
					i_xmlWriter.WriteAttributeString(XmlConstants.kTagHexFormat, "1");
					i_xmlWriter.WriteString(RpfConvert.ByteArrayToString(bytes));
				}
				else
				{
					i_xmlWriter.WriteString(Convert.ToBase64String(bytes, 0, bytes.Length));
				}
			}
		}

		#endregion

		#region RemoteFile Translator

		class RemoteFileTranslator : ITranslator
		{
			TypeTranslator m_translator;

			internal RemoteFileTranslator(TypeTranslator i_translator)
			{
				m_translator = i_translator;
			}

			/// <summary>
			/// Refills the caller's existing file object when there is one, so references to it
			/// stay valid. A new instance is made only when there is none. A missing or non-numeric
			/// length attribute becomes -1 through ParseLong.
			/// </summary>
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				IRemoteFile res = (IRemoteFile)i_oldValue;
				if (res == null)
				{
					res = (IRemoteFile)Activator.CreateInstance(i_type);
				}

				res.Id = XmlConvert.ToInt64(i_response.InnerText);
				res.Source = i_response.GetAttribute("source");
				res.SetLength(XmlUtilities.ParseLong(i_response.GetAttribute("length"), -1));
				return res;
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				IRemoteFile val = (IRemoteFile)i_value;
				// WaitOne is called before Source and Id are read, so the values written are the
				// ones that exist after it returns. The source attribute must come before the id
				// text.
				val.WaitOne();
				i_xmlWriter.WriteAttributeString("source", val.Source);
				i_xmlWriter.WriteString(XmlConvert.ToString(val.Id));
			}
		}

		#endregion

		#region Enum Translator

		class EnumTranslator : ITranslator
		{
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				return Enum.Parse(i_type, i_response.InnerText);
			}

			/// <summary>
			/// Writes the numeric value ("d" format), so a member whose underlying value is 2 is
			/// sent as "2". Enum.Parse on reading accepts that numeric text as well as member
			/// names.
			/// </summary>
			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				i_xmlWriter.WriteString(((Enum)i_value).ToString("d"));
			}
		}

		#endregion

		#region MVSequence Translator

		class MVSequenceTranslator : ITranslator
		{
			/// <summary>
			/// Only the first child element is parsed, and text or whitespace nodes before it are
			/// skipped. An element with no child element throws.
			/// </summary>
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				for (XmlNode child = i_response.FirstChild; child != null; child = child.NextSibling)
				{
					if (child is XmlElement)
					{
						XmlReader xrd = new XmlNodeReader(child);
						return MVXml.ParseMultiValue(xrd);
					}
				}
				throw new InvalidOperationException("MV Xml is not found");
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				MVXml.GenerateXml(i_xmlWriter, (MVValueSequence)i_value);
			}
		}

		#endregion

		#region List Translator

		class ListTranslator : ITranslator
		{
			TypeTranslator m_translator;

			internal ListTranslator(TypeTranslator i_translator)
			{
				m_translator = i_translator;
			}

			/// <summary>
			/// Reuses and clears a list that already exists, so the caller's instance is filled in
			/// place. The element type comes from the list's "Item" indexer. For List&lt;int&gt;,
			/// Item is int, which is not a list type, so each item's type attribute (for example
			/// "int32") is resolved to choose the type and translator. When Item is itself a list
			/// type, that declared type and its translator serve every item.
			/// </summary>
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				IList res = i_oldValue as IList;
				if (res == null)
				{
					res = (IList)Activator.CreateInstance(i_type);
				}
				else
				{
					res.Clear();
				}
				PropertyInfo piProp = i_type.GetProperty("Item");
				Type t = piProp.PropertyType;
				ITranslator tr = m_translator.GetTranslator(t);
				bool generic = typeof(IList).IsAssignableFrom(t);

				for (XmlElement item = XmlUtilities.GetChildElement(i_response, XmlConstants.kTagItem); item != null; item = XmlUtilities.GetNextElement(item, XmlConstants.kTagItem))
				{
					if (!generic)
					{
						string typeName = item.GetAttribute(XmlConstants.kAttrType);
						t = m_translator.GetType(typeName, false);
						tr = m_translator.GetTranslator(t);
					}
					res.Add(tr.Read(item, t, null));
				}

				return res;
			}

			/// <summary>
			/// Mirrors Read. Each element is written as an item element carrying a type attribute.
			/// When the element type is not a list type, the runtime type of each value supplies
			/// the name and translator, so mixed subtypes keep their own names.
			/// </summary>
			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				IList val = i_value as IList;

				PropertyInfo piProp = val.GetType().GetProperty("Item");
				Type t = piProp.PropertyType;
				ITranslator tr = m_translator.GetTranslator(t);
				string typeName = GetTypeName(t);
				bool generic = typeof(IList).IsAssignableFrom(t);

				foreach(var obj in val)
				{
					if (!generic)
					{
						t = obj.GetType();
						tr = m_translator.GetTranslator(t);
						typeName = GetTypeName(t);
					}

					i_xmlWriter.WriteStartElement(XmlConstants.kTagItem);
					i_xmlWriter.WriteAttributeString(XmlConstants.kAttrType, typeName);
					tr.Write(i_xmlWriter, obj);
					i_xmlWriter.WriteEndElement();
				}
			}
		}

		#endregion

		#region General Object Translator

		class ObjectTranslator : ITranslator
		{
			TypeTranslator m_translator;

			internal ObjectTranslator(TypeTranslator i_translator)
			{
				m_translator = i_translator;
			}

			/// <summary>
			/// Always creates a fresh instance with the default constructor and ignores i_oldValue.
			/// Member elements whose name matches no public instance property are skipped. For
			/// non-list properties the member's type attribute chooses the type. List properties
			/// keep their declared type.
			/// </summary>
			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				object res = Activator.CreateInstance(i_type);
				for (XmlElement member = XmlUtilities.GetChildElement(i_response, XmlConstants.kTagMember); member != null; member = XmlUtilities.GetNextElement(member, XmlConstants.kTagMember))
				{
					string propName = member.GetAttribute(XmlConstants.kAttrName);
					PropertyInfo piProp = i_type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
					if (piProp != null)
					{
						Type t = piProp.PropertyType;
						if (!typeof(IList).IsAssignableFrom(t))
						{
							string typeName = member.GetAttribute(XmlConstants.kAttrType);
							t = m_translator.GetType(typeName, false);
						}
						ITranslator tr = m_translator.GetTranslator(t);
						if (tr == null)
						{
							throw (new Exception("Unable to obtain type translator"));
						}
						// The property's current value is passed as the old value, so list and
						// file translators can refill an object the constructor already created
						// instead of replacing it.
						piProp.SetValue(res, tr.Read(member, t, piProp.GetValue(res, null)), null);
					}
				}
				return res;
			}

			/// <summary>
			/// Writes every public instance property, in the order reflection returns them, as a
			/// member element with name and type attributes, which is the shape Read expects.
			/// </summary>
			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				Type t = i_value.GetType();
				PropertyInfo[] pis = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);

				foreach(var pi in pis)
				{
					object obj = pi.GetValue(i_value, null);
					Type ptype = pi.PropertyType; 
					if (obj != null && !typeof(IList).IsAssignableFrom(ptype))
					{
						// Uses the runtime type so derived values keep their concrete type name; a
						// null non-list property value keeps its declared type.
						ptype = obj.GetType();
					}
					ITranslator tr = m_translator.GetTranslator(ptype);
					string typeName = GetTypeName(ptype);
					if (tr == null)
					{
						throw (new Exception("Unable to obtain type translator"));
					}

					i_xmlWriter.WriteStartElement(XmlConstants.kTagMember);
					i_xmlWriter.WriteAttributeString(XmlConstants.kAttrName, pi.Name);
					i_xmlWriter.WriteAttributeString(XmlConstants.kAttrType, typeName);
					tr.Write(i_xmlWriter, pi.GetValue(i_value, null));
					i_xmlWriter.WriteEndElement();
				}
			}
		}

		#endregion

		#region Remote Object Translator

		class RemoteObjectTranslator : ITranslator
		{
			TypeTranslator m_translator;

			internal RemoteObjectTranslator(TypeTranslator i_translator)
			{
				m_translator = i_translator;
			}

			public object Read(XmlElement i_response, Type i_type, object i_oldValue)
			{
				// GetAttribute returns an empty string when the attribute is absent, so a length
				// of zero means the declared type is kept. Otherwise the sender's concrete type
				// name replaces it.
				string actualType = i_response.GetAttribute(XmlConstants.kAttrActualType);
				if (actualType.Length	 != 0)
				{
					i_type = m_translator.GetType(actualType, false);
				}
				Guid id = new Guid(i_response.InnerText);
				// Guid.Empty stands for a null reference, matching Write, which sends Guid.Empty
				// for null. Any other id is passed to the factory together with the resolved type.
				return (id == Guid.Empty) ? null : m_translator.ObjectFactory.GetObject(i_type, id);
			}

			public void Write(XmlWriter i_xmlWriter, object i_value)
			{
				IRemoteObject obj = (IRemoteObject)i_value;
				i_xmlWriter.WriteString(XmlConvert.ToString(obj == null ? Guid.Empty : obj._ObjectId));
			}
		}

		#endregion
	}
}
