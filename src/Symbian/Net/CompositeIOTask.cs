/*
 * Runs a chain of asynchronous requests as one operation on the IO thread. BeginInvoke creates a
 * fresh result and hands Work to the IO thread, and Work starts the first request through
 * IssueFirstRequest. Each completion passes its return value to IssueNextRequest, and when that
 * returns null, FinishTask turns the last value into the overall result. EndInvoke waits on that
 * result, and an instance carries one invocation at a time.
 */
namespace Symbian.Net
{
    using System;
    using System.Threading;

    internal abstract class CompositeIOTask
    {
        private object[] arguments;              // Hold the input arguments                
        private AsyncMethodResult result;        // AsyncResult object of the last invocation, kept for Cancel and EndInvoke

        internal AsyncMethodResult Result
        {
            get { return result; }
        }


        public bool InvokeRequired
        {
            get { return IOThread.Instance.InvokeRequired; }
        }

        public IAsyncResult BeginInvoke(AsyncCallback callback, object state)
        {
            // A new call is refused only while the previous result is still pending; a completed
            // result that was never ended is simply replaced.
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

            IOThread.Instance.ScheduleOrRun(new IOThread.Task(this.Work));

            return result;
        }

        public object EndInvoke(IAsyncResult res)
        {
            if (res != result)
            {
                throw new ArgumentException("Is not from this objects BeginInvoke", "result");
            }

            object ret = result.EndInvoke();
            // Clearing the field makes a second EndInvoke with the same handle fail the identity
            // check above.
            result = null;
            return ret;
        }

        public object Invoke()
        {
            // Invoke is a blocking wrapper for other threads only; on the IO thread it throws
            // NotSupportedException instead.
            if (this.InvokeRequired)
            {
                IAsyncResult res = BeginInvoke(null, null);
                return EndInvoke(res);
            }
            throw new NotSupportedException("Cannot call Invoke() from IO Thread.");
        }


        #region Private Thread methods

        private void Work()
        {
            try
            {
                AsyncMethodResult asyncResult = (AsyncMethodResult)IssueFirstRequest(arguments);
                asyncResult.Completed += new AsyncCallback(RequestCompleted);
                asyncResult.ThreadPoolComplete = false;
            }
            catch (Exception e)
            {
                result.Complete(e);
            }
        }

        private void RequestCompleted(IAsyncResult ar)
        {
            try
            {
                // This local shadows the field: here it is the step that just finished, while the
                // final Complete and the catch below use the task's own result.
                AsyncMethodResult result = (AsyncMethodResult)ar;
                object returnValue = result.EndInvoke();
                // A non-null request continues the chain by hooking the same handler; null ends
                // it. An exception from any step ends the whole task with that exception.
                AsyncMethodResult nextRequest = (AsyncMethodResult)IssueNextRequest(returnValue);
                if (nextRequest != null)
                {
                    nextRequest.Completed += new AsyncCallback(RequestCompleted);
                }
                else
                {
                    this.result.Complete(FinishTask(returnValue));
                }

            }
            catch (Exception e)
            {
                result.Complete(e);
            }
        }

        #endregion

        #region Hook Methods

        protected abstract IAsyncResult IssueFirstRequest(object[] args);
        protected abstract IAsyncResult IssueNextRequest(object returnValue);
        protected abstract object FinishTask(object returnValue);

        #endregion
    }
}
