namespace Symbian
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's TRequestStatus: whoever issues a request sets it pending, completion writes the code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TRequestStatus
    {
        public const int KRequestPending = unchecked((int)0x80000001);

        public int iStatus;
        public int iFlags;
    }
}
