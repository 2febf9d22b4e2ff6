/*
 * Converts between System.Net values and the local socket types: enums, IPv4 byte orders,
 * endpoints, multicast requests and error codes. Endpoint conversion goes through TSockAddr's
 * factories and native accessors. IPv4 values are byte-swapped between the .NET packed form and
 * the form the native constructor takes. Error mapping throws a SocketException for a fixed set of
 * codes and hands every other code on.
 */
namespace Symbian.Net.Sockets
{
    using System;

    internal static class Utility
    {
        public static string GetErrorText(int errorCode)
        {
            // Returns only the decimal digits, so -14 becomes "-14".
            return errorCode.ToString();
        }

        /// <summary>
        /// Interface index used for IPv4 multicast groups, which supply no index of their own.
        /// </summary>
        private const int autoInterfaceSelection = 0;


        internal static AddressFamily MapToSymbianAddressFamily(System.Net.Sockets.AddressFamily addressFamily)
        {
            switch (addressFamily)
            {
                case System.Net.Sockets.AddressFamily.InterNetwork:
                    return AddressFamily.InterNetwork;
                case System.Net.Sockets.AddressFamily.Unspecified:
                    return AddressFamily.Unspecified;
                case System.Net.Sockets.AddressFamily.InterNetworkV6:
                    return AddressFamily.InterNetwork6;
                case System.Net.Sockets.AddressFamily.Irda:
                    return AddressFamily.Irda;
            }
            // Families without a case pass through by numeric value, unchanged.
            return (AddressFamily)addressFamily;
        }

        internal static SocketType MapToSymbianSocketType(System.Net.Sockets.SocketType socketType)
        {
            switch (socketType)
            {
                case System.Net.Sockets.SocketType.Stream:
                    return SocketType.Stream;
                case System.Net.Sockets.SocketType.Dgram:
                    return SocketType.Datagram;
                case System.Net.Sockets.SocketType.Raw:
                    return SocketType.Raw;
                case System.Net.Sockets.SocketType.Seqpacket:
                    return SocketType.SeqPacket;
            }
            // Any other type, such as Rdm or Unknown, raises a SocketException.
            throw new System.Net.Sockets.SocketException();
        }

        internal static ProtocolType MapToSymbianProtocolType(System.Net.Sockets.ProtocolType protocolType)
        {
            switch (protocolType)
            {
                case System.Net.Sockets.ProtocolType.Tcp:
                    return ProtocolType.InetTcp;
                case System.Net.Sockets.ProtocolType.IP:
                    return ProtocolType.InetIp;
                case System.Net.Sockets.ProtocolType.Icmp:
                    return ProtocolType.InetIcmp;
                case System.Net.Sockets.ProtocolType.Unknown:
                    return ProtocolType.Unknown;
                case System.Net.Sockets.ProtocolType.Udp:
                    return ProtocolType.InetUdp;

            }
            // Other protocols keep their numeric value.
            return (ProtocolType)protocolType;
        }


        public static TShutdown MapToSymbianShutdownType(System.Net.Sockets.SocketShutdown socketShutdown)
        {
            switch (socketShutdown)
            {
                case System.Net.Sockets.SocketShutdown.Both:
                    // Shutting down both directions maps to the normal shutdown mode.
                    return TShutdown.ENormal;
                case System.Net.Sockets.SocketShutdown.Receive:
                    return TShutdown.EStopInput;
                case System.Net.Sockets.SocketShutdown.Send:
                    return TShutdown.EStopOutput;
            }
            throw new System.Net.Sockets.SocketException();
        }

        internal static SocketFlags MapToSymbianSocketFlags(System.Net.Sockets.SocketFlags flags)
        {
            if (flags == System.Net.Sockets.SocketFlags.None)
            {
                return SocketFlags.None;
            }
            // Any flag value other than None throws NotImplementedException.
            throw new NotImplementedException();
        }

        public static uint MapToSymbianIpv4Address(System.Net.IPAddress ipAddress)
        {
            uint single = (uint)ipAddress.Address;
            uint byte0 = single & 0xff;
            single = single >> 8;
            uint byte1 = single & 0xff;
            single = single >> 8;
            uint byte2 = single & 0xff;
            single = single >> 8;
            uint byte3 = single & 0xff;
            single = single >> 8;
            return ((((((byte0 << 8) + byte1) << 8) + byte2) << 8) + byte3);
        }

        public static unsafe System.Net.IPAddress MapToIpv4Address(byte[] symbianAddress)
        {
            uint addr = 0;
            // Copies the bytes into a uint in memory order, then reverses the byte order for
            // IPAddress; symbianAddress needs at least four bytes. On a little-endian machine,
            // bytes 02 01 A8 C0 from TSockAddr.Address read as 0xC0A80102 and swap to 0x0201A8C0,
            // which IPAddress shows as 192.168.1.2.
            byte* bytePointer = (byte*)&addr;
            for (int i = 0; i < 4; i++)
            {
                bytePointer[i] = symbianAddress[i];
            }

            uint byte0 = addr & 0xff;
            addr = addr >> 8;
            uint byte1 = addr & 0xff;
            addr = addr >> 8;
            uint byte2 = addr & 0xff;
            addr = addr >> 8;
            uint byte3 = addr & 0xff;
            addr = addr >> 8;
            return new System.Net.IPAddress(((((((byte0 << 8) + byte1) << 8) + byte2) << 8) + byte3));
        }


        public static TSockAddr CreateFromEndPoint(System.Net.EndPoint endPoint)
        {
            if (endPoint is System.Net.IPEndPoint)
            {
                System.Net.IPEndPoint ipEndPoint = (System.Net.IPEndPoint)endPoint;
                // IPv4 goes through the native constructor with the swapped address and the port.
                // IPv6 is parsed from text and then given the port.
                if (ipEndPoint.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return TSockAddr.CreateTInetAddress(MapToSymbianIpv4Address(ipEndPoint.Address), (uint)ipEndPoint.Port);
                }

                if (ipEndPoint.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    TSockAddr ip6Address = TSockAddr.CreateTInetAddress(ipEndPoint.Address);
                    ip6Address.Port = (uint)ipEndPoint.Port;
                    return ip6Address;
                }
                // An IPEndPoint of any other family is rejected.
                throw new NotSupportedException("Address family not supported.");
            }
            unsafe
            {
                // Other endpoint kinds are copied byte for byte from their serialized form into
                // the start of a zeroed buffer; anything longer than the 40-byte buffer is
                // rejected.
                System.Net.SocketAddress symAddress = endPoint.Serialize();

                if (symAddress.data.Length > 40)
                {
                    throw new NotSupportedException("Could not create a TSockAddr from your endpoint, the largest address supported by symbian is 40 bytes");
                }

                TSockAddr newAddr = new TSockAddr();

                for (int i = 0; i < symAddress.data.Length; i++)
                {
                    newAddr[i] = symAddress.data[i];
                }
                return newAddr;
            }
        }

        internal static System.Net.EndPoint CreateFromSocketAddress(TSockAddr address)
        {
            switch (address.AddressFamily)
            {
                case AddressFamily.Unspecified:
                case AddressFamily.Irda:
                case AddressFamily.BlueTooth:
                // Families without an IP mapping leave the switch and reach the
                // NotImplementedException below.
                default:
                    break;
                case AddressFamily.InterNetwork:
                    // The Address getter and MapToIpv4Address reverse each other's byte order, so
                    // the octets round-trip; the native uint port is cast to int.
                    return new System.Net.IPEndPoint(MapToIpv4Address(address.Address), (int)address.Port);
                case AddressFamily.InterNetwork6:
                    unsafe
                    {
                        TIp6Addr ip6Address = TSockAddr.Ip6Address(ref address);
                        // The IPv6 address is built from the raw bytes of the native TIp6Addr
                        // value, read directly from its local copy.
                        return new System.Net.IPEndPoint(new System.Net.IPAddress(new ReadOnlySpan<byte>(&ip6Address, sizeof(TIp6Addr))), (int)address.Port);
                    }
            }

            throw new NotImplementedException();
        }

        internal static System.Net.EndPoint CreateFromAddress(TSockAddr address)
        {
            // Same conversion under a second name.
            return CreateFromSocketAddress(address);
        }

        internal static TIp6Mreq CreateFromMulticastOption(System.Net.Sockets.MulticastOption option)
        {
            if (option.Group.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                // Address is a long, so this guards the narrowing to a 32-bit value.
                if (option.Group.Address > uint.MaxValue)
                {
                    throw new ArgumentOutOfRangeException();
                }
                uint addr = (uint)System.Net.IPAddress.HostToNetworkOrder((int)option.Group.Address);

                return new TIp6Mreq() { Addr = new TIp6Addr(addr), Interface = autoInterfaceSelection };
            }
            else if (option.Group.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                // IPv6 groups are parsed through a temporary inet address, read back as a TIp6Addr
                // and given automatic interface selection.
                TSockAddr address = TSockAddr.CreateTInetAddress(option.Group);
                return new TIp6Mreq() { Addr = TSockAddr.Ip6Address(ref address), Interface = autoInterfaceSelection };
            }
            throw new NotImplementedException("Only dealing with IPv4 and IPv6");
        }

        internal static TIp6Mreq CreateFromIPv6MulticastOption(System.Net.Sockets.IPv6MulticastOption option)
        {
            if (option.Group.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                TSockAddr address = TSockAddr.CreateTInetAddress(option.Group);
                // Unlike the general multicast option, this keeps the caller's interface index,
                // cast from long to uint.
                return new TIp6Mreq() { Addr = TSockAddr.Ip6Address(ref address), Interface = (uint)option.InterfaceIndex };
            }
            throw new NotImplementedException("Only dealing with IPv6");
        }

        #region KErrors
        /// <summary>
        /// Each listed native code throws a SocketException with a matching Winsock error and
        /// message. Some codes share an error: -33 and -191 both give WSAETIMEDOUT, and -15 and -16
        /// both give WSASYSNOTREADY. Any other code, zero included, goes to
        /// Utilities.MapNativeErrorToManagedException, so whether this method throws then depends
        /// on that method.
        /// </summary>
        public static void MapSocketErrorToSocketException(int errorCode)
        {
            switch (errorCode)
            {
                case -14:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAEADDRINUSE, "Only one usage of each socket address (protocol/network address/port) is normally permitted");

                case -33:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAETIMEDOUT, "Socket operation timed out");

                case -34:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAEHOSTDOWN, "Host is down. (KErrCouldNotConnect) ");

                case -15:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSASYSNOTREADY, "Network subsystem is unavailable");

                case -16:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSASYSNOTREADY, "Too many outstanding asynchronous network requests");

                case -36: // connection reset by peer
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAECONNRESET, "An existing connection was forcibly closed by the remote host");

                case -5:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAENOPROTOOPT, "An unknown, invalid, or unsupported option or level was specified in a getsockopt or setsockopt call");

                case -191:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAETIMEDOUT, "Connection timed out");

                case -192:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAECONNREFUSED, "Connection refused");

                case -190:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAENETUNREACH, "Network Unreachable");

                case -5105:
                    throw new System.Net.Sockets.SocketException(System.Net.Sockets.WinsockError.WSAEHOSTUNREACH, "-5105. Can't connect. Is your IAP settings correct?");
            }

            Utilities.MapNativeErrorToManagedException(errorCode);
        }

        #endregion
    }
}
