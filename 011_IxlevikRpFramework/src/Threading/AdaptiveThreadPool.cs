using System;
using System.Collections.Generic;
using System.Threading;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Threading
{
	/// <summary>
	/// Worker threads are started on demand by a separate creator thread and exit after sitting
	/// idle for their timeout. Threads created while the pool holds fewer than NormalThreads get
	/// the long timeout, later ones the short one.
	/// </summary>
	public class AdaptiveThreadPool
	{
		#region Nested Types

		private class PoolTask
		{
			internal readonly WaitCallback Callback;
			internal readonly object Data;
			/// <summary>
			/// Each task owns its list node, so it moves from the waiting list to the active list
			/// without a new allocation.
			/// </summary>
			internal readonly LinkedListNode<PoolTask> Node;

            internal PoolTask(WaitCallback i_callback, object i_data)
			{
				this.Callback = i_callback;
				this.Data = i_data;
				this.Node = new LinkedListNode<PoolTask>(this);
			}
		}

		private class PoolThread
		{
			private Thread m_thread;
			private AdaptiveThreadPool m_pool;
			private int m_timeout;

			internal readonly LinkedListNode<PoolThread> Node;

			public PoolThread(AdaptiveThreadPool i_pool, int i_timeout, int i_threadSize)
			{
				m_pool = i_pool;
				m_timeout = i_timeout;
				// A size of 0 uses the thread constructor without a stack size, giving the
				// platform default.
				if (i_threadSize != AdaptiveThreadPool.kDEFAULT_STACKSIZE)
				{
					m_thread = new Thread(new ThreadStart(this.Run), i_threadSize);
				}
				else
				{
					m_thread = new Thread(new ThreadStart(this.Run));
				}

				// Background threads do not keep the process alive.
				m_thread.IsBackground = true;
				m_thread.Name = m_pool.Name;
				this.Node = new LinkedListNode<PoolThread>(this);
			}

			public void Start()
			{
				m_thread.Start();
			}

			private void Run()
			{
				// The lock is held for the whole loop except while a callback runs or the thread
				// waits. Every Monitor.Exit inside must be matched by an Enter before the loop
				// continues or the lock block ends.
				lock (m_pool.m_lock)
				{
					for (; ; )
					{
						// Work
						LinkedListNode<PoolTask> item = m_pool.m_taskList.First;

						if (item != null)
						{
							m_pool.m_taskList.Remove(item);
							m_pool.m_activeTaskList.AddLast(item);
							Monitor.Exit(m_pool.m_lock);
							try
							{
								item.Value.Callback(item.Value.Data);
							}
							catch (ThreadAbortException ex)
							{
								Thread.ResetAbort();
								Log.Error(ex);
							}
							catch (Exception ex)
							{
								Log.Error(ex);
							}

							Monitor.Enter(m_pool.m_lock);
							m_pool.m_activeTaskList.Remove(item);

							// Wakes one QueueUserWorkItem caller blocked on a full queue.
							m_pool.m_taskProcessed.Set();
						}
						else
						{
							bool signal = true;
							// Idle threads are counted so ConditionForNewThread starts a new
							// thread only when queued tasks outnumber idle ones.
							m_pool.m_waitingThreads++;
							// Reset happens under the lock, so a Set from a task queued after this
							// point still wakes this thread.
							m_pool.m_taskAdded.Reset();
							bool abortRequested = false;
							Monitor.Exit(m_pool.m_lock);

							try
							{
								signal = m_pool.m_taskAdded.WaitOne(m_timeout, false);
							}
							catch (ThreadAbortException ex)
							{
								abortRequested = true;
								Thread.ResetAbort();
								Log.Error(ex);
								//bail out
							}
							finally
							{
								Monitor.Enter(m_pool.m_lock);
								m_pool.m_waitingThreads--;
							}

							if (abortRequested || (!signal && (m_pool.m_taskList.Count == 0)))
							{
								// Timeout has expired while waiting for a task, or we've been terminated.  If
								// ManualResetEvent was signaled, it's possible that the ManualResetEvent was set
								// by one of the worker threads from the QueueUserWorkItem method.  In that case,
								// since we're timeout, the room we found probably won't go to the thread.  We don't
								// really check for that, as long as we have no tasks to process and we've timed out,
								// no reason to keep waiting threads alive.
								break;	// no reason to increment here and decrement in finally
							}
						}
					}

					//clean up
					m_pool.m_threadList.Remove(Node);
				}
			}
		}

		#endregion Nested Types

		#region Static

		/// <summary>
		/// A blocked producer rechecks the queue at least this often, even if no task-processed
		/// signal arrives.
		/// </summary>
		private static int kWAIT_TIMEOUT = 5000;
		private static int kNORMAL_THREADS = 50*EnvironmentInfo.ThreadMultiplier;
		private static int kMAX_THREADS = 100*EnvironmentInfo.ThreadMultiplier;
		private static int kMAX_QUEUE = 20000;
		private static int kSHORT_TIMEOUT = 2 * 1000;
		private static int kLONG_TIMEOUT = 10 * 1000;
		private static int kDEFAULT_STACKSIZE = 0; //default

		#endregion

		#region M

		private int m_waitingThreads;
		private LinkedList<PoolTask> m_taskList = new LinkedList<PoolTask>();
		private LinkedList<PoolTask> m_activeTaskList = new LinkedList<PoolTask>();
		private LinkedList<PoolThread> m_threadList = new LinkedList<PoolThread>();
		private object m_lock = new object();
		private AutoResetEvent m_taskProcessed = new AutoResetEvent(false);
		private ManualResetEvent m_taskAdded = new ManualResetEvent(false);
		private Thread m_poolThreadsCreator = null;
		private volatile bool m_poolIsCreatingThreads = false;

		// Pool definition
		private bool m_blocking = true;
		private int m_maxTasks = kMAX_QUEUE;
		private int m_maxThreads = kMAX_THREADS;
		private int m_normalThreads = kNORMAL_THREADS;
		private int m_longTimeOut = kLONG_TIMEOUT;
		private int m_shortTimeOut = kSHORT_TIMEOUT;
		private int m_stackSize = kDEFAULT_STACKSIZE;
		private string m_name = "RPF ThreadPool";

		private AutoResetEvent m_shouldCreateNewThreads = new AutoResetEvent(false);

		#endregion

		#region Properties

		/// <summary>
        /// Gets or sets the flag that indicates if a full pool  
        /// will block new tasks until the tasks can fit or simply
        /// dump them.
		/// </summary>
		public bool Blocking
		{
			get
			{
				lock (m_lock)
				{
					return m_blocking;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_blocking = value;
				}
			}
		}

        /// <summary>
        /// Gets or sets the thread name for this pool.
        /// </summary>
        public string Name
        {
            get
            {
                lock (m_lock)
                {
                    return m_name;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_name = value;
                }
            }
        }

		/// <summary>
        /// Gets or sets the largest count of tasks waiting for
        /// thread execution. 
		/// </summary>
		public int MaxTasks
		{
			get
			{
				lock (m_lock)
				{
					return m_maxTasks;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_maxTasks = value;
				}
			}
		}

        /// <summary>
        /// Gets or sets the overall maximum of threads 
        /// in this pool.
        /// </summary>
        public int MaxThreads
        {
            get
            {
                lock (m_lock)
                {
                    return m_maxThreads;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_maxThreads = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the count of threads that will
        /// always be up and waiting for tasks.
        /// </summary>
        public int NormalThreads
        {
            get
            {
                lock (m_lock)
                {
                    return m_normalThreads;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_normalThreads = value;
                }
            }
        }

		/// <summary>
		/// Gets or sets the length of time (in milliseconds) that a 
		/// "normal" thread will wait for new tasks.
		/// </summary>
		public int NormalThreadTimeOut
		{
			get
			{
				lock (m_lock)
				{
					return m_longTimeOut;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_longTimeOut = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the length of time (in milliseconds) that an 
		/// "emergency" thread will wait for new tasks.
		/// </summary>
		public int EmergencyThreadTimeOut
		{
			get
			{
				lock (m_lock)
				{
					return m_shortTimeOut;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_shortTimeOut = value;
				}
			}
		}

        /// <summary>
        /// Gets or sets the stack size used by each thread in this pool.
        /// The default value of 0 will provide the default thread stack size.
        /// </summary>
		public int ThreadStackSize
		{
			get
			{
				lock (m_lock)
				{
					return m_stackSize;
				}
			}
			set
			{
				lock (m_lock)
				{
					m_stackSize = value;
				}
			}

		}

		#endregion

		#region Methods

		/// <summary>
		/// Queues a task-delegate to the thread pool.
		/// </summary>
		/// <param name="i_callback">The task-delegate function pointer</param>
		/// <returns></returns>
		public bool QueueUserWorkItem(WaitCallback i_callback)
		{
			return QueueUserWorkItem(i_callback, null);
		}

		/// <summary>
		/// Queues a task-delegate with an associate data object to the thread pool.
		/// </summary>
		/// <param name="i_callback">The task-delegate function pointer</param>
		/// <param name="i_data">A data object to pass to the task-delegate</param>
		/// <returns></returns>
		public bool QueueUserWorkItem(WaitCallback i_callback, object i_data)
		{
			if (i_callback == null)
			{
				throw new ArgumentNullException("i_callback");
			}

			// In blocking mode a full queue makes the caller wait for a task to finish and retry.
			// Otherwise it returns false at once.
			for (; ; )
			{
				lock (m_lock)
				{
					if (m_taskList.Count < m_maxTasks)
					{
						PoolTask task = new PoolTask(i_callback, i_data);

						m_taskList.AddLast(task.Node);

						// A manual-reset event wakes every idle worker, and they race under the
						// lock for the task.
						m_taskAdded.Set();

						if (this.ConditionForNewThread())
						{
							m_shouldCreateNewThreads.Set();
							// At most one creator thread runs at a time. The flag is set here and
							// cleared by the creator, both under m_lock.
							if (!m_poolIsCreatingThreads)
							{
								m_poolIsCreatingThreads = true;
								m_poolThreadsCreator = new Thread(CreatePoolThreads);
								m_poolThreadsCreator.Name = Name + "_PoolThreadsCreator";
								m_poolThreadsCreator.IsBackground = true;
								m_poolThreadsCreator.Start();
							}
						}

						break;
					}
					else if (!m_blocking)
					{
						return false;
					}
				}

				m_taskProcessed.WaitOne(kWAIT_TIMEOUT, false);
			}

			return true;
		}

		/// <summary>
		/// True when queued tasks outnumber idle threads and the pool is below MaxThreads. For
		/// example, 3 queued, 1 idle and 10 of 100 threads gives true. It reads the lists without
		/// locking; the callers shown hold m_lock.
		/// </summary>
		public bool ConditionForNewThread()
		{
			return (m_taskList.Count > m_waitingThreads) &&
						(m_threadList.Count < m_maxThreads);
		}

		/// <summary>
		/// Runs on the creator thread and ends after kLONG_TIMEOUT passes without a request for a
		/// new thread.
		/// </summary>
		public void CreatePoolThreads()
		{
			for (; ; )
			{
				//1. Lock
				int timeout;
				PoolThread thread;
				lock (m_lock)
				{
					// no more waiting
					while (!this.ConditionForNewThread())
					{
						bool signaled = false;
						Monitor.Exit(m_lock);
						try
						{
							signaled = m_shouldCreateNewThreads.WaitOne(kLONG_TIMEOUT, false);
						}
						finally
						{
							Monitor.Enter(m_lock);
						}
						// the "shouldCreateNewThreads.WaitOne" waits up to the long timeout
						// so several consecutive tasks will allow us to create new threads
						// when needed, without needing to make a new look-up in the thread list

						if (!signaled)
						{
							m_poolIsCreatingThreads = false;
							return;
						}
					}
					// Clears requests that piled up while the condition was being met, so one
					// creation pass answers them all.
					m_shouldCreateNewThreads.Reset();
				}
				//2. unlock
				//3. create thread

				timeout = m_threadList.Count < m_normalThreads ? m_longTimeOut : m_shortTimeOut;

				thread = new PoolThread(this, timeout, m_stackSize);

				//4. Lock
				lock (m_lock)
				{
					// Added to the list before Start, so it is counted against MaxThreads and its
					// own removal on exit finds the node.
					m_threadList.AddLast(thread.Node);
				} //Unlock

				thread.Start();
			}
		}

		#endregion
	}
}
