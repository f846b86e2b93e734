/*
 * Holds the single server-side remote object that clients reach under a fixed id, with entry
 * points for sessions, object lookup and creation, XML import, plugins, tracing and channel
 * settings. The static constructor builds an internal session and then the one instance. The
 * private constructor hooks ExecContext change events and log events so both are forwarded to
 * clients. Most calls act on ExecContext.CurrentContext and its channel, so they depend on a
 * current context being set. Reference changes are broadcast to each channel that registered the
 * reference-changed event.
 */
using System;
using System.Xml;
using System.Reflection;
using Ixlevik.RpFramework.Server.Core;

namespace Ixlevik.RpFramework
{
	public class XPServerRemote : XPServerRemoteSkeleton, ISingleton
	{		
        /// <summary>
        /// The fixed object id given to the instance in the constructor, so clients can address the
        /// server without a lookup.
        /// </summary>
        public static readonly System.Guid kServerGuid = new System.Guid("2C378DEC-CE2C-442c-8E73-06D047C4D2CB");

        /// <summary>
        /// Assigned both in the private constructor and in the static constructor, and both
        /// assignments store the same instance.
        /// </summary>
        static XPServerRemote ms_server = null;

        public static readonly XPSession ServerSession = null;

        /// <summary>
        /// The lock returned by SyncRoot. XPSession.SyncRoot also returns it, so the server and
        /// every session share this one lock.
        /// </summary>
        private readonly Lockable m_lock = new Lockable();

		static XPServerRemote()
		{
            // Both objects are built while an ExecContext with a null session is open, and that
            // context is disposed once they exist.
            using (ExecContext ctx = new ExecContext((XPSession)null))
			{
                // The internal session is created before the server, so ServerSession is already
                // set when the private constructor runs.
                XPServerRemote.ServerSession = new XPSession("internal", "internal", "RPF");                        
                XPServerRemote.ms_server = new XPServerRemote();                
			}		
		}
		
		private XPServerRemote()
		{
			SetObjectId(kServerGuid);
			ms_server = this;


            // Setup callback each time ExecContext property is changed
            // in order propagate object change event to remote client(s).
            ExecContext.ChangeEvent = this.InvalidateObjectEvent;
            
            // Setup callback to intercept log events.
            Ixlevik.RpFramework.Logging.Log.Instance.LogEvent += new Ixlevik.RpFramework.Logging.LogEventHandler(OnLogEvent);            
		}

        public static XPServerRemote Server
        {
            get { return ms_server; }
        }

        public override Lockable SyncRoot
        {
            get { return m_lock; }
        }


		public static void GetVersion(out string o_version)
		{
          Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
          o_version = asm.GetName().Version.ToString();                    
		}

        public static void GetObject(Guid i_objectId, out XProtocolObject o_obj)
		{
            // This overload always throws when the id is unknown.
            GetObject(i_objectId, true, out o_obj);
		}

        public static void GetObject(Guid i_objectId, bool i_throwException, out XProtocolObject o_obj)
        {
            // The cast throws InvalidCastException if the broker returns an object that is not an
            // XProtocolObject.
            o_obj = (XProtocolObject)ServerObjectBroker.GetObject(i_objectId);
						
			// When i_throwException is false, a missing object leaves o_obj null, and the caller
			// must check for it.
			if (o_obj == null)
			{
                if (i_throwException)
                {
                    throw new ServerException("Valdelin.XProtocol.ObjectNotFound", i_objectId, "");
                }
			}
        }

		public static void ImportXml(string i_xml, string i_version, out XProtocolObject o_obj)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(i_xml);

			ExecContext ctx = ExecContext.CurrentContext;

			DeserializationContext context = new DeserializationContext(XmlManagedSerializer.Instance, false);
            ObjMngSerializer objManager = new ObjMngSerializer();

            // The root element must be named "rpf"; the object itself is read from its child
            // element.
            Assert.Verify(doc.DocumentElement.Name == "rpf", "Not a rpFramework XML - '{0}'", doc.DocumentElement.Name);

			XmlElement child = XmlSerializer.GetChildElement(doc.DocumentElement, null);
			Assert.Verify(child != null);
						
			// Events on the current context are switched off before the object is built and filled
			// from the XML.
			ctx.DisableEvents = true;

            // The child element's name is the type name, and it is resolved together with
            // i_version.
            Type type = PackageManager.GetType(child.Name, i_version);

			o_obj = objManager.GetOrCreateObject(context, child, type, null) as XProtocolObject;
			// The whole document is passed in, not only the child element.
			o_obj.setXML(context, doc);
		}

        internal static void GetClassMetaSchema(string i_type, out string o_metaschema)
        {
            o_metaschema = Metaschema.Schema.GetMetaSchemaNode(i_type).MetaSchema;
        }

        public override void GetLoadedPlugins(out PluginInfoList o_plugins)
        {
            o_plugins = PackageManager.GetLoadedPlugins();
        }

        internal static void Ping()
        {
        }
        
        public override void CreateSession( string i_user, string i_password, string i_name, 
                                            string i_application, out XPSession o_session)
		{
            o_session = new XPSession(i_user, i_name, i_application);
            
            // Binds the new session to the channel of the current request.
            ExecContext.CurrentContext.Channel.SetSession(o_session);
		}

        public override void AttachSession(Guid i_sessionId)
        {
            XPSession session = ServerObjectBroker.GetObject(i_sessionId) as XPSession;
            // An unknown id and an object that is not an XPSession are both reported as an
            // undefined session.
            if (session == null)
            {
                throw new ServerException("Valdelin.Session.Undefined", i_sessionId);
            }

            ExecContext.CurrentContext.Channel.SetSession(session);
        }

		internal override void CreateObject(string i_type, string i_version, out XProtocolObject o_obj)
		{			
            ExecContext ctx = ExecContext.CurrentContext;
			// The channel write lock stays set while the object is created and the context is
			// flushed.
			ctx.ChannelWriteLock = true;
            o_obj = PackageManager.CreateObject(i_type) as XProtocolObject;
			// The flush happens before the write lock is released.
			ctx.Flush();
			ctx.ChannelWriteLock = false;
		}

		internal override void AddPlugin(string i_assemblyPath)
		{
            Ixlevik.RpFramework.Server.Core.PackageManager.AddPlugin(i_assemblyPath);
		}


        public override void EnableTrace(string i_traceId)
        {
            Log.TraceTags(i_traceId);
        }

        public override void ClearTracingTags()
        {       
            Ixlevik.RpFramework.Server.Core.Log.ClearTracingTags();
        }

        public override void SetTraceLevel(int i_level)
        {
            Ixlevik.RpFramework.Server.Core.Log.SetLogLevel(i_level);
        }
		
		public override void EnableConsoleOutput(bool i_enable)
		{
			Ixlevik.RpFramework.Server.Core.Log.UseConsole = i_enable;
		}
		
		internal static void GetChannelName(out string o_name)
		{
            o_name = ExecContext.CurrentContext.Channel.Name;
		}

        internal static void SetChannelName(string i_name)
        {
            ExecContext.CurrentContext.Channel.Name = i_name;
        }

        public override void GetMessageDescription(string i_id, out string o_description)
        {
            o_description = Messages.Get(i_id).Description;     
        }


        public override void EnableEvents(bool i_enable)
        {
            ExecContext ctx = ExecContext.CurrentContext;
            ctx.Channel.EnableEvents(i_enable);
        }


        void OnLogEvent(object sender, Ixlevik.RpFramework.Logging.LogEventArgs i_args)
        {       
            XPServerRemote.LogEventArgs args = new XPServerRemote.LogEventArgs();

            // The timestamp keeps month, day and 24-hour time, but no year and no fractions of a
            // second.
            args.when = i_args.When.ToString("MM/dd HH:mm:ss");
			args.traceTag = i_args.TraceTag;
            // The numeric log level maps onto eLogMessageType by value, so log levels must match
            // that enum's values. Enum.ToObject does not reject values that have no member.
            args.type = (XPServerRemote.eLogMessageType)Enum.ToObject(typeof(XPServerRemote.eLogMessageType), i_args.Level);
            args.message = i_args.Message;
            args.stackTrace = i_args.StackTrace;

            LogEvent.Invoke(args);
        }

        internal void FireReferenceChangedEvent
        ( 
            ServerObjectBase     obj,
            ServerObjectBase     referer,
            string              property,
            bool                added
        )
        {
            // Each event carries only the id of the referenced object; referer, property and added
            // are used only in the trace message.
            object[] eventArgs = new object[] { obj.objectId };
            XPChannel[] chs = XPChannel.GetChannels();
            foreach (XPChannel ch in chs)
            {
                // Only channels that registered the reference-changed event receive it; tracing
                // happens per channel, inside this check.
                if (ch.IsEventRegirstered(XPServerRemote.Server.ReferenceChangedEvent) == true)
                {
                    if (Log.TraceEnabled("TRACE_REFS"))
                    {
                        if (added)
                        {
                            Log.Trace("TRACE_REFS", "Add Reference {0}.{1}->{2}.{3} (channel {4})", referer.GetType().Name, property, obj.GetType().Name, obj.objectId, ch.Name);
                        }
                        else
                        {
                            Log.Trace("TRACE_REFS", "Del Reference {0}.{1}->{2}.{3} (channel {4})", referer.GetType().Name, property, obj.GetType().Name, obj.objectId, ch.Name);
                        }
                    }
                    ch.EmitOneEvent(XPServerRemote.Server.ReferenceChangedEvent, eventArgs);
                }
            }
        }
    }
}
