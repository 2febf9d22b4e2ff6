/*
 * Holds Winsock error numbers as compile-time constants. Because they are const, each value is
 * copied into any code that uses it, so changing a number here means rebuilding that code too.
 */
namespace System.Net.Sockets
{
	/// <summary>
	/// The Winsock error codes that the library's socket exceptions carry.
	/// </summary>
	internal static class WinsockError
	{
		public const int WSAENOPROTOOPT = 10042;
		public const int WSAEPROTONOSUPPORT = 10043;
		public const int WSAESOCKTNOSUPPORT = 10044;
		public const int WSAEADDRINUSE = 10048;
		public const int WSAEADDRNOTAVAIL = 10049;
		public const int WSAENETUNREACH = 10051;
		public const int WSAECONNRESET = 10054;
		public const int WSAETIMEDOUT = 10060;
		public const int WSAECONNREFUSED = 10061;
		public const int WSAEHOSTDOWN = 10064;
		public const int WSAEHOSTUNREACH = 10065;
		public const int WSASYSNOTREADY = 10091;
	}
}
