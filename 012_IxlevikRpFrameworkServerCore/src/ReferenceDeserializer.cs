/*
 * Sets properties of a ServerObjectBase from XML, with one overload per element kind
 * (XmlFrwElement and XmlElement). The strong variant deserializes the value through the type
 * serializer selected for the property's declared type. The weak variant only assigns a reference
 * to another object named by the element's objectid, deferring the assignment until that object
 * appears in the shared DeserializationContext. Both honour an optional "type" attribute through
 * GetPropertyType.
 */
using System;
using System.Collections.Generic;
using Ixlevik.RpFramework.Communication;
using System.Reflection;
using System.Xml;

namespace Ixlevik.RpFramework.Server.Core
{
  internal abstract class PropertyDeserializer
  {
    public abstract void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, XmlFrwElement i_element);
    public abstract void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, XmlElement i_element);

    protected PropertyDeserializer(DeserializationContext i_context)
    {
      context = i_context;
    }

    /// <summary>
    /// A non-empty "type" attribute is mapped through the context's serializer within the property
    /// type's assembly, except for enum properties. A null mapping falls back to the declared type,
    /// so the result is never null.
    /// </summary>
    protected Type GetPropertyType(PropertyInfo i_property, XmlFrwElement i_element)
    {
      string typeAlias = i_element.GetAttribute("type");
      Type result = i_property.PropertyType;
      if (typeAlias.Length != 0 &&
        !typeof(Enum).IsAssignableFrom(i_property.PropertyType))
      {
        result = context.serializer.GetManagedType(i_property.PropertyType.Assembly, typeAlias);
      }

      if (result == null)
      {
        result = i_property.PropertyType;
      }
      return result;
    }

    /// <summary>
    /// Same selection as the XmlFrwElement overload.
    /// </summary>
    protected Type GetPropertyType(PropertyInfo i_property, XmlElement i_element)
    {
      string typeAlias = i_element.GetAttribute("type");
      Type result = i_property.PropertyType;
      if (typeAlias.Length != 0 &&
        !typeof(Enum).IsAssignableFrom(i_property.PropertyType))
      {
        result = context.serializer.GetManagedType(i_property.PropertyType.Assembly, typeAlias);
      }

      if (result == null)
      {
        result = i_property.PropertyType;
      }
      return result;
    }

    /// <summary>
    /// Shared deserialization state; supplies the serializer, already deserialized objects and the
    /// object-added event.
    /// </summary>
    public DeserializationContext context
    {
      get;
      set;
    }

  }

  internal class StrongReferenceDeserializer : PropertyDeserializer
  {
    public StrongReferenceDeserializer(DeserializationContext i_context) : base(i_context)
    {
    }

    /// <summary>
    /// The serializer is chosen by the declared type but deserializes into the possibly more
    /// derived type from GetPropertyType. With ObjMngSerializer and a writable property, the object
    /// is obtained or created and assigned before its contents are filled in. Otherwise the
    /// returned value is assigned only if the property is writable; for a read-only property only
    /// in-place changes to the previous value remain.
    /// </summary>
    public override void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, XmlElement i_element)
    {
      ITypeSerializer serializer = context.serializer.GetTypeSerializer(i_property.PropertyType);

      object prevValue = i_property.GetValue(i_obj, null);
      var propertyType = GetPropertyType(i_property, i_element);
      if (propertyType == null)
      {
        return;
      }

      if (serializer is ObjMngSerializer && i_property.CanWrite)
      {
        prevValue = serializer.GetOrCreateObject(context, i_element, propertyType, prevValue);
        i_property.SetValue(i_obj, prevValue, null);
        serializer.Deserialize(context, i_element, propertyType, prevValue);
      }
      else
      {
        prevValue = serializer.Deserialize(context, i_element, propertyType, prevValue);
        if (i_property.CanWrite)
        {
          i_property.SetValue(i_obj, prevValue, null);
        }
      }
    }

    public override void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, XmlFrwElement i_element)
    {
      ITypeSerializer serializer = context.serializer.GetTypeSerializer(i_property.PropertyType);
      object prevValue = i_property.GetValue(i_obj, null);
      var propertyType = GetPropertyType(i_property, i_element);
      if (propertyType == null)
      {
        return;
      }

      if (serializer is ObjMngSerializer && i_property.CanWrite)
      {
        // Here the object is located through the element's "objectid" attribute text, not the
        // element itself.
        prevValue = ((ObjMngSerializer)serializer).GetOrCreateObject(context, i_element.GetAttribute("objectid"), propertyType, prevValue);
        i_property.SetValue(i_obj, prevValue, null);
        serializer.Deserialize(context, i_element, propertyType, prevValue);
      }
      else
      {
        prevValue = serializer.Deserialize(context, i_element, propertyType, prevValue);
        if (i_property.CanWrite)
        {
          i_property.SetValue(i_obj, prevValue, null);
        }
      }
    }
  }

  internal class WeakReferenceDeserializer : PropertyDeserializer
  {
    /// <summary>
    /// Setters waiting for a referenced object, keyed by that object's id.
    /// </summary>
    private Dictionary<Guid, IList<Action<ServerObjectBase>>> m_pendingWeakReferences =
        new Dictionary<Guid, IList<Action<ServerObjectBase>>>();

    public WeakReferenceDeserializer(DeserializationContext i_context) : base(i_context)
    {
      // Each newly deserialized object triggers any setters waiting for its id.
      context.DeserializedObjectAdded += OnNewDeserializedObject;
    }

    public override void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, XmlFrwElement i_element)
    {
      ResolveReference(i_obj, i_property, GetObjectId(i_element));
    }

    public override void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, XmlElement i_element)
    {
      ResolveReference(i_obj, i_property, GetObjectId(i_element));
    }

    /// <summary>
    /// Schedules the setter and then tries it at once: if the target is already known (or the id is
    /// empty) it runs now; otherwise it waits for DeserializedObjectAdded.
    /// </summary>
    private void ResolveReference(ServerObjectBase i_obj, PropertyInfo i_property, Guid i_id)
    {
      ScheduleResolveReference(i_id, reference => Resolve(i_obj, i_property, reference));

      ResolveScheduledReferences(i_id);
    }

    private void OnNewDeserializedObject(object i_sender, DeserializedObjectEventArgs i_args)
    {
      ResolveScheduledReferences(i_args.Id);
    }

    private void ScheduleResolveReference(Guid i_id, Action<ServerObjectBase> i_resolver)
    {
      IList<Action<ServerObjectBase>> resolversList;
      if (!m_pendingWeakReferences.TryGetValue(i_id, out resolversList))
      {
        m_pendingWeakReferences[i_id] = resolversList = new List<Action<ServerObjectBase>>();
      }

      resolversList.Add(i_resolver);
    }

    private void Resolve(ServerObjectBase i_obj, PropertyInfo i_property, ServerObjectBase i_reference)
    {
      if (i_property.CanWrite)
      {
        i_property.SetValue(i_obj, i_reference, null);
      }
    }

    /// <summary>
    /// Runs and then removes every setter for the id once the object is known, so each runs at most
    /// once. An empty id resolves immediately with whatever GetDeserialized returns for it, which
    /// may be null.
    /// </summary>
    private void ResolveScheduledReferences(Guid i_id)
    {
      ServerObjectBase reference = context.GetDeserialized(i_id);
      if (reference != null || i_id == Guid.Empty)
      {
        IList<Action<ServerObjectBase>> resolvers;
        if (m_pendingWeakReferences.TryGetValue(i_id, out resolvers))
        {
          foreach (var resolver in resolvers)
          {
            resolver(reference);
          }
        }

        m_pendingWeakReferences.Remove(i_id);
      }
    }

    private Guid GetObjectId(XmlElement element)
    {
      string objectIdString = element.GetAttribute("objectid");
      return ObjectIdFromString(objectIdString);
    }

    private Guid GetObjectId(XmlFrwElement element)
    {
      string objectIdString = element.GetAttribute("objectid");
      return ObjectIdFromString(objectIdString);
    }

    /// <summary>
    /// An empty attribute gives Guid.Empty; other text goes through XmlConvert.ToGuid, which throws
    /// FormatException when it is not a valid GUID.
    /// </summary>
    private Guid ObjectIdFromString(string idString)
    {
      Guid objectId = Guid.Empty;
      if (idString.Length != 0)
      {
        objectId = XmlConvert.ToGuid(idString);
      }
      return objectId;
    }


  }
}
