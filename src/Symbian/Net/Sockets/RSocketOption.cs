/*
 * Turns a System.Net.Sockets option level and name into the level and name used by the native
 * socket server, which are this namespace's own enums with the same type names. CreateSocketOption
 * with a state converts the level, picks a name-mapping delegate for that level and maps the name.
 * It then moves some socket-level options to the Tcp or Ip level, according to the socket type and
 * protocol held in the state. Levels other than IP and Socket throw NotImplementedException, and
 * names without a mapping throw a SocketException carrying WSAENOPROTOOPT.
 */
namespace Symbian.Net.Sockets
{
    using System;
    using System.Net.Sockets;

    /// <summary>
    /// Represents a socket option, such as KSoTcpMaxSeg.
    /// </summary>
    internal struct RSocketOption
    {
        /// <summary>
        /// These are the messages for the SocketExceptions thrown by the name maps. The second is
        /// used only for send and receive timeouts, and the first for every other unmapped name.
        /// </summary>
        public const string SocketOptionNotSupportedError = "An unknown, invalid, or unsupported option or level was specified in a getsockopt or setsockopt call";
        public const string SocketOptionNoProtocolOptionError = "An unsupported protocol option was specified in a getsockopt or setsockopt call";

        private SocketOptionName _name;
        private SocketOptionLevel _level;

        private RSocketOption(SocketOptionLevel level, SocketOptionName name)
        {
            _level = level;
            _name = name;
        }

        /// <summary>
        /// The setters exist so DoSilentSocketOptionLevelChanges can change Level on an option
        /// passed by ref.
        /// </summary>
        public SocketOptionName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public SocketOptionLevel Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Given a desired socket level and name on the socket layer, this method returns 
        /// a corresponding (possibly different) level and name. For instance, ReuseAddress
        /// on the Socket level, maps to KsoReuseAddr on the Ip level.
        /// </summary>
        internal static RSocketOption CreateSocketOption(RSocketState state, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name)
        {
            // Arguments are evaluated left to right, so the level is converted before
            // GetSocketOptionNameMapper throws for an unsupported level. For example, Socket level
            // with ReuseAddress becomes Socket and KSoReuseAddr, and the silent change then moves
            // it to Ip.
            RSocketOption option = new RSocketOption(ConvertSocketOptionLevel(level), GetSocketOptionNameMapper(level).Invoke(name));
            DoSilentSocketOptionLevelChanges(state, ref option);
            return option;
        }

        /// <summary>
        /// Builds an option from native values exactly as given, with no mapping and no level
        /// changes.
        /// </summary>
        internal static RSocketOption CreateSocketOption(SocketOptionLevel level, SocketOptionName name)
        {
            return new RSocketOption(level, name);
        }

        private static SocketOptionLevel ConvertSocketOptionLevel(System.Net.Sockets.SocketOptionLevel level)
        {
            // Socket maps to Socket, and level 0, the System.Net IP level, maps to Ip. Any other
            // level keeps its number with 0x100 set, so Tcp, numbered 6, would become 0x106,
            // although CreateSocketOption then throws for it when choosing a name map.
            if (level == System.Net.Sockets.SocketOptionLevel.Socket) return SocketOptionLevel.Socket;
            else if ((int)level == 0) return SocketOptionLevel.Ip;
            else return (SocketOptionLevel)((uint)level | 0x100);
        }

        private static SocketOptionNameMapper GetSocketOptionNameMapper(System.Net.Sockets.SocketOptionLevel level)
        {
            switch (level)
            {
                case System.Net.Sockets.SocketOptionLevel.IP:
                    return new SocketOptionNameMapper(IpLevelSocketOptionNameMap);
                case System.Net.Sockets.SocketOptionLevel.Socket:
                    return new SocketOptionNameMapper(SocketLevelSocketOptionNameMap);
            }
            // Reached for every level except IP and Socket, including Tcp, Udp and IPv6.
            throw new NotImplementedException();
        }

        private static SocketOptionName IpLevelSocketOptionNameMap(System.Net.Sockets.SocketOptionName name)
        {
            // Multicast options map to the Ip6 variants without looking at the address family; any
            // name not listed falls through to the throw.
            switch (name)
            {
                case System.Net.Sockets.SocketOptionName.AddMembership:
                    return SocketOptionName.KSoIp6JoinGroup;
                case System.Net.Sockets.SocketOptionName.HeaderIncluded:
                    return SocketOptionName.KSoHeaderIncluded;
                case System.Net.Sockets.SocketOptionName.DropMembership:
                    return SocketOptionName.KSoIp6LeaveGroup;
                case System.Net.Sockets.SocketOptionName.MulticastInterface:
                    return SocketOptionName.KSoIp6MulticastIf;
                case System.Net.Sockets.SocketOptionName.MulticastLoopback:
                    return SocketOptionName.KSoIp6MulticastLoop;
                case System.Net.Sockets.SocketOptionName.MulticastTimeToLive:
                    return SocketOptionName.KSoIp6MulticastHops;
                case System.Net.Sockets.SocketOptionName.IPOptions:
                    return SocketOptionName.KSoIpOptions;
                case System.Net.Sockets.SocketOptionName.IpTimeToLive:
                    return SocketOptionName.KSoIpTTL;
                case System.Net.Sockets.SocketOptionName.TypeOfService:
                    return SocketOptionName.KSoIpTOS;
            }
            throw new SocketException(WinsockError.WSAENOPROTOOPT, SocketOptionNotSupportedError);
        }

        private static SocketOptionName SocketLevelSocketOptionNameMap(System.Net.Sockets.SocketOptionName name)
        {
            switch (name)
            {
                case System.Net.Sockets.SocketOptionName.Debug:
                    return SocketOptionName.KSODebug;
                case System.Net.Sockets.SocketOptionName.AcceptConnection:
                    return SocketOptionName.KSoTcpListening;
                case System.Net.Sockets.SocketOptionName.ReuseAddress:
                    return SocketOptionName.KSoReuseAddr;
                case System.Net.Sockets.SocketOptionName.KeepAlive:
                    return SocketOptionName.KSoTcpKeepAlive;
                case System.Net.Sockets.SocketOptionName.OutOfBandInline:
                    return SocketOptionName.KSoTcpOobInline;
                case System.Net.Sockets.SocketOptionName.SendBuffer:
                    return SocketOptionName.KSOSendBuf;
                case System.Net.Sockets.SocketOptionName.ReceiveBuffer:
                    return SocketOptionName.KSORecvBuf;
                case System.Net.Sockets.SocketOptionName.Error:
                    return SocketOptionName.KSOSelectLastError;
                // Note we do not know how _SUPPORT_ flags turn into their associated socket options on the socket level. 
                // We do not know how mapped address turns into its constituent ip socket options on the socket level. 
                // However, Send/ReceiveTimeout() are implemented inside .NET, and the underlying timeouts are not exposed by 
                // any Symbian API, so that's a non-issue for now.
                case System.Net.Sockets.SocketOptionName.SendTimeout:
                // Send and receive timeouts throw with the no-protocol-option message instead of
                // the generic one at the end.
                case System.Net.Sockets.SocketOptionName.ReceiveTimeout:
                    throw new SocketException(WinsockError.WSAENOPROTOOPT, SocketOptionNoProtocolOptionError);
            }
            throw new SocketException(WinsockError.WSAENOPROTOOPT, SocketOptionNotSupportedError);
        }

        /// <summary>
        /// Only the option's current level and name decide the change, and each rule applies only
        /// at Socket level. Listening, keep-alive and out-of-band-inline move to Tcp only for a
        /// stream socket using TCP; otherwise they stay at Socket. Reuse-address always moves to
        /// Ip. A name matches at most one rule, so the early returns only skip checks that could
        /// not match.
        /// </summary>
        private static void DoSilentSocketOptionLevelChanges(RSocketState state, ref RSocketOption option)
        {
            if (option.Name == SocketOptionName.KSoTcpListening && option.Level == SocketOptionLevel.Socket)
            {
                // state holds values already mapped to the native enums, as RSocketState stores
                // them, so these comparisons use the native SocketType and ProtocolType.
                if (state.SocketType == SocketType.Stream && state.ProtocolType == ProtocolType.InetTcp)
                {
                    option.Level = SocketOptionLevel.Tcp;
                    return;
                }
            }
            if (option.Name == SocketOptionName.KSoReuseAddr && option.Level == SocketOptionLevel.Socket)
            {
                option.Level = SocketOptionLevel.Ip;
                return;
            }
            if (option.Name == SocketOptionName.KSoTcpKeepAlive && option.Level == SocketOptionLevel.Socket)
            {
                if (state.SocketType == SocketType.Stream && state.ProtocolType == ProtocolType.InetTcp)
                {
                    option.Level = SocketOptionLevel.Tcp;
                    return;
                }
            }
            if (option.Name == SocketOptionName.KSoTcpOobInline && option.Level == SocketOptionLevel.Socket)
            {
                if (state.SocketType == SocketType.Stream && state.ProtocolType == ProtocolType.InetTcp)
                {
                    option.Level = SocketOptionLevel.Tcp;
                }
            }
        }

        /// <summary>
        /// Lets GetSocketOptionNameMapper return one of the two map methods, so CreateSocketOption
        /// can pick and apply the map in one expression.
        /// </summary>
        private delegate SocketOptionName SocketOptionNameMapper(System.Net.Sockets.SocketOptionName name);
    }
}
