/*
 * Protocol numbers for opening native sockets, stored as uint.
 */
namespace Symbian.Net.Sockets
{
    internal enum ProtocolType : uint
    {
        InetIcmp = 1,
        InetTcp = 6,
        InetUdp = 17,
        InetIp = 0x100,
        Unknown = 0xFFFFFFFE,
    }
}
