/*
 * Exercises ThreadManager, ActionQueue and ConcurrentId across threads. Reset events hold a worker
 * open, so the manager's counts can be read while a tagged process is still running. The
 * ActionQueue test holds lockThreadTrackers to force the moment when a worker is ending just as
 * new work arrives. ConcurrentId is checked for unique ids under Parallel.For and for wrapping
 * past ulong.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Defiance;
using Xunit;

namespace Defiance.Tests
{
    public class ThreadTests
    {
        [Fact]
        public async Task ThreadManager_runs_work_and_counts_the_processes_running()
        {
            ThreadManager manager = ThreadManager.Instance;
            int caller = Environment.CurrentManagedThreadId;
            var started = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();

            // The worker blocks on release, so the checks below see its process as running.
            Task<(int, bool)> worker = manager.RunOnNewThread(() =>
            {
                started.Set();
                release.Wait();
                return (Environment.CurrentManagedThreadId, manager.IsRunningAnyProcessOfTypeOnCurrentThread(ProcessTag.WorldGen));
            }, ProcessTag.WorldGen, ProcessTag.HistoryGen);
            started.Wait();

            // Counts match a process carrying any of the given tags, so HistoryGen or Combat finds
            // the one worker. With no tags the count is 0, and counts for the current thread see
            // nothing because the process runs on another thread.
            Assert.Equal(1, manager.GetCountOfProcessesOfType(ProcessTag.HistoryGen, ProcessTag.Combat));
            Assert.True(manager.IsRunningAnyProcessOfType(ProcessTag.Combat, ProcessTag.WorldGen));
            Assert.Equal(0, manager.GetCountOfProcessesOfTypeOnCurrentThread(ProcessTag.WorldGen));
            Assert.False(manager.IsRunningAnyProcessOfTypeOnCurrentThread(ProcessTag.WorldGen));
            Assert.Equal(0, manager.GetCountOfProcessesOfType());
            release.Set();

            (int thread, bool runningThere) = await worker;
            Assert.NotEqual(caller, thread);
            Assert.True(runningThere);
            Assert.False(manager.IsRunningAnyProcessOfType(ProcessTag.WorldGen));

            bool ran = false;
            Assert.True(manager.RunOnNewThread(() => { ran = true; }).Wait(5000));
            Assert.True(ran);
            // Here RunOnMainThread runs inline on the calling thread and returns an already
            // completed task.
            Assert.Equal(Environment.CurrentManagedThreadId, manager.RunOnMainThread(() => Environment.CurrentManagedThreadId).Result);
            int onMain = 0;
            // Inside the action, the Town process counts as running on the current thread.
            Assert.True(manager.RunOnMainThread(() => { onMain = manager.GetCountOfProcessesOfTypeOnCurrentThread(ProcessTag.Town); }, ProcessTag.Town).IsCompleted);
            Assert.Equal(1, onMain);
        }

        [Fact]
        public void ActionQueue_runs_actions_in_order_and_reports_progress()
        {
            var order = new List<int>();
            var queue = new ActionQueue(() => order.Add(1), () => order.Add(2), () => order.Add(3));
            // Progress reaches 1 once every added action is done, and an empty queue reports NaN,
            // as 0/0 would.
            Assert.True(LoggerTests.WaitFor(() => queue.Progress == 1f && !queue.IsProcessingQueue));
            queue.Add(() => order.Add(4));
            Assert.True(LoggerTests.WaitFor(() => queue.Progress == 1f && !queue.IsProcessingQueue));

            Assert.Equal(new[] { 1, 2, 3, 4 }, order);
            Assert.Equal(4u, queue.totalTasksCompleted);
            Assert.True(float.IsNaN(new ActionQueue().Progress));

            // An action added after the worker's last look at the queue, while its task is still
            // ending (held here on the trackers' lock), starts a new worker.
            var started = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var late = new ManualResetEventSlim();
            var stopping = new ActionQueue(() => { started.Set(); release.Wait(); });
            started.Wait();
            lock (ThreadManager.Instance.lockThreadTrackers)
            {
                release.Set();
                Assert.True(LoggerTests.WaitFor(() => stopping.totalTasksCompleted == 1));
                // The sleep gives the worker time to finish its last look at the queue and block
                // on the lock before the late Add.
                Thread.Sleep(100);
                stopping.Add(late.Set);
            }
            Assert.True(late.Wait(5000));

            int ranOn = 0;
            // On the MainThread queue, the action runs on the calling thread before Add returns.
            ActionQueue.MainThread.Add(() => ranOn = Environment.CurrentManagedThreadId);
            Assert.Equal(Environment.CurrentManagedThreadId, ranOn);
        }

        [Fact]
        public void ConcurrentId_gives_unique_ids_across_threads_and_wraps()
        {
            var ids = new ConcurrentId();
            var got = new ulong[1000];
            Parallel.For(0, got.Length, i => got[i] = ids.GetNextId());
            Assert.Equal(got.Length, got.Distinct().Count());
            // The first id is 1, so 1000 calls give 1 to 1000 with no repeats.
            Assert.Equal(1000ul, got.Max());

            // Setting id directly shows that GetNextId increments first and then returns, wrapping
            // from ulong.MaxValue to 0.
            var wrapping = new ConcurrentId { id = ulong.MaxValue - 1 };
            Assert.Equal(ulong.MaxValue, wrapping.GetNextId());
            Assert.Equal(0ul, wrapping.GetNextId());
        }
    }
}
