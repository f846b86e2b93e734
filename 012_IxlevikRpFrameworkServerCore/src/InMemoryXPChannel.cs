/*
 * Runs requests from a client library in the same process. Process queues each ISrvRequest under
 * m_dataLock and signals m_dataReady, and a background thread started by Open drains the queue,
 * wrapping each request in an InMemoryRequest and passing it to ServerObjectBroker.Process. Open
 * can also start the XPServer on a port, in which case Close stops it again. Dispose sets the
 * event under the lock so the worker wakes, sees Disposed and exits. The proxy methods resolve or
 * create server objects by id and copy client-side property changes onto them by reflection.
 */
using System;
using Ixlevik.RpFramework.Server.Marshaller;
using System.Collections;
using System.Reflection;
using System.Threading;
using MultiValue;

namespace Ixlevik.RpFramework.Server.Core
{
/// <summary>
/// This is a protocol for in-memory protcol between server and client library that live 
/// in the same process.
/// <para>
/// </para>
/// The protocol provides minimal serialization in order to allow us to test serialization proxy
/// objects.
/// </summary>
public class InMemoryXPChannel : XPChannel, ISrvMarshaller
{
	#region Private
	Thread m_processingThread;
	AutoResetEvent m_dataReady = new AutoResetEvent(false);
	ResponseCallback m_callback;
	Queue m_queue = new Queue();
	
	/// <summary>
	/// run the server - do we own the XPServer instance?
	/// </summary>
	bool m_runServer;
	#endregion
	
	public InMemoryXPChannel()
	{
		m_name = "In Memory XPChannel " + m_channelId;
		XPServerRemote dummy = XPServerRemote.Server;
	}
	
	public IDisposable CreateExecContext()
	{
		return new ExecContext(this);
	}

	public void Open(Int32 i_port, ResponseCallback i_callback)
	{
		XPServer srv = XPServer.Instance;
		// A port of -1 skips starting the server; m_runServer records whether Close must stop it.
		if(i_port != -1)
		{
			srv.Start(i_port, true);
			m_runServer = true;
		}
		m_callback = i_callback;
		m_processingThread = new Thread(new ThreadStart(run));
		m_processingThread.IsBackground = true;
		m_processingThread.Name = "Inprocess communication channel thread";
		m_processingThread.Start();
	}
	
	public void Close()
	{
		if(m_runServer)
		{
			XPServer.Instance.Stop();
		}
		Dispose();
	}
	
	public override void Dispose()
	{
		if(!Disposed)
		{
			base.Dispose();
			lock(m_dataLock)
			{
				// Signalled after base.Dispose has set Disposed, so a worker waiting in run wakes
				// up, sees the flag and returns.
				m_dataReady.Set();
			}
		}
	}
	
	public void Process(ISrvRequest i_request)
	{
		lock(m_dataLock)
		{
			// Requests that arrive after disposal are dropped without error.
			if(!Disposed)
			{
				m_queue.Enqueue(i_request);
				// An AutoResetEvent wakes the worker once even if several requests were queued,
				// which is why run drains the whole queue before waiting again.
				m_dataReady.Set();
			}
		}
	}

	#region Proxy API
	public void Prefetch(ISrvRemoteObject obj)
	{
		if(Log.TraceEnabled("TRACE_SYNC"))
			Log.Trace("TRACE_SYNC", "Srv Fetch data {0}:{1}", obj.GetType().Name, obj.objectId);
	}
	
	public ISrvRemoteObject GetObject(Guid i_objectId, string i_type)
	{
		ServerObjectBase obj = ServerObjectBroker.GetObject(i_objectId);
		if(obj == null)
		{
			// The id is unknown to the broker, so the object is created from the type name, given
			// the client's id, and registered with the current channel so later lookups find it.
			ExecContext ctx = ExecContext.CurrentContext;
			Assert.Verify(ctx.Channel != null);
			ctx.ChannelWriteLock = true;
			obj = PackageManager.CreateObject(i_type);
			obj.SetObjectId(i_objectId);
			ctx.Channel.RegisterObject(obj);
			//We need to flush, clients might be waiting
			//until we send some data to signal end of call.
			ctx.Flush();
			ctx.ChannelWriteLock = false;
		}
		return obj;
	}
	
	public void ApplyChanges(ServerObjectChangeSet i_changes)
	{
		if(Log.TraceEnabled("TRACE_SYNC"))
			Log.Trace("TRACE_SYNC", "Srv Flush data {0}:{1}", i_changes.Object.GetType().Name, i_changes.Object.objectId);

		ServerObjectBase obj = (ServerObjectBase) i_changes.Object;
		// The object's SyncRoot is held for the whole apply, including the failure path and the
		// final flush.
		using(new Lock(obj.SyncRoot))
		{
		ExecContext ctx = ExecContext.CurrentContext;		
		try
		{
			ctx.ChannelWriteLock = true;
			ctx.DelayEvents = true;
			
			//Give a chance (base class implementation ) check if the object is
			//allowed to return properties without being locked.
			ctx.ReportChangedByClient(obj);
			
			setChanges(obj, i_changes.Changes);
			ctx.ChannelWriteLock = false;
		}
		catch
		{
			// On failure the channel emits ExecContext.ChangeEvent with the object id, and the
			// exception is then rethrown.
			object[] args = {obj.objectId};
			ctx.Channel.EmitOneEvent(ExecContext.ChangeEvent, args);
			//We let ctx.Flush report the errors.
			throw;
		}
		finally
		{
			ctx.ChannelWriteLock = false;
			// Whether the apply succeeded or failed, this channel's locks on the object are fully
			// released and the context is flushed.
			obj.FullReleaseLock(ctx.Channel);
			ctx.Flush();
		}
		} //lock
	}
		
	/// <summary>
	/// Copies each change onto the property of the same name, converting by property type.
	/// Primitives and strings go through Convert.ChangeType and enums through Enum.ToObject.
	/// Sequences, interfaces and server objects are taken as given, and lists are rebuilt in place.
	/// Unknown property names and unhandled types are skipped. The value is written back only when
	/// the property has a setter.
	/// </summary>
	private void setChanges(ServerObjectBase i_obj, ServerObjectChange[] i_changes)
	{
		Type type = i_obj.GetType();
		
		foreach(ServerObjectChange change in i_changes)
		{
			PropertyInfo pi = type.GetProperty(change.PropertyName);
			if(pi != null)
			{
				object data = pi.GetValue(i_obj, null);
				if(pi.PropertyType.IsPrimitive || typeof(string) == pi.PropertyType)
				{
					// For example, an int property receiving the string "5" gets 5.
					data = Convert.ChangeType(change.Value, pi.PropertyType);
				}
				else if(typeof(MVValueSequence).IsAssignableFrom(pi.PropertyType))
				{
					data = change.Value;
				}
				else if(typeof(Enum).IsAssignableFrom(pi.PropertyType))
				{
					data = Enum.ToObject(pi.PropertyType, change.Value);
				}
				else if(pi.PropertyType.IsInterface || typeof(ServerObjectBase).IsAssignableFrom(pi.PropertyType))
				{
					data = change.Value;
				}
				else if(typeof(PropertyObjectList).IsAssignableFrom(pi.PropertyType))
				{
					// Objects in the old list but absent from newObjects stay in tableCopy and are
					// removed through list.Remove, while objects not in the old list go into
					// tableNew. Example: old [A,B] and new [B,C] removes A, then rebuilds the list
					// with B added directly to InternalList and C added through list.Add.
					ISrvRemoteObject [] newObjects = (ISrvRemoteObject []) change.Value;
					PropertyObjectList list = (PropertyObjectList) data;
					
					//Handle objects that are in the list and not in the change list
					Hashtable tableCopy = new Hashtable();
					Hashtable tableNew = new Hashtable();
					
					foreach(ServerObjectBase obj in list)
					{
						tableCopy[obj] = obj;
					}
					
					foreach(ISrvRemoteObject obj in newObjects)
					{
						if(tableCopy.Contains(obj))
						{
							tableCopy.Remove(obj);
						}
						else
						{
							tableNew[obj] = obj;
						}
					}
					
					//Remove temporary objects
					foreach(DictionaryEntry entry in tableCopy)
					{
						list.Remove((ServerObjectBase) entry.Key);
					}
					
					//Replace with the new objects
					list.InternalList.Clear();
					foreach(ISrvRemoteObject passedObj in newObjects)
					{
						if(tableNew[passedObj] != null)
						{
							list.Add((ServerObjectBase) passedObj);
						}
						else
						{
							list.InternalList.Add(passedObj);
						}
					}
				}
				else if(typeof(IList).IsAssignableFrom(pi.PropertyType))
				{
					IList dstList = (IList) data;
					IList srcList = (IList) change.Value;
					// Other lists are cleared and refilled in the order given by the change value.
					dstList.Clear();
					foreach(object var in srcList)
					{
						dstList.Add(var);
					}
					
					//Flush the changes, since they were performed in
					//disable events mode and they were not commited.
					if(dstList is PropertyStringList)
						if(!ExecContext.CurrentContext.DisableEvents)
							((PropertyStringList)dstList).FireListChangedEvent(
								new System.ComponentModel.ListChangedEventArgs(
								System.ComponentModel.ListChangedType.Reset,0));
				}
				else
				{
					// Property types not handled above are left untouched.
					continue;
				}
				if(pi.CanWrite)
				{
					pi.SetValue(i_obj, data, null);
				}
			}
		}
	}
	
	
	#endregion
	
	internal ResponseCallback Callback {get{return m_callback;}}
	
	#region SXPRunner methods
	private void run()
	{
		while(true)
		{
			// Blocks until Process queues a request or Dispose signals shutdown.
			m_dataReady.WaitOne();
			if(Disposed)
			{
				return;
			}
			while(true)
			{
				ISrvRequest request = null;
				
				lock(m_dataLock)
				{
					if(Disposed)
					{
						return;
					}
					
					if(m_queue.Count == 0)
					{
						break;
					}
					
					// The request is dequeued under the lock but processed outside it, so Process
					// can keep queueing while a request runs.
					request = m_queue.Dequeue() as ISrvRequest;
				}
				InMemoryRequest ctx = null;
				try
				{
					ctx = new InMemoryRequest(this, request);
					ServerObjectBroker.Process(ctx);
				}
				catch(ServerException e)
				{
					Log.Error(e);
					// ctx is null only when the InMemoryRequest constructor itself threw; in that
					// case the error is only logged.
					if(ctx != null)
					{
						ctx.SendError(e);
					}
				}
				catch(TargetInvocationException tie)
				{
					Log.Error(tie);
					if(ctx != null)
					{
						ctx.SendError(ServerException.WrapSystemException(tie.InnerException));
					}
				}
				catch(Exception e)
				{
					Log.Error(e);
					if(ctx != null)
					{
						ctx.SendError(ServerException.WrapSystemException(e));
					}
				}
			}
		}
	}
	#endregion
};
}
