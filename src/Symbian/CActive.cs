/*
 * Each instance registers with the scheduler loop of the thread that creates it. The issuer calls
 * SetPending and SetActive and passes StatusPointer to the host, and Complete or the host then
 * writes a code. Once IsReady holds, the loop calls RunL, which clears active and raises
 * ActiveObjectRan. Dispose unregisters the object and frees its status.
 */
namespace Symbian
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Symbian's CActive: owns a request status in unmanaged memory, which the host completes,
    /// and is run by the active scheduler of the thread that created it.
    /// </summary>
    internal class CActive : CBase
    {
        private unsafe TRequestStatus* status;
        private ActiveScheduler.Loop scheduler;
        private bool active;

        public event EventHandler ActiveObjectRan;
        public event EventHandler ActiveObjectCancelled;

        public unsafe CActive()
        {
            // Unmanaged memory does not move, so this pointer stays valid for the host to write
            // through until Dispose.
            status = (TRequestStatus*)Marshal.AllocHGlobal(sizeof(TRequestStatus));
            *status = new TRequestStatus();
            scheduler = ActiveScheduler.Current;
            scheduler.Objects.Add(this);
        }

        public unsafe TRequestStatus* StatusPointer
        {
            get { return status; }
        }

        public unsafe int Status
        {
            get { return Volatile.Read(ref status->iStatus); }
        }

        public bool IsActive
        {
            get { return active; }
        }

        internal bool IsReady
        {
            get { return active && Status != TRequestStatus.KRequestPending; }
        }

        public void SetActive()
        {
            active = true;
        }

        /// <summary>
        /// A fresh status holds 0, so calling SetActive without SetPending makes IsReady true at
        /// once, and the scheduler runs the object on its next pass.
        /// </summary>
        public unsafe void SetPending()
        {
            Volatile.Write(ref status->iStatus, TRequestStatus.KRequestPending);
        }

        public unsafe void Complete(Error error)
        {
            Volatile.Write(ref status->iStatus, (int)error);
            // Setting Wake lets an idle scheduler look again at once instead of after its
            // one-millisecond wait.
            scheduler.Wake.Set();
        }

        public void Cancel()
        {
            if (!active)
            {
                return;
            }
            EventHandler cancelled = ActiveObjectCancelled;
            if (cancelled != null)
            {
                cancelled(this, EventArgs.Empty);
            }
            // This polls every millisecond until some completion replaces the pending code, so
            // active is cleared only after the request has ended.
            while (Status == TRequestStatus.KRequestPending)
            {
                Thread.Sleep(1);
            }
            active = false;
        }

        internal void RunL()
        {
            // Active is cleared before the handler runs, so the handler can issue the request
            // again with SetActive.
            active = false;
            EventHandler ran = ActiveObjectRan;
            if (ran != null)
            {
                ran(this, EventArgs.Empty);
            }
        }

        public override unsafe void Dispose()
        {
            // A null status marks an object that is already disposed, so a second Dispose does
            // nothing.
            if (status == null)
            {
                return;
            }
            scheduler.Objects.Remove(this);
            Marshal.FreeHGlobal((IntPtr)status);
            status = null;
        }
    }
}
