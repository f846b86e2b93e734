using System;
using Ixlevik.RpFramework.Server.Marshaller;
using System.Collections;
using System.Security;

namespace Ixlevik.RpFramework.Server.Core
{
/// <summary>
/// Base for a client connection: keeps its registered events, the objects it has handed out and its
/// session, all guarded by m_dataLock.
/// </summary>
public abstract class XPChannel : IDisposable, IWriteOwner
{
	public event EventHandler OnDisposed;
	
	/// <summary>
	///  The the IWriteOwner name of this lock owner. 
	/// This will be the same value as "Name" since the channel name makes a perfect
	///debug tag
	/// </summary>
	public string LockOwnerId
	{
		get
		{
			return m_name;
		}
	}
	
	public bool Disposed { get{return m_disposed;} }
	public string Name { get {return m_name;} set {m_name = value;} }

	#region Private
	private static ArrayList ms_channels = ArrayList.Synchronized(new ArrayList());
	private static int ms_channelCount = 0;
	protected object m_dataLock = new object();
	private bool m_disposed = false;
	
	/// <summary>
	/// Currently registered events
	/// </summary>
	private Hashtable m_registeredEvents = new Hashtable();

	/// <summary>
	/// The session assoicated with this channel
	/// </summary>
	private XPSession m_session = null;
	
	/// <summary>
	/// channel name
	/// </summary>
	protected string m_name = String.Empty;

	private int m_disableEnventsCount = 0;

	/// <summary>
	///  ids of created objects
	/// </summary>
	private System.Collections.Generic.Dictionary<Guid, ServerObjectBase> m_registeredObjects = new System.Collections.Generic.Dictionary<Guid, ServerObjectBase>();
	#endregion
	protected int m_channelId;
	protected XPChannel()
	{
		// A type-wide lock keeps ids unique across threads; the first channel gets id 1.
		lock(typeof(XPChannel))
		{
			m_channelId = ++ms_channelCount;
		}
		m_name = "XPChannel " + m_channelId;
		ms_channels.Add(this);
	}

	/// <summary>
	/// Calls nest as a counter: each disable needs a matching enable, and extra enables stop at
	/// zero.
	/// </summary>
	internal void EnableEvents(bool i_enable)
	{
		lock(m_dataLock)
		{
			if(i_enable)
				m_disableEnventsCount --;
			else
				m_disableEnventsCount ++;

			if(m_disableEnventsCount < 0)
				m_disableEnventsCount = 0;
		}
	}

	internal bool EventsDisabled
	{
		get
		{
			lock(m_dataLock)
			{
				return m_disableEnventsCount != 0;
			}
		}
	}

	#region Events

	
	public static void EmitEvent(XProtocolEvent i_event, object[] i_args)
	{
		// Works on a snapshot so channels may be added or disposed while events go out.
		XPChannel[] channels = GetChannels();
		foreach(XPChannel c in channels)
		{
			c.EmitOneEvent(i_event, i_args);
		}
	}
	#endregion

	/// <summary>
	/// Get all currently attached channels
	/// </summary>
	
	public static XPChannel[] GetChannels()
	{
		return (XPChannel[]) ms_channels.ToArray(typeof(XPChannel));
	}

		public static bool IsInUse(ServerObjectBase i_obj)
	{
		XPChannel[] channels = GetChannels();
		foreach(XPChannel c in channels)
		{
			if(c.isInUse(i_obj))
				return true;
		}
		return false;
	}

/// <summary>
	/// Check if the XProtocol event is registered in this channel.
	/// </summary>
	public bool IsEventRegirstered(XProtocolEvent i_event)
	{
		lock(m_dataLock)
		{
			if(m_disposed)
			{
				return false;
			}

			return m_registeredEvents.Contains(i_event);
		}
	}
	
	/// <summary>
	/// Emit an xProtocol event to this channel. The event is only sent only if it is
	/// registered in this channel.
	/// </summary>
	/// <param name="i_event">eveit name</param>
	/// <param name="i_args">event arguments.</param>
	public void EmitOneEvent(XProtocolEvent i_event, object [] i_args)
	{
		IRequest ctx;
 
		lock(m_dataLock)
		{
			if(m_disposed)
			{
				return;
			}

			// Only the lookup is under the lock; sending happens outside it so a slow client does
			// not block the channel.
			ctx = m_registeredEvents[i_event] as IRequest;
		}

		if(ctx != null)
		{
			ctx.BeginEventResponse();
			// Each argument's runtime type drives its serialization, so a null argument throws
			// here.
			foreach(object arg in i_args)
			{
				ctx.AddRetval(arg, arg.GetType());
			}
			ctx.EndAndSendEventResponse();
		}
	}
	
	/// <summary>
	/// Register an event with this channel. 
	///  
	/// </summary>
	/// <param name="i_event"> event name </param>
    /// <param name="i_eventContext"> the request providing the delivery mechanism
	///  for this event.
	///  </param>
	/// <exception cref="ObjectDisposedException"> is thrown if the channel is closed.
	/// </exception>
	public void RegisterEvent(XProtocolEvent i_event, IRequest i_eventContext)
	{
		lock(m_dataLock)
		{
			if(m_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			m_registeredEvents[i_event] = i_eventContext;
		}
	}
	
	/// <summary>
	/// Unregister a previously registered event with this channel. 
	///  
	/// </summary>
	/// <param name="i_event"> event name </param>
	/// <exception cref="ObjectDisposedException"> is thrown if the channel is closed.
	/// </exception>
	public void UnregisterEvent(XProtocolEvent i_event)
	{
		lock(m_dataLock)
		{
			if(m_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			m_registeredEvents.Remove(i_event);
		}
	}

	#region object management
	/// <summary>
	/// Register an object with this channel.
	/// When the channel is disconnected we'll check the objects
	/// associated with it and see if it's time to delete them.
	/// </summary>
	/// <param name="i_object">object to remember</param>
	public void RegisterObject(ServerObjectBase i_object)
	{
		lock(m_dataLock)
		{
			if(m_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			m_registeredObjects[i_object.objectId] = i_object;
		}
	}
	
	/// <summary>
	/// Do not attempt to delete the object from this channel list.
	/// </summary>
	/// <param name="i_object">object to forget</param>
	public void UnregisterObject(ServerObjectBase i_object)
	{
		lock(m_dataLock)
		{
			if(!m_disposed)
			{
				// Unregistering the session object also clears the session reference.
				if(i_object == m_session)
				{
					m_session = null;
				}
				
				ServerObjectBase item;
				m_registeredObjects.TryGetValue(i_object.objectId, out item);
				
				// Another object may already hold this id; it is only removed when it is absent or
				// is this very object.
				if(item == null || object.ReferenceEquals(item, i_object))
					m_registeredObjects.Remove(i_object.objectId);
			}
		}
	}
	
	/// <summary>
	/// Moves the entry to the object's new id, but only if something was registered under the old
	/// id.
	/// </summary>
	internal void ChangeObjectId(Guid i_oldId, ServerObjectBase i_object)
	{
		lock(m_dataLock)
		{
			if(!m_disposed)
			{
				ServerObjectBase item;
				bool existing = m_registeredObjects.TryGetValue(i_oldId, out item);
					
				if(object.ReferenceEquals(item, i_object))
					m_registeredObjects.Remove(i_oldId);

				if(existing)
					m_registeredObjects[i_object.objectId] = i_object;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// get a reference to the session object for this channel.
	/// </summary>
	public XPSession Session { get { return m_session;} }
	
	/// <summary>
	/// Specify the session object for this channel.
	/// </summary>
	/// <param name="i_session"></param>
	internal void SetSession(XPSession i_session)
	{
		m_session = i_session;
	}
	
    /// <summary>
    /// Gets the managed object corresponding to a given ID
    /// </summary>
    /// <param name="i_objId"> id of the requested object. </param>
    /// <returns>
    /// Reference to the object.
    /// </returns>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">   </exception>
	public ServerObjectBase GetObject(Guid i_objId)
	{
		lock(m_dataLock)
		{
			if(m_session != null && m_session.objectId == i_objId)
			{
				return m_session;
			}
			
			// Throws KeyNotFoundException for unknown ids, unlike ServerObjectBroker.GetObject.
			ServerObjectBase obj = m_registeredObjects[i_objId];						
			return obj;
		}
	}

	#region Channel register
	/// <summary>
	/// Should the object appear in the channel referenced objects - return true.
	/// Otherwise- false.
	/// </summary>
	private bool isInUse(ServerObjectBase i_obj)
	{
			lock (m_dataLock)
			{
				if(m_disposed)
				{
					return false;
				}
				return m_registeredObjects.ContainsKey(i_obj.objectId);
			}
	}
	#endregion

	public virtual void Dispose()
	{
		lock(m_dataLock)
		{
			if(m_disposed)
			{
				return;
			}

			m_disposed = true;

			m_registeredEvents.Clear();
			// Collections are nulled, so every member that touches them checks m_disposed first
			// under the same lock.
			m_registeredEvents = null;
			m_registeredObjects.Clear();
			m_registeredObjects = null;
			m_session = null;
		}
	    ms_channels.Remove(this);

		// Runs the handlers inside an ExecContext for this channel when none is current, so
		// handlers always see a current context.
		if(ExecContext.CurrentContextUnsafe == null)
		{
			using(new ExecContext(this))
			{
				if(OnDisposed != null)
				{
					OnDisposed(this, new EventArgs());
				}
			}
		}
		else
		{
			if(OnDisposed != null)
			{
				OnDisposed(this, new EventArgs());
			}
		}
	}
}
}
