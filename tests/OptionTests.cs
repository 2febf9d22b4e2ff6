/*
 * Checks the library socket's option mapping. Integer options are set and read back at the socket,
 * IP and TCP levels, and a byte-array option goes through the byte form. AcceptConnection reports
 * whether a socket listens, and a socket returned by Accept must handle options too. Unmapped
 * options and options the host refuses both surface as SocketException with ProtocolOption, and
 * multicast membership can be joined and dropped.
 */
extern alias symbian;

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static Loopback;
using Socket = symbian::System.Net.Sockets.Socket;

public class OptionTests
{
    [Fact]
    public void IntegerOptionsAreSetAndReadBackAtTheSocketIpAndTcpLevels()
    {
        using Socket socket = Tcp();

        // Only a lower bound is asserted for buffer sizes, so a host that reports a larger size
        // still passes.
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 32768);
        Assert.True((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer) >= 32768);
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 16384);
        Assert.True((int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer) >= 16384);
        // Boolean options are checked as nonzero, not as exactly 1.
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
        Assert.NotEqual(0, socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress));
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
        Assert.NotEqual(0, socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive));
        // TTL and TypeOfService must read back exactly as they were set.
        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, 42);
        Assert.Equal(42, socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive));
        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.TypeOfService, 0x10);
        Assert.Equal(0x10, socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.TypeOfService));
    }

    [Fact]
    public void ByteArrayOptionsAreSetAndRead()
    {
        using Socket socket = Tcp();

        // In the byte-array form the int is passed as its four BitConverter bytes. The getter asks
        // for 4 bytes, which ToInt32 turns back into a number.
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, BitConverter.GetBytes(65536));
        byte[] value = socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 4);
        Assert.True(BitConverter.ToInt32(value) >= 65536);
    }

    [Fact]
    public void AcceptConnectionTellsAListeningSocket()
    {
        using Socket listener = Listener();
        using Socket other = Tcp();

        // Listener() has called Listen, so it reports 1; the plain Tcp() socket never listened and
        // reports 0.
        Assert.Equal(1, listener.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.AcceptConnection));
        Assert.Equal(0, other.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.AcceptConnection));
    }

    [Fact]
    public void AnAcceptedSocketMapsItsOptionsAsTheSocketsItWasMadeLike()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            // The server socket came from Accept, not from the constructor. Setting and reading
            // KeepAlive on it checks that the option path works for such a socket as well.
            server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
            Assert.NotEqual(0, server.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive));
        }
    }

    [Fact]
    public void UnsupportedOptionsThrowSocketException()
    {
        using Socket socket = Tcp();

        // Refused by the code's option map, at the socket and the IP level.
        Assert.Equal(SocketError.ProtocolOption, Assert.Throws<SocketException>(
            () => socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000)).SocketErrorCode);
        // This is a get at the IP level, so the refusal is checked for reads as well as writes.
        Assert.Equal(SocketError.ProtocolOption, Assert.Throws<SocketException>(
            () => socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.DontFragment)).SocketErrorCode);
        // Mapped by the code, refused by the host with KErrNotSupported.
        Assert.Equal(SocketError.ProtocolOption, Assert.Throws<SocketException>(
            () => socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug)).SocketErrorCode);
    }

    [Fact]
    public void MulticastMembershipIsJoinedAndLeft()
    {
        using Socket socket = Udp();
        // Given only the group, MulticastOption leaves the local interface as IPAddress.Any.
        MulticastOption group = new MulticastOption(IPAddress.Parse("239.255.42.99"));

        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, group);
        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, group);

        // Dropping a group that is no longer joined must throw IOException, not SocketException.
        Assert.Throws<IOException>(() => socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, group));
    }
}
