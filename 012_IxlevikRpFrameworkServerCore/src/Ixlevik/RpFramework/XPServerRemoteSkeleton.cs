/*
 * Server-side skeleton for the remote server object: it declares the operations a concrete server
 * must supply, the wire types, log levels and emitted events. The static constructor copies
 * XProtocolObjectSkeleton's method table and adds one entry per remote method, keyed by a
 * fingerprint of name plus parameter directions and types, each pointing at a static handler.
 * Every handler reads positional arguments, releases them, calls the target, then builds and sends
 * the response. Handlers for instance methods hold the object's SyncRoot lock throughout; those
 * calling XPServerRemote statics take none. EventMatcher routes incoming event fingerprints to the
 * matching event object.
 */
using System;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Server.Core;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixlevik.RpFramework 
{
  /// <summary>
  /// A concrete subclass supplies the abstract operations; schema, property metadata and the method
  /// table are static, so every instance shares them.
  /// </summary>
  public abstract class XPServerRemoteSkeleton : Ixlevik.RpFramework.XProtocolObject
  {
    public XPServerRemoteSkeleton() :
      base()
    {
    }
    
    /// <summary>
    /// Assigned as the last step of the static constructor, after the method table is filled; it
    /// describes XPServerRemote rather than this skeleton type.
    /// </summary>
    public readonly static SchemaNode ms_metaSchema;
    /// <summary>
    /// Returns the shared static schema, so the value is identical for every instance.
    /// </summary>
    public override SchemaNode schema
    {
      get 
      {
        return ms_metaSchema;
      }
    }
    
    /// <summary>
    /// Static field initializers run before the static constructor body, so this map is already
    /// built when the constructor passes it into the SchemaNode for ms_metaSchema.
    /// </summary>
    public readonly static ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XPServerRemoteSkeleton));
    public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
    {
      get 
      {
        return ms_propertyMetadataMap;
      }
    }
    
    #region UDT definitions

    /// <summary>
    /// No explicit values are given, so the underlying numbers follow declaration order: kCritical
    /// is 0 and kDebug is 5; only the first two members carry a Description.
    /// </summary>
    public enum eLogMessageType
    {
      [Ixlevik.RpFramework.Metaschema.HelpAttribute("logging message is fatal error"), System.ComponentModel.Description("critical error")]
      kCritical,
      [Ixlevik.RpFramework.Metaschema.HelpAttribute("logging message is error"), System.ComponentModel.Description("error message")]
      kError,
      [Ixlevik.RpFramework.Metaschema.HelpAttribute("logging message is warning")]
      kWarning,
      [Ixlevik.RpFramework.Metaschema.HelpAttribute("logging message is info")]
      kInfo,
      [Ixlevik.RpFramework.Metaschema.HelpAttribute("logging message is trace")]
      kTrace,
      [Ixlevik.RpFramework.Metaschema.HelpAttribute("logging message is debug message")]
      kDebug
    }

    /// <summary>
    /// A record of three strings sent back inside PluginInfoList; each field starts as an empty
    /// string, so it stays non-null unless a caller assigns null. It is registered as UDT version 1
    /// in _classInfo.
    /// </summary>
    public class PluginInfo : Ixlevik.RpFramework.Server.Core.UdtStruct
    {
      private string m_name = "";
      private string m_path = "";
      private string m_version = "";
      
      public PluginInfo()
      {
      }
      
      public string name
      {
        get
        {
          return m_name;
        }

        set
        {
          m_name = value;
        }
      }
      
      public string path
      {
        get
        {
          return m_path;
        }

        set
        {
          m_path = value;
        }
      }
      
      public string version
      {
        get
        {
          return m_version;
        }

        set
        {
          m_version = value;
        }
      }
      
    }
    
    /// <summary>
    /// Element list type used as the out value of GetLoadedPlugins and added to the response under
    /// this exact type.
    /// </summary>
    public class PluginInfoList : Ixlevik.RpFramework.Server.Core.UdtList<Ixlevik.RpFramework.XPServerRemoteSkeleton.PluginInfo>
    {
      public PluginInfoList()
      {
      }
    }
    

    
    /// <summary>
    /// Payload passed to LogEvent.Invoke; `when` is carried as a plain string, not a date type, so
    /// its format is whatever the producer writes.
    /// </summary>
    public class LogEventArgs : Ixlevik.RpFramework.Server.Core.UdtStruct
    {
      private string m_when = "";
      private string m_traceTag = "";
      /// <summary>
      /// kCritical is the first member, value 0, so a freshly built LogEventArgs reports critical
      /// severity until type is set.
      /// </summary>
      private Ixlevik.RpFramework.XPServerRemoteSkeleton.eLogMessageType m_type = XPServerRemoteSkeleton.eLogMessageType.kCritical;
      private string m_message = "";
      private string m_stackTrace = "";
      private string m_sender = "";
      
      public LogEventArgs()
      {
      }
      
      public string when
      {
        get
        {
          return m_when;
        }

        set
        {
          m_when = value;
        }
      }
      
      public string traceTag
      {
        get
        {
          return m_traceTag;
        }

        set
        {
          m_traceTag = value;
        }
      }
      
      public Ixlevik.RpFramework.XPServerRemoteSkeleton.eLogMessageType type
      {
        get
        {
          return m_type;
        }

        set
        {
          m_type = value;
        }
      }
      
      public string message
      {
        get
        {
          return m_message;
        }

        set
        {
          m_message = value;
        }
      }
      
      public string stackTrace
      {
        get
        {
          return m_stackTrace;
        }

        set
        {
          m_stackTrace = value;
        }
      }
      
      public string sender
      {
        get
        {
          return m_sender;
        }

        set
        {
          m_sender = value;
        }
      }
      
    }
    #endregion
    

    /// <summary>
    /// Called by Xml_CreateSession_6 while it holds the SyncRoot lock; the out session is sent back
    /// as the single XPSession return value.
    /// </summary>
    public abstract void CreateSession(string i_user,
      string i_password,
      string i_name,
      string i_application,
      out Ixlevik.RpFramework.XPSession o_session); 
    

    public abstract void AttachSession(System.Guid i_sessionId); 
    

    /// <summary>
    /// An internal abstract member can only be overridden inside this assembly, so a concrete
    /// subclass must live in the same assembly.
    /// </summary>
    internal abstract void CreateObject(string i_type,
      string i_version,
      out Ixlevik.RpFramework.XProtocolObject o_obj); 
    

    /// <summary>
    /// Also internal; receives the assembly path string exactly as read from argument 0, with no
    /// check in the handler.
    /// </summary>
    internal abstract void AddPlugin(string i_assemblyPath); 
    

    /// <summary>
    /// Each operation from here to EnableEvents is invoked by its matching Xml_ handler below,
    /// which holds the object's SyncRoot lock for the call and the reply.
    /// </summary>
    public abstract void EnableTrace(string i_traceId); 
    

    public abstract void ClearTracingTags(); 
    

    /// <summary>
    /// The handler unboxes argument 0 as a 32-bit int and passes it on unchanged, so any int value
    /// reaches the implementation.
    /// </summary>
    public abstract void SetTraceLevel(int i_level); 
    

    public abstract void EnableConsoleOutput(bool i_enable); 


    public abstract void GetMessageDescription(string i_id,
      out string o_descr); 
    

    /// <summary>
    /// The list produced here is added to the response typed as
    /// XPServerRemoteSkeleton.PluginInfoList.
    /// </summary>
    public abstract void GetLoadedPlugins(out Ixlevik.RpFramework.XPServerRemoteSkeleton.PluginInfoList o_plugins); 
    

    public abstract void EnableEvents(bool i_enable); 
    
    
    #region events

    /// <summary>
    /// One readonly event object per server instance; EventMatcher hands incoming "LogEvent"
    /// messages to it.
    /// </summary>
    public readonly LogEventEvent LogEvent =
            new LogEventEvent();

    /// <summary>
    /// Invoke packs its argument into an object array, whose order defines the parameter positions,
    /// and passes it to XPChannel.EmitEvent with this event object as the source.
    /// </summary>
    public class LogEventEvent : Ixlevik.RpFramework.Server.Core.XProtocolEvent
    {
      public void Invoke(XPServerRemoteSkeleton.LogEventArgs i_logData)
      {
        object[] l_params = 
          { 
            i_logData
          };
        Ixlevik.RpFramework.Server.Core.XPChannel.EmitEvent(this, l_params);
      }
    }
    
    /// <summary>
    /// Invoke emits only the object's Guid as its single parameter.
    /// </summary>
    public readonly InvalidateObjectEventEvent InvalidateObjectEvent =
            new InvalidateObjectEventEvent();

    public class InvalidateObjectEventEvent : Ixlevik.RpFramework.Server.Core.XProtocolEvent
    {
      public void Invoke(System.Guid i_objectId)
      {
        object[] l_params = 
          { 
            i_objectId
          };
        Ixlevik.RpFramework.Server.Core.XPChannel.EmitEvent(this, l_params);
      }
    }
    
    /// <summary>
    /// Same shape as InvalidateObjectEvent: one Guid parameter at position 0.
    /// </summary>
    public readonly ReferenceChangedEventEvent ReferenceChangedEvent =
            new ReferenceChangedEventEvent();

    public class ReferenceChangedEventEvent : Ixlevik.RpFramework.Server.Core.XProtocolEvent
    {
      public void Invoke(System.Guid i_objectId)
      {
        object[] l_params = 
          { 
            i_objectId
          };
        Ixlevik.RpFramework.Server.Core.XPChannel.EmitEvent(this, l_params);
      }
    }
    
    /// <summary>
    /// The only event with two parameters.
    /// </summary>
    public readonly QueryReleaseWriteLockEventEvent QueryReleaseWriteLockEvent =
            new QueryReleaseWriteLockEventEvent();

    public class QueryReleaseWriteLockEventEvent : Ixlevik.RpFramework.Server.Core.XProtocolEvent
    {
      /// <summary>
      /// Parameter order is fixed as the object at position 0, then the requestor string at
      /// position 1; receivers read them by that order.
      /// </summary>
      public void Invoke(Ixlevik.RpFramework.XProtocolObject i_obj, string i_requestor)
      {
        object[] l_params = 
          { 
            i_obj, 
            i_requestor
          };
        Ixlevik.RpFramework.Server.Core.XPChannel.EmitEvent(this, l_params);
      }
    }
    #endregion
    

    #region remote methods

    /// <summary>
    /// Starts as null and is replaced once in the static constructor; readonly statics may be
    /// assigned there.
    /// </summary>
    protected readonly static System.Collections.Hashtable ms_Methods = null;
    /// <summary>
    /// Runs once before first use of the type, after the field initializers.
    /// </summary>
    static XPServerRemoteSkeleton()
    {
      // Clone makes a new Hashtable holding the same entries, so the Adds below extend this type's
      // table without changing XProtocolObjectSkeleton's.
      ms_Methods =
        (System.Collections.Hashtable) XProtocolObjectSkeleton.ms_Methods.Clone();
      // Fingerprint format is the method name followed by "/in_<type>" or "/out_<type>" per
      // parameter in order: GetClassMetaSchema(string in, string out) becomes
      // "GetClassMetaSchema/in_string/out_string". Hashtable.Add throws on a key that is already
      // present, so a fingerprint copied from the base table would make type initialization fail.
      ms_Methods.Add("GetClassMetaSchema/in_string/out_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetClassMetaSchema/in_string/out_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetClassMetaSchema_1)));
      ms_Methods.Add("GetVersion/out_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetVersion/out_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetVersion_2)));
      ms_Methods.Add("GetChannelName/out_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetChannelName/out_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetChannelName_3)));
      ms_Methods.Add("SetChannelName/in_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("SetChannelName/in_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_SetChannelName_4)));
      // With no parameters the fingerprint is the bare name "Ping".
      ms_Methods.Add("Ping", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("Ping",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_Ping_5)));
      ms_Methods.Add("CreateSession/in_string/in_string/in_string/in_string/out_XPSession", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("CreateSession/in_string/in_string/in_string/in_string/out_XPSession",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_CreateSession_6)));
      ms_Methods.Add("AttachSession/in_guid", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("AttachSession/in_guid",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_AttachSession_7)));
      // Registered as kDefault rather than kSync, yet its handler still takes the SyncRoot lock
      // like the kSync ones.
      ms_Methods.Add("CreateObject/in_string/in_string/out_XProtocolObject", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("CreateObject/in_string/in_string/out_XProtocolObject",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kDefault,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_CreateObject_8)));
      ms_Methods.Add("AddPlugin/in_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("AddPlugin/in_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_AddPlugin_9)));
      ms_Methods.Add("EnableTrace/in_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("EnableTrace/in_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_EnableTrace_10)));
      ms_Methods.Add("ClearTracingTags", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("ClearTracingTags",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_ClearTracingTags_11)));
      ms_Methods.Add("SetTraceLevel/in_int32", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("SetTraceLevel/in_int32",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_SetTraceLevel_12)));
      ms_Methods.Add("EnableConsoleOutput/in_bool", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("EnableConsoleOutput/in_bool",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_EnableConsoleOutput_13)));
      // Two GetObject overloads are told apart only by fingerprint: this one maps to
      // Xml_GetObject_14, the next one, with an extra bool, to Xml_GetObject_15.
      ms_Methods.Add("GetObject/in_guid/out_XProtocolObject", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetObject/in_guid/out_XProtocolObject",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetObject_14)));
      ms_Methods.Add("GetObject/in_guid/in_bool/out_XProtocolObject", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetObject/in_guid/in_bool/out_XProtocolObject",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetObject_15)));
      ms_Methods.Add("ImportXml/in_string/in_string/out_XProtocolObject", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("ImportXml/in_string/in_string/out_XProtocolObject",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kStatic,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_ImportXml_16)));
      ms_Methods.Add("GetMessageDescription/in_string/out_string", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetMessageDescription/in_string/out_string",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetMessageDescription_17)));
      ms_Methods.Add("GetLoadedPlugins/out_PluginInfoList", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("GetLoadedPlugins/out_PluginInfoList",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kDefault,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_GetLoadedPlugins_18)));
      ms_Methods.Add("EnableEvents/in_bool", 
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod("EnableEvents/in_bool",    
        Ixlevik.RpFramework.Server.Core.XRemoteMethod.eMethodType.kSync,
        new Ixlevik.RpFramework.Server.Core.XRemoteMethod.XRemoteMethodHandler(Xml_EnableEvents_19)));
      // Built last, from the metadata map prepared by the field initializer.
      ms_metaSchema = new SchemaNode(typeof(XPServerRemote), ms_propertyMetadataMap);
    }
  
    /// <summary>
    /// The Hashtable indexer returns null for an unknown key, so an unregistered fingerprint yields
    /// null rather than an exception.
    /// </summary>
    public static Ixlevik.RpFramework.Server.Core.XRemoteMethod GetRemoteMethodStatic(string i_fingerprint)
    {
      return (Ixlevik.RpFramework.Server.Core.XRemoteMethod) ms_Methods[i_fingerprint];
    }

    /// <summary>
    /// Reads the same static table as GetRemoteMethodStatic, so every instance resolves
    /// fingerprints identically.
    /// </summary>
    public override Ixlevik.RpFramework.Server.Core.XRemoteMethod GetRemoteMethod(string i_fingerprint)
    {
      return (Ixlevik.RpFramework.Server.Core.XRemoteMethod) ms_Methods[i_fingerprint];
    }

    /// <summary>
    /// Handler for a kStatic entry: i_object is not used and no lock is taken. Arguments are read
    /// by zero-based position in fingerprint order, with the expected type passed to GetArg, and
    /// ReleaseArgs is called before the work starts.
    /// </summary>
    private static void Xml_GetClassMetaSchema_1(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      string className = (string)i_context.GetArg(typeof(string), 0);
      
      i_context.ReleaseArgs();



      string o_schema;
      // Static call on XPServerRemote; no instance state of i_object is involved.
      XPServerRemote.GetClassMetaSchema(className, out o_schema);

      // Out values are added after BeginResponse in parameter order and the reply is sent by
      // EndAndSendResponse.
      i_context.BeginResponse();
      
      i_context.AddRetval(o_schema, typeof(string));
      

      i_context.EndAndSendResponse();
    }

    private static void Xml_GetVersion_2(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      
      i_context.ReleaseArgs();



      string o_version;
      XPServerRemote.GetVersion(out o_version);

      i_context.BeginResponse();
      
      i_context.AddRetval(o_version, typeof(string));
      

      i_context.EndAndSendResponse();
    }

    private static void Xml_GetChannelName_3(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      
      i_context.ReleaseArgs();



      string o_channelName;
      XPServerRemote.GetChannelName(out o_channelName);

      i_context.BeginResponse();
      
      i_context.AddRetval(o_channelName, typeof(string));
      

      i_context.EndAndSendResponse();
    }

    private static void Xml_SetChannelName_4(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      string channelName = (string)i_context.GetArg(typeof(string), 0);
      
      i_context.ReleaseArgs();



      // The response carries no return values; sending it still lets the caller see that the call
      // finished.
      XPServerRemote.SetChannelName(channelName);

      i_context.BeginResponse();
      
      

      i_context.EndAndSendResponse();
    }

    private static void Xml_Ping_5(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      
      i_context.ReleaseArgs();



      // Ping does no work beyond producing the empty reply.
      XPServerRemote.Ping();

      i_context.BeginResponse();
      
      

      i_context.EndAndSendResponse();
    }

    /// <summary>
    /// Instance handler: the using block keeps the Lock on i_object.SyncRoot for argument reading,
    /// the call and sending the reply, and disposes it even when one of them throws.
    /// </summary>
    private static void Xml_CreateSession_6(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // Positions 0 to 3 match the four in_string parts of the fingerprint: user, password,
        // name, application.
        string i_user = (string)i_context.GetArg(typeof(string), 0);
        string i_password = (string)i_context.GetArg(typeof(string), 1);
        string i_name = (string)i_context.GetArg(typeof(string), 2);
        string i_application = (string)i_context.GetArg(typeof(string), 3);
        
        i_context.ReleaseArgs();

        // i_object is cast to this skeleton type to reach the abstract method, so the table must
        // only be used with such objects.
        XPSession o_session;
        ((XPServerRemoteSkeleton)i_object).CreateSession(
          i_user, 
          i_password, 
          i_name, 
          i_application, 
          out o_session);

        i_context.BeginResponse();
        
        i_context.AddRetval(o_session, typeof(XPSession));
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_AttachSession_7(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // An unboxing cast: GetArg must return a boxed Guid here; a null would throw.
        System.Guid i_sessionId = (System.Guid)i_context.GetArg(typeof(System.Guid), 0);
        
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).AttachSession(
          i_sessionId);

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_CreateObject_8(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // Type name at position 0, version at position 1.
        string i_type = (string)i_context.GetArg(typeof(string), 0);
        string i_version = (string)i_context.GetArg(typeof(string), 1);
        
        i_context.ReleaseArgs();

        Ixlevik.RpFramework.XProtocolObject o_obj;
        ((XPServerRemoteSkeleton)i_object).CreateObject(
          i_type, 
          i_version, 
          out o_obj);

        i_context.BeginResponse();
        
        i_context.AddRetval(o_obj, typeof(XProtocolObject));
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_AddPlugin_9(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        string i_assemblyPath = (string)i_context.GetArg(typeof(string), 0);
        
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).AddPlugin(
          i_assemblyPath);

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_EnableTrace_10(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        string i_traceId = (string)i_context.GetArg(typeof(string), 0);
        
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).EnableTrace(
          i_traceId);

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_ClearTracingTags_11(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // No arguments to read, but ReleaseArgs is still called before the call, as in every
        // handler.
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).ClearTracingTags();

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_SetTraceLevel_12(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // Unboxing requires a boxed Int32 exactly; another numeric type would throw
        // InvalidCastException.
        int i_level = (int)i_context.GetArg(typeof(int), 0);
        
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).SetTraceLevel(
          i_level);

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_EnableConsoleOutput_13(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // Argument 0 must come back as a boxed bool.
        bool i_enable = (bool)i_context.GetArg(typeof(bool), 0);
        
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).EnableConsoleOutput(
          i_enable);

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }

    /// <summary>
    /// kStatic overload with only the object id; calls XPServerRemote.GetObject without locking.
    /// </summary>
    private static void Xml_GetObject_14(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      System.Guid i_objId = (System.Guid)i_context.GetArg(typeof(System.Guid), 0);
      
      i_context.ReleaseArgs();



      Ixlevik.RpFramework.XProtocolObject o_object;
      XPServerRemote.GetObject(
        i_objId, 
        out o_object);

      i_context.BeginResponse();
      
      i_context.AddRetval(o_object, typeof(XProtocolObject));
      

      i_context.EndAndSendResponse();
    }

    private static void Xml_GetObject_15(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      System.Guid i_objId = (System.Guid)i_context.GetArg(typeof(System.Guid), 0);
      // The extra bool at position 1 is what distinguishes this overload's fingerprint.
      bool i_anyOwned = (bool)i_context.GetArg(typeof(bool), 1);
      
      i_context.ReleaseArgs();



      Ixlevik.RpFramework.XProtocolObject o_object;
      XPServerRemote.GetObject(
        i_objId, 
        i_anyOwned, 
        out o_object);

      i_context.BeginResponse();
      
      i_context.AddRetval(o_object, typeof(XProtocolObject));
      

      i_context.EndAndSendResponse();
    }

    private static void Xml_ImportXml_16(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      // Class name at position 0, XML text at position 1; both go to XPServerRemote.ImportXml as
      // read.
      string i_class = (string)i_context.GetArg(typeof(string), 0);
      string i_xml = (string)i_context.GetArg(typeof(string), 1);
      
      i_context.ReleaseArgs();



      Ixlevik.RpFramework.XProtocolObject o_object;
      XPServerRemote.ImportXml(
        i_class, 
        i_xml, 
        out o_object);

      i_context.BeginResponse();
      
      i_context.AddRetval(o_object, typeof(XProtocolObject));
      

      i_context.EndAndSendResponse();
    }

    /// <summary>
    /// Locks because it calls the instance's abstract GetMessageDescription rather than a static.
    /// </summary>
    private static void Xml_GetMessageDescription_17(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        string i_id = (string)i_context.GetArg(typeof(string), 0);
        
        i_context.ReleaseArgs();

        string o_descr;
        ((XPServerRemoteSkeleton)i_object).GetMessageDescription(
          i_id, 
          out o_descr);

        i_context.BeginResponse();
        
        i_context.AddRetval(o_descr, typeof(string));
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_GetLoadedPlugins_18(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        // Releases the (empty) argument set before asking the instance for its plugin list.
        i_context.ReleaseArgs();

        Ixlevik.RpFramework.XPServerRemoteSkeleton.PluginInfoList o_plugins;
        ((XPServerRemoteSkeleton)i_object).GetLoadedPlugins(
          out o_plugins);

        i_context.BeginResponse();
        
        // The return value is typed as PluginInfoList, matching the "out_PluginInfoList" part of
        // the fingerprint.
        i_context.AddRetval(o_plugins, typeof(XPServerRemoteSkeleton.PluginInfoList));
        

        i_context.EndAndSendResponse();
      }
    }

    private static void Xml_EnableEvents_19(Ixlevik.RpFramework.Server.Core.ServerObjectBase i_object, Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {
      using (Lock queueLock = new Lock(i_object.SyncRoot))
      {
        bool i_enable = (bool)i_context.GetArg(typeof(bool), 0);
        
        i_context.ReleaseArgs();

        ((XPServerRemoteSkeleton)i_object).EnableEvents(
          i_enable);

        i_context.BeginResponse();
        
        

        i_context.EndAndSendResponse();
      }
    }
    #endregion
    

    /// <summary>
    /// Event fingerprints are bare names, unlike method fingerprints. Each is compared with C#
    /// string equality, which is ordinal and case-sensitive; the first match hands the request to
    /// that event object and returns true.
    /// </summary>
    public override bool EventMatcher(Ixlevik.RpFramework.Server.Core.IRequest i_context)
    {

      if (i_context.fingerprint == "LogEvent")
      {
        LogEvent.ProcessMessage(i_context);
        return true;
      }
      
      if (i_context.fingerprint == "InvalidateObjectEvent")
      {
        InvalidateObjectEvent.ProcessMessage(i_context);
        return true;
      }
      
      if (i_context.fingerprint == "ReferenceChangedEvent")
      {
        ReferenceChangedEvent.ProcessMessage(i_context);
        return true;
      }
      
      if (i_context.fingerprint == "QueryReleaseWriteLockEvent")
      {
        QueryReleaseWriteLockEvent.ProcessMessage(i_context);
        return true;
      }
            
      // Fingerprints not listed here get the base class's chance to match.
      return base.EventMatcher(i_context);
    }

    //
    // Class metadata
    //
    public static new Ixlevik.RpFramework.Server.Core.PackageManager.ClassInfo _classInfo
    {
      // Builds a new UDT list and ClassInfo on every read, linking to XProtocolObjectSkeleton's
      // class info as parent and declaring XPServerRemote at version 1 with PluginInfo and
      // LogEventArgs as its UDTs.
      get 
      {
        System.Collections.ArrayList l_udts = new System.Collections.ArrayList();
        l_udts.Add(new Ixlevik.RpFramework.Server.Core.PackageManager.UserDefinedTypeVersion(typeof(XPServerRemoteSkeleton.PluginInfo), 1, false));
        l_udts.Add(new Ixlevik.RpFramework.Server.Core.PackageManager.UserDefinedTypeVersion(typeof(XPServerRemoteSkeleton.LogEventArgs), 1, false));
        return new Ixlevik.RpFramework.Server.Core.PackageManager.ClassInfo(
          XProtocolObjectSkeleton._classInfo, 
          typeof(XPServerRemote),
          1, 
          false, 
          l_udts, "");
      }
    }
  }
}
