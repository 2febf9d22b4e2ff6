namespace SymbianOS
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's RSubSessionBase: a handle to a subsession (a socket, a connection). The Symbian
    /// object (session and subsession handle words) lives in unmanaged memory, so the class
    /// marshals as the native <c>this</c> pointer.
    /// </summary>
    internal abstract class RSubSessionBase : SafeHandle
    {
        protected RSubSessionBase() : base(IntPtr.Zero, true)
        {
            SetHandle(Marshal.AllocHGlobal(2 * sizeof(int)));
            Marshal.WriteInt64(handle, 0);
        }

        public int SubSessionHandle
        {
            get { return Marshal.ReadInt32(handle, sizeof(int)); }
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
