/*
 * Wraps a native TLS socket object reached through exported functions of securesocket.dll. The
 * constructor creates it over an RSocket through NewL and keeps the returned pointer, each public
 * method forwards that pointer as the native this argument, and Dispose deletes the object.
 * Handshake, send and receive start asynchronously and report through a TRequestStatus the caller
 * supplies; the matching Cancel methods stop requests that are still pending.
 */
namespace Symbian.Net.Sockets
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's CSecureSocket: a TLS client over a connected RSocket.
    /// </summary>
    internal class CSecureSocket : CBase
    {
        /// <summary>
        /// Option level and option name values for SetOpt, passed through unchanged.
        /// </summary>
        public const uint KSolInetSSL = 0x205;
        public const uint KSoSSLDomainName = 0x406;

        /// <summary>
        /// NewL is imported with Cdecl and takes no object pointer; every other import uses
        /// ThisCall with the pointer from NewL as its first argument.
        /// </summary>
        [DllImport("securesocket.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_ZN13CSecureSocket4NewLER7RSocketRK7TDesC16")]
        private static extern nint NewL(RSocket socket, ref TPtrC16 protocolName);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket6SetOptEjjRK6TDesC8")]
        private static extern int SetOpt(nint thisPtr, uint optionName, uint optionLevel, ref TDesC8 option);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket17FlushSessionCacheEv")]
        private static extern void FlushSessionCache(nint thisPtr);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket20StartClientHandshakeER14TRequestStatus")]
        private static extern unsafe void StartClientHandshake(nint thisPtr, TRequestStatus* status);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket15CancelHandshakeEv")]
        private static extern void CancelHandshake(nint thisPtr);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket4SendERK6TDesC8R14TRequestStatusR8TPckgBufIiE")]
        private static extern unsafe void Send(nint thisPtr, ref TDesC8 data, TRequestStatus* status, ref TSockXfrLength length);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket13RecvOneOrMoreER5TDes8R14TRequestStatusR8TPckgBufIiE")]
        private static extern unsafe void RecvOneOrMore(nint thisPtr, ref TDes8 buffer, TRequestStatus* status, ref TSockXfrLength length);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket10CancelSendEv")]
        private static extern void CancelSend(nint thisPtr);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket10CancelRecvEv")]
        private static extern void CancelRecv(nint thisPtr);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket9CancelAllEv")]
        private static extern void CancelAll(nint thisPtr);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocket5CloseEv")]
        private static extern void Close(nint thisPtr);

        [DllImport("securesocket.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN13CSecureSocketD0Ev")]
        private static extern void Delete(nint thisPtr);

        /// <summary>
        /// Pointer to the native object; zero until construction succeeds and again after Dispose.
        /// </summary>
        nint _this = 0;

        public CSecureSocket(RSocket socket, ref TPtrC16 protocolName)
        {
            _this = NewL(socket, ref protocolName);
            // A zero pointer from NewL means no object was made, so construction fails with
            // NotSupportedException instead of leaving a wrapper around a null object.
            if (_this == 0)
            {
                throw new NotSupportedException("The secure socket could not be created for this protocol");
            }
        }

        public int SetOpt(uint optionName, uint optionLevel, ref TDesC8 option)
        {
            return SetOpt(_this, optionName, optionLevel, ref option);
        }

        public void FlushSessionCache()
        {
            FlushSessionCache(_this);
        }

        /// <summary>
        /// The native side writes the completion code through status later, so status must point at
        /// a TRequestStatus that stays at a fixed address until the request completes.
        /// </summary>
        public unsafe void StartClientHandshake(TRequestStatus* status)
        {
            StartClientHandshake(_this, status);
        }

        public void CancelHandshake()
        {
            CancelHandshake(_this);
        }

        /// <summary>
        /// The send tasks read the transferred byte count from length after the request completes.
        /// </summary>
        public unsafe void Send(ref TDesC8 data, TRequestStatus* status, ref TSockXfrLength length)
        {
            Send(_this, ref data, status, ref length);
        }

        /// <summary>
        /// The receive tasks take the received byte count from the buffer descriptor's length after
        /// completion, not from length.
        /// </summary>
        public unsafe void RecvOneOrMore(ref TDes8 buffer, TRequestStatus* status, ref TSockXfrLength length)
        {
            RecvOneOrMore(_this, ref buffer, status, ref length);
        }

        public void CancelSend()
        {
            CancelSend(_this);
        }

        public void CancelRecv()
        {
            CancelRecv(_this);
        }

        public void CancelAll()
        {
            CancelAll(_this);
        }

        public void Close()
        {
            Close(_this);
        }

        /// <summary>
        /// Deletes the native object once; zeroing _this makes a second Dispose do nothing.
        /// </summary>
        public override void Dispose()
        {
            if (_this != 0)
            {
                Delete(_this);
                _this = 0;
            }
        }
    }
}
