/*
 * Native socket option names, grouped by the level they belong to; the numbers are sent as they
 * are.
 */
namespace Symbian.Net.Sockets
{
    internal enum SocketOptionName
    {
        // Socket level
        KSODebug = 1,
        KSORecvBuf = 2,
        KSOSendBuf = 3,
        KSONonBlockingIO = 4,
        KSOBlockingIO = 5,
        KSOSelectPoll = 6,
        KSOReadBytesPending = 7,
        KSOSelectLastError = 9,

        // IP level
        KSoIpOptions = 0x401,
        KSoRawMode = 0x402,
        KSoHeaderIncluded = 0x403,
        KSoIpTOS = 0x404,
        KSoIpTTL = 0x405,
        /// <summary>
        /// KSoReuseAddr shares its value with CSecureSocket.KSoSSLDomainName, so an option name
        /// only means something together with its level.
        /// </summary>
        KSoReuseAddr = 0x406,
        KSoIp6MulticastIf = 0x46a,
        KSoIp6MulticastHops = 0x46b,
        KSoIp6MulticastLoop = 0x46c,
        KSoIp6JoinGroup = 0x46d,
        KSoIp6LeaveGroup = 0x46e,

        // TCP level
        KSoTcpKeepAlive = 0x305,
        KSoTcpListening = 0x309,
        KSoTcpOobInline = 0x30b,
    }
}
