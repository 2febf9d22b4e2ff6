/*
 * Option levels passed to native socket option calls.
 */
namespace Symbian.Net.Sockets
{
    internal enum SocketOptionLevel
    {
        Socket = 1,
        Ip = 0x100,
        Tcp = 0x106,
    }
}
