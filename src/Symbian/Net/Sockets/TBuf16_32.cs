/*
 * Builds a 16-bit descriptor that carries up to 32 characters in its own storage.
 */
namespace Symbian.Net.Sockets
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's TBuf16&lt;32&gt;: up to 32 characters held inside the descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TBuf16_32
    {
        private const uint EBuf = 3;
        private const int MaxLength = 32;

        private uint lengthAndType;
        private int maxLength;
        private fixed char buffer[MaxLength];

        public TBuf16_32(string text)
        {
            // The buffer type sits in the top four bits and the length below it, so "abc" gives
            // 0x30000003; text over 32 characters makes the CopyTo below throw ArgumentException.
            lengthAndType = EBuf << 28 | (uint)text.Length;
            maxLength = MaxLength;
            fixed (char* chars = buffer)
            {
                text.AsSpan().CopyTo(new Span<char>(chars, MaxLength));
            }
        }
    }
}
