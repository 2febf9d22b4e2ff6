/*
 * Mirrors a fixed 564-byte native record that holds a host name, a socket address and flags, read
 * in place at fixed offsets.
 */
namespace Symbian.Net.Sockets
{
    using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Explicit, Size=564)]
	internal struct TNameRecord
	{
        /// <summary>
        /// Masks off the top five bits of a descriptor's first word, leaving the length in the low
        /// 27 bits.
        /// </summary>
        private static readonly int lengthFlag = 0x07ffffff;

		[FieldOffset(0)]  
		private int _hostNameLengthType;

		[FieldOffset(0+4)] 
		private int _hostNameMaxLength;

		/// <summary>
		/// Only the first character is declared; the name runs on from offset 8 for up to 256
		/// UTF-16 units, ending at byte 520.
		/// </summary>
		[FieldOffset(0 + 4 + 4)]  
		private char _hostName;

		[FieldOffset((2*256)+8)]  
		private int _sockAddressLength;

		[FieldOffset((2*256)+12)] 
		private int _sockAddressMaxLength;

		[FieldOffset((2*256)+16)] 
		private byte _sockAddress;

		[FieldOffset((2*256)+48)] 
		private TNameRecordFlags _flags;

	    public int HostNameLength
	    {
            get { return _hostNameLengthType & lengthFlag; }
	    }

        public int HostNameMaxLength
        {
            get { return _hostNameMaxLength; }
        }

        public TNameRecordFlags NameRecordFlags
        {
            get { return _flags; }
        }

        public unsafe string GetHostName()
        {
            unsafe
            {
                fixed (char* buff = &_hostName)
                {
                    // Reads the masked length, in characters, starting at the address of that
                    // first character.
                    return new string(buff, 0, (_hostNameLengthType & lengthFlag));
                }
            }
        }


        public unsafe int GetSocketAddressLength()
        {
            return _sockAddressLength & lengthFlag;
        }

        public unsafe int[] Test()
        {
            int[] collection = new int[40];

            fixed (int* buffer = &_sockAddressLength)
            {
                for (int i = 0; i < 10; i++)
                {
                    // Fills the first ten slots with the ten 32-bit words of the 40 bytes that
                    // GetSocketAddress reads; the other thirty stay zero.
                    collection[i] = buffer[i];
                }
                return collection;
            }
        }

        public unsafe TSockAddr GetSocketAddress()
        {
            fixed (int* buffer = &_sockAddressLength)
            {
                // Reinterprets the 40 bytes from offset 520, including the length and
                // maximum-length words, as a TSockAddr.
                return *((TSockAddr*)buffer);
            }

        }
	}
}
