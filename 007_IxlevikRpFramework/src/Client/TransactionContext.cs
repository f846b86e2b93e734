using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Client.XmlMarshaller;
using Ixlevik.RpFramework.stubs;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Logging;


namespace Ixlevik.RpFramework.Client
{

  /// <summary>
  /// TransactionContext class.
  /// </summary>
  public class TransactionContext : ITransactionContext, IBinder
  {
    /// <summary>
    /// Fixed id of the server root proxy. Both init paths fetch XPServerRemote under this id, so it
    /// is also the cache key for m_testServer.
    /// </summary>
    Guid                kServerGuid = new Guid("2C378DEC-CE2C-442c-8E73-06D047C4D2CB");
    XPServerRemote      m_testServer;
    XPSession           m_session;
    IMarshaller         m_marshaller;
    const string        kInprocessHost = "inprocess";
    /// <summary>
    /// Maps object id to a WeakReference of its proxy. A proxy can be collected while its entry
    /// remains, so every reader checks Target for null.
    /// </summary>
    Hashtable           m_dataProxyMap = new Hashtable();
    /// <summary>
    /// m_managedDataLock serializes whole flushes. m_dataLock guards only the proxy map, the
    /// pending lists and the marshaller field, and is held briefly. FlushAll takes this lock first
    /// and m_dataLock second; taking them in the other order elsewhere could deadlock.
    /// </summary>
    internal object     m_managedDataLock = new object();
    object              m_dataLock = new object();
    ArrayList           m_newObjects  = new ArrayList();
    ArrayList           m_changedObjects  = new ArrayList();
    /// <summary>
    /// Starts at 1 for the creator. IncRefCount adds holders, and Close tears down only when the
    /// count reaches zero.
    /// </summary>
    int                 m_refCount = 1;
    const string        kServerInstantiate = "ms_serverInstantiate";
    const string        kServerClassVersion = "ms_serverClassVersion";
    const string        kErrorClosed = "TransactionContext is closed";
    const string        kErrorOpened = "TransactionContext already open";
    internal const string kTraceDataSync = "TRACE_SYNC";
    eMarshallerType     m_marshallerType = eMarshallerType.kDefault;
    bool                m_skipWriteLocking = false;
    bool                m_skipClassVersions = false;
    bool                m_explicitPrefetch = false;
    int                 m_port;
    string              m_host;
    Exception           m_closeException;
    bool                m_referenceChangeEventSubscribed = false;
    int                 m_writeTimeOut = 30000;
    /// <summary>
    /// -1 means server calls wait without limit.
    /// </summary>
    int                 m_remoteCallTimeOut = -1;
    string              m_name = string.Empty;
    long                m_connectionTimeout = SocksClientSocket.GetConnectionTimeout();

    /// <summary>
    /// Occurs when a protocol object change without message, for example exception
    /// on flush.
    /// </summary>
    public event FlushErrorHandler FlushErrorEvent;

    /// <summary>Event invoked when closed.</summary>
    public event OnClosedEventHandler OnClosedEvent;

    /// <summary>
    /// Event trigged when an IXProtocol property changed
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler ObjectChanged;

    /// <summary>
    /// Trigged before flush is called
    /// </summary>
    public event System.Action<TransactionContext> BeforeFlushEvent;

    /// <summary>
    /// REmoved, use RPF log
    /// </summary>
    [Obsolete("Replaced with RPF logging. Use TRACE_SYNC")]
    public eLogLevel LogLevel {
      get { return 0; }
      set {}
    }

    /// <summary>
    /// REmoved, use RPF log
    /// </summary>
    [Obsolete("Replaced with RPF logging. Use TRACE_SYNC")]
    public TextWriter LogWriter {
      get { return Console.Out; }
      set {}
    }

    /// <summary>
    /// Gets the session for this context.
    /// </summary>
    /// <value>The session for this context.</value>
    public XPSession Session
    {
      get { return m_session; }
      set { m_session = value; }
    }

    /// <summary>
    /// Timeout for marshalling write and read operations.
    /// </summary>
    public int WriteTimeOut
    {
      get {return m_writeTimeOut;}
      set {m_writeTimeOut = value;}
    }

    /// <summary>
    /// Timeout in seconds for server operations. Negative value will cause to wait forever.
    /// This can be overrided by CurrentRemoteCallTimeOut.
    /// </summary>
    public int RemoteCallTimeOut
    {
      get {return m_remoteCallTimeOut;}
      set {m_remoteCallTimeOut = value;}
    }

    /// <summary>
    /// Timeout in seconds for server connection
    /// </summary>
    public long ConnectionTimeout
    {
      get {return m_connectionTimeout;}
      set {m_connectionTimeout = value;}
    }

    /// <summary>
    /// Timeout in seconds for the current server operations.
    /// Can be changed in ClientExecContext.
    /// </summary>
    public int CurrentRemoteCallTimeOut
    {
      get
      {
        // The ClientExecContext value wins unless it is -1. For example, context 5000 and exec
        // context -1 gives 5000; exec context 200 gives 200.
        int ret = RemoteCallTimeOut;
        ClientExecContext execContext = ClientExecContext.CurrentContext;
        if (execContext != null)
        {
          if (execContext.RemoteCallTimeOut != -1)
            ret = execContext.RemoteCallTimeOut;
        }

        return ret;
      }
    }

    /// <summary>
    /// Gets or sets the name for this channel.
    /// </summary>
    /// <value>The name for this channel.</value>
    public string Name
    {
      get { return m_name; }
      set
      {
        // Every set also registers the name with XPServerRemote for this context.
        m_name = value;
        XPServerRemote.SetChannelName(m_name, this);
      }
    }

    /// <summary>
    /// Marshaller to use
    /// </summary>
    public eMarshallerType MarshallerType
    {
      get { return m_marshallerType; }
      set
      {
        // The marshaller is built from this type in init, so the type is frozen once a marshaller
        // exists.
        if (value != m_marshallerType && m_marshaller != null)
          throw new System.InvalidOperationException("Cannot change marshaler type on the fly");

        m_marshallerType = value;
      }
    }

    /// <summary>
    /// Don't take server write lock for current chanell
    /// </summary>
    public bool DontTakeWriteLock
    {
      get { return m_skipWriteLocking; }
      set { m_skipWriteLocking = value; }
    }

    /// <summary>
    /// Don't try to sync class versions at startup
    /// </summary>
    public bool DontSyncClassVersions
    {
      get { return m_skipClassVersions; }
      set { m_skipClassVersions = value; }
    }

    /// <summary>
    /// Do not auto prefetch new object. Caller must call Prefetch to get property values
    /// </summary>
    public bool ExplicitPrefetch
    {
      get { return m_explicitPrefetch; }
      set { m_explicitPrefetch = value; }
    }

    /// <summary>
    /// Is this context closed for RPF calls
    /// </summary>
    public bool Closed
    {
      get
      {
        lock (m_dataLock)
        {
          // Closed means only that the marshaller is null. Close clears it under the same lock.
          return m_marshaller == null;
        }  
      }
    }

    /// <summary>
    /// Port number for this context
    /// </summary>
    public int Port
    {
      get { return m_port; }
    }

    /// <summary>
    /// Hostname for this context
    /// </summary>
    public string HostName
    {
      get { return m_host; }
    }

    /// <summary>
    /// ROOT of the protocol object model
    /// </summary>
    public XPServerRemote XPServerRemote
    {
      get { return m_testServer; }
    }

    #region Constructors
    /// <summary>
    /// Create a non-inited TransactionContext. Caller MUST call Init.
    /// See TransactionFactory
    /// </summary>
    public TransactionContext()
    {
      // Only this constructor registers with the factory, which is what the heartbeat timer
      // enumerates. The internal constructors do not register.
      TransactionFactory.Factory.RegisterContext(this);
    }

    internal TransactionContext(bool empty)
    {
    }

    internal TransactionContext(Socket i_workSocket)
    {
      init(i_workSocket);
    }

    #endregion Constructors

    #region Public methods
    /// <summary>
    /// Init a non-inited context created with TransactionContext()
    /// </summary>
    /// <param name="i_hostname"></param>
    /// <param name="i_port"></param>
    /// <param name="i_user"></param>
    /// <param name="i_password"></param>
    /// <param name="i_name"></param>
    /// <param name="i_application"></param>
    public void Init(string i_hostname,
                     int    i_port,
                     string i_user,
                     string i_password,
                     string i_name,
                     string i_application)
    {
      // The connection and root proxy must exist before the session is created. CreateSession
      // fills m_session by ref.
      init(i_hostname,
        i_port);
      m_testServer.CreateSession(
        i_user,
        i_password,
        i_name,
        i_application,
        ref m_session);
    }

    public void Init(string i_hostname,
                     int    i_port,
                     Guid   i_sessionId)
    {
      init(i_hostname,
        i_port);
      // Attaches to an existing session id. The session proxy is then built locally from that id.
      m_testServer.AttachSession(i_sessionId);
      m_session = XPSession._Create(this, i_sessionId);
    }

    internal void IncRefCount()
    {
      lock (m_dataLock)
        m_refCount++;
    }

    /// <summary>
    /// Deletes the current connection.
    /// </summary>
    public void Close()
    {
      // The marshaller is taken out under the lock and closed outside it, so Close and
      // OnClosedEvent do not run while m_dataLock is held.
      IMarshaller closeMarshall = null;

      lock (m_dataLock)
      {
        // Each call drops one reference. Only the call that finds a non-null marshaller does the
        // teardown, so OnClosedEvent fires once.
        m_refCount--;
        if (m_refCount <= 0)
        {
          // An in-process context closing is logged as a warning, with an exception built to carry
          // the context name.
          if (this.MarshallerType == eMarshallerType.kInprocess)
          {
            Exception e = new Exception($"Inprocess RPF context {Name} closed");
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            Log.Warning(e);
          }
          if (m_marshaller != null)
          {
            closeMarshall = m_marshaller;
            m_session = null;
            m_dataProxyMap.Clear();
            m_marshaller = null;
          }
        }
      }

      // make sure all the waiters in send are signlaled
      if (closeMarshall != null)
      {
        closeMarshall.Close();
        TransactionFactory.Factory.RemoveTransactionContext(this);

        if (OnClosedEvent != null)
          OnClosedEvent(this, m_closeException);
      }
    }

    /// <summary>
    /// Should only be called by marshaller
    /// </summary>
    public void OnAsyncClose(Exception ex)
    {
      // Forces the count to zero so the teardown runs regardless of other holders.
      m_closeException = ex;
      m_refCount = 0;
      Close();
    }

    /// <summary>
    /// Prefetch and sync all stale objects.
    /// </summary>
    public void PrefetchAll()
    {
      // Stale objects are gathered under the lock and prefetched outside it, because prefetch
      // talks to the server and takes m_dataLock again.
      ArrayList list = new ArrayList();
      lock(m_dataLock)
      {
        if (m_marshaller == null)
          throw new InvalidOperationException(kErrorClosed);

        foreach (DictionaryEntry de in m_dataProxyMap)
        {
          WeakReference w = (WeakReference)de.Value;
          ClientObjectBase co = w.Target as ClientObjectBase;
          if (co != null && co._Stale)
            list.Add(co);
        }
      }

      foreach (ClientObjectBase obj in list)
      {
        obj._Prefetch();
      }
    }

    /// <summary>
    /// Invalidate all aquired objects (by prefetch or by server result)
    /// </summary>
    public void InvalidateAll()
    {
      lock(m_dataLock)
      {
        if (m_marshaller == null)
          throw new InvalidOperationException(kErrorClosed);

        foreach (DictionaryEntry de in m_dataProxyMap)
        {
          WeakReference w = (WeakReference)de.Value;
          ClientObjectBase co = w.Target as ClientObjectBase;
          if (co != null)
            co._Invalidate();
        }
      }
    }

    /// <summary>
    /// Temporary lock prefetch is deprecated!
    /// </summary>
    public IDisposable TemporaryLockPrefetch(object source, System.Action<object, List<ClientObjectBase>> onUpdated)
    {
      // Always returns null; callers must accept null.
      return null;
    }
 
    /// <summary>
    /// Flush all NEW objects and changed objects to the server
    /// </summary>
    /// <param name="i_request"></param>
    /// <param name="i_noFlush"></param>
    public void QueueRequest(RequestBase i_request, bool i_noFlush)
    {
      IMarshaller marshaller;
      lock (m_dataLock)
      {
        marshaller = m_marshaller;
      }

      // On a closed context, event and event-cancel requests are dropped silently; every other
      // request throws.
      if (marshaller == null)
      {
        if (i_request.IsEvent || i_request.IsEventCancel)
          return;

        throw new InvalidOperationException(kErrorClosed);
      }

      if (!i_noFlush)
      {
        // Pending new and changed objects are sent first so the server sees them before the
        // request. A FlushErrorEvent handler returning true swallows the error. Finding the
        // request's object may itself contact the server.
        ClientException ex = FlushAll(CurrentRemoteCallTimeOut);
        if(ex != null && !OnFushError(FindObject(i_request.ObjectId), ex))
          throw ex;
      }

      marshaller.Send(i_request);
    }

    public async Task<object[]> QueueRequestAsync(RequestBase i_request, bool i_noFlush)
    {
      IMarshaller marshaller;
      lock (m_dataLock)
      {
        marshaller = m_marshaller;
      }

      if (marshaller == null)
      {
        if (i_request.IsEvent || i_request.IsEventCancel)
          return new object[0];

        throw new InvalidOperationException(kErrorClosed);
      }

      if (!i_noFlush)
      {
       // FlushAllAsync only completes a zero delay, so no pending objects are sent on this path.
       await FlushAllAsync(CurrentRemoteCallTimeOut);
      }

      return await (Task<object[]>)marshaller.SendAsync(i_request);
    }

    /// <summary>
    /// Flush all new object modifications to server
    /// </summary>
    public void SyncAll()
    {
      // -1 makes each flush wait without limit.
      SyncAllWait(-1);
    }

    /// <summary>
    /// Flush all new object modifications to server
    /// </summary>
    /// <returns>flush result</returns>
    public bool SyncAllWait(int i_waitMs)
    {
      // Any collected flush error is thrown, so the method only ever returns true.
      ClientException ex = FlushAll(i_waitMs);

      if (ex != null)
        throw ex;

      return true;
    }

    /// <summary>
    /// Return a new or cashed proxy object
    /// </summary>
    /// <param name="i_type">class</param>
    /// <param name="i_objectId">id</param>
    /// <returns></returns>
    public ClientObjectBase CreateOrGetObject(Type i_type, Guid i_objectId)
    {
      // The first lookup runs without holding the lock across construction, and the constructor
      // runs outside the lock.
      ClientObjectBase obj = GetObjectFromCache(i_objectId);

      if (obj == null)
      {
        ConstructorInfo[] constructors;
        Type[] types = new Type[2];
        types[0] = typeof (ITransactionContext);
        types[1] = typeof (Guid);
        // Proxy types must have exactly one instance constructor, invoked with (this, id). Only
        // the count is checked, not the signature.
        constructors = i_type.GetConstructors(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        if (constructors.Length == 0)
          throw new ClientException("Unable obtain constructor for: " + i_type.Name);

        if (constructors.Length > 1)
          throw new ClientException("Too many constructors for: " + i_type.Name);

        ClientObjectBase tempObj = (ClientObjectBase)constructors[0].Invoke(new object[] { this, i_objectId });

        // The id is looked up again under the lock. If another thread inserted first, its proxy is
        // returned and tempObj is dropped, so each id keeps one proxy.
        lock (m_dataLock)
        {
          // rece condition between dfferent threads in cache lookup, search again
          obj = GetObjectFromCache(i_objectId);
          if (obj == null)
            m_dataProxyMap[i_objectId] = (obj = tempObj).GetWeakReference();
        }
      }

      return obj;
    }

    /// <summary>
    /// Contact the server on the new object
    /// </summary>
    public ClientObjectBase FindObject(Guid i_objectId)
    {
      // The cast requires any cached proxy to be an XProtocolObject.
      XProtocolObject xpObj = (XProtocolObject)GetObjectFromCache(i_objectId);

      if (xpObj == null)
      {
        // A RemoteException is swallowed, so an id unknown to the server yields null.
        try
        {
            // Try to find object on server
            XPServerRemote.GetObject(i_objectId, false, ref xpObj, this);
        }
        catch (RemoteException)
        {
          // Most common error is that i_objectId do not exists on the server
        }
      }

      return xpObj;
    }

    /// <summary>
    /// Find an object in the cache
    /// </summary>
    /// <param name="i_objectId"></param>
    /// <returns></returns>
    public ClientObjectBase GetObjectFromCache(Guid i_objectId)
    {
      XProtocolObject result = null;

      lock (m_dataLock)
      {
        // A missing id and a collected target both give null.
        WeakReference weakRef = (WeakReference)m_dataProxyMap[i_objectId];
        if (weakRef != null)
          result = (XProtocolObject)weakRef.Target;
      }

      return result;
    }

    /// <summary>
    /// Loads the server plug-in.
    /// </summary>
    /// <param name="i_path">The library path.</param>
    public void LoadServerPlugin(string i_path)
    {
      m_testServer.AddPlugin(i_path);
    }

    /// <summary>
    /// Sync the server class versions
    /// </summary>
    public void SyncServerClassMetadata()
    {
      // Throws when syncing is disabled rather than skipping silently.
      if (DontSyncClassVersions)
        throw new InvalidOperationException("Sync class meta-schema disabled by DontSyncClassVersions");

      XProtocolObject.ClassVersionList list = null;
      // The list is passed as null and filled by the callee.
      XProtocolObject._GetClassVersionList(ref list, this);
      for (int i = 0; i < list.Count; i++)
      {
        setVersionInfo(list[i].name, list[i].version, list[i].serverInstantiate);
      }
    }

    /// <summary>
    /// Create a new child object for an already opened session
    /// </summary>
    /// <param name="i_type"></param>
    /// <returns>new XProtocolObject. Use FlushAll to flush all created objects to server</returns>
    public ClientObjectBase CreateNewObject(Type i_type)
    {
      // Uses a fresh random id. The proxy is cached before its state is set.
      ClientObjectBase obj = CreateOrGetObject(i_type, Guid.NewGuid());

      FieldInfo fi = i_type.GetField(kServerInstantiate, BindingFlags.NonPublic |
         BindingFlags.Public | BindingFlags.Static);

      // Types whose static ms_serverInstantiate is true are created on the server at once: pending
      // objects are flushed, a flush error is passed to FlushErrorEvent or thrown, then the object
      // is fetched. Other types are marked new and sent on the next flush.
      if (fi != null && (bool)fi.GetValue(null))
      {
        // Inline instantiation, always request new
        ClientException ex = FlushAll(CurrentRemoteCallTimeOut); // object must be created first
        if (ex != null && !OnFushError(obj, ex))
          throw ex;
        obj._Prefetch();
      }
      else
      {
        obj._SetNewState();
      }

      return obj;
    }

    private bool OnFushError(IRemoteObject i_object, ClientException i_error )
    {
      // With no handler this returns false, so the caller throws.
      return FlushErrorEvent != null && FlushErrorEvent(i_object as ClientObjectBase, i_error);
    }
    
    /// <summary>
    /// Get a IRemoteObject by class and ID. Overload IBinder.GetObject
    /// </summary>
    /// <param name="i_type">.NET Class Type</param>
    /// <param name="i_id">Object ID to look for</param>
    /// <returns>An IRemoteObject</returns>
    public IRemoteObject GetObject(Type i_type, Guid i_id)
    {
      return (IRemoteObject)CreateOrGetObject(i_type, i_id);
    }

    internal string GetTypeName(Type i_type)
    {
      return TransactionFactory.Factory.GetTypeName(i_type);
    }

    /// <summary>
    /// Get .Net type from IDL type
    /// </summary>
    /// <param name="i_type">IDL type name</param>
    /// <returns>.Net Type</returns>
    public Type GetType(string i_type)
    {
      return TransactionFactory.Factory.GetType(i_type);
    }

    internal async Task FlushAllAsync(int i_typeout)
    {
      // Only yields; nothing is sent.
      await Task.Delay(0);
    }

    private void FireFlushEvent()
    {
      var tmp = BeforeFlushEvent;
      if (tmp != null)
        tmp(this);
    }

    internal ClientException FlushAll(int i_typeout)
    {
      // BeforeFlushEvent fires before the pending lists are taken, so changes a handler makes are
      // included in this flush.
      FireFlushEvent();

      lock (m_managedDataLock)
      {
        ClientObjectBase[] flushObjects;
        IMarshaller marshaller;

        lock (m_dataLock)
        {
          if (m_marshaller == null)
            throw new InvalidOperationException(kErrorClosed);

          marshaller = m_marshaller;
          // The pending lists are snapshotted and cleared under the lock, new objects first and
          // changed objects after. Objects added during the send go to the next flush.
          flushObjects = new ClientObjectBase[m_newObjects.Count + m_changedObjects.Count];
          m_newObjects.CopyTo(flushObjects);
          m_changedObjects.CopyTo(flushObjects, m_newObjects.Count);
          m_newObjects.Clear();
          m_changedObjects.Clear();
        }

        ArrayList waitObjects = new ArrayList();
        ArrayList changeObjects = new ArrayList();

        foreach (ClientObjectBase changed in flushObjects)
        {
          if (Log.TraceEnabled(kTraceDataSync))
            Log.Trace(kTraceDataSync, "Cln Flush data {0}:{1}", changed.GetType().Name, changed._ObjectId);

          // Change sets for all objects are built before any is sent.
          changeObjects.Add(changed.GetChangeSet());
        }

        foreach (RemoteObjectChangeSet obj in changeObjects)
        {
          // Insert(0) reverses the order, so replies are awaited last-sent first. Each WaitOne
          // gets the full timeout, so the total wait can reach count × timeout.
          waitObjects.Insert(0, marshaller.Flush(obj));
        }

        ClientException         flushError = null;
        foreach (IWaitable obj in waitObjects)
        {
          obj.WaitOne(i_typeout);
          if (obj.Error != null)
          {
            // The first error is returned, with the messages and traces of later errors appended
            // to it.
            if (flushError == null)
              flushError = obj.Error;
            else
            {
              flushError.AddMessage(obj.Error.Message);
              flushError.AddTrace(obj.Error.StackTrace);
            }
          }
        }

        return flushError;
      }
    }

    internal void RemoveObject(Guid i_objectId)
    {
      lock (m_dataLock)
      {
        WeakReference wr = (WeakReference)m_dataProxyMap[i_objectId];
        // The entry is removed only if its target was collected, so a live proxy for the id stays
        // cached.
        if (wr != null && wr.Target == null)
          m_dataProxyMap.Remove(i_objectId);
      }
    }

    internal void AddNewObject(ClientObjectBase i_obj)
    {
      lock (m_dataLock)
      {
        m_newObjects.Add(i_obj);
      }
    }

    internal void AddChangedObject(ClientObjectBase i_obj)
    {
      lock (m_dataLock)
      {
        this.m_changedObjects.Add(i_obj);
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Check if there are any event listeners, reduce calls to FirePropertyChange
    /// </summary>
    /// <returns></returns>
    internal bool HasPropertyChangeEvent()
    {
      return ObjectChanged != null;
    }

    internal void FirePropertyChange(ClientObjectBase i_obj, string i_propertyName)
    {
      if (ObjectChanged != null)
        ObjectChanged(i_obj, new PropertyChangedEventArgs(i_propertyName));
    }

    /// <summary>
    /// For now handle this here since is so specialized
    /// </summary>
    internal void EnsureReferenceChangeEventSubscribed()
    {
      if (!m_referenceChangeEventSubscribed)
      {
        // The flag makes the subscription happen once per context.
        m_referenceChangeEventSubscribed = true;
        XPServerRemote.ReferenceChangedEvent += OnReferenceChangedEvent;
      }
    }

    private void OnReferenceChangedEvent(Guid i_objectId, ClientException i_exception)
    {
      // Notifications that carry an error are ignored.
      if (i_exception != null)
        return;

      XProtocolObject obj = (XProtocolObject)GetObjectFromCache(i_objectId);

      if (obj != null)
      {
        Log.Trace("TRACE_REFS", "References Dirty - {0}:{1}", obj.GetType().Name, obj._ObjectId);  
        obj.ServerReferencesChanged();
      }
      else
      {
        Log.Trace("TRACE_REFS", "Not found References Dirty {0}", i_objectId);  
      }
    }

    internal void Prefetch(ClientObjectBase i_obj, bool i_deep)
    {
      if (Log.TraceEnabled(kTraceDataSync))
        Log.Trace(kTraceDataSync, "Cln Fetch data {0}:{1}", i_obj.GetType().Name, i_obj._ObjectId);

      IMarshaller marshaller;
      lock (m_dataLock)
      {
        if (m_marshaller == null)
          throw new InvalidOperationException(kErrorClosed);

        marshaller = m_marshaller;
      }

      marshaller.Prefetch((IRemoteObject)i_obj, i_deep);
    }
  
    private void setVersionInfo(string i_name, int i_version, bool i_serverInstantiate)
    {
      Type type = TransactionFactory.Factory.GetType(i_name, false);
      // Unknown type names are skipped on socket marshallers; only the in-process marshaller
      // throws.
      if (type != null) // falls if i used IXSequenceList vs IXSequenceListOld switches
      {
        FieldInfo fi = type.GetField(kServerInstantiate, BindingFlags.NonPublic |
          BindingFlags.Public | BindingFlags.Static);

        if (fi != null)
        {
          // These are static fields, so they are shared by every context in the process and the
          // last sync wins.
          fi.SetValue(null, i_serverInstantiate);
        }

        fi = type.GetField(kServerClassVersion, BindingFlags.NonPublic |
          BindingFlags.Public | BindingFlags.Static);

        if (fi != null)
          fi.SetValue(null, i_version);
      }
      else if (m_marshaller is Client.MemMarshaller.Marshaller)
      {
        throw new ClientException(string.Format("Unknown type {0} (were the client stubs loaded properly?)", i_name));
      }
    }

    /// <summary>
    /// Do the actual init
    /// </summary>
    /// <param name="i_hostname"></param>
    /// <param name="i_port"></param>
    void init(string i_hostname,
              int i_port)
    {
      lock (m_dataLock)
      {
        m_port = i_port;
        m_host = i_hostname;

        // Host and port are stored before the checks. A closed context keeps m_testServer, so it
        // cannot be reopened.
        if (m_marshaller != null)
          throw new System.InvalidOperationException(kErrorOpened);

        if (m_testServer != null)
          throw new System.InvalidOperationException("TransactionContext was openned and closed. Create new TransactionContext");

        IMarshaller marshaller;

        // The host "inprocess" selects the in-memory marshaller whatever MarshallerType says.
        // Other hosts use compressed XML only when it is requested, so kDefault resolves to the
        // zero-terminated stream.
        if (i_hostname == kInprocessHost)
        {
          marshaller = new Client.MemMarshaller.Marshaller(this);
          m_marshallerType = eMarshallerType.kInprocess;
        }
        else
        {
          if (MarshallerType == eMarshallerType.kXmlCompressedStream)
          {
            marshaller = new XmlMarshaller.Marshaller(this, true);
            m_marshallerType = eMarshallerType.kXmlCompressedStream;
          }
          else
          {
            marshaller = new XmlMarshaller.Marshaller(this, false);
            m_marshallerType = eMarshallerType.kXmlZeroTerminatedStream;
          }
        }

        // m_marshaller is set only after Open returns, so a failed Open leaves the context
        // unopened.
        marshaller.Open(i_hostname, i_port, ConnectionTimeout);
        m_marshaller = marshaller;
      }

      // The root proxy is fetched after the lock is released; the calls below go through the
      // marshaller.
      m_testServer = (XPServerRemote)CreateOrGetObject(typeof (XPServerRemote), kServerGuid);

      if (!this.DontSyncClassVersions)
      {
        XProtocolObject.ClassVersionList list = new XProtocolObject.ClassVersionList();

        XProtocolObject._GetClassVersionList(ref list, this);
        for (int i = 0; i < list.Count; i++)
        {
          setVersionInfo(list[i].name, list[i].version, list[i].serverInstantiate);
        }
      }

      XPServerRemote.GetChannelName(ref m_name, this);
      // Subscribed last, after the version sync and the channel-name lookup.
      m_testServer.InvalidateObjectEvent += onInvalidateObject;
    }

    void init(Socket i_soc)
    {
      lock (m_dataLock)
      {
        // An accepted socket always uses the uncompressed XML marshaller, and m_marshallerType is
        // left unchanged.
        XmlMarshaller.Marshaller marshaller = new XmlMarshaller.Marshaller(this, false);
        marshaller.Open(i_soc);
        m_marshaller = marshaller;
      }

      m_testServer = (XPServerRemote)CreateOrGetObject(typeof (XPServerRemote), kServerGuid);
      XProtocolObject.ClassVersionList list = new XProtocolObject.ClassVersionList();

      if (!this.DontSyncClassVersions)
      {
        XProtocolObject._GetClassVersionList(ref list, this);
        for (int i = 0; i < list.Count; i++)
        {
          setVersionInfo(list[i].name, list[i].version, list[i].serverInstantiate);
        }
      }

      XPServerRemote.GetChannelName(ref m_name, this);
      m_testServer.InvalidateObjectEvent += onInvalidateObject;
    }

    private void onInvalidateObject(Guid i_objectId, ClientException i_exception)
    {
      if (i_exception != null)
        return;

      WeakReference weakRef = null;

      // Only the lookup happens under the lock; the invalidation runs outside it.
      lock (m_dataLock)
      {
        weakRef = (WeakReference)m_dataProxyMap[i_objectId];
      }

      if (weakRef != null)
      {
        ClientObjectBase cob = weakRef.Target as ClientObjectBase;
        if (cob != null)
        {
          if (Log.TraceEnabled(kTraceDataSync))
            Log.Trace(kTraceDataSync, "Cln Invalidate {0}:{1}", cob.GetType().Name, cob._ObjectId);

          cob._Invalidate();
        }
      }
    }

    internal const string kTraceHeartbeat = "TRACE_HEARTBEAT";
    const int kHeartbeatInterval = 30000;
    bool m_heartbeatSent = false;

    /// <summary>
    /// One static timer every 30000 ms serves every registered context.
    /// </summary>
    static Timer ms_HeartbeatTimer = new Timer(OnHeartbeat, null, kHeartbeatInterval, kHeartbeatInterval);

    static void OnHeartbeat(object state)
    {
      ITransactionContext[] trs = TransactionFactory.Factory.GetAllTransactionContexts();
      // The cast requires every registered context to be a TransactionContext.
      foreach (TransactionContext tc in trs)
      {
        if (tc.MarshallerType != eMarshallerType.kInprocess && !tc.Closed)
        {
          try
          {
            // At most one heartbeat is outstanding per context. Until a reply clears the flag, no
            // further heartbeat is sent to it.
            if (!tc.m_heartbeatSent)
            {
              Log.Trace(kTraceHeartbeat, "Send heartbeat to {0}", tc.HostName);
              XPSession.Heartbeat(tc.OnHeartbeatReceived, tc);
              tc.m_heartbeatSent = true;
            }
          }
          catch (Exception e)
          {
            Log.Error(e);
          }
        }
      }
    }

    void OnHeartbeatReceived(object[] i_argv, ClientException i_exception)
    {
      Log.Trace(kTraceHeartbeat, "Recv heartbeat from {0}", HostName);
      // The flag is cleared even when the reply carries an exception.
      m_heartbeatSent = false;
    }

    #endregion Private methods
  }
}
