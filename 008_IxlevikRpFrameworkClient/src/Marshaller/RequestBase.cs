/*
 * Base for remote requests: each instance takes a unique, increasing id from a shared counter, and
 * Schedule dispatches its response. Schedule ignores responses flagged as event-cancel.
 * Synchronous requests are processed on the calling thread inside a new ClientExecContext marked
 * ProcessingSynEvent, and ordered requests are handled the same way through the overridable
 * ProcessOrdered. All other requests are queued on one shared thread pool.
 */
using System;

using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Threading;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  public abstract class RequestBase
  {
    long m_requestId;
    static long ms_idCount;

    static AdaptiveThreadPool ms_threadpool;

    public abstract Argument[] Arguments { get; }
    public abstract Type ObjectType { get; }
    public abstract Guid ObjectId { get; }
    public abstract string Target { get; }
    public abstract bool IsEvent { get; }
    public abstract bool IsEventCancel { get; set; }
    public abstract bool IsSync { get; }
    public abstract bool IsOrdered { get; }
    
    public abstract void Process(IResponse i_response);

    static RequestBase ()
    {
      ms_idCount = 0;

      ms_threadpool = new AdaptiveThreadPool();
      ms_threadpool.Name = "RPF Client ThreadPool";
    }
    public static AdaptiveThreadPool ClientThreadPool
    {
      get {
        return ms_threadpool;
      }
    }

    protected RequestBase()
    {
      // Locking on the type lets concurrent constructors get distinct ids. The counter starts at 0
      // and is pre-incremented, so the first id is 1.
      lock (typeof(RequestBase))
      {
        m_requestId = ++ms_idCount;
      }
    }

    public long RequestId
    {
      get {
        return m_requestId;
      }
    }

    /// <summary>
    /// It takes an object so it can serve as the pool callback with the response as state.
    /// Exceptions from Process are logged and not rethrown.
    /// </summary>
    public void ProcessWithError(System.Object i_response)
    {
      try
      {
        Process((IResponse)i_response);
      }
      catch (System.Exception ex)
      {
        Log.Error(ex);
      }
    }

    protected virtual void ProcessOrdered(IResponse i_response)
    {
      // The constructor binds this context to the current thread, and the using block disposes it,
      // restoring the outer context.
      ClientExecContext context = new ClientExecContext();
      context.ProcessingSynEvent = true;
      using (context)
      {
        ProcessWithError(i_response);
      }
    }

    public virtual void Schedule(IResponse i_response)
    {
      if (!i_response.IsEventCancel)
      {
        if (IsSync)
        {
          ClientExecContext context = new ClientExecContext();
          context.ProcessingSynEvent = true;
          using (context)
          {
            ProcessWithError(i_response);
          }
        }
        else
        {
          if (IsOrdered) // If ordered handle processing on current thread
          {
            ProcessOrdered(i_response);
          }
          else
          {
            // The work item runs on a pool thread without a ClientExecContext being created for
            // it.
            ClientThreadPool.QueueUserWorkItem(ProcessWithError, i_response);
          }
        }
      }
    }

  }
}
