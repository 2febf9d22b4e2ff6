/*
 * Socket type codes for opening native sockets.
 */
namespace Symbian.Net.Sockets
{
    internal enum SocketType
    {
        Stream = 1,
        Datagram = 2,
        SeqPacket = 3,
        Raw = 4,
    }
}
