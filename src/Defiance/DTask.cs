/*
 * A Task subclass whose constructors each pass their arguments unchanged to the matching Task
 * constructor and then call DLogMultithreadedExceptions on the new instance. Every task built
 * through it is therefore handed to that extension before any caller can start it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Defiance
{
    public class DTask : Task
    {
        public DTask(Action action) : base(action)
        {
            // No process tags are passed here, unlike ThreadManager, which forwards the caller's
            // tags. A Task constructor does not start the task, so the caller must still call
            // Start or RunSynchronously.
            this.DLogMultithreadedExceptions();
        }

        public DTask(Action action, CancellationToken cancellationToken) : base(action, cancellationToken)
        {
            this.DLogMultithreadedExceptions();
        }

        public DTask(Action action, TaskCreationOptions creationOptions) : base(action, creationOptions)
        {
            this.DLogMultithreadedExceptions();
        }

        /// <summary>
        /// The state object is handed to the action when the task runs, and it stays readable
        /// through AsyncState.
        /// </summary>
        public DTask(Action<object> action, object state) : base(action, state)
        {
            this.DLogMultithreadedExceptions();
        }

        public DTask(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(action,
            cancellationToken, creationOptions)
        {
            this.DLogMultithreadedExceptions();
        }

        public DTask(Action<object> action, object state, CancellationToken cancellationToken) : base(action, state,
            cancellationToken)
        {
            this.DLogMultithreadedExceptions();
        }

        public DTask(Action<object> action, object state, TaskCreationOptions creationOptions) : base(action, state,
            creationOptions)
        {
            this.DLogMultithreadedExceptions();
        }

        public DTask(Action<object> action, object state, CancellationToken cancellationToken,
            TaskCreationOptions creationOptions) : base(action, state, cancellationToken, creationOptions)
        {
            this.DLogMultithreadedExceptions();
        }
    }
}
