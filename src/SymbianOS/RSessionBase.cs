namespace SymbianOS
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's RSessionBase: a handle to a server session. The Symbian object (its handle word)
    /// lives in unmanaged memory, so the class marshals as the native <c>this</c> pointer.
    /// </summary>
    internal abstract class RSessionBase : SafeHandle
    {
        [DllImport("euser.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN12RSessionBase9ShareAutoEv")]
        private static extern int ShareAuto(RSessionBase thisPtr);

        [DllImport("euser.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN11RHandleBase5CloseEv")]
        private static extern void Close(RSessionBase thisPtr);

        protected RSessionBase() : base(IntPtr.Zero, true)
        {
            SetHandle(Marshal.AllocHGlobal(sizeof(int)));
            Handle = 0;
        }

        public int Handle
        {
            get { return Marshal.ReadInt32(handle); }
            set { Marshal.WriteInt32(handle, value); }
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        public int ShareAuto()
        {
            return ShareAuto(this);
        }

        public new void Close()
        {
            Close(this);
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
