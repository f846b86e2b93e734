using System;
using System.Threading;
using System.Diagnostics;

namespace Ixlevik.RpFramework.Server.Core
{

public class Lockable
{
	#region members
	
	/// <summary>integer used to generate the id's</summary>
	static int ms_idCount = 0;
	
	/// <summary>id of the lockable</summary>
	int m_id = -1;
	
	/// <summary>counts how many times the lock was locked</summary>
	private int m_lockCnt;

    /// <summary>
    /// internal lock object, the list operations should be atomic
    /// </summary>
    private object m_internalLock = new Object();
    private int m_ownerId = -1;
    
	/// <summary>who owns a lock</summary>
	Thread m_owner;
	
	/// <summary>stack trace of the owner</summary>
	StackTrace m_stack;
    
    const String kTRACE_DEADLOCK = "TRACE_DEADLOCK";
	#endregion
    /// <summary>
    /// Any AppSettings key that matches a static non-public field name of this class is parsed as
    /// an int and stored there. For example, DeadlockDetectionTimeoutMs=5000 sets the timeout to
    /// 5000 ms. A value that is not an int, or a field that is not an int, is logged and skipped.
    /// </summary>
    static Lockable()
    {
        DeadlockDetectionTimeoutMs = 10000;
        // retrieve all settings for this class from application configuration settings

        System.Collections.Specialized.NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;
        
        string[] allKeys = settings.AllKeys; 
        for (int index = 0; index < settings.Count; ++index)
        {
            try
            {
                System.Reflection.FieldInfo fi = typeof(Lockable).GetField(allKeys[index], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                if (fi != null)
                {
                    fi.SetValue(
                        null,
                        int.Parse(settings[index])
                    );
                    Log.Info("Lockable.{0} set to {1}", fi.Name, fi.GetValue(null));
                }
            }
            catch (Exception ex)
            {
                Log.Info("Error has been detected while processing Lockable config file settings:");
                Log.Info(ex);
            }
        }
    }
	
	/// <summary>locks an object</summary>
	public void Lock()
	{
        // Every call draws a fresh number from the shared counter, so Id reflects the most recent
        // Lock call rather than a fixed identity.
        m_id = Interlocked.Increment(ref ms_idCount);
        string actualStackTrace = null;
        string actualOwnerTrace = null;
        StackTrace lastOwnerStack = null;
        StackTrace stack = null;
        int ownerId;
        
        // Each wait is bounded by DeadlockDetectionTimeoutMs; on every timeout a warning is logged
        // and the wait restarts, so the caller never gives up and keeps blocking until the monitor
        // is free.
        while (!Monitor.TryEnter(this, DeadlockDetectionTimeoutMs))
        {
            lock (m_internalLock)
            {
                ownerId = m_ownerId;
                stack = m_stack;                                
                // The owner stack is recorded only when TRACE_DEADLOCK tracing is enabled;
                // otherwise the owning thread is suspended here so its stack can be captured.
                if (stack == null && m_owner != null) 
                {
                    stack = GetStackTrace(m_owner);
                }
            }   
            
            if (actualStackTrace == null)
            {
                // The waiter's own trace is built once per Lock call and skips two frames from the
                // top of the current stack.
                StackTrace actualStack = new StackTrace(2, true);
                actualStackTrace = ServerException.FormatStackTrace(actualStack, -1);
            }

            // Owner traces are formatted again only when a different StackTrace instance is seen,
            // so repeated timeouts against the same owner reuse the text built earlier.
            if ((object)stack != (object)lastOwnerStack)
            {
                lastOwnerStack = stack;
                if (lastOwnerStack != null) 
                {
                    actualOwnerTrace = ServerException.FormatStackTrace(lastOwnerStack, -1);                    
                }
                else
                {
                    actualOwnerTrace = null;
                }
            }
            
            if (actualOwnerTrace != null)
            {
                Log.Warning("Potential deadlock in (PID: {0}): {1}", ownerId, actualOwnerTrace);
                Log.Warning("Couldn't get lock after {0} ms '{1}(PID: {2})' from ({3}) : \n {4}", DeadlockDetectionTimeoutMs, GetType().Name, m_id, AppDomain.GetCurrentThreadId(), actualStackTrace);
            }
            else
            {
                Log.Warning("Potential deadlock in (PID: 0x????{0:x})", ownerId, (uint)ownerId);
                Log.Warning("Couldn't get lock after {0} ms '{1}(PID: 0x????{2:x})' from (0x????{3:x}) : \n {4}", DeadlockDetectionTimeoutMs, GetType().Name, (uint)m_id, (uint)AppDomain.GetCurrentThreadId(), actualStackTrace);
            }
        }        

        // This runs only after the monitor is held, so owner fields are written by the thread that
        // owns the lock; the internal lock keeps waiters from reading them half updated.
        lock (m_internalLock)
        {
            // Owner data is recorded only on the first acquisition, and reentrant calls only raise
            // the count.
            if (m_lockCnt == 0) 
            {
                if (Log.TraceEnabled(kTRACE_DEADLOCK))
                {
                    m_stack = new StackTrace(2, true);
                }
                
                m_owner = Thread.CurrentThread;
                m_ownerId = AppDomain.GetCurrentThreadId();
            }            
            
            m_lockCnt++;
        }
	}

    private static StackTrace GetStackTrace(Thread targetThread)
    {
        StackTrace stackTrace;

        ManualResetEventSlim fallbackThreadReady = new ManualResetEventSlim();
        ManualResetEventSlim exitedSafely = new ManualResetEventSlim();

        try
        {
            // we need this fallback thread to ensure we leave the target thread in a runnable state
            new Thread(() =>
            {
                fallbackThreadReady.Set();

                if (!exitedSafely.Wait(200))
                {
                    // resume on timeout
                    try
                    {
                        targetThread.Resume();
                    }
                    catch (Exception)
                    {
                    }
                }
            }).Start();

            fallbackThreadReady.Wait();   // wait for the fallback thread to start so to have the chance to resume the target thread on

            // The fallback thread resumes the target if this thread has not set exitedSafely
            // within 200 ms, so the target is not left suspended if the capture stalls or throws.
            targetThread.Suspend();

            stackTrace = null;

            try
            {
                stackTrace = new StackTrace(targetThread, true);
            }
            catch (ThreadStateException)
            {
                // ignore, we might have killed the thread
            }
            catch (NotImplementedException)
            {
                // ignore
            }

            try
            {
                targetThread.Resume();
            }
            catch (ThreadStateException)
            {
                // ignore, we might have killed the thread
            }

            return stackTrace;
        }
        finally
        {
            // Setting this on every exit path, including exceptions, lets the fallback thread
            // finish without calling Resume a second time.
            exitedSafely.Set();
        }
    }

	public int Id
	{
		get { return m_id; }
	}
	public bool TryLock()
	{
        if (!Monitor.TryEnter(this))
        {
            return false;
        }
        
        lock (m_internalLock)
        {
		    if (m_lockCnt == 0) 
		    {
            if (Log.TraceEnabled(kTRACE_DEADLOCK))
            {
                m_stack = new StackTrace(2, true);
            }

			m_owner = Thread.CurrentThread;
			m_ownerId = AppDomain.GetCurrentThreadId();
		}
		
		m_lockCnt++;
        }
        
        return true;
	}
    
    #region Public members
	/// <summary>Sets the time that should pass before considering a tread as deadlocked</summary>
	static int DeadlockDetectionTimeoutMs = 10000;

    public void Unlock()
    {
        lock (m_internalLock)
        {
            // Unlocking a lock that is not held returns quietly without calling Monitor.Exit.
            if (m_lockCnt == 0)
            {
                return;
            }

            // Only the owning thread may unlock, otherwise Monitor.Exit would throw later with the
            // counters already changed.
            if ((object)m_owner != (object)Thread.CurrentThread)
            {
                throw new InvalidOperationException("Current thread is not an owner");
            }
            m_lockCnt--;
            if (m_lockCnt == 0)
            {
                m_owner = null;
                m_stack = null;
                m_ownerId = -1;
            }
        }
        Monitor.Exit(this);
    }

    /// <summary>
    /// Returns how many times the lock was held, so FullLock can restore the same depth. For
    /// example, holding it 3 times returns 3.
    /// </summary>
    public int FullUnlock()
    {
        int i;
        int unlockCnt = 0;
        lock (m_internalLock)
        {
            // A thread that does not own the lock gets 0 and releases nothing.
            if ((object)m_owner == (object)Thread.CurrentThread)
            {
                unlockCnt = m_lockCnt;
            }
        }
        
        for (i = 0; i < unlockCnt; ++i)
        {
            Unlock();
        }
        return unlockCnt;
    }

    /// <summary>
    /// Restores the count by calling Lock again and again, so the same deadlock warnings can occur
    /// while it waits.
    /// </summary>
    public void FullLock(int i_cnt)
    {
        for (int i = 0; i < i_cnt; ++i)
        {
            Lock();
        }
    }
    #endregion
    }
/// <summary>
/// Unlock class performs unlock of the specified Lockable object. At dispose, the object will be locked back.
/// </summary>
public class Unlock : IDisposable
{
    private int m_lockCounter;
    private Lockable m_lock;

    public Unlock(Lockable i_lock)
    {
        m_lock = i_lock;
        // The count saved here is given back in Dispose, so a thread that did not own the lock
        // releases and later takes back nothing.
        m_lockCounter = m_lock.FullUnlock();
    }

    public void Dispose()
    {
        m_lock.FullLock(m_lockCounter);
    }
}
/// <summary>
/// Allocator that takes a lock from the specified lockable. The lock will be returned upon the dispose. The dispose will return the initial Lock state, i.e. the same number of locks.
/// </summary>
public class Lock: IDisposable
{
    private Lockable m_lock;

    public Lock(Lockable i_lock)
    {
        m_lock = i_lock;
        m_lock.Lock();
    }

    public void Dispose()
    {
        m_lock.Unlock();
    }
}
}
