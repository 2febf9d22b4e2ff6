/*
 * Holds the outcome of one asynchronous IO call. The first Complete stores a value or an
 * exception, sets the wait handle that EndInvoke blocks on, and hands the callbacks registered so
 * far to RunCallbacks. Handlers added through Completed after that point run at once on the adding
 * thread. ThreadPoolComplete decides whether the completion callbacks run on a pool thread or on
 * the thread that calls Complete.
 */
namespace Symbian.Net
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// The result of an IO task: completed once, with a value or an exception, then runs its callbacks.
    /// </summary>
    internal class AsyncMethodResult : IAsyncResult
    {
        /// <summary>
        /// Guards callbacks, isCompleted, value and exception, so registering a handler and
        /// completing cannot interleave.
        /// </summary>
        private readonly object sync = new object();
        private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
        private readonly List<AsyncCallback> callbacks = new List<AsyncCallback>();
        private volatile bool isCompleted;
        private object value;
        private Exception exception;
        /// <summary>
        /// Defaults to true, so callbacks run on a pool work item unless a caller sets
        /// ThreadPoolComplete to false before completion.
        /// </summary>
        private bool threadPoolComplete = true;

        /// <summary>
        /// Raised once the result completes; a handler added after that runs at once.
        /// </summary>
        public event AsyncCallback Completed
        {
            add
            {
                lock (sync)
                {
                    if (!isCompleted)
                    {
                        callbacks.Add(value);
                        return;
                    }
                }
                // Runs after the lock is released, so the handler does not hold sync while it
                // works.
                value(this);
            }
            remove
            {
                lock (sync)
                {
                    callbacks.Remove(value);
                }
            }
        }

        public object AsyncState { get; set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return completedEvent; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        /// <summary>
        /// True: the callbacks run, in the order added, on one thread-pool work item; false: on the completing thread.
        /// </summary>
        public bool ThreadPoolComplete
        {
            get { return threadPoolComplete; }
            set { threadPoolComplete = value; }
        }

        public void Complete(object value)
        {
            // A literal null argument binds to Complete(Exception), which also leaves both value
            // and exception null.
            Complete(value, null);
        }

        public void Complete(Exception exception)
        {
            Complete(null, exception);
        }

        public object EndInvoke()
        {
            completedEvent.WaitOne();
            if (exception != null)
            {
                throw exception;
            }
            return value;
        }

        private void Complete(object value, Exception exception)
        {
            AsyncCallback[] toRun;
            lock (sync)
            {
                // Only the first completion counts; later calls return without touching the stored
                // result or running callbacks.
                if (isCompleted)
                {
                    return;
                }
                this.value = value;
                this.exception = exception;
                isCompleted = true;
                // The snapshot is taken under the same lock that sets isCompleted. Each handler is
                // therefore either in this array or sees isCompleted in its add accessor and runs
                // at once, never both or neither.
                toRun = callbacks.ToArray();
            }
            // Set before the callbacks run, so a callback that calls EndInvoke on the completing
            // thread returns instead of blocking.
            completedEvent.Set();

            if (toRun.Length == 0)
            {
                return;
            }
            if (threadPoolComplete)
            {
                ThreadPool.QueueUserWorkItem(delegate { RunCallbacks(toRun); });
            }
            else
            {
                RunCallbacks(toRun);
            }
        }

        private void RunCallbacks(AsyncCallback[] toRun)
        {
            foreach (AsyncCallback callback in toRun)
            {
                callback(this);
            }
        }
    }
}
