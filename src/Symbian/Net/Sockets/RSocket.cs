/*
 * Wraps a native socket subsession from esock.dll. Every public method forwards to a private
 * thiscall import, passing this as the native object, and returns either the native error code or
 * nothing. The constructor runs the native constructor. After that, one of the Open overloads must
 * attach the socket to an RSocketServ session before it is bound, connected or used to send or
 * receive. Asynchronous calls take a TRequestStatus, by ref or by pointer, which the native side
 * completes when the operation ends, and each kind of request has a Cancel method that aborts it.
 * Dispose closes the native socket only if an Open overload was called.
 */
namespace Symbian.Net.Sockets
{
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using SymbianOS;

    internal class RSocket : RSubSessionBase
    {
        /// <summary>
        /// The select flags are separate bits, so they can be combined with OR: read and write
        /// together give 0x3, and adding except gives 0x7. The continuation flag sits far above
        /// those low bits, so it never overlaps them.
        /// </summary>
        public static readonly uint KSockSelectRead = 1;
        public static readonly uint KSockSelectWrite = 0x2;
        public static readonly uint KSockSelectExcept = 0x4;
        public static readonly uint KSockSelectReadContinuation = 0x1000000;

        #region NATIVE_IMPLEMENTATION_IMPORTS
        /// <summary>
        /// Each import binds by export ordinal (the #number), not by name, so the number alone
        /// decides which native function runs. Where two imports share an ordinal, as the pointer
        /// and ref forms of ConnectExtern and SendExtern do, they are one native function declared
        /// with two managed parameter types.
        /// </summary>
        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#242")]
        private static extern int NativeConstructor(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#211")]
        private static extern int Open(RSocket thisPtr, RSocketServ socketServer, uint addressFamily, uint socketType, uint protocol);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#212")]
        private static extern int Open(RSocket thisPtr, RSocketServ socketServer, uint addressFamily, uint socketType, uint protocol, RConnection connection);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#209")]
        private static extern int Open(RSocket thisPtr, RSocketServ socketServer);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#219")]
        private static extern void Close(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#206")]
        private static extern int Bind(RSocket thisPtr, ref TSockAddr address);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#232")]
        private static unsafe extern int ConnectExtern(RSocket thisPtr, ref TSockAddr address, TRequestStatus* status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#232")]
        private static extern int ConnectExtern(RSocket thisPtr, ref TSockAddr address, ref TRequestStatus status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#203")]
        private static extern void CancelConnect(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#226")]
        private static extern int Listen(RSocket thisPtr, uint queueSize);

        /// <summary>
        /// When the request completes, the blank socket, not this one, carries the accepted
        /// connection; this socket stays the listener.
        /// </summary>
        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#222")]
        private static unsafe extern int Accept(RSocket thisPtr, RSocket blankSocket, TRequestStatus* status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#201")]
        private static extern void CancelAccept(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#221")]
        private static extern int Write(RSocket thisPtr, ref TDesC8 data, ref TRequestStatus status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#200")]
        private static extern void CancelWrite(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#214")]
        private static extern int Read(RSocket thisPtr, ref TDes8 buffer, ref TRequestStatus status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#195")]
        private static extern void CancelRead(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#217")]
        private static unsafe extern void SendExtern(RSocket thisPtr, ref TDesC8 data, uint flags, TRequestStatus* status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#217")]
        private static extern void SendExtern(RSocket thisPtr, ref TDesC8 data, uint flags, ref TRequestStatus status);

        /// <summary>
        /// This reaches the same kind of send as the other SendExtern overloads, but through a
        /// separate ordinal that also writes the number of bytes sent into length.
        /// </summary>
        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#218")]
        private static unsafe extern void SendExtern(RSocket thisPtr, ref TDesC8 data, uint flags, TRequestStatus* status, ref TSockXfrLength length);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#197")]
         private static extern void CancelSend(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#215")]
        private static extern void Recv(RSocket thisPtr, ref TDes8 buffer, uint flags, ref TRequestStatus status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#216")]
        private static extern void Recv(RSocket thisPtr, ref TDes8 buffer, uint flags, ref TRequestStatus status, ref TSockXfrLength length);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#196")]
        private static extern void CancelRecv(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#228")]
        private static unsafe extern void SendTo(RSocket thisPtr, ref TDesC8 data, ref TSockAddr address, uint flags, TRequestStatus* status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#229")]
        private static unsafe extern void SendTo(RSocket thisPtr, ref TDesC8 data, ref TSockAddr address, uint flags, TRequestStatus* status, ref TSockXfrLength length);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#234")]
        private static unsafe extern void RecvFrom(RSocket thisPtr, ref TDes8 buffer, ref TSockAddr address, uint flags, TRequestStatus* status);

        /// <summary>
        /// It completes once at least one byte is available instead of waiting to fill the buffer,
        /// and transferLength reports how many bytes arrived.
        /// </summary>
        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#204")]
        private static unsafe extern void RecvOneOrMore(RSocket thisPtr, ref TDes8 buffer, uint flags, TRequestStatus* status, ref TSockXfrLength transferLength);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#239")]
        private static extern void CancelAll(RSocket thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#225")]
        private static extern int GetOpt(RSocket thisPtr, uint optionName, uint optionLevel, ref int option);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#224")]
        private static extern int GetOpt(RSocket thisPtr, uint optionName, uint optionLevel, ref TDes8 option);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#231")]
        private static extern int SetOpt(RSocket thisPtr, uint optionName, uint optionLevel, int option);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#230")]
        private static extern int SetOpt(RSocket thisPtr, uint optionName, uint optionLevel, ref TDesC8 option);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#236")]
        private static extern void Shutdown(RSocket thisPtr, TShutdown shutdownHow, ref TRequestStatus status);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#198")]
        private static extern void RemoteName(RSocket thisPtr, ref TSockAddr address);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#240")]
        private static extern void LocalName(RSocket thisPtr, ref TSockAddr address);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#220")]
        private static extern void Ioctl(RSocket thisPtr, uint command, ref TRequestStatus status, ref TDes8 buffer, uint level);
        #endregion

        #region MANAGED_METHODS
        /// <summary>
        /// The native constructor runs before any other import so the native fields start in a
        /// known state; Open is still needed before the socket can be used.
        /// </summary>
        public RSocket()
        {
            NativeConstructor(this);
        }

        /// <summary>
        /// _shouldClose is set only by the Open overloads, so a socket that was never opened is not
        /// closed. Close also runs only when disposing is true, so a call with false leaves the
        /// native socket alone. _disposed makes a second Dispose do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (_shouldClose && disposing)
                    Close(this);
                _disposed = true;
            }
        }
        #endregion

        #region INTERNAL_METHODS
        /// <summary>
        /// Starts an asynchronous accept. aStatus must point to memory that stays at a fixed
        /// address until the request completes, because the native side writes the result there
        /// later.
        /// </summary>
        public unsafe void Accept(RSocket aBlanksocket, TRequestStatus* aStatus)
        {
            Accept(this, aBlanksocket, aStatus);
        }

        public void CancelAccept()
        {
            CancelAccept(this);
        }

        public int Open(RSocketServ aServer)
        {
            // The flag is set before the native call, so even an Open that returns an error code
            // makes Dispose call Close. The result is the native error code, with zero meaning
            // success.
            _shouldClose = true;
            return Open(this, aServer);
        }

        public int Open(RSocketServ serv, uint addressFamily, uint socketType, uint protocolType)
        {
            // The three numbers go to the native call unchanged, so they must already be Symbian
            // values, such as those RSocketState produces by mapping the System.Net enums.
            _shouldClose = true;
            return Open(this, serv, addressFamily, socketType, protocolType);
        }

        /// <summary>
        /// Same as the previous overload, but the socket is also tied to the given RConnection.
        /// </summary>
        public int Open(RSocketServ serv, uint addressFamily, uint socketType, uint protocolType, RConnection connection)
        {
            _shouldClose = true;
            return Open(this, serv, addressFamily, socketType, protocolType, connection);
        }

        /// <summary>
        /// Reads an option whose value is a byte descriptor; the int overload below is for options
        /// with a plain integer value. Both return the native error code.
        /// </summary>
        public int GetOpt(uint anOptionName, uint anOptionLevel, ref TDes8 anOption)
        {
            return GetOpt(this, anOptionName, anOptionLevel, ref anOption);
        }

        public int GetOpt(uint anOptionName, uint anOptionLevel, ref int anOption)
        {
            return GetOpt(this, anOptionName, anOptionLevel, ref anOption);
        }

        /// <summary>
        /// Level and name here are native values, such as those produced by
        /// RSocketOption.CreateSocketOption.
        /// </summary>
        public int SetOpt(uint anOptionName, uint anOptionLevel, ref TDesC8 anOption)
        {
            return SetOpt(this, anOptionName, anOptionLevel, ref anOption);
        }

        public int SetOpt(uint anOptionName, uint anOptionLevel, int anOption)
        {
            return SetOpt(this, anOptionName, anOptionLevel, anOption);
        }

        public void Recv(ref TDes8 aDesc, uint flags, ref TRequestStatus status)
        {
            Recv(this, ref aDesc, flags, ref status);
        }

        /// <summary>
        /// Like the overload above, but aLen also receives the length of the data read.
        /// </summary>
        public void Recv(ref TDes8 aDesc, uint flags, ref TRequestStatus aStatus, ref TSockXfrLength aLen)
        {
            Recv(this, ref aDesc, flags, ref aStatus, ref aLen);
        }

        public unsafe void RecvOneOrMore(ref TDes8 aDesc, uint flags, TRequestStatus* aStatus, ref TSockXfrLength aLen)
        {
            RecvOneOrMore(this, ref aDesc, flags, aStatus, ref aLen);
        }

        public void CancelRecv()
        {
            CancelRecv(this);
        }

        public unsafe void RecvFrom(ref TDes8 aDesc, ref TSockAddr anAddr, uint flags, TRequestStatus* aStatus)
        {
            RecvFrom(this, ref aDesc, ref anAddr, flags, aStatus);
        }

        /// <summary>
        /// All three Send overloads reach a native send. The pointer form suits a status held at a
        /// fixed address, and the last overload also reports the bytes sent in aLen.
        /// </summary>
        public unsafe void Send(ref TDesC8 aDesc, uint someFlags, TRequestStatus* aStatus)
        {
            SendExtern(this, ref aDesc, someFlags, aStatus);
        }

        public void Send(ref TDesC8 aDesc, uint someFlags, ref TRequestStatus aStatus)
        {
            SendExtern(this, ref aDesc, someFlags, ref aStatus);
        }

        public unsafe void Send(ref TDesC8 aDesc, uint someFlags, TRequestStatus* aStatus, ref TSockXfrLength aLen)
        {
            SendExtern(this, ref aDesc, someFlags, aStatus, ref aLen);
        }

        public void CancelSend()
        {
            CancelSend(this);
        }

        /// <summary>
        /// The outcome arrives in aStatus once the native request completes.
        /// </summary>
        public unsafe void Connect(ref TSockAddr anAddr, TRequestStatus* aStatus)
        {
            ConnectExtern(this, ref anAddr, aStatus);
        }

        public void Connect(ref TSockAddr anAddr, ref TRequestStatus aStatus)
        {
            ConnectExtern(this, ref anAddr, ref aStatus);
        }

        public void CancelConnect()
        {
            CancelConnect(this);
        }

        /// <summary>
        /// Unlike Connect, this is synchronous: the return value is the native error code for the
        /// bind.
        /// </summary>
        public int Bind(ref TSockAddr anAddr)
        {
            return Bind(this, ref anAddr);
        }

        /// <summary>
        /// qSize is passed straight through as the native listen queue length.
        /// </summary>
        public int Listen(uint qSize)
        {
            return Listen(this, qSize);
        }

        /// <summary>
        /// Sends to anAddr without a prior Connect; the second overload also reports the bytes sent
        /// in aLen.
        /// </summary>
        public unsafe void SendTo(ref TDesC8 aDesc, ref TSockAddr anAddr, uint flags, TRequestStatus* aStatus)
        {
            SendTo(this, ref aDesc, ref anAddr, flags, aStatus);
        }

        public unsafe void SendTo(ref TDesC8 aDesc, ref TSockAddr anAddr, uint flags, TRequestStatus* aStatus, ref TSockXfrLength aLen)
        {
            SendTo(this, ref aDesc, ref anAddr, flags, aStatus, ref aLen);
        }

        /// <summary>
        /// Fills anAddr with this socket's local address; RemoteName below does the same for the
        /// peer.
        /// </summary>
        public void LocalName(ref TSockAddr anAddr)
        {
            LocalName(this, ref anAddr);
        }

        public void RemoteName(ref TSockAddr anAddr)
        {
            RemoteName(this, ref anAddr);
        }

        /// <summary>
        /// Shutdown completes through status, so the caller must wait on it before treating the
        /// socket as shut down.
        /// </summary>
        public void Shutdown(TShutdown aHow, ref TRequestStatus status)
        {
            Shutdown(this, aHow, ref status);
        }

        /// <summary>
        /// aLevel selects which layer handles aCommand, and aDesc carries data in and out; the
        /// result comes back through aStatus.
        /// </summary>
        public void Ioctl(uint aCommand, ref TRequestStatus aStatus, ref TDes8 aDesc, uint aLevel)
        {
            Ioctl(this, aCommand, ref aStatus, ref aDesc, aLevel);
        }

        /// <summary>
        /// Cancels every pending request on this socket in one call, instead of using the
        /// per-operation Cancel methods.
        /// </summary>
        public void CancelAll()
        {
            CancelAll(this);
        }
        #endregion

        #region FIELDS
        /// <summary>
        /// _shouldClose starts false and only the Open overloads set it; Dispose reads both flags.
        /// </summary>
        private bool _disposed = false;
        private bool _shouldClose;
        #endregion
    }
}
