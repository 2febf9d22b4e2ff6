namespace Symbian
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's TPtrC16: a constant 16-bit descriptor pointing at the characters of a string.
    /// The caller keeps the string pinned from before the descriptor is made until the host is done with it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TPtrC16
    {
        private const uint EPtrC = 1;

        private uint lengthAndType;
        private char* ptr;

        public TPtrC16(string text)
        {
            // Type 1 goes in the top four bits and the length, in UTF-16 chars, in the rest. "abc"
            // gives 0x10000003.
            lengthAndType = EPtrC << 28 | (uint)text.Length;
            fixed (char* chars = text)
            {
                ptr = chars;
            }
        }
    }
}
