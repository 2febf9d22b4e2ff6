namespace Symbian
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's TPtr8: a modifiable 8-bit descriptor over a managed buffer, which the host fills.
    /// The caller keeps the buffer pinned from before the descriptor is made until the host is done with it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TDes8
    {
        private const uint EPtr = 2;
        /// <summary>
        /// The top four bits of lengthAndType hold the descriptor type and the low 28 bits hold the
        /// length. EPtr with length 5 gives 0x20000005.
        /// </summary>
        private const uint LengthMask = 0x0FFFFFFF;

        private uint lengthAndType;
        private int maxLength;
        private byte* ptr;

        /// <summary>
        /// Starts empty, with length 0 and capacity size, for the host to fill.
        /// </summary>
        public TDes8(byte[] buffer, int offset, int size) : this(buffer, offset, 0, size)
        {
        }

        public TDes8(byte[] buffer) : this(buffer, 0, buffer.Length, buffer.Length)
        {
        }

        public TDes8(byte[] buffer, int offset, int length, int maxLength)
        {
            lengthAndType = EPtr << 28 | (uint)length;
            this.maxLength = maxLength;
            fixed (byte* data = buffer)
            {
                ptr = data + offset;
            }
        }

        public int Length
        {
            get { return (int)(lengthAndType & LengthMask); }
        }

        public byte* Data
        {
            get { return ptr; }
        }
    }
}
