using System.Collections.Generic;
using System.Threading;
using Ixlevik.RpFramework.Threading;
using Xunit;

namespace Tests.RpFramework
{
    public class ThreadingTests
    {
        [Fact]
        public void IdleWorkersWokenForOneTaskStayInThePool()
        {
            AdaptiveThreadPool pool = new AdaptiveThreadPool();
            HashSet<Thread> workers = RunTogether(pool, 2);
            Assert.Equal(2, workers.Count);
            Thread.Sleep(300);
            // One task wakes both idle workers; the one that finds no task goes back to waiting.
            pool.QueueUserWorkItem(i_data => { });
            Thread.Sleep(300);
            Assert.All(workers, i_worker => Assert.True(i_worker.IsAlive));
        }

        /// <summary>Runs tasks that wait for each other, so each takes a worker of its own, and gives the workers.</summary>
        private static HashSet<Thread> RunTogether(AdaptiveThreadPool i_pool, int i_count)
        {
            HashSet<Thread> workers = new HashSet<Thread>();
            CountdownEvent started = new CountdownEvent(i_count);
            CountdownEvent done = new CountdownEvent(i_count);
            ManualResetEvent release = new ManualResetEvent(false);
            for (int i = 0; i < i_count; i++)
            {
                i_pool.QueueUserWorkItem(i_data =>
                {
                    lock (workers)
                        workers.Add(Thread.CurrentThread);
                    started.Signal();
                    release.WaitOne();
                    done.Signal();
                });
            }
            Assert.True(started.Wait(10000));
            release.Set();
            Assert.True(done.Wait(10000));
            return workers;
        }
    }
}
