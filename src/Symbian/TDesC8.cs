namespace Symbian
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's TPtrC8: a constant 8-bit descriptor pointing at data it does not own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TDesC8
    {
        private const uint EPtrC = 1;

        private uint lengthAndType;
        private byte* ptr;

        public TDesC8(byte* ptr, int length)
        {
            lengthAndType = EPtrC << 28 | (uint)length;
            this.ptr = ptr;
        }
    }
}
