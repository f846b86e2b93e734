/*
 * Maps framework type names to managed types and picks a serializer for each type. An XML request
 * object uses that mapping to parse an incoming request, deserialize its arguments and write a
 * response or failure back to its channel. The file also holds server-object property kinds: a
 * multivalue-sequence property, an enum property, and an object list whose elements are referenced
 * and dereferenced as they enter and leave it. The object list can keep a shadow copy that defers
 * dereferencing until shadowing stops. Property writes run under the container's SyncRoot lock,
 * check write permission through the current ExecContext, and raise changing and changed
 * notifications around the store. A disposable write lock wraps acquiring and releasing an
 * object's server lock.
 */
using System;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;
using System.Xml;
using System.Reflection;
using MultiValue;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Ixlevik.RpFramework.Server.Core
{
   /// <summary>
   /// Single shared serializer registry. Every XmlRequest builds its serialization and
   /// deserialization contexts on Instance, so the tables filled in the private constructor are set
   /// up once and shared by all requests.
   /// </summary>
   public class XmlUdtSerializer : XmlSerializer
   {
      // Singleton instance.
      static XmlUdtSerializer ms_instance = new XmlUdtSerializer();
      public static XmlUdtSerializer Instance
      {
         get
         {
            return ms_instance;
         }
      }

      // Instances of primitive serializers.
      ITypeSerializer m_udtSerializer = new UdtSerializer();      
      ITypeSerializer m_srvSerializer = new SrvObjSerializer();
      ITypeSerializer m_enumSerializer = new EnumSerializer();
      ITypeSerializer m_mvsSerializer = new MVSequenceSerializer();

      // Constructor.
      private XmlUdtSerializer()
      {
         // Populate type tanslators.
         m_translators.Add(typeof(SByte), new SByteSerializer());
         m_translators.Add(typeof(Int16), new ShortSerializer());
         m_translators.Add(typeof(Int32), new IntSerializer());
         m_translators.Add(typeof(Int64), new LongSerializer());
         m_translators.Add(typeof(Boolean), new BoolSerializer());
         m_translators.Add(typeof(Double), new DoubleSerializer());
         m_translators.Add(typeof(String), new StringSerializer());
         m_translators.Add(typeof(Guid), new GuidSerializer());
         m_translators.Add(typeof(Byte[]), new BytesSerializer());

         // Enum, IUserDefinedType and ServerObjectBase are base types. GetTypeSerializer matches
         // their derived types by assignability before it falls back to the base class lookup.
         m_translators.Add(typeof(Enum), new EnumSerializer());
         m_translators.Add(typeof(IUserDefinedType), m_udtSerializer);
         m_translators.Add(typeof(ServerObjectBase), m_srvSerializer);

         // Files are always attached to their hosting objects. The infrastructure will decided the actual
         // source/destionation files.
         m_translators.Add(typeof(FileTransferContext), new FileSerializer());

         // Populate managed to framework type mapping.
         m_ixlevikToSys.Add("int8", typeof(SByte));
         // The scalar names pair one to one with the translators registered above, so each scalar
         // type that can be named here also has a serializer.
         m_ixlevikToSys.Add("int16", typeof(Int16));
         m_ixlevikToSys.Add("int32", typeof(Int32));
         m_ixlevikToSys.Add("int64", typeof(Int64));
         m_ixlevikToSys.Add("bool", typeof(Boolean));
         m_ixlevikToSys.Add("double", typeof(Double));
         m_ixlevikToSys.Add("string", typeof(String));
         m_ixlevikToSys.Add("guid", typeof(Guid));
         m_ixlevikToSys.Add("octets", typeof(Byte[]));
         
         // File transfers are always attached with a wrapper object type.
         m_ixlevikToSys.Add("file", typeof(FileTransferContext));

         // Unlike the scalar entries, mvsequence has no translator in m_translators.
         // GetTypeSerializer routes any MVValueSequence to m_mvsSerializer by assignability.
         m_ixlevikToSys.Add("mvsequence", typeof(MVValueSequence));

         // Populate framework to managed type mapping.
         m_sysToIxlevik.Add(typeof(SByte), "int8");
         m_sysToIxlevik.Add(typeof(Int16), "int16");
         m_sysToIxlevik.Add(typeof(Int32), "int32");
         m_sysToIxlevik.Add(typeof(Int64), "int64");
         m_sysToIxlevik.Add(typeof(Boolean), "bool");
         m_sysToIxlevik.Add(typeof(Double), "double");
         m_sysToIxlevik.Add(typeof(String), "string");
         m_sysToIxlevik.Add(typeof(Guid), "guid");
         m_sysToIxlevik.Add(typeof(Byte[]), "octets");
         
         // File transfers are always attached with a wrapper object type.
         m_sysToIxlevik.Add(typeof(FileTransferContext), "file");
         // Upload and download contexts both write as "file", but the reverse table maps "file"
         // only to FileTransferContext. A name written for either subclass therefore reads back as
         // the base wrapper type.
         m_sysToIxlevik.Add(typeof(FileUploadContext), "file");
         m_sysToIxlevik.Add(typeof(FileDownloadContext), "file");

         m_sysToIxlevik.Add(typeof(MVValueSequence), "mvsequence");
      }

      /// <summary>
      /// Checks run in a fixed order: enums first, then any MVValueSequence, IUserDefinedType or
      /// ServerObjectBase subtype, each tested with IsAssignableFrom. A type that meets more than
      /// one test takes the first match. For example, a ServerObjectBase subclass that also
      /// implements IUserDefinedType gets m_udtSerializer. All other types, the scalars included,
      /// go to the base class lookup.
      /// </summary>
      public override ITypeSerializer GetTypeSerializer(Type i_type)
      {
         if(i_type.IsEnum)
            return m_enumSerializer;

         if(typeof(MVValueSequence).IsAssignableFrom(i_type))
            return m_mvsSerializer;

         if(typeof(IUserDefinedType).IsAssignableFrom(i_type))
            return m_udtSerializer;
         
         if(typeof(ServerObjectBase).IsAssignableFrom(i_type))
            return m_srvSerializer;

         return base.GetTypeSerializer(i_type);
      }
   }


   /// <summary>
   /// Property holding an MVValueSequence that is never null. The constructor requires a default
   /// value and the setter rejects null.
   /// </summary>
   public class PropertyMVSequence : PropertyBase
   {
      public PropertyMVSequence(ServerObjectBase parent, string name) : base(parent, name)
      {
         // A missing DefaultValueAttribute is an error at construction, because there is no other
         // starting value for m_value.
         DefaultValueAttribute DefaultValueAttribute = (DefaultValueAttribute)Metadata.GetAttribute(typeof(DefaultValueAttribute));
         if(DefaultValueAttribute == null)
            throw new InvalidOperationException(string.Format("{0}.{1} does not have default multivalue.",
               Container.GetType().Name,
               Name));

         m_value = DefaultValueAttribute.MVSequenceValue;
      }

      protected MVValueSequence m_value;
      public virtual MVValueSequence Value
      {
         get
         {
            // Returns the stored reference under the container lock. Callers get the same sequence
            // object that the property holds, not a copy.
            using(new Lock(Container.SyncRoot))
            {
               return m_value;
            }
         }
         set
         {
            if(value == null)
               throw new ArgumentNullException(string.Format("{0}.{1} can not have null value.",
                  Container.GetType().Name,
                  Name));

            using(new Lock(Container.SyncRoot))
            {
               // Only a different instance counts as a change. Assigning the same object again,
               // even after mutating it, raises no events and does not mark the container as
               // changed.
               if(!object.ReferenceEquals(m_value, value))
               {
                  ExecContext context = ExecContext.CurrentContext;
                  // Permission is checked before validation and events, so a denied write throws
                  // with nothing changed.
                  context.CheckWritePermission(Container);

                  // Skip all checks when rolling back.
                  if(!context.DisableEvents)
                  {
                     // If relative, invoke children's virtual method first.
                     this.Metadata.Validate(value,false);
                  }

                  // Validate and the changing-event handlers both run before m_value is replaced,
                  // so if either throws, the old value stays in place.
                  Container.RaiseValueChangingEvent(context, Name, m_value, value);

                  MVValueSequence oldValue = m_value;
                  m_value = value;

                  // The container is recorded in the context before the change event, so handlers
                  // already find it listed as changed.
                  context.AddChangedObject(Container);

                  // The previous value is kept in oldValue, so the old and new arguments passed
                  // here differ.
                  Container.RaiseValueChangeEvent(context, Name, oldValue, value);

                  // Runs last, after both events, when m_value already holds the new sequence.
                  Container.SignalPropertyChanged(Name);
               }
            }
         }
      }
   }

   /// <summary>
   /// List property of ServerObjectBase elements of one element type. Every mutation goes through
   /// Insert or RemoveAt, which check write permission, call the element's refer or derefer hooks,
   /// record the container as changed, and raise ListChanging before and ListChanged after. While
   /// shadowing is active, reads and writes target a shadow copy, and dereferencing of removed
   /// elements is deferred to StopShadowing.
   /// </summary>
   abstract public class PropertyObjectList : PropertyBase, System.Collections.IList, IShadowedProperty
   {
      // Event handler.
      public event System.ComponentModel.ListChangedEventHandler ListChanging;
      public event System.ComponentModel.ListChangedEventHandler ListChanged;

      #region IShadowedProperty Members. 
	   /// <summary>
	   /// Snapshots the live list into m_shadowList, replacing any earlier shadow. Without
	   /// ShadowedAttribute it does nothing. Whether InternalList actually reads the shadow is
	   /// decided separately by NeedShadow.
	   /// </summary>
	   public void StartShadowing()
      {
         // start shadowing only if shadowing is required by property attributes.
         if ((Metadata.GetAttribute(typeof(ShadowedAttribute)) != null))
         {
            using (new Lock(Container.SyncRoot))
            {
               m_shadowList = (ArrayList)m_mainList.Clone();
            }
         }
      }

      /// <summary>
      /// Commits the shadow. Each element that is in the live list but missing from the shadow was
      /// removed while shadowing, and its derefer hooks, which RemoveAt skipped at the time, run
      /// now. Example: live [A,B,C] and shadow [A,C] means B is dereferenced. If B's hooks throw,
      /// the shadow becomes [A,C,B], and that becomes the new live list.
      /// </summary>
      public void StopShadowing()
      {
         if (Metadata.GetAttribute(typeof(ShadowedAttribute)) != null)
         {
            using (new Lock(Container.SyncRoot))
            {
               // figure out the deleted objects
               //  - they are the objects in the orginal list and not in the shadow list
               //  - release them properly
               foreach (ServerObjectBase item in m_mainList)
               {
                  if (m_shadowList.IndexOf(item) < 0)
                  {
                     try
                     {
                        item.BeforeDerefer(Container, this);
                        item.AfterDerefer(Container, this);
                     }
                     catch
                     {
                        // Re-adding appends, so an element whose derefer hooks threw stays in the
                        // list but moves to its end.
                        m_shadowList.Add(item);
                     }
                  }
               }
               // replace the orginal list with the shadow list.
               m_mainList = (ArrayList)m_shadowList.Clone();

               // remove the duplicated signature. do it after the code below (the Dereference call may throw an exception)
               m_shadowList.Clear();
            }
         }
      }

      /// <summary>
      /// Undo and Dispose overrides of the PropertyBase abstract class.
      /// Before a property list is disposed, the shadow should be stopped and the
      /// live list should be cleared.
      /// </summary>
      public override void Dispose()
      {
         this.StopShadowing();
         // Clear removes elements one at a time through RemoveAt. Each remaining element is
         // dereferenced when not shadowing, the container is marked changed, and list events fire
         // per element unless events are disabled.
         this.Clear();
      }

      #endregion

      private Type m_elementType;
      public Type ElementType
      { 
         get
         {
            return m_elementType;
         }
      }

      /// <summary>
      /// Copies whichever list InternalList selects into an array of i_type, under the container
      /// lock. ArrayList.ToArray throws InvalidCastException if an element cannot be stored as
      /// i_type.
      /// </summary>
      public Array ToArray(Type i_type)
      {
         using(new Lock(Container.SyncRoot))
         {
            return InternalList.ToArray(i_type);
         }
      }

      /// <summary>
      /// m_mainList is the committed list. m_shadowList holds the working copy between
      /// StartShadowing and StopShadowing.
      /// </summary>
      private ArrayList m_mainList  = new ArrayList();
      private ArrayList m_shadowList = new ArrayList();
      /// <summary>
      /// Chosen again from NeedShadow on each access, so all list members follow the container's
      /// current shadowing state.
      /// </summary>
      internal ArrayList InternalList
      {
         get
         {
            return NeedShadow ? m_shadowList : m_mainList;
         }
      }

      /// <summary>
      /// element is the type that every inserted value must be assignable to. Insert enforces this.
      /// </summary>
      public PropertyObjectList(ServerObjectBase parent, string name, Type element) : base(parent, name)
      {
         m_elementType = element;
      }

      /// <summary>
      /// Indicates whether or not the object list is polymorphic or only contains fixed-type
      /// elements.
      /// 
      /// The difference bwetween polymophic and fixed types is that the actual type of polymorphic object lists are preserved
      /// when serialized to XML. For non-polymorphic lists the type is refreshed using the element type. 
      /// 
      /// An example where both kinds of lists are used is the dictionary class. The dictionary may have normal lists (non-polymorphis)
      /// lists holding dictionary patterns. This is frequently the case in Library Editor. It may also have lists of polymorphic bases, e.g.
      /// CustomOption and BufferedOption, creating the opportuniy to add/remode/change these elements without loosing or guessing the exact
      /// type of the object held by the node.
      /// </summary>
      public bool Polymorphic
      {
         get
         {
            return (Metadata.GetAttribute(typeof(PolymorphicAttribute)) != null);
         }
      }

      /// <summary>
      /// True only when the property carries ShadowedAttribute and its container is an
      /// XPShadowedObject that reports NeedToShadow. With any other container, the list never
      /// shadows.
      /// </summary>
      private bool NeedShadow
      {
         get
         {
            XPShadowedObject obj = this.Container as XPShadowedObject;
            return (Metadata.GetAttribute(typeof(ShadowedAttribute)) != null)
                && ((obj != null) ? obj.NeedToShadow : false);
         }
      }

      #region IList Members

      // Read-only property.
      public bool IsReadOnly
      {
         get
         {
            return false;
         }
      }

      // Read-only property.
      public bool IsFixedSize
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Reports true because most members lock Container.SyncRoot. SyncRoot exposes that same
      /// object, so outside callers can take the same lock.
      /// </summary>
      public bool IsSynchronized
      {
         get
         {
            return true;
         }
      }

      public int Count
      {
         get
         {
            using(new Lock(Container.SyncRoot))
            {
               return InternalList.Count;
            }
         }
      }

      public object SyncRoot
      {
         get
         {
            return Container.SyncRoot;
         }
      }

      // IList specific implementation using object type.
      object System.Collections.IList.this[int i_index]
      {
         get
         {
            using(new Lock(Container.SyncRoot))
            {
               return this[i_index];
            }
         }
         set
         {
            using(new Lock(Container.SyncRoot))
            {
               // Casting a value that is not a ServerObjectBase throws InvalidCastException before
               // the typed setter runs.
               this[i_index] = (ServerObjectBase)value;
            }
         }
      }

      // Read-write, indexed.
      public ServerObjectBase this[int i_index]
      {
         get
         {
            using(new Lock(Container.SyncRoot))
            {
               return (ServerObjectBase)InternalList[i_index];
            }
         }
         // Replacing an element is a remove followed by an insert at the same index. The old
         // element is dereferenced, the new one is type-checked and referenced, and delete then
         // add events fire. Assigning the element already at that index does nothing.
         set
         {
            using(new Lock(Container.SyncRoot))
            {
               if(InternalList[i_index] != value)
               {
                  // Otherwise don't worry, fire events twice.
                  this.RemoveAt(i_index);
                  this.Insert(i_index, value);
               }
            }
         }
      }

      // Method.
      public virtual void RemoveAt(int i_index)
      {
         if (ListChanging != null && !ExecContext.CurrentContext.DisableEvents)
         {
            ListChanging(this, new System.ComponentModel.ListChangedEventArgs(
            System.ComponentModel.ListChangedType.ItemDeleted, i_index));
         }

         using(new Lock(Container.SyncRoot))
         {
            ExecContext context = ExecContext.CurrentContext;
            context.CheckWritePermission(Container);

            ServerObjectBase value = this[i_index];
            // BeforeDerefer runs while the element is still in the list, and AfterDerefer runs
            // once it is gone.
            if (!NeedShadow) value.BeforeDerefer(Container, this);

            InternalList.RemoveAt(i_index);

            if (!NeedShadow) value.AfterDerefer(Container, this);

            context.AddChangedObject(Container);

            Container.SignalPropertyChanged(Name);
         }

         if (ListChanged != null && !ExecContext.CurrentContext.DisableEvents)
         {
            ExecContext.CurrentContext.ProcessEvent(ListChanged, this, new System.ComponentModel.ListChangedEventArgs(
            System.ComponentModel.ListChangedType.ItemDeleted, i_index));
         }
      }

      // Method.
      public virtual void Insert(int i_index, ServerObjectBase i_value)
      {
         if(i_value == null)
            throw new ArgumentNullException("i_value",
               "null element is not supported");

         // IsAssignableFrom accepts the element type itself and any subtype or implementer of it.
         if(!m_elementType.IsAssignableFrom(i_value.GetType()))
            throw new ArgumentException(string.Format("Unable to cast list element from {0} to {1}",
               i_value.GetType(), m_elementType),
               "i_value");

         if(ListChanging != null && !ExecContext.CurrentContext.DisableEvents)
         {
            ListChanging(this, new System.ComponentModel.ListChangedEventArgs(
               System.ComponentModel.ListChangedType.ItemAdded,
                  (i_index >= 0) ? i_index : InternalList.Count));
         }

         using(new Lock(Container.SyncRoot))
         {
            ExecContext context = ExecContext.CurrentContext;
            context.CheckWritePermission(Container);

            // BeforeRefer runs before the element is in the list, so if it throws, the list is
            // unchanged. AfterRefer runs only after the insertion.
            i_value.BeforeRefer(Container, this);
            if (i_index >= 0)
            {
               InternalList.Insert(i_index, i_value);
            }
            else
            {
               i_index = InternalList.Add(i_value);
            }

            i_value.AfterRefer(Container, this);


            context.AddChangedObject(Container);

            Container.SignalPropertyChanged(Name);
         }

         if (ListChanged != null && !ExecContext.CurrentContext.DisableEvents)
         {
            ExecContext.CurrentContext.ProcessEvent(ListChanged, this, new System.ComponentModel.ListChangedEventArgs(
            System.ComponentModel.ListChangedType.ItemAdded, i_index));
         }
      }
    
      // IList specific implementation using object type.
      int System.Collections.IList.Add(
         object i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            // Passes through to the typed member. A non-null value of another type throws
            // InvalidCastException.
            return this.Add((ServerObjectBase)i_value);
         }
      }

      // IList specific implementation using object type.
      void System.Collections.IList.Insert(
         int i_index,
         object i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            this.Insert(i_index, (ServerObjectBase)i_value);
         }
      }

      // IList specific implementation using object type.
      bool System.Collections.IList.Contains(
         object i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            // A non-null argument that is not a ServerObjectBase throws on the cast rather than
            // returning false.
            return Contains((ServerObjectBase)i_value);
         }
      }

      // IList specific implementation using object type.
      int System.Collections.IList.IndexOf(
         object i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            return this.IndexOf((ServerObjectBase)i_value);
         }
      }

      // IList specific implementation using object type.
      void System.Collections.IList.Remove(
         object i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            Remove((ServerObjectBase)i_value);
         }
      }

      // Method.
      public void Remove(
         ServerObjectBase i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            // Only the first occurrence found by IndexOf is removed. An absent value is ignored
            // silently.
            int index = InternalList.IndexOf(i_value);

            if(index >= 0)
               RemoveAt(index);
         }
      }

      // Method.
      public bool Contains(
         ServerObjectBase i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            return InternalList.Contains(i_value);
         }
      }

      // Method.
      public void Clear()
      {
         using(new Lock(Container.SyncRoot))
         {
            // Removes from the front until the list is empty, so every element goes through
            // RemoveAt with index 0, and each ItemDeleted event reports index 0.
            while(InternalList.Count != 0)
            {
               RemoveAt(0);
            }
         }
      }

      // Method.
      public int IndexOf(ServerObjectBase i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            return InternalList.IndexOf(i_value);
         }
      }

      // Method.
      public int Add(ServerObjectBase i_value)
      {
         using(new Lock(Container.SyncRoot))
         {
            // The Count read afterwards is inside the same lock scope as the insert, so Count - 1
            // is the appended element's index.
            Insert(-1, i_value);
            return InternalList.Count - 1;
         }
      }

      // Implementation of IList.
      public void CopyTo(Array array, int index)
      {
         using (new Lock(Container.SyncRoot))
         {
            InternalList.CopyTo(array, index);
         }
      }

      // Method.
      public System.Collections.IEnumerator GetEnumerator()
      {
         // Returns the ArrayList enumerator directly, over whichever list InternalList selected at
         // this call. As with any ArrayList enumerator, it throws if that list is modified during
         // enumeration.
         return InternalList.GetEnumerator();
      }

      /// <summary>
      /// Linear scan comparing each element's objectId using Guid.CompareTo. Returns the first
      /// match's index, or -1 if none matches.
      /// </summary>
      public int IndexOf(Guid objectid)
      {
         using(new Lock(this.Container.SyncRoot))
         {
            for (int i = 0; i < this.InternalList.Count; ++i )
            {
               ServerObjectBase o = (ServerObjectBase)InternalList[i];
               if (o.objectId.CompareTo(objectid) == 0)
               { 
                  return i;
               }
            }
            return -1;
         }
      }

      /// <summary>
      /// Lookup and removal run inside one Lock scope on the container's SyncRoot. An unknown id
      /// does nothing.
      /// </summary>
      public void RemoveById(Guid objectid)
      {
         using (new Lock(this.Container.SyncRoot))
         {
            int index = IndexOf(objectid);
            if (index >= 0)
               RemoveAt(index);
         }
      }

      #endregion
   }


   /// <summary>
   /// Typed view over the same untyped lists. Values are cast through object to and from
   /// ServerObjectBase, so a T that is not a ServerObjectBase fails at the cast. The constructor
   /// passes typeof(T) as the element type that Insert checks.
   /// </summary>
   public class PropertyObjectList<T> : PropertyObjectList,
      System.Collections.Generic.IList<T>
         where T: class
   {
      public PropertyObjectList(ServerObjectBase parent, string name) : base(parent, name, typeof(T) )
      {
      }

      /// <summary>
      /// Returns the list itself, so the property's value is the live collection, not a copy.
      /// </summary>
      public virtual PropertyObjectList<T> Value
      {
         get
         {
            return this;
         }
      }

      new public T this[int i_index]
      {
         get
         {
            // C# has no direct conversion between this T and ServerObjectBase, so the cast goes
            // through object. A wrong runtime type still throws InvalidCastException.
            return (T)(object)base[i_index];
         }
         set
         {
            base[i_index] = (ServerObjectBase)(object)value;
         }
      }

      // Method.
      public new void Insert(int i_index, T i_value)
      {
         base.Insert(i_index, (ServerObjectBase)(object)i_value);
      }

      // Method.
      public void Add(T i_value)
      {
         base.Add((ServerObjectBase)(object)i_value);
      }

      public bool Contains(T i_value)
      {
         using (new Lock(Container.SyncRoot))
         {
            return (InternalList.Contains(i_value));
         }
      }

      public int  IndexOf(T i_value)
      {
         using (new Lock(Container.SyncRoot))
         {
            return ((InternalList.IndexOf(i_value)));
         }
}

      #region Overrides of PropertyObjectList

      /// <summary>
      /// Same as the base Remove, but reports whether an element was removed, as IList&lt;T&gt;
      /// requires.
      /// </summary>
      public bool  Remove(T i_value)
      {
         using (new Lock(Container.SyncRoot))
         {
            int index = InternalList.IndexOf(i_value);

            if (index >= 0)
            {
               this.RemoveAt(index);
               return true;
            }

            return false;
         }

      }

      /// <summary>
      /// Casts each element to T as it is reached. Because this is an iterator, the underlying
      /// enumerator is created only when enumeration starts.
      /// </summary>
      public System.Collections.Generic.IEnumerator<T> GetEnumerator()
      {
         var untypedEnum = this.InternalList.GetEnumerator();
         while (untypedEnum.MoveNext())
            yield return (T)untypedEnum.Current;
      }

      /// <summary>
      /// Array covariance lets a T[] pass as Array to ArrayList.CopyTo, which checks element
      /// compatibility at run time.
      /// </summary>
      public void CopyTo(T[] array, int arrayIndex)
      {
         base.CopyTo(array, arrayIndex);
      }

      #endregion
   }

   /// <summary>
   /// Enum property whose enum type is taken from the reflected property in the metadata.
   /// </summary>
   public class PropertyEnum : PropertyBase
   {
      public PropertyEnum(ServerObjectBase parent, string name) : base(parent, name)
      {
         m_type = this.Metadata.Property.PropertyType;

         DefaultValueAttribute DefaultValueAttribute = (DefaultValueAttribute)Metadata.GetAttribute(typeof(DefaultValueAttribute));
         if(DefaultValueAttribute != null)
         {
            // The stored default is a long, narrowed to int before Enum.ToObject turns it into an
            // m_type value. Example: LongValue 2 gives the member whose underlying value is 2.
            // Without a DefaultValueAttribute, m_value stays null.
            m_value = (Enum)Enum.ToObject(m_type, (int)DefaultValueAttribute.LongValue);
         }
      }

      protected Enum m_value;
      private Type m_type;
      public Type EnumType
      {
         get
         {
            return m_type;
         }
      }

      public virtual Enum Value
      {
         get
         {
            return m_value;
         }
         set
         {
            using(new Lock(Container.SyncRoot))
            {
               if(m_value != value)
               {
                  ExecContext context = ExecContext.CurrentContext;
                  context.CheckWritePermission(Container);

                  // Skip all checks when rolling back.
                  if(!context.DisableEvents)
                  {
                     // If relative, invoke children's virtual method first.
                     this.Metadata.Validate(value,false);
                  }

                  // Same order as the multivalue property: permission check, validation unless
                  // events are disabled, changing event, store, changed-object record, change
                  // event, then signal.
                  Container.RaiseValueChangingEvent(context, Name, m_value, value);

                  Enum oldValue = m_value;
                  m_value = value;

                  context.AddChangedObject(Container);

                  Container.RaiseValueChangeEvent(context, Name, oldValue, value);

                  Container.SignalPropertyChanged(Name);
               }
            }
         }
      }
   }

   /// <summary>
   /// Meant for a using block. The constructor acquires the object's write lock for
   /// XPServer.Instance within i_timeout, and Dispose releases it. Any lock result other than
   /// kFailed counts as acquired.
   /// </summary>
   public class ServerWriteLock : IDisposable
   {
      private const string kTraceCallTag = "TRACE_WRITELOCK";
      bool m_disposed = false;

      public ServerWriteLock(ServerObjectBase i_object, int i_timeout)
      {
         IWriteOwner owner;
         if (i_object.Lock(XPServer.Instance, out owner, i_timeout) != WriteLockable.eLockResult.kFailed)
         {
            m_object = i_object;
         }
         else
         {
            // On failure, both the trace line and the exception carry the current owner, reported
            // through the out parameter, next to the server's own lock owner id.
            if (Log.TraceEnabled(kTraceCallTag))
            {
               Log.Trace(kTraceCallTag, "ServerWriteLock is about to throw failed to get write lock expcetion. type {0}, object {1}, current owner {2}, failed owner {3}",
                  i_object.typeName, i_object, owner.LockOwnerId, XPServer.Instance.LockOwnerId);
            }
            throw new ServerException("Aptixia.TestServer.FailedToGetWriteLock",
               i_object.typeName, i_object.objectId, XPServer.Instance.LockOwnerId, owner.LockOwnerId);
         }

      }


      
 
      /// <summary>
      /// Set only when the lock is acquired. A failed constructor throws, so no instance exists
      /// that could release a lock it does not hold.
      /// </summary>
      WriteLockable m_object;

      /// <summary>
      /// m_disposed turns repeat calls into no-ops, so the lock is released at most once.
      /// </summary>
      public void Dispose()
      {
         if (!m_disposed)
         {
            m_disposed = true;
            if (m_object != null)
            {
               m_object.ReleaseLock(XPServer.Instance);
            }
         }
      }
   }

   /// <summary>
   /// One parsed request from a channel. The constructor reads the root element, and GetArg
   /// deserializes arguments until ReleaseArgs drops them. Replies are built by BeginResponse, then
   /// AddRetval once per value, then EndAndSendResponse, or by BeginEventResponse and then
   /// EndAndSendEventResponse. SendError writes a standalone failure document instead.
   /// </summary>
   public class XmlRequest : XmlConstants, IRequest
   {
      /// <summary>
      /// Held weakly so that a pending request does not keep its channel alive. Channel becomes
      /// null once the channel is collected, and the send methods then return without sending.
      /// </summary>
      private WeakReference m_channel;
      public XPChannel Channel
      {
         get
         {
            return m_channel.Target as XPChannel;
         }
      }

      private readonly eRequestType m_requestType;
      public eRequestType requestType
      {
         get
         {
            return m_requestType;
         }
      }

      /// <summary>
      /// For method requests, the method name plus one "/direction_type" part per argument. For
      /// event requests, the event name alone.
      /// </summary>
      private readonly string m_fingerprint;
      public string fingerprint
      {
         get
         {
            return m_fingerprint;
         }
      }

      private readonly string m_requestId;
      public string requestId
      {
         get
         {
            return m_requestId;
         }
      }

      private readonly Guid m_objectId;
      public Guid objectId
      {
         get
         {
            return m_objectId;
         }
      }

      private readonly string m_requestName = string.Empty;
      public string requestName
      {
         get
         {
            return m_requestName;
         }
      }

      private readonly string m_objectType;
      public string objectType
      {
         get
         {
            return m_objectType;
         }
      }

      private readonly string m_version;
      public string version
      {
         get
         {
            return m_version;
         }
      }

      private readonly string m_method;
      public string method
      {
         get
         {
            return m_method;
         }
      }

      private ArrayList m_arguments = new ArrayList();

      /// <summary>
      /// Both contexts are built on the shared XmlUdtSerializer, so arguments and return values use
      /// the same type tables.
      /// </summary>
      private SerializationContext m_serialContext = new SerializationContext(XmlUdtSerializer.Instance);
      private DeserializationContext m_deserialContext = new DeserializationContext(XmlUdtSerializer.Instance);

      /// <summary>
      /// When set, ReleaseArgs forces a full garbage collection after dropping the argument
      /// elements.
      /// </summary>
      private bool m_forceGC;

      private MemoryStream m_responseStream;
      private XmlTextWriter m_response;

      /// <summary>
      /// Everything is read from the root element. The address must be "ts/" followed by a GUID in
      /// XmlConvert form; a missing prefix and an unparsable GUID both end in the same BadAddress
      /// ServerException.
      /// </summary>
      internal XmlRequest(XPChannel i_channel, XmlDocument i_dom, bool i_forceGC)
      {
         m_channel = new WeakReference(i_channel);
         m_requestName = i_dom.DocumentElement.Name;
         m_requestId = i_dom.DocumentElement.GetAttribute("request-id");
         m_objectType = i_dom.DocumentElement.GetAttribute("type");
         m_version = i_dom.DocumentElement.GetAttribute("version");
         m_forceGC = i_forceGC;
         string address = i_dom.DocumentElement.GetAttribute("address");
         if(!address.StartsWith("ts/"))
            throw new ServerException("Aptixia.XProtocol.BadAddress");
         m_objectId = Guid.Empty;
         try
         {
            m_objectId = XmlConvert.ToGuid(address.Substring(3));
         }
         catch
         {
            throw new ServerException("Aptixia.XProtocol.BadAddress");
         }
         // The root element's name selects the request type. Any other name throws UnknownCommand.
         if(i_dom.DocumentElement.Name == "object-request")
         {
            m_requestType = eRequestType.kMethod;
   
            XmlElement methodElem = XmlSerializer.GetChildElement(i_dom.DocumentElement, "method");
            if(methodElem == null)
               throw new ServerException("Aptixia.XProtocol.NoMethod");
            // Example: method Start with one argument typed A.B+Inner and no direction attribute
            // gives the fingerprint Start/in_Inner. The argument type is split on '.' and '+', and
            // only the last part is kept.
            this.m_method = m_fingerprint = methodElem.InnerText;
            XmlElement child = XmlSerializer.GetNextElement(methodElem, "argument");
            while(child != null)
            {
               // Argument elements are stored unparsed. GetArg converts them on demand by
               // position.
               m_arguments.Add(child);
               string type = child.GetAttribute("type");
               string direction = child.GetAttribute("direction");
               if(direction.Length == 0)
                  direction = "in";
               string[] parsedType = type.Split(".+".ToCharArray());
               string typeName = parsedType[parsedType.Length - 1];
               m_fingerprint += "/" + direction + '_' + typeName;
               child = XmlSerializer.GetNextElement(child, "argument");
            }
         }
         else if(i_dom.DocumentElement.Name == "event-request")
         {
            m_requestType = eRequestType.kEventRegistration;
            XmlElement eventElem = XmlSerializer.GetChildElement(i_dom.DocumentElement, "event");
            if(eventElem == null)
               throw new ServerException("Aptixia.XProtocol.NoMethod");
            // Event registration and cancellation both report a missing event element with the
            // NoMethod id.
            m_fingerprint = eventElem.InnerText;
         }            
         else if(i_dom.DocumentElement.Name == "event-cancellation")
         {
            m_requestType = eRequestType.kEventCancellation;
            XmlElement eventElem = XmlSerializer.GetChildElement(i_dom.DocumentElement, "event");
            if(eventElem == null)
               throw new ServerException("Aptixia.XProtocol.NoMethod");
            m_fingerprint = eventElem.InnerText;

         }
         else
         {
            throw new ServerException("Aptixia.XProtocol.UnknownCommand",
               i_dom.DocumentElement.Name);
         }
      }
      
      /// <summary>
      /// The serializer is chosen from the caller's i_type. The type handed to it, however, is
      /// resolved from the element's actualType attribute within i_type's assembly. i_index is a
      /// zero-based position among the argument elements, and an index out of range throws from the
      /// ArrayList.
      /// </summary>
      public object GetArg(Type i_type, int i_index)
      {
         // Here the caller has expect an instance of i_type.
         ITypeSerializer serializer = XmlUdtSerializer.Instance.GetTypeSerializer(i_type);
         XmlElement element = (XmlElement)m_arguments[i_index];
         string attrValue = element.GetAttribute("actualType");
         // If caller specified a i_type different from the actual type in the XML,
         // the instance created will be sliced down to i_type.
         i_type = XmlUdtSerializer.Instance.GetManagedType(i_type.Assembly, attrValue );
         return serializer.Deserialize(m_deserialContext, element, i_type, null);
      }

      /// <summary>
      /// After this call GetArg can no longer be used, because the argument list and the
      /// deserialization context are both set to null.
      /// </summary>
      public void ReleaseArgs()
      {
         m_arguments.Clear();
         m_arguments = null;
         m_deserialContext = null;

         if(m_forceGC)
            GC.Collect();
      }

      public void BeginResponse()
      {
         // Flushes the current ExecContext before any output is written. It then opens the
         // object-response root on a fresh in-memory writer, and the root stays open until
         // EndAndSendResponse closes it.
         ExecContext.CurrentContext.Flush();
         m_responseStream = new MemoryStream();
         m_response = new XmlTextWriter(m_responseStream, XmlSerializer.utf8NoPrefix);
         m_response.Formatting = Formatting.Indented;
         m_response.WriteStartElement("object-response");
         m_response.WriteAttributeString("request-id", this.requestId);
      }
      
      public void AddRetval(object i_data, System.Type i_type)
      {
         // Server objects returned to the client are first registered with the channel. A null
         // i_data skips registration and falls back to i_type for both the actualType name and the
         // serializer.
         if(i_data != null && typeof(ServerObjectBase).IsAssignableFrom(i_data.GetType()))
         {
            Channel.RegisterObject((ServerObjectBase)i_data);
         }

         m_response.WriteStartElement("retval");

         // Use the actual type if the caller specified retval type is a base of the actual type.
         Type actualType = i_data == null ? i_type : i_data.GetType();
         m_response.WriteAttributeString("actualType", XmlUdtSerializer.Instance.GetIxlevikTypeName(actualType));

         ITypeSerializer serializer = XmlUdtSerializer.Instance.GetTypeSerializer(actualType);
         serializer.Serialize(m_serialContext, m_response, i_data);
         m_response.WriteEndElement();
      }

      /// <summary>
      /// Closes the root element, appends a single zero byte after the XML, and sends the whole
      /// buffer. Write and send failures are logged, not rethrown. If the channel is gone, it
      /// returns before closing anything.
      /// </summary>
      public void EndAndSendResponse()
      {
         ISendableChannel channel = m_channel.Target as ISendableChannel;
         if (channel == null)
            return;

         try
         {
            m_response.WriteEndElement();
            m_response.Flush();
            m_responseStream.WriteByte(0);
            channel.Send(m_responseStream.ToArray());

            m_response.Close();
            m_responseStream.Close();
         }
         catch (Exception err)
         {
            // pc version may get exceptions here (WSAENOTCONN), need to handle it
            Log.Error(err);
         }
      }

      /// <summary>
      /// Builds its failure document in its own stream rather than m_response, so it works whether
      /// or not a response was begun, then closes any response that was begun. The element name
      /// comes from the request name: object-request becomes object-failure, and event-cancellation
      /// becomes event-failure.
      /// </summary>
      public void SendError(ServerException err)
      {
         ISendableChannel channel = m_channel.Target as ISendableChannel;
         if (channel == null)
            return;

         string name = this.requestName;
         string typeName;
         if (name.EndsWith("-request"))
            typeName = name.Substring(0, name.Length - "-request".Length) + "-failure";
         else if (name.EndsWith("-cancellation"))
            typeName = name.Substring(0, name.Length - "-cancellation".Length) + "-failure";
         else
            typeName = name + "-failure";

         MemoryStream responseStream = new MemoryStream();
         XmlTextWriter response = new XmlTextWriter(responseStream, XmlSerializer.utf8NoPrefix);

         response.Formatting = Formatting.Indented;
         response.WriteStartElement(typeName);
         response.WriteAttributeString("request-id", this.requestId);
         // The status element carries the error's message id, text and stack trace as three child
         // elements.
         response.WriteStartElement("ixlevik-status");

         response.WriteStartElement("id");
         response.WriteString(err.MessageId);
         response.WriteEndElement();
         response.WriteStartElement("text");
         response.WriteString(err.Message);
         response.WriteEndElement();
         response.WriteStartElement("trace");
         response.WriteString(err.StackTrace);
         response.WriteEndElement();
 
         response.WriteEndElement();
         response.WriteEndElement();
         response.Flush();
         responseStream.WriteByte(0);

         channel.Send(responseStream.ToArray());

         response.Close();
         responseStream.Close();
         
         if(m_response != null)
         {
            m_response.Close();
         }
         if(m_responseStream != null)
         {
            m_responseStream.Close();
         }
      }

      object m_lock = new object();

      /// <summary>
      /// Takes m_lock and holds it until EndAndSendEventResponse, so event responses on one request
      /// are written one at a time through the shared m_response fields. Both calls must come from
      /// the same thread, because Monitor.Exit requires the thread that owns the lock.
      /// </summary>
      public void BeginEventResponse()
      {
         Monitor.Enter(m_lock);
         m_responseStream = new MemoryStream();
         m_response = new XmlTextWriter(m_responseStream, XmlSerializer.utf8NoPrefix);
         m_response.Formatting = Formatting.Indented;

         m_response.WriteStartElement("event-preliminary-resp");
         m_response.WriteAttributeString("request-id", this.requestId);
      }
      
      /// <summary>
      /// Exit runs in finally, so the lock is released even if sending throws. An early return from
      /// EndAndSendResponse when the channel is gone also reaches the finally.
      /// </summary>
      public void EndAndSendEventResponse()
      {
         try
         {
            EndAndSendResponse();
         }
         finally
         {
            Monitor.Exit(m_lock);
         }
      }

      public void ProcessFlush(ServerObjectBase node)
      {
         throw new NotImplementedException("ProcessFlush()");
      }
   }
}
