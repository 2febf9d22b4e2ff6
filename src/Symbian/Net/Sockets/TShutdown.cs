/*
 * Shutdown modes for a native socket, from normal to immediate.
 */
namespace Symbian.Net.Sockets
{
    internal enum TShutdown
    {
        ENormal = 0,
        EStopInput = 1,
        EStopOutput = 2,
        EImmediate = 3,
    }
}
