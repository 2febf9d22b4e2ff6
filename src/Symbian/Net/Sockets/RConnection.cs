/*
 * Manages one process-wide network connection. The first read of Default opens it on the default
 * socket server and starts it; later reads return the same instance. DisposeDefault closes it, so
 * the next read of Default opens a fresh one. Both lock on the RConnection type, so they never run
 * at once.
 */
namespace Symbian.Net.Sockets
{
    using System.Runtime.InteropServices;
    using SymbianOS;

    /// <summary>
    /// Symbian's RConnection: the network connection that sockets are opened on.
    /// </summary>
    internal class RConnection : RSubSessionBase
    {
        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN11RConnectionC1Ev")]
        private static extern void NativeConstructor(RConnection thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN11RConnection4OpenER11RSocketServj")]
        private static extern int Open(RConnection thisPtr, RSocketServ socketServer, uint connectionType);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN11RConnection5StartEv")]
        private static extern int Start(RConnection thisPtr);

        [DllImport("esock.dll", CallingConvention = CallingConvention.ThisCall, EntryPoint = "_ZN11RConnection5CloseEv")]
        private static extern void Close(RConnection thisPtr);

        private static RConnection defaultConnection;

        public RConnection()
        {
            // Runs the native constructor on the unmanaged handle memory that RSubSessionBase
            // allocates, passed as the this pointer.
            NativeConstructor(this);
        }

        /// <summary>
        /// The default connection, opened on the default socket server and started on first use.
        /// </summary>
        public static RConnection Default
        {
            get
            {
                lock (typeof(RConnection))
                {
                    if (defaultConnection == null)
                    {
                        RConnection connection = new RConnection();
                        // The connection type given to Open is the InterNetwork address family
                        // value.
                        Utility.MapSocketErrorToSocketException(Open(connection, RSocketServ.DefaultInstance(), (uint)AddressFamily.InterNetwork));
                        int error = Start(connection);
                        if (error != 0)
                        {
                            // A failed start closes the connection before its code is handed on,
                            // so it does not stay open.
                            Close(connection);
                        }
                        Utility.MapSocketErrorToSocketException(error);
                        // Stored only after both the open and the start codes have been handed to
                        // MapSocketErrorToSocketException.
                        defaultConnection = connection;
                    }
                    return defaultConnection;
                }
            }
        }

        public static void DisposeDefault()
        {
            lock (typeof(RConnection))
            {
                if (defaultConnection != null)
                {
                    Close(defaultConnection);
                    defaultConnection = null;
                }
            }
        }
    }
}
