namespace Symbian.Net.Sockets
{
    using System.Net.Sockets;
    using Symbian.Net.Sockets;
    /// <summary>
    /// Holds socket parameters after they are mapped to native values.
    /// </summary>
    internal struct RSocketState
    {
        private AddressFamily _addressFamily;
        private SocketType _socketType;
        private ProtocolType _protocolType;

        public AddressFamily AddressFamily
        {
            get { return _addressFamily; }
        }

        public SocketType SocketType
        {
            get { return _socketType; }
        }

        public ProtocolType ProtocolType
        {
            get { return _protocolType; }
        }

        public RSocketState(System.Net.Sockets.SocketType socketType, System.Net.Sockets.AddressFamily addressFamily, System.Net.Sockets.ProtocolType protocolType)
        {
            // We do not send Sock_Raw + ProtocolType.Icmp to a Symbian socket. ProtocolType.Icmp is translated to socket type dgram
            // before being sent to a Symbian server. This is based on the table on MSDN page
            // http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.connect.aspx
            ProtocolProcessPreOpen(ref socketType, ref protocolType);

            // Mapping runs after the ICMP rewrite, so Raw + Icmp is stored with the mapped Dgram
            // type. The properties return mapped values, not the caller's originals.
            _addressFamily = Utility.MapToSymbianAddressFamily(addressFamily);
            _socketType = Utility.MapToSymbianSocketType(socketType);
            _protocolType = Utility.MapToSymbianProtocolType(protocolType);
        }

        private static void ProtocolProcessPreOpen(ref System.Net.Sockets.SocketType socketType, ref System.Net.Sockets.ProtocolType protocolType)
        {
            // Only the socket type changes here. The Icmp protocol is still mapped and kept.
            if (protocolType == System.Net.Sockets.ProtocolType.Icmp) socketType = System.Net.Sockets.SocketType.Dgram;
        }
    }
}
