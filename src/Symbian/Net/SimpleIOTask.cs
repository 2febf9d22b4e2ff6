namespace Symbian.Net
{
    using System;
    using System.Threading;

    /// <summary>
    /// Runs one DoWork call on the IO thread and hands back its return value or exception through
    /// the async result.
    /// </summary>
    internal abstract class SimpleIOTask
    {
        private AsyncMethodResult result;        // AsyncResult object of the last invocation    
        private object[] arguments;              // Hold the input arguments 

        public bool InvokeRequired
        {
            get { return IOThread.Instance.InvokeRequired; }
        }
        /// <summary>
        /// Always queues, even on the IO thread, so DoWork runs on a later scheduler pass. Only one
        /// invocation may be outstanding.
        /// </summary>
        public IAsyncResult BeginInvoke(params object[] args)
        {
            if (result != null && !result.IsCompleted)
            {
                throw new InvalidOperationException("Cannot call BeginInvoke twice");
            }

            this.arguments = args;
            result = new AsyncMethodResult();

            IOThread.Instance.Schedule(new IOThread.Task(this.Work));

            return result;
        }


        /// <summary>
        /// Only the latest BeginInvoke's result is accepted. Clearing it lets the next BeginInvoke
        /// start.
        /// </summary>
        public object EndInvoke(IAsyncResult res)
        {
            if (res != result)
            {
                throw new ArgumentException("Is not from this objects BeginInvoke", "result");
            }

            object ret = result.EndInvoke();
            result = null;
            return ret;

        }

        public object Invoke(params object[] args)
        {
            // If the current thread is the IO thread we will run the task directly, otherwise if 
            // we are invoking from a different thread we will schedule it and wait for the response.
            if (this.InvokeRequired)
            {
                IAsyncResult res = BeginInvoke(args);
                return EndInvoke(res);
            }
            // On the IO thread DoWork runs inline, and its exceptions reach the caller directly.
            return DoWork(args);
        }

        #region Private Thread methods
        private void Work()
        {
            try
            {
                result.Complete(DoWork(arguments));
            }
            catch (Exception e)
            {
                result.Complete(e);
            }
        }

        #endregion
        #region Abstract Methods

        protected SimpleIOTask()
        {
        }

        protected abstract object DoWork(object[] args);

        #endregion

    }
}
