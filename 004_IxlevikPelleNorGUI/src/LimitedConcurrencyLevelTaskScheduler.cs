using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixlevik.PelleNor.GUI
{
    /// <summary>
    /// Runs queued tasks on the thread pool, at most maxDegreeOfParallelism of them at a time; the
    /// others wait in the queue in the order they came.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        private int _runningWorkers;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _maxDegreeOfParallelism; }
        }

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_runningWorkers < _maxDegreeOfParallelism)
                {
                    ++_runningWorkers;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => runQueuedTasks(), null);
                }
            }
        }

        /// <summary>
        /// A worker takes tasks from the queue until it is empty, then ends.
        /// </summary>
        private void runQueuedTasks()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        --_runningWorkers;
                        return;
                    }
                    task = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                TryExecuteTask(task);
            }
        }

        /// <summary>
        /// Tasks run only from the queue, so the limit holds.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                return new List<Task>(_tasks);
            }
        }
    }
}
