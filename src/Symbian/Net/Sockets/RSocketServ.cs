/*
 * Wraps the native socket server session that sockets are opened against. DefaultInstance returns
 * one shared session, created on first use by the nested class's static constructor. That
 * constructor connects with 16 message slots and calls ShareAuto, passing each resulting error
 * code to Utility.MapSocketErrorToSocketException. Dispose disposes the default RConnection before
 * closing the session.
 */
namespace Symbian.Net.Sockets
{
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using SymbianOS;

    internal class RSocketServ : RSessionBase
    {
        const int _defaultMessageSlots = 16;

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#64")]
        private static extern int FindProtocol(RSocketServ thisPtr, ref TBuf16_32 name, ref TProtocolDesc protocolDesc);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#81")]
        public static extern int Connect(RSocketServ thisPtr, uint messageSlots);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "#82")]
        private static extern void NativeConstructor(RSocketServ thisPtr);

        public RSocketServ()
        {
            NativeConstructor(this);
        }

        public static RSocketServ DefaultInstance()
        {
            return RSocketServSingleton.Singleton;
        }

        /// <summary>
        /// Copies the name into a TBuf16_32 before the native call; protocolDesc is filled in and
        /// the native error code is returned.
        /// </summary>
        public int FindProtocol(string name, ref TProtocolDesc protocolDesc)
        {
            TBuf16_32 symbianName = new TBuf16_32(name);
            return FindProtocol(this, ref symbianName, ref protocolDesc);
        }

        public int Connect(uint messageSlots)
        {
            return Connect(this, messageSlots);
        }

        private sealed class RSocketServSingleton
        {
            internal static readonly RSocketServ Singleton;

            /// <summary>
            /// Runs once, on the first access to Singleton. If it throws, that access and every
            /// later one fail with a TypeInitializationException.
            /// </summary>
            static RSocketServSingleton()
            {
                Singleton = new RSocketServ();
                Utility.MapSocketErrorToSocketException(Singleton.Connect(_defaultMessageSlots));
                Utility.MapSocketErrorToSocketException(Singleton.ShareAuto());
            }
        }

        private bool _disposed;

        /// <summary>
        /// The teardown runs whatever the value of disposing. The default RConnection is disposed
        /// before the session is closed, and Handle is zeroed afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                RConnection.DisposeDefault();
                Close();
                Handle = 0;
                _disposed = true;
            }
        }
    }

}
