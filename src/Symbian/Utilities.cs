/*
 * MapNativeErrorToManagedException turns a status code into an exception. WaitForRequestSuccess
 * polls a status each millisecond until it is no longer pending, then applies that mapping.
 */
namespace Symbian
{
    using System;
    using System.IO;
    using System.Threading;

    internal static class Utilities
    {
        private const int KErrNoMemory = -4;
        private const int KErrNotSupported = -5;
        private const int KErrArgument = -6;

        public static void MapNativeErrorToManagedException(int error)
        {
            switch (error)
            {
                case KErrNoMemory:
                    throw new OutOfMemoryException();
                case KErrNotSupported:
                    throw new NotSupportedException();
                case KErrArgument:
                    throw new ArgumentException();
            }
            // Any other negative code, such as -3 for Cancel, becomes an IOException that names
            // the code, while zero and positive codes return normally.
            if (error < 0)
            {
                throw new IOException("Symbian error " + error);
            }
        }

        public static void WaitForRequestSuccess(ref TRequestStatus status)
        {
            while (Volatile.Read(ref status.iStatus) == TRequestStatus.KRequestPending)
            {
                Thread.Sleep(1);
            }
            MapNativeErrorToManagedException(status.iStatus);
        }
    }
}
