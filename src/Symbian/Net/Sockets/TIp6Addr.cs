/*
 * Holds a 16-byte IPv6 address as eight 16-bit blocks at fixed offsets. The constructor builds the
 * IPv4-mapped form: ten zero bytes, then 0xFFFF, then the four IPv4 bytes.
 */
namespace Symbian.Net.Sockets
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal struct TIp6Addr
    {
        [FieldOffset(0)]
        private ushort _block0;

        [FieldOffset(2)]
        private ushort _block1;

        [FieldOffset(4)]
        private ushort _block2;

        [FieldOffset(6)]
        private ushort _block3;

        [FieldOffset(8)]
        private ushort _block4;

        [FieldOffset(10)]
        private ushort _block5;

        [FieldOffset(12)]
        private ushort _block6;

        [FieldOffset(14)]
        private ushort _block7;

        public TIp6Addr(uint ipv4address)
        {
            _block0 = 0;
            _block1 = 0;
            _block2 = 0;
            _block3 = 0;
            _block4 = 0;

            _block5 = 0xFFFF;

            _block6 = (ushort)((ipv4address >> 24 & 0xFF) | ((ipv4address >> 16 & 0xFF) << 8));
            _block7 = (ushort)((ipv4address >> 8 & 0xFF) | ((ipv4address & 0xFF) << 8));
        }
    }
}
