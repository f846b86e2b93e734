/*
 * Runs arbitrary delegates in the background through one shared instance, whose task factory is
 * bound to a scheduler that allows at most 20 tasks at once. AddTask wraps each delegate and its
 * arguments in a task started with the shared cancellation token, and discards the returned task.
 */
using System;
using System.Threading.Tasks;
using Ixlevik.PelleNor.ClientProxy;
using Ixlevik.PelleNor.Interfaces;
using System.Threading;

namespace Ixlevik.PelleNor.GUI
{
    public class AsyncLicenseManager
    {
        #region private members
        private const int MAX_CONCURENT_TASKS = 20;
        private static AsyncLicenseManager _instance;
        private LimitedConcurrencyLevelTaskScheduler _taskScheduler;
        private TaskFactory _taskFactory;
        /// <summary>
        /// Cancelling this source stops queued tasks that have not yet begun; it does not interrupt
        /// delegates already running.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource;
        #endregion

        #region singleton methods
        public static AsyncLicenseManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AsyncLicenseManager();
            }
            return _instance;
        }
        #endregion

        #region constructor
        private AsyncLicenseManager()
        {
            _taskScheduler = new LimitedConcurrencyLevelTaskScheduler(MAX_CONCURENT_TASKS);
            _taskFactory = new TaskFactory(_taskScheduler);
            _cancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        #region public methods
        public void AddTask(Delegate func, params object[] param)
        {
            // DynamicInvoke spreads param as the delegate's arguments, and its return value (null
            // for void delegates) becomes the task result.
            _taskFactory.StartNew<object>(() => func.DynamicInvoke(param), _cancellationTokenSource.Token);
        }
        #endregion
    }
}
