/*
 * After marks the caller's status pending and starts a one-shot timer. The timer callback or
 * Cancel then calls Finish, and its lock and null check let only the first of the two write a code
 * and wake the scheduler captured in After.
 */
namespace Symbian
{
    using System.Threading;

    /// <summary>
    /// Symbian's RTimer: completes a request after an interval, waking the scheduler of the thread that asked.
    /// </summary>
    internal class RTimer
    {
        private unsafe TRequestStatus* status;
        private ActiveScheduler.Loop scheduler;
        private Timer timer;

        public unsafe void After(TRequestStatus* status, int microseconds)
        {
            lock (this)
            {
                status->iStatus = TRequestStatus.KRequestPending;
                this.status = status;
                scheduler = ActiveScheduler.Current;
                // Microseconds become whole milliseconds by truncation, so 1500 fires after 1 ms
                // and 999 fires at once.
                timer = new Timer(delegate { Finish(Error.KErrNone); }, null, microseconds / 1000, Timeout.Infinite);
            }
        }

        public void Cancel()
        {
            Finish(Error.Cancel);
        }

        private unsafe void Finish(Error error)
        {
            lock (this)
            {
                if (status == null)
                {
                    return;
                }
                timer.Dispose();
                Volatile.Write(ref status->iStatus, (int)error);
                status = null;
            }
            scheduler.Wake.Set();
        }
    }
}
