/*
 * Provides a reentrant write lock keyed by an IWriteOwner object, held through a weak reference so
 * that a collected or disposed owner counts as free. Lock first checks state under m_dataLock: it
 * counts reentry, claims a free lock, or fails at once on a zero timeout. Otherwise it asks an
 * XPChannel holder to release the lock and then polls. Polling waits on an auto-reset event that
 * the release methods set, rechecking under m_dataLock until a deadline. Each successful Lock must
 * be matched by a ReleaseLock from the same owner. FullReleaseLock and the parameterless
 * ReleaseLock drop all nesting at once.
 */
using System;
using System.Threading;
using Ixlevik.RpFramework.Metaschema;
using System.Diagnostics;

namespace Ixlevik.RpFramework.Server.Core
{
    public abstract class WriteLockable
    {
        /// <summary>
        /// kPreexist means the caller already held the lock and the count grew. kObtained means the
        /// lock was newly taken with a count of 1. kFailed means someone else holds it, and o_owner
        /// reports who.
        /// </summary>
        public enum eLockResult { kFailed, kPreexist, kObtained };

        /// <summary>
        /// Guards m_writeOwner, m_lockCount and m_stack. It is never held while waiting on
        /// m_releaseEvent.
        /// </summary>
        object m_dataLock = new object();
        /// <summary>
        /// An auto-reset event wakes only one waiter per Set. Any other waiters notice a release
        /// only when their 500 ms wait runs out.
        /// </summary>
        AutoResetEvent m_releaseEvent = new AutoResetEvent(false);
        /// <summary>
        /// A collected owner leaves Target null, so the lock becomes free without any release call.
        /// </summary>
        WeakReference m_writeOwner = new WeakReference(null);
        private const string kTRACE_LOCK = "TRACE_WRITELOCK";
        private int m_lockCount = 0;
        /// <summary>
        /// Captured only while tracing is enabled. It stays until the next traced acquisition
        /// replaces it.
        /// </summary>
        private StackTrace m_stack = null;

        public abstract Lockable SyncRoot { get; }

        public eLockResult Lock(IWriteOwner i_writeOwner, out IWriteOwner o_owner)
        {
            // int.MaxValue milliseconds is about 24.8 days, which serves as "wait indefinitely".
            return Lock(i_writeOwner, out o_owner, int.MaxValue);
        }

        public eLockResult Lock( IWriteOwner i_writeOwner, out IWriteOwner o_owner, int i_timeout)
        {
            // Only -1 is mapped to indefinite. Another negative value, such as -5, takes the
            // waiting path with a deadline already passed, so it fails after the first 500 ms wait
            // unless the lock is freed by then.
            if (i_timeout == -1)
            {
                // -1 means wait infinitely
                i_timeout = int.MaxValue;
            }

            // A null owner would match the null Target of a free lock and be counted as reentry.
            if (i_writeOwner == null)
            {
                throw new ArgumentNullException();
            }

            lock (m_dataLock)
            {
                // This is a reference comparison, so reentry requires the very same owner object.
                if (m_writeOwner.Target == i_writeOwner)
                {
                    o_owner = i_writeOwner;
                    m_lockCount++;
                    if (Log.TraceEnabled(kTRACE_LOCK))
                    {
                        Log.Trace(kTRACE_LOCK, "'{2}' {1}: Write lock count incremented: {0} by {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, o_owner.LockOwnerId);
                    }
                    return eLockResult.kPreexist;
                }

                IWriteOwner owner = m_writeOwner.Target as IWriteOwner;
                // A disposed holder loses the lock without releasing it, and its nesting count is
                // discarded.
                if (owner == null || owner.Disposed)
                {
                    m_writeOwner.Target = i_writeOwner;
                    o_owner = i_writeOwner;
                    m_lockCount = 1;
                    if (Log.TraceEnabled(kTRACE_LOCK))
                    {
                        Log.Trace(kTRACE_LOCK, "'{2}' {1}: Write lock obtained: {0} by {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, o_owner.LockOwnerId);
                    }
                    if (Log.TraceEnabled(kTRACE_LOCK))
                    {
                        // Skipping 1 frame leaves out Lock itself. The waiting path skips 2.
                        m_stack = new StackTrace(1, true);
                    }
                    return eLockResult.kObtained;
                }
                else // someone else has the write lock to it
                {
                    // A zero timeout behaves as a try-lock that never waits.
                    if (i_timeout == 0)
                    {
                        o_owner = m_writeOwner.Target as IWriteOwner;
                        if (m_stack != null)
                        {
                            string stack = ServerException.FormatStackTrace(m_stack, -1);
                            if (Log.TraceEnabled(kTRACE_LOCK))
                            {
                                Log.Trace(kTRACE_LOCK, "'{2}' {1}: Write Locked at: {0}, current owner is {3} (*)", stack, DateTime.Now.ToLongTimeString(), this, o_owner.LockOwnerId);
                            }
                            else
                            {
                                Log.Warning("Write Locked at: {0}", stack);
                            }
                        }
                        return eLockResult.kFailed;
                    }
                    else
                    {
                        // Only XPChannel holders are asked to release. Holders of other types are
                        // simply waited for.
                        XPChannel chan = owner as XPChannel;
                        if (chan != null)
                        {
                            chan.EmitOneEvent(XPServerRemote.Server.QueryReleaseWriteLockEvent, new object[] { this, i_writeOwner.LockOwnerId });
                        }
                    }
                }
            }
            // if a thread locked this code MAY deadlock.

            DateTime now = DateTime.Now;
            DateTime til = now.AddMilliseconds(i_timeout);
            // The Unlock object spans the whole polling loop and is disposed on every return path.
            using (new Unlock(this.SyncRoot)) // avoid deadlock when owner want to release lock, it likely need this
                                         // syncroot to do something. meantime this lock opning a lock.
            {
                while (true)
                {
                    // The wait result is ignored: state is rechecked under m_dataLock whether the
                    // event fired or 500 ms passed.
                    m_releaseEvent.WaitOne(500, false);
                    lock (m_dataLock)
                    {
                        IWriteOwner owner = m_writeOwner.Target as IWriteOwner;

                        // Another thread using the same owner object may have taken the lock
                        // during the wait.
                        if (m_writeOwner.Target == i_writeOwner)
                        {
                            o_owner = i_writeOwner;
                            m_lockCount++;
                            if (Log.TraceEnabled(kTRACE_LOCK))
                            {
                                Log.Trace(kTRACE_LOCK, "'{2}' {1}: Write lock count incremented: {0} by {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, o_owner.LockOwnerId);
                            }
                            return eLockResult.kPreexist;
                        }

                        // Ownership is checked before the deadline, so a lock freed just as the
                        // deadline passes is still taken.
                        if (owner == null || owner.Disposed)
                        {
                            m_writeOwner.Target = i_writeOwner;
                            o_owner = i_writeOwner;
                            m_lockCount = 1;
                            if (Log.TraceEnabled(kTRACE_LOCK))
                            {
                                Log.Trace(kTRACE_LOCK, "'{2}' {1}: Write lock obtained: {0} by {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, o_owner.LockOwnerId);
                            }
                            if (Log.TraceEnabled(kTRACE_LOCK))
                            {
                                m_stack = new StackTrace(2, true);
                            }
                            return eLockResult.kObtained;
                        }
                        else if (DateTime.Now > til)
                        {
                            // The deadline has passed: the caller gets the current holder and
                            // kFailed.
                            o_owner = m_writeOwner.Target as IWriteOwner;
                            if (m_stack != null)
                            {
                                string stack = ServerException.FormatStackTrace(m_stack, -1);
                                if (Log.TraceEnabled(kTRACE_LOCK))
                                {
                                    Log.Trace(kTRACE_LOCK, "'{2}' {1}: Write Locked at: {0}, current owner is {3} (**)", stack, DateTime.Now.ToLongTimeString(), this, o_owner.LockOwnerId);
                                }
                                else
                                {
                                    Log.Warning("'{2}' {1}: Write Locked at: {0}", stack, DateTime.Now.ToLongTimeString(), this);
                                }
                            }
                            return eLockResult.kFailed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrements nesting for the current owner only. For example, two Lock calls give a count
        /// of 2, the first release leaves 1, and the second frees the lock and wakes one waiter.
        /// </summary>
        public void ReleaseLock(IWriteOwner i_writeOwner)
        {
            lock ( m_dataLock )
            {
                // A release from a non-owner changes nothing beyond a trace message.
                if (m_writeOwner.Target == i_writeOwner)
                {
                    m_lockCount--;
                    if (m_lockCount == 0)
                    {
                        m_writeOwner.Target = null;
                        if (Log.TraceEnabled(kTRACE_LOCK))
                        {
                            Log.Trace(kTRACE_LOCK, "'{2}' {1}: ReleaseLock released, count {0}, {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, i_writeOwner.LockOwnerId);
                        }

                        m_releaseEvent.Set();
                    }
                    else if (Log.TraceEnabled(kTRACE_LOCK))
                    {
                        Log.Trace(kTRACE_LOCK, "'{2}' {1}: ReleaseLock decremented counter, count {0}, {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, i_writeOwner.LockOwnerId);
                    }
                }
                else if (Log.TraceEnabled(kTRACE_LOCK))
                {
                    Log.Trace(kTRACE_LOCK, "'{2}' {1}: ReleaseLock did nothing, write owner is different, count {0}, {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, m_writeOwner.Target as IWriteOwner);
                }

            }
        }

        /// <summary>
        /// Drops every nested acquisition in one step, but only for the current owner.
        /// </summary>
        internal void FullReleaseLock(IWriteOwner i_writeOwner)
        {
            lock (m_dataLock)
            {
                if (m_writeOwner.Target == i_writeOwner)
                {
                    m_lockCount = 0;
                    m_writeOwner.Target = null;
                    if (Log.TraceEnabled(kTRACE_LOCK))
                    {
                        Log.Trace(kTRACE_LOCK, "'{2}' {1}: FullReleaseLock released, count {0}, {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, i_writeOwner.LockOwnerId);
                    }

                    m_releaseEvent.Set();
                }
                else if (Log.TraceEnabled(kTRACE_LOCK))
                {
                    Log.Trace(kTRACE_LOCK, "'{2}' {1}: FullReleaseLock did nothing, write owner is different, count {0}, {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, m_writeOwner.Target as IWriteOwner);
                }

            }
        }

        /// <summary>
        /// Frees the lock whoever holds it, clearing both the count and the owner.
        /// </summary>
        internal void ReleaseLock()
        {
            lock (m_dataLock)
            {
                m_lockCount = 0;
                if (Log.TraceEnabled(kTRACE_LOCK))
                {
                    Log.Trace(kTRACE_LOCK, "'{2}' {1}: internal ReleaseLock released, count {0}, {3}", m_lockCount, DateTime.Now.ToLongTimeString(), this, m_writeOwner.Target as IWriteOwner);
                }
                m_writeOwner.Target = null;
                // If no one is waiting, the event stays signalled, so the next waiter's first
                // WaitOne returns at once and it rechecks the state.
                m_releaseEvent.Set();
            }
        }
    }
}
