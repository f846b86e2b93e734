/*
 * Keeps a per-thread chain of execution contexts. Creating or binding a context makes it the
 * thread's current one and remembers the previous context, and Dispose restores that previous one.
 * Each context carries a remote-call timeout (−1 by default) and, when cancelable, a list of wait
 * handles. Cancelling sets every registered handle so that blocked waits wake up, and registering
 * after cancellation throws. One lock, shared by all contexts, guards the cancellation state.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Ixlevik.RpFramework.Client
{
  public class ClientExecContext : IDisposable {

    ClientExecContext m_prev = null;

    /// <summary>
    /// ThreadStatic gives each thread its own current context, starting as null.
    /// </summary>
    [ThreadStatic]
    static ClientExecContext ms_instance = null;
    static object ms_lock = new object();

    public ClientExecContext ()
    {
      RemoteCallTimeOut = -1;

      BindToCurrentThread();
    }

    public ClientExecContext (bool delayed)
    {
      RemoteCallTimeOut = -1;

      if (!delayed)
      {
        BindToCurrentThread();
      }
    }

    public void BindToCurrentThread ()
    {
      // Without this guard, rebinding the current context would set m_prev to itself, and Dispose
      // could not restore the outer context.
      if (ms_instance != this)
      {
        m_prev = ms_instance;
        ms_instance = this;
        // The nested context inherits ProcessingSynEvent from the context it hides.
        if (m_prev != null)
          ProcessingSynEvent = m_prev.ProcessingSynEvent;
      }
    }

    public static ClientExecContext CurrentContext
    {
      get { return ms_instance; }
    }

    public int RemoteCallTimeOut { get; set; }

    public bool ProcessingSynEvent { get; set; }

    //---------------------------- State management members --------------------

    List<EventWaitHandle> m_currentEvents;
    bool m_cancelable = false;
    bool m_cancelled = false;

    public bool Cancelable {
      get {
        return m_cancelable;
      }
      set {
        lock (ms_lock) {
          m_cancelable = value;
          // Turning Cancelable on creates the handle list. Turning it off empties the list and
          // drops it, forgetting every registered wait.
          if (value && m_currentEvents == null)
            m_currentEvents = new List<EventWaitHandle> ();
          if (! value && m_currentEvents != null) {
            m_currentEvents.Clear ();
            m_currentEvents = null;
          }
        }
      }
    }
    public bool IsCancelled {
      get {
        return m_cancelled;
      }
    }

    public void SetCancelled ()
    {
      // On a non-cancelable context this does nothing, so IsCancelled stays false.
      if (! Cancelable)
        return;

      lock (ms_lock) {
        m_cancelled = true;
        foreach (EventWaitHandle evnt in m_currentEvents)
          evnt.Set ();
      }
    }

    public void ResetCancelled ()
    {
      if (! Cancelable)
        return;
      m_cancelled = false;
    }

    public void RegisterRemoteWait (EventWaitHandle evnt)
    {
      if (! Cancelable)
        return;
      lock (ms_lock) {
        // The check runs inside the same lock as SetCancelled, so a handle is either rejected here
        // or set by SetCancelled.
        if (IsCancelled)
          throw new System.OperationCanceledException ("RPF remote calls are cancelled");
        m_currentEvents.Add (evnt);
      }
    }
    public void UnregisterRemoteWait (EventWaitHandle evnt)
    {
      if (! Cancelable)
        return;
      lock (ms_lock) {
        m_currentEvents.Remove (evnt);
      }
    }

    //-------------------------------------------------------------------------

    public void Dispose ()
    {
      // This restores whatever was current at bind time. A delayed context that was never bound
      // has m_prev null, so the thread is left with no current context.
      ms_instance = m_prev;
    }
  } // ClientExecContext class
}
