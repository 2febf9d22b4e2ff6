/*
 * Address family codes passed unchanged to native socket calls.
 */
namespace Symbian.Net.Sockets
{
    internal enum AddressFamily
    {
        Unspecified = 0,
        InterNetwork = 0x800,
        InterNetwork6 = 0x806,
        Irda = 0x100,
        BlueTooth = 0x101,
    }
}
