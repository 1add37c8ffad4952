/*
 * Runs actions on pool threads or synchronously on the calling thread while recording which
 * process tags are active on which thread. Instance lazily creates one shared manager. Each Run
 * method wraps the action in a ThreadTracker, which adds itself to threadTrackers when built and
 * removes itself on Dispose, both under lockThreadTrackers. The counting and IsRunning methods
 * query that list, so callers can ask whether tagged work is in progress anywhere or on the
 * current thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Defiance
{
    /// <summary>
    /// Simplifies threading and the use of Tasks.
    /// </summary>
    public class ThreadManager
    {
        #region Constructors

        private static ThreadManager instance;

        public static ThreadManager Instance
        {
            get
            {
                // Two threads reading it first at once may each build a manager, but only the first
                // one stored is kept.
                if (instance == null) {
                    Interlocked.CompareExchange(ref instance, new ThreadManager(), null);
                }

                return instance;
            }
        }

        public Task RunOnNewThread(Action action, params ProcessTag[] processTags)
        {
            return Task.Run(
                    () => {
                        // The tracker is created inside the pool lambda, so it records the pool
                        // thread rather than the caller. The using removes the tracker even if the
                        // action throws.
                        using (TrackOnCurrentThread(processTags)) {
                            action.Invoke();
                        }
                    })
                .DLogMultithreadedExceptions(processTags);
        }

        public Task<T> RunOnNewThread<T>(Func<T> action, params ProcessTag[] processTags)
        {
            return Task.Run(
                    () => {
                        using (TrackOnCurrentThread(processTags)) {
                            return action.Invoke();
                        }
                    })
                .DLogMultithreadedExceptions(processTags);
        }

        public Task RunOnMainThread(Action action, params ProcessTag[] processTags)
        {
            // Despite its name, this runs the action on whichever thread calls it.
            // RunSynchronously stores any exception from the action on the returned task instead
            // of throwing it here.
            Task task = new Task(action).DLogMultithreadedExceptions(processTags);
            using (TrackOnCurrentThread(processTags)) {
                task.RunSynchronously();
            }

            return task;
        }

        public Task<T> RunOnMainThread<T>(Func<T> action, params ProcessTag[] processTags)
        {
            // The task has already finished when this returns, so Result is ready at once; reading
            // Result on a faulted task rethrows the fault wrapped in AggregateException.
            Task<T> task = new Task<T>(action).DLogMultithreadedExceptions(processTags);
            using (TrackOnCurrentThread(processTags)) {
                task.RunSynchronously();
            }

            return task;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This list is public, and every access to it in the shown code holds lockThreadTrackers.
        /// </summary>
        public List<ThreadTracker> threadTrackers = new List<ThreadTracker>();
        public object lockThreadTrackers = new object();

        public ThreadTracker TrackOnCurrentThread(params ProcessTag[] processTags)
        {
            return new ThreadTracker(this, processTags);
        }

        public int GetCountOfProcessesOfType(params ProcessTag[] processTags)
        {
            lock (lockThreadTrackers) {
                if (threadTrackers.Count == 0) {
                    return 0;
                }

                // Each live tracker whose tags ContainsAny matches against the request counts
                // once, so nested tracking with the same tag on one thread counts twice.
                return threadTrackers.Where(x => x.processTags.ContainsAny(processTags)).Count();
            }
        }

        public int GetCountOfProcessesOfTypeOnCurrentThread(params ProcessTag[] processTags)
        {
            lock (lockThreadTrackers) {
                if (threadTrackers.Count == 0) {
                    return 0;
                }

                int threadId = Thread.CurrentThread.ManagedThreadId;
                return threadTrackers.Where(
                        x => x.processTags.ContainsAny(processTags)
                        && x.ThreadId == threadId)
                    .Count();
            }
        }

        public bool IsRunningAnyProcessOfType(ProcessTag process, params ProcessTag[] processes)
        {
            // The result of Add is assigned back, so the single required tag is merged with the
            // rest before counting.
            processes = processes.Add(process);
            if (GetCountOfProcessesOfType(processes) > 0) {
                return true;
            }

            return false;
        }

        public bool IsRunningAnyProcessOfTypeOnCurrentThread(ProcessTag process, params ProcessTag[] processes)
        {
            processes = processes.Add(process);
            if (GetCountOfProcessesOfTypeOnCurrentThread(processes) > 0) {
                return true;
            }

            return false;
        }

        #endregion
    }

    public class ThreadTracker : IDisposable
    {
        #region Properties & Variables

        public Thread thread;
        public ProcessTag[] processTags;
        public int ThreadId => thread.ManagedThreadId;
        /// <summary>
        /// Main thread here means whatever thread id DLogger.MainThreadId holds.
        /// </summary>
        public bool IsMainThread => ThreadId == DLogger.MainThreadId;

        private ThreadManager manager;

        public ThreadTracker(ThreadManager manager, ProcessTag[] processTags)
        {
            thread = Thread.CurrentThread;
            this.processTags = processTags;
            this.manager = manager;

            if (!IsMainThread) {
                // Background threads do not keep the process alive. Pool threads are background
                // already, so this matters for other threads that create a tracker.
                Thread.CurrentThread.IsBackground = true;
            }

            lock (manager.lockThreadTrackers) {
                manager.threadTrackers.Add(this);
            }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            lock (manager.lockThreadTrackers) {
                // ThreadTracker does not override Equals, so Remove deletes this exact instance; a
                // second Dispose finds nothing and leaves the list unchanged.
                manager.threadTrackers.Remove(this);
            }
        }

        #endregion
    }
}
