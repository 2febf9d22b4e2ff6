/*
 * Runs a native request under a time limit on the IO thread. A private ActiveIOTask subclass does
 * the scheduling and forwards its hooks to the owner. Around the owner's request it arms an RTimer
 * on a second active object. Whichever finishes first cancels the other. A finished request
 * cancels the timer before the owner's Run, and a fired timer completes the result with
 * TimeoutException and cancels the request.
 */
namespace Symbian.Net
{
    using System;

    internal abstract class TimeoutActiveIOTask
    {
        private ActiveTask task;

        protected abstract void IssueRequest(CActive activeObject);
        protected abstract object Run(Error status);
        protected abstract void DoCancel();

        protected TimeoutActiveIOTask()
        {
            task = new ActiveTask(this);
        }

        public bool InvokeRequired
        {
            get { return task.InvokeRequired; }
        }

        protected void Pin(object buffer)
        {
            task.Pin(buffer);
        }

        public IAsyncResult BeginInvoke(int timeout, AsyncCallback callback, object state)
        {
            // The limit is stored on the inner task before scheduling, so a limit of zero or less
            // throws ArgumentOutOfRangeException before any work is queued.
            task.Timeout = timeout;
            return task.BeginInvoke(callback, state);
        }

        public void BeginCancelInvoke(IAsyncResult res)
        {
            task.BeginCancelInvoke(res);
        }

        public void CancelInvoke(IAsyncResult res)
        {
            task.CancelInvoke(res);
        }
        public object EndInvoke(IAsyncResult res)
        {
            return task.EndInvoke(res);
        }

        public object Invoke(int timeout)
        {
            task.Timeout = timeout;
            return task.Invoke();
        }

        private class ActiveTask : ActiveIOTask
        {
            private TimeoutActiveIOTask owner;
            private CActive timerAO;
            private RTimer timer;
            private int timeout;
            private CActive requestAO;

            public ActiveTask(TimeoutActiveIOTask owner)
            {
                this.owner = owner;
            }

            public int Timeout
            {
                get { return timeout; }
                set
                {
                    if (value <= 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    timeout = value;
                }
            }

            protected override unsafe void IssueRequest(CActive activeObject)
            {
                // Kept so that the timer handler can cancel the request on the same active object.
                requestAO = activeObject;

                // The timer and its active object are made on first use and reused by later
                // invocations.
                if (timer == null)
                {
                    timer = new RTimer();
                    timerAO = new CActive();
                    timerAO.ActiveObjectCancelled += new EventHandler(TimerActiveObjectCancelled);
                    timerAO.ActiveObjectRan += new EventHandler(TimerActiveObjectRan);
                }

                // The owner's request is issued before the timer is armed; the base class then
                // checks that the owner made the shared object active.
                owner.IssueRequest(requestAO);
                timer.After(timerAO.StatusPointer, timeout);
                timerAO.SetActive();
            }

            protected override object Run(Error status)
            {
                // The request finished first, so the pending timer is stopped before the owner's
                // result is taken.
                timerAO.Cancel();
                return owner.Run(status);
            }

            protected override void DoCancel()
            {
                timerAO.Cancel();
                // An outside cancel stops the timer first, then lets the owner cancel its own
                // request.
                owner.DoCancel();
            }

            private void TimerActiveObjectRan(object sender, EventArgs e)
            {
                //Signal the current result that it has timed out
                Result.Complete(new TimeoutException());

                //Cancel the current operation
                requestAO.Cancel();
            }

            /// <summary>
            /// Runs when the timer's active object is cancelled, and stops the native timer as
            /// well.
            /// </summary>
            private void TimerActiveObjectCancelled(object sender, EventArgs e)
            {
                timer.Cancel();
            }
        }
    }

}
