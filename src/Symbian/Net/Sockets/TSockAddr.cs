/*
 * Wraps a 40-byte socket address buffer that native library routines build and read in place. Each
 * factory zero-initialises a value and passes it by reference as the object of a native
 * constructor. The properties reach native getters and setters the same way. As a value type, each
 * returned address is a copy, and setters change only the variable they are called on.
 */
namespace Symbian.Net.Sockets
{
    using System;
    using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 40)] 
	internal unsafe struct TSockAddr
	{
        /// <summary>
        /// Opaque storage whose layout belongs to the native code; the indexer is the only direct
        /// access to it.
        /// </summary>
        private fixed byte bytes[40];

		/// <summary>
		/// Entry points are bound by ordinal with thiscall, so the ref argument acts as the native
		/// object pointer.
		/// </summary>
		[DllImport("esock.dll", EntryPoint = "#262", CallingConvention = CallingConvention.ThisCall)] 
		private static extern void TSockAddrNativeConstructor(ref TSockAddr thisPtr);

        [DllImport("esock.dll", EntryPoint = "#263", CallingConvention = CallingConvention.ThisCall)]
        private static extern void TSockAddrNativeConstructor(ref TSockAddr thisPtr, uint family);
        [DllImport("esock.dll", EntryPoint = "#280", CallingConvention = CallingConvention.ThisCall)]
        private static extern uint GetFamily(ref TSockAddr thisPtr);
        [DllImport("esock.dll", EntryPoint = "#260", CallingConvention = CallingConvention.ThisCall)]
        private static extern void SetFamily(ref TSockAddr thisPtr, uint family);
        [DllImport("esock.dll", EntryPoint = "#279", CallingConvention = CallingConvention.ThisCall)]
        private static extern uint GetPort(ref TSockAddr thisPtr);
        [DllImport("esock.dll", EntryPoint = "#259", CallingConvention = CallingConvention.ThisCall)]
        private static extern void SetPort(ref TSockAddr thisPtr, uint port);

		[DllImport("insock.dll", EntryPoint = "#13", CallingConvention = CallingConvention.ThisCall)] 
		private static extern void TInetAddrNativeConstructor(ref TSockAddr anAddr) ;
        
        [DllImport("insock.dll", EntryPoint = "#1", CallingConvention = CallingConvention.ThisCall)]
        private static extern void TInetAddrNativeConstructor(ref TSockAddr thisPtr, uint ipv4Address, uint port);

        [DllImport("insock.dll", EntryPoint = "#16", CallingConvention = CallingConvention.ThisCall)]
        private static extern uint GetAddress(ref TSockAddr thisPtr);
        
        [DllImport("insock.dll", EntryPoint = "#3", CallingConvention = CallingConvention.ThisCall)]
        private static extern int TInetAddrInput(ref TSockAddr thisPtr, ref TPtrC16 aBuf);

        [DllImport("insock.dll", EntryPoint = "#21", CallingConvention = CallingConvention.ThisCall)]
        public static extern TIp6Addr Ip6Address(ref TSockAddr thisPtr); 

        public static TSockAddr CreateTInetAddress()
        {
            TSockAddr ret = new TSockAddr();
            TInetAddrNativeConstructor(ref ret);
            return ret;
        }
        public static TSockAddr CreateTInetAddress(uint ipv4Address, uint port)
        {
            TSockAddr ret = new TSockAddr();
            TInetAddrNativeConstructor(ref ret, ipv4Address, port);
            return ret;
        }

        public static TSockAddr CreateTInetAddress(System.Net.IPAddress ipAddress)
        {
            // Starts from a default inet address, then overwrites it by parsing the address's text
            // form; this is how IPv6 values are built.
            TSockAddr ret = new TSockAddr();
            TInetAddrNativeConstructor(ref ret);
            string address = ipAddress.ToString();
            int error;
            // Pinned, so that the host reads the text where the descriptor points
            fixed (char* pinned = address)
            {
                TPtrC16 text = new TPtrC16(address);
                error = TInetAddrInput(ref ret, ref text);
            }

            // Any non-zero return from the parser is reported as a FormatException.
            if (error != 0)
            {
                throw new FormatException("IP Address syntax is incorrect");
            }

            return ret;
        }

        /// <summary>
        /// Builds a plain address that carries only the given family, passed as its numeric code.
        /// </summary>
        public static TSockAddr CreateTSockAddress(AddressFamily family)
        {
            TSockAddr ret = new TSockAddr();
            TSockAddrNativeConstructor(ref ret, (uint)family);
            return ret;
        }

        public static TSockAddr CreateTSockAddress()
        {
            TSockAddr ret = new TSockAddr();
            TSockAddrNativeConstructor(ref ret);
            return ret;
        }

        public AddressFamily AddressFamily
        {
            // Both accessors go through the native routines rather than the bytes, so where the
            // family sits in the buffer is left to the native code.
            get { return ((AddressFamily)GetFamily(ref this)); }
            set { SetFamily(ref this, (uint)value); }
        }

        public uint Port
        {
            get { return GetPort(ref this); }
            set { SetPort(ref this, value); }
        }

        public byte[] Address
        {
            get
            {
                unsafe
                {   
                    uint addr = GetAddress(ref this);
                    // Copies the four bytes of the returned value in the machine's memory order;
                    // Utility.MapToIpv4Address reverses that order.
                    byte* bytePointer = (byte*)&addr;
                    byte[] ret = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        ret[i] = bytePointer[i];
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Raw byte access into the buffer; callers keep the index within 0 to 39.
        /// </summary>
        internal byte this[int index]
        {
            get 
            {
                fixed (byte* buffer = bytes)
                {
                    return buffer[index];
                }
            }
            set
            {
                fixed (byte* buffer = bytes)
                {
                    buffer[index] = value;
                }
            }
        }
	}
}
