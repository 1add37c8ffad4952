/*
 * Runs queued actions one at a time on a single worker that Add starts when needed and that shuts
 * itself down once the queue is empty. Add enqueues and counts the actions, then starts
 * ProcessQueue through ThreadManager unless a worker task is still running. The worker drains the
 * queue and counts each finished action, and Progress reads both counters.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Defiance
{
    public class ActionQueue
    {
        /// <summary>
        /// Created on first read; only this instance has isOnMainThread set, so only its worker
        /// goes to RunOnMainThread.
        /// </summary>
        private static ActionQueue mainThread;
        public static ActionQueue MainThread
        {
            get
            {
                if (mainThread == null)
                {
                    mainThread = new ActionQueue();
                    mainThread.isOnMainThread = true;
                }
                return mainThread;
            }
        }

        private ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        /// <summary>
        /// Both counters stop at uint.MaxValue instead of wrapping, and nothing in this class
        /// resets them, so they cover the queue's whole life.
        /// </summary>
        public uint totalTasks = 0, totalTasksCompleted = 0;

        public bool IsProcessingQueue
        {
            get
            {
                if (masterTask == null) return false;
                if (masterTask.IsCompleted) return false;
                return true;
            }
        }
        public float Progress
        {
            get
            {
                // Example: 4 added and 1 finished gives 0.25; before any Add both are 0, and the
                // float division gives NaN.
                return (float)totalTasksCompleted / totalTasks;
            }
        }
        private Task masterTask;

        private readonly object lockQueue = new object();
        private readonly object lockAdd = new object();

        bool isOnMainThread = false;

        public ActionQueue(params Action[] actions)
        {
            // An empty params array, as from new ActionQueue(), starts no worker.
            if (actions.Length > 0) Add(actions);
        }

        public void Add(params Action[] actions)
        {
            // The worker looks for more actions under the same lock, so it either takes these or
            // has already let go of masterTask; the count is kept under it too.
            lock (lockAdd)
            {
                for (int i = 0; i < actions.Length; i++)
                {
                    queue.Enqueue(actions[i]);
                    if (totalTasks < uint.MaxValue) totalTasks++;
                }
                // A worker that is still running reaches these actions in its loop, so a second
                // one is not started.
                if (IsProcessingQueue) return;
                if (isOnMainThread) masterTask = ThreadManager.Instance.RunOnMainThread(ProcessQueue);
                else masterTask = ThreadManager.Instance.RunOnNewThread(ProcessQueue);
            }
        }

        private void ProcessQueue()
        {
            // Stops two workers on the same queue from draining it at the same time.
            lock (lockQueue)
            {
                while (true)
                {
                    lock (lockAdd)
                    {
                        if (queue.Count == 0)
                        {
                            masterTask = null;
                            return;
                        }
                    }
                    // Dequeue and invoke run outside lockAdd, so Add can keep enqueuing while an
                    // action runs.
                    queue.TryDequeue(out Action action);
                    action?.Invoke();
                    if (totalTasksCompleted < uint.MaxValue) totalTasksCompleted++;
                }
            }
        }
    }
}
