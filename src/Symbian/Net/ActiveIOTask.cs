namespace Symbian.Net
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Base for one native asynchronous operation run on the IO thread. Subclasses issue the
    /// request, turn the completion status into a value, and cancel. Each instance carries at most
    /// one outstanding invocation.
    /// </summary>
    internal abstract class ActiveIOTask
    {
        private AsyncMethodResult result;           // AsyncResult object of the last invocation, kept for cancel
        private CActive activeObject;              // CActive object used to schedule the operation
        private GCHandle pinnedBuffer;             // The buffer a request's descriptor points at, pinned until the task is collected

        public bool InvokeRequired
        {
            get { return IOThread.Instance.InvokeRequired; }
        }
        internal AsyncMethodResult Result
        {
            get { return result; }
        }

        /// <summary>
        /// The pin is freed only when the task itself is collected, so a buffer stays fixed for as
        /// long as any request on this task can still use it.
        /// </summary>
        ~ActiveIOTask()
        {
            if (pinnedBuffer.IsAllocated)
            {
                pinnedBuffer.Free();
            }
        }

        // Pins the buffer before a descriptor takes its address, so that the host reads and writes it in place.
        internal void Pin(object buffer)
        {
            pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        }

        public IAsyncResult BeginInvoke(AsyncCallback callback, object state)
        {
            // A result that has completed may be replaced, so one task can be invoked again after
            // the last call finished.
            if (result != null && !result.IsCompleted)
            {
                throw new InvalidOperationException("Cannot call BeginInvoke twice");
            }

            result = new AsyncMethodResult();

            if (callback != null)
            {
                result.Completed += callback;
            }

            result.AsyncState = state;

            // Work runs on the IO thread, either queued or run directly when already there.
            IOThread.Instance.ScheduleOrRun(new IOThread.Task(this.Work));

            return result;
        }

        /// <summary>
        /// The completed check comes before the identity check, so a finished result from elsewhere
        /// returns quietly instead of throwing.
        /// </summary>
        public void BeginCancelInvoke(IAsyncResult res)
        {
            //If task has already completed then canceling is a no-op
            if (res.IsCompleted)
            {
                return;
            }

            if (res != result)
            {
                throw new ArgumentException("Is not from this objects BeginInvoke", "result");
            }

            IOThread.Instance.ScheduleOrRun(new IOThread.Task(this.Cancel));
        }

        /// <summary>
        /// This waits for the result. A cancelled request ends with an IOException, which is
        /// swallowed here, while any other exception still propagates.
        /// </summary>
        public void CancelInvoke(IAsyncResult res)
        {
            try
            {
                BeginCancelInvoke(res);
                EndInvoke(res);
            }
            catch (IOException)
            {
                //Ignore cancelation errors
            }
        }


        public object EndInvoke(IAsyncResult res)
        {
            if (res != result)
            {
                throw new ArgumentException("Is not from this objects BeginInvoke", "result");
            }

            object ret = result.EndInvoke();
            // Clearing the result lets BeginInvoke start again. A second EndInvoke with the same
            // result then throws ArgumentException.
            result = null;
            return ret;
        }


        public object Invoke()
        {
            // Calling this on the IO thread would block the thread that has to run Work, so that
            // case throws instead.
            if (this.InvokeRequired)
            {
                IAsyncResult res = BeginInvoke(null, null);
                return EndInvoke(res);
            }
            throw new NotSupportedException("Cannot call Invoke() from IO Thread.");
        }

        #region Private Thread methods

        private void Cancel()
        {
            // This is null when the request has already run or never started, and then nothing is
            // cancelled here.
            if (activeObject != null)
            {
                activeObject.Cancel();
                activeObject.Dispose();
                activeObject = null;
            }
        }

        private void Work()
        {
            // The active object is created once per request and kept until it runs or is
            // cancelled.
            if (activeObject == null)
            {
                activeObject = new CActive();
                activeObject.ActiveObjectCancelled += new EventHandler(ActiveObjectCancelled);
                activeObject.ActiveObjectRan += new EventHandler(ActiveObjectRan);
            }

            try
            {
                //Call the method which should perform the actual work
                IssueRequest(activeObject);

                //Check that the method actually started an operation, if not complete the result with an error to not block indefinitly.
                if (!activeObject.IsActive)
                {

                    result.Complete(new IOException("No request issued."));
                }
            }
            catch (Exception e)
            {
                result.Complete(e);
            }

            //This method does never throw exceptions
        }


        private void ActiveObjectCancelled(object sender, EventArgs e)
        {
            try
            {
                DoCancel();

                result.Complete(new IOException("Cancelled"));
            }
            catch (Exception ex)
            {
                result.Complete(ex);
            }

            //This method does never throw exceptions
        }

        private void ActiveObjectRan(object sender, EventArgs e)
        {
            try
            {
                result.Complete(Run((Error)activeObject.Status));
            }
            catch (Exception ex)
            {
                result.Complete(ex);
            }
            finally
            {
                // Dropped after every completion, so the next Work creates a fresh active object.
                activeObject.Dispose();
                activeObject = null;
            }

            //This method does never throw exceptions
        }

        #endregion

        #region Hook Methods

        protected abstract void IssueRequest(CActive activeObject);
        protected abstract object Run(Error status);
        protected abstract void DoCancel();

        #endregion
    }
}
