/*
 * Send and receive flags for native socket calls; only None is defined.
 */
namespace Symbian.Net.Sockets
{
    internal enum SocketFlags
    {
        None = 0,
    }
}
