/*
 * Keeps a process-wide registry from object id to live server object and dispatches incoming
 * requests to those objects. The registry holds weak references, so registration does not keep an
 * object alive, and GetObject returns null once the object is collected. The object with the
 * server guid is held strongly in its own field instead. Process runs each request inside an
 * ExecContext for its channel: static calls are resolved from the type, and instance calls from
 * the registry, recreating an object the client still refers to when it is missing. Synchronous
 * methods run on the caller's thread; others go to a thread pool, where processAsync opens a fresh
 * context and reports failures back through the request.
 */
namespace Ixlevik.RpFramework.Server.Core
{
    using Ixlevik.RpFramework.Logging;
    using Ixlevik.RpFramework.Metaschema;
    using Ixlevik.RpFramework.Threading;
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Threading;

    public class ServerObjectBroker
    {
        private const string kTraceCallTag = "REMOTE_CALLS";
        /// <summary>
        /// Synchronized for single reads and writes; multi-step updates and enumeration also lock
        /// SyncRoot.
        /// </summary>
        private static Hashtable m_liveObjects = Hashtable.Synchronized(new Hashtable());
        private static ServerObjectBase m_testServer = null;
        private static AdaptiveThreadPool m_threadpool = new AdaptiveThreadPool();

        private ServerObjectBroker()
        {
        }

        /// <summary>
        /// Channels are updated first, then the registry under its lock. The old id is removed only
        /// if it still maps to this object. RegisterObject then stores the object under its new id,
        /// replacing any entry already there.
        /// </summary>
        internal static void ChangeObjectId(Guid i_oldId, ServerObjectBase i_object)
        {
            foreach (XPChannel channel in XPChannel.GetChannels())
            {
                channel.ChangeObjectId(i_oldId, i_object);
            }
            lock (m_liveObjects.SyncRoot)
            {
                if (ReferenceEquals(GetObject(i_oldId), i_object))
                    m_liveObjects.Remove(i_oldId);
                ServerObjectBase existing = GetObject(i_object.objectId);
                if ((existing == null) || ReferenceEquals(existing, i_object))
                {
                    m_liveObjects.Remove(i_object.objectId);
                }
                RegisterObject(i_object);
            }
        }

        /// <summary>
        /// An empty id gives null without a lookup. The server object is checked first because
        /// RegisterObject never puts it in the table.
        /// </summary>
        public static ServerObjectBase GetObject(Guid i_id)
        {
            WeakReference target = null;
            if (i_id == Guid.Empty)
            {
                return null;
            }
            if ((m_testServer != null) && (i_id == m_testServer.objectId))
            {
                return m_testServer;
            }
            target = m_liveObjects[i_id] as WeakReference;
            if (target == null)
            {
                return null;
            }
            return (target.Target as ServerObjectBase);
        }

        /// <summary>
        /// Copies under the lock so concurrent registration cannot disturb enumeration. Collected
        /// entries and targets that are not XProtocolObject are skipped.
        /// </summary>
        internal static void GetLiveObjects(XProtocolObjectSkeleton.XProtocolObjectList objList)
        {
            lock (m_liveObjects.SyncRoot)
            {
                foreach (WeakReference reference in m_liveObjects.Values)
                {
                    if (reference != null)
                    {
                        XProtocolObject item = reference.Target as XProtocolObject;
                        if (item != null)
                        {
                            objList.Add(item);
                        }
                    }
                }
            }
        }

        internal static void Process(IRequest i_request)
        {
            using (new ExecContext(i_request.Channel))
            {
                XRemoteMethod method = null;
                ServerObjectBase target = null;
                Type objectType = null;
                // An empty object id means a static call. The type is loaded by name and version,
                // and the public static GetRemoteMethodStatic on its base type, found by
                // reflection, maps the fingerprint to a method. A non-static match is refused; no
                // match falls through to the NoMatchingMethod error below.
                if (i_request.objectId == Guid.Empty)
                {
                    MethodInfo info;
                    objectType = PackageManager.GetType(i_request.objectType, i_request.version);
                    info = objectType.BaseType.GetMethod("GetRemoteMethodStatic");
                    if (info != null)
                    {
                        method = info.Invoke(null, new object[] { i_request.fingerprint }) as XRemoteMethod;
                    }
                    if ((method != null) && (method.Type != XRemoteMethod.eMethodType.kStatic))
                    {
                        throw new ServerException("Valdelin.XProtocol.ObjectNotFound", new object[] { i_request.objectId, i_request.fingerprint });
                    }
                }
                else
                {
                    ExecContext current;
                    target = GetObject(i_request.objectId);
                    if (target == null)
                    {
                        // A disposal notice for an object that is already gone is acknowledged
                        // with an empty response.
                        if (i_request.method == "_Disposed")
                        {
                            i_request.BeginResponse();
                            i_request.EndAndSendResponse();
                            return;
                        }
                        if (i_request.objectType.Length == 0)
                        {
                            throw new ServerException("Valdelin.XProtocol.ObjectNotFound", new object[] { i_request.objectId, i_request.fingerprint });
                        }
                        // The object is recreated with the client's id. ChannelWriteLock is set so
                        // locks and changes made while creating and registering it are owned by
                        // the requesting channel, which is therefore not sent change events for
                        // them. Flush releases those locks before ownership returns to the server.
                        current = ExecContext.CurrentContext;
                        current.ChannelWriteLock = true;
                        target = PackageManager.CreateObject(i_request.objectType);
                        target.SetObjectId(i_request.objectId);
                        i_request.Channel.RegisterObject(target);
                        current.Flush();
                        current.ChannelWriteLock = false;
                        Log.Warning("RPF Object resurrection: {0}, requestType={1}, fingerprint={2}", new object[] { i_request.objectType, i_request.requestType, i_request.fingerprint });
                    }
                    switch (i_request.requestType)
                    {
                        case eRequestType.kMethod:
                            method = target.GetRemoteMethod(i_request.fingerprint);
                            objectType = target.GetType();
                            break;

                        // Registration and cancellation are handled entirely by EventMatcher; no
                        // method call follows.
                        case eRequestType.kEventRegistration:
                        case eRequestType.kEventCancellation:
                            if (!target.EventMatcher(i_request))
                            {
                                throw new ServerException("Valdelin.XProtocol.NoMatchingMethod", new object[] { string.Format("{0}.{1}", i_request.objectType, i_request.fingerprint) });
                            }
                            return;

                        // Flush and prefetch replies are built while holding the object's
                        // SyncRoot, which property setters also take, so the values sent cannot
                        // change mid-reply.
                        case eRequestType.kFlush:
                            using (new Lock(target.SyncRoot))
                            {
                                i_request.ProcessFlush(target);
                                i_request.BeginResponse();
                                i_request.EndAndSendResponse();
                            }
                            return;

                        case eRequestType.kPrefetch:
                            using (new Lock(target.SyncRoot))
                            {
                                i_request.BeginResponse();
                                i_request.AddRetval(target, target.GetType());
                                i_request.EndAndSendResponse();
                            }
                            return;

                        default:
                            break;
                    }
                }
                // Reached with a null method for static calls without a match, for unmatched
                // fingerprints, and for request types not handled above.
                if (method == null)
                {
                    throw new ServerException("Valdelin.XProtocol.NoMatchingMethod", new object[] { string.Format("{0}.{1}", i_request.objectType, i_request.fingerprint) });
                }
                if (Log.TraceEnabled("REMOTE_CALLS"))
                {
                    // Guid.ToString gives 36 characters, so Substring(0x18) logs only the last 12.
                    Log.Trace("REMOTE_CALLS", "Call  : {0}|{1} {2}({3}).{4}", new object[] { i_request.requestId, objectType.Assembly.GetName().Version, objectType.Name, i_request.objectId.ToString().Substring(0x18), i_request.method });
                }
                if (method.Type == XRemoteMethod.eMethodType.kSync)
                {
                    // Exceptions from a synchronous call propagate to the caller of Process after
                    // the context has been disposed.
                    method.Method.Invoke(target, i_request);
                    if (Log.TraceEnabled("REMOTE_CALLS"))
                    {
                        Log.Trace("REMOTE_CALLS", "End s : {0}|{1} {2}({3}).{4}", new object[] { i_request.requestId, objectType.Assembly.GetName().Version, objectType.Name, i_request.objectId.ToString().Substring(0x18), i_request.method });
                    }
                }
                else
                {
                    // The current context is disposed when Process returns; the pool thread builds
                    // its own in processAsync.
                    m_threadpool.QueueUserWorkItem(new WaitCallback(ServerObjectBroker.processAsync), new AsyncCallData(i_request, target, objectType, method));
                }
            }
        }

        internal static void RegisterObject(ServerObjectBase i_object)
        {
            if (i_object.objectId == XPServerRemote.kServerGuid)
            {
                m_testServer = i_object;
            }
            else
            {
                // Indexer assignment replaces any earlier entry for the same id.
                m_liveObjects[i_object.objectId] = new WeakReference(i_object);
            }
        }

        /// <summary>
        /// Failures are caught here and returned to the requester as errors. A
        /// TargetInvocationException is unwrapped to its inner exception before it is sent.
        /// </summary>
        private static void processAsync(object stateInfo)
        {
            AsyncCallData data = (AsyncCallData)stateInfo;
            try
            {
                using (new ExecContext(data.Request.Channel))
                {
                    data.Method.Method.Invoke(data.Object, data.Request);
                    if (Log.TraceEnabled("REMOTE_CALLS"))
                    {
                        Log.Trace("REMOTE_CALLS", "End a : {0}|{1} {2}({3}).{4}", new object[] { data.Request.requestId, data.Type.Assembly.GetName().Version, data.Type.Name, data.Request.objectId.ToString().Substring(0x18), data.Request.method });
                    }
                }
            }
            catch (ServerException exception)
            {
                Log.Error(exception);
                data.Request.SendError(exception);
            }
            catch (TargetInvocationException exception2)
            {
                Log.Error(exception2);
                data.Request.SendError(ServerException.WrapSystemException(exception2.InnerException));
            }
            catch (Exception exception3)
            {
                Log.Error(exception3);
                data.Request.SendError(ServerException.WrapSystemException(exception3));
            }
        }

        /// <summary>
        /// Removes the entry only when it is empty, collected or this same object, so a different
        /// object registered under the same id is kept.
        /// </summary>
        internal static void UnregisterObject(ServerObjectBase i_object)
        {
            foreach (XPChannel channel in XPChannel.GetChannels())
            {
                channel.UnregisterObject(i_object);
            }
            lock (m_liveObjects.SyncRoot)
            {
                ServerObjectBase existing = GetObject(i_object.objectId);
                if ((existing == null) || ReferenceEquals(existing, i_object))
                {
                    m_liveObjects.Remove(i_object.objectId);
                }
            }
        }

        /// <summary>
        /// Carries the resolved request, target, type and method to the pool thread.
        /// </summary>
        private class AsyncCallData
        {
            public readonly ServerObjectBase Object;
            public readonly XRemoteMethod Method;
            public readonly IRequest Request;
            public readonly System.Type Type;

            public AsyncCallData(IRequest i_request, ServerObjectBase i_object, System.Type i_type, XRemoteMethod i_method)
            {
                this.Request = i_request;
                this.Object = i_object;
                this.Type = i_type;
                this.Method = i_method;
            }
        }
    }
}
