/*
 * Describes one outgoing remote invocation: the target type, object id and method or event name,
 * plus the arguments it carries and how its reply is delivered. The target object and its context
 * are held through weak references, so a pending request does not keep either of them alive.
 * Process turns a response into an object array for the callback. ProcessOrdered hands the
 * response to the target object, or queues the request again on its context when there is no
 * target object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.Client
{
	public class Request : RequestBase
	{
		Type m_objectType;
		/// <summary>
		/// Weak reference obtained from the client object, read back through TargetObject.
		/// </summary>
		WeakReference m_objectRef;
		WeakReference m_contextRef;
		ArgumentsCallback m_callBack;
		string m_methodName;
		List<Argument> m_argumentList = new List<Argument>();
		/// <summary>
		/// Array cached on first read of Arguments; AddArg calls made after that read are not
		/// reflected in it.
		/// </summary>
		Argument[] m_arguments = null;
		bool m_event;
		bool m_cancelEvent;
		bool m_sync;
		bool m_ordered;
		Guid m_id = Guid.Empty;

		public override Argument[] Arguments
		{
			get
			{
				if (m_arguments == null)
					m_arguments = m_argumentList.ToArray();
				return m_arguments;
			}
		}

		public override bool IsSync
		{
			// A request with no callback counts as synchronous whatever was passed to the
			// constructor.
			get { return m_callBack == null || m_sync; }
		}

		public override bool IsOrdered
		{
			get { return m_ordered; }
		}

		public override bool IsEvent
		{
			get { return m_event; }
		}

		public override bool IsEventCancel
		{
			get { return m_cancelEvent; }
			set { m_cancelEvent = value; }
		}

		public override Type ObjectType
		{
			get { return m_objectType; }
		}

        TransactionContext Context
	    {
            get
            {
                TransactionContext ans = null;
                // Returns null when there was no object, as with the type-based constructors, or
                // when it has been collected.
                if (m_contextRef != null)
                    ans = m_contextRef.Target as TransactionContext;
                return ans;
            }
	    }

        ClientObjectBase TargetObject
	    {
            get
            {
                ClientObjectBase ans = null;
                if (m_objectRef != null)
                    ans = m_objectRef.Target as ClientObjectBase;
                return ans;
            }
	    }

		public override Guid ObjectId
		{
			get { return m_id; }
		}

		public override string Target
		{
			get { return m_methodName; }
		}

		public ArgumentsCallback Callback
		{
			get { return m_callBack; }
			set { m_callBack = value; }
		}

		public Request(IRemoteObject i_obj, string i_method)
		{
			m_objectType = i_obj.GetType();
			var cso = (ClientObjectBase)i_obj;
			m_objectRef = cso.GetWeakReference();
			m_contextRef = new WeakReference(cso._Context);
			m_methodName = i_method;
			m_id = i_obj._ObjectId;
		}

		public Request(IRemoteObject i_obj, string i_method, bool i_sync)
		{
			m_objectType = i_obj.GetType();
			var cso = (ClientObjectBase)i_obj;
			m_objectRef = cso.GetWeakReference();
			m_contextRef = new WeakReference(cso._Context);
			m_methodName = i_method;
			m_sync = i_sync;
			m_id = i_obj._ObjectId;
		}

		/// <summary>
		/// Type-only requests have no object, context or id; ObjectId stays Guid.Empty.
		/// </summary>
		public Request(Type i_type, string i_method)
		{
			m_objectType = i_type;
			m_methodName = i_method;
		}

		public Request(Type i_type, string i_method, bool i_sync)
		{
			m_objectType = i_type;
			m_methodName = i_method;
			m_sync = i_sync;
		}

        /// <summary>
        /// Builds an event request; the register flag is stored as IsEventCancel and the request is
        /// never ordered.
        /// </summary>
        public Request(IRemoteObject i_obj, string i_event, bool i_register, bool i_sync)
		{
			m_objectType = i_obj.GetType();
            var cso = (ClientObjectBase) i_obj;
            m_objectRef = cso.GetWeakReference();
            m_contextRef = new WeakReference(cso._Context);
			m_methodName = i_event;
			m_event = true;
			m_cancelEvent = i_register;
			m_sync = i_sync;
			m_id = i_obj._ObjectId;
		}

        public Request(ClientObjectBase i_obj, string i_event, bool i_register, bool i_sync, bool i_ordered)
        {
            m_objectType = i_obj.GetType();
            m_objectRef = i_obj.GetWeakReference();
            m_contextRef = new WeakReference(i_obj._Context);
            m_methodName = i_event;
            m_event = true;
            m_cancelEvent = i_register;
            m_sync = i_sync;
            m_ordered = i_ordered;
            m_id = i_obj._ObjectId;
        }
		

		/// <summary>
		/// Builds one placeholder value per declared argument, so that event callbacks always
		/// receive an array of the expected size. Strings become empty, byte arrays empty, remote
		/// objects and value sequences null, and other types a new instance, for example 0 for an
		/// int. A type that cannot be created is logged and left as null.
		/// </summary>
		private object[] GetNullArguments()
		{
			ArrayList al = new ArrayList();
			foreach (Argument a in Arguments)
			{
				Type t = a.Type;
				object o = null;
				try
				{
					if (t == typeof(string))
						o = String.Empty;
					else if (t == typeof(byte[]))
						o = new byte[] { };
					else if (typeof(IRemoteObject).IsAssignableFrom(t))
						o = null;
		            else if(typeof(MultiValue.MVValueSequence).IsAssignableFrom(t))
		                o = null;
					else
						o = Activator.CreateInstance(t);
				}
				catch (Exception e)
				{
					Ixlevik.RpFramework.Logging.Log.Error(e);
				}

                al.Add(o);
			}
			return al.ToArray();
		}

		public override void Process(IResponse i_response)
		{
			if (m_callBack != null)
			{
				// On error, event callbacks receive the placeholder array while other callbacks
				// receive null arguments.
				if (i_response.Error != null)
				{
					if (IsEvent)
						m_callBack(GetNullArguments(), i_response.Error);
					else
						m_callBack(null, i_response.Error);
				}
				else
				{
					// The values are copied in the order of the response's arguments, which is the
					// order the callback indexes them.
					Argument[] args = i_response.Arguments;
					object[] arg = new object[args.Length];
					int index = 0;
					foreach (Argument p in args)
						arg[index++] = p.Value;
					m_callBack(arg, null);
				}
			}
		}

		public void AddArg(object i_value, Type i_sysType, eArgumentDirection i_direction)
		{
			m_argumentList.Add(new Argument(i_value, i_sysType, i_direction));
		}

		/// <summary>
		/// Writes the error or each non-null argument to the console.
		/// </summary>
		private static void DefaultCallback(object[] i_argv, ClientException i_ex)
		{
			if (i_ex != null)
			{
				Console.WriteLine(i_ex.ToString());
			}
			else
			{
				foreach (object o in i_argv)
					if (o != null)
						Console.WriteLine(o.ToString());
			}
		}

        protected override void ProcessOrdered(IResponse i_response)
        {
            var target = TargetObject;
            // Without a target object the request is marked through IsEventCancel and queued again
            // on its context; with no context either, the request cannot be processed.
            if (target == null) // static call... from static proxies
            {
                // re-queue this request on the static context
                var context = Context;
                if (context == null)
                    throw new InvalidOperationException("Static ordered operation is not supported!");
                IsEventCancel = true;
                context.QueueRequest(this, true);
            }
            else
                target.ProcessOrdered(this, i_response);
        }
    }
}
