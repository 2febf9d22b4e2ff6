/*
 * Tests the library's TCP socket over IPv4 and IPv6 loopback. The cases are a synchronous connect,
 * exchange and close; IPv6 end points; reusing a RecvTask after a cancel; and asynchronous accept,
 * connect, send and receive carrying their state objects. The rest check that Close ends a pending
 * accept, that connecting to a port with no listener fails, and that bad arguments are refused.
 * Most tests take their sockets from Loopback, which binds listeners to an OS-chosen loopback port
 * and connects clients through the listener's backlog before Accept.
 */
extern alias symbian;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static Loopback;
using RecvTask = symbian::System.Net.IOTasks.RecvTask;
using Socket = symbian::System.Net.Sockets.Socket;

public class TcpTests
{
    [Fact]
    public void SynchronousConnectionCarriesDataBothWaysUntilThePeerCloses()
    {
        using Socket listener = Listener();
        // Binding to port 0 lets the OS choose, so the test only requires a nonzero port on the
        // loopback address.
        IPEndPoint listening = (IPEndPoint)listener.LocalEndPoint;
        Assert.Equal(IPAddress.Loopback, listening.Address);
        Assert.NotEqual(0, listening.Port);

        using Socket client = Tcp();
        Assert.False(client.Connected);
        // The connect completes through the listen backlog; Accept afterwards picks up that
        // connection.
        client.Connect(listening);
        using Socket server = listener.Accept();
        Assert.True(client.Connected);
        Assert.Equal(listening, client.RemoteEndPoint);
        // Each side's view of the connection must match: the server's remote end point is the
        // client's local one.
        Assert.Equal(client.LocalEndPoint, server.RemoteEndPoint);

        Assert.Equal(5, client.Send(Ascii("hello")));
        Assert.Equal("hello", Receive(server, 5));
        Assert.Equal(3, server.Send(Ascii("hey")));
        Assert.Equal("hey", Receive(client, 3));

        // Closing the client makes the server's next Receive return 0, after which the server
        // reports itself as not connected.
        client.Close();
        Assert.False(client.Connected);
        Assert.Equal(0, server.Receive(new byte[8]));
        Assert.False(server.Connected);
    }

    [Fact]
    public void AnIPv6ConnectionReportsItsEndPoints()
    {
        using Socket listener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        // An IPv6 listener has to bind to the IPv6 loopback address; the end points then carry
        // that address.
        listener.Bind(new IPEndPoint(IPAddress.IPv6Loopback, 0));
        listener.Listen(1);
        IPEndPoint listening = (IPEndPoint)listener.LocalEndPoint;
        Assert.Equal(IPAddress.IPv6Loopback, listening.Address);

        using Socket client = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        client.Connect(listening);
        using Socket server = listener.Accept();
        Assert.Equal(listening, client.RemoteEndPoint);
        Assert.Equal(client.LocalEndPoint, server.RemoteEndPoint);
    }

    [Fact]
    public void ATaskRunsAgainAfterItWasCancelledOrCompleted()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            byte[] buffer = new byte[8];
            RecvTask receive = new RecvTask(server, buffer, 0, buffer.Length, SocketFlags.None);
            // The receive is begun and cancelled at once. The lines that follow require the same
            // RecvTask to run again afterwards.
            receive.CancelInvoke(receive.BeginInvoke(null, null));

            client.Send(Ascii("one"));
            // Invoke runs the receive synchronously and returns the byte count, 3 for "one".
            Assert.Equal(3, receive.Invoke());
            client.Send(Ascii("two"));
            Assert.Equal(3, receive.Invoke());
            // Each run writes from offset 0, so "two" has replaced "one" in the buffer.
            Assert.Equal("two", System.Text.Encoding.ASCII.GetString(buffer, 0, 3));
        }
    }

    [Fact]
    public void AsynchronousCallsCompleteThroughTheirCallbacksWithTheirState()
    {
        using Socket listener = Listener();
        using Socket client = Tcp();
        // The accept is started before the connect and has no callback, so its wait handle is used
        // to wait for it.
        IAsyncResult accepting = listener.BeginAccept(null, "accept");

        // Await checks that the callback gets the same IAsyncResult that BeginConnect returned.
        IAsyncResult connected = Await(callback => client.BeginConnect(listener.LocalEndPoint, callback, "connect"));
        Assert.Equal("connect", connected.AsyncState);
        client.EndConnect(connected);
        Assert.True(accepting.AsyncWaitHandle.WaitOne(Bound));
        Assert.Equal("accept", accepting.AsyncState);
        using Socket server = listener.EndAccept(accepting);

        byte[] data = Ascii("asynchronous");
        IAsyncResult sent = Await(callback => client.BeginSend(data, 0, data.Length, SocketFlags.None, callback, "send"));
        Assert.Equal("send", sent.AsyncState);
        Assert.Equal(data.Length, client.EndSend(sent));

        byte[] buffer = new byte[64];
        // With offset 4 and count 60 the 64-byte buffer is exactly filled to its end, and data
        // lands from index 4.
        IAsyncResult received = Await(callback => server.BeginReceive(buffer, 4, 60, SocketFlags.None, callback, "receive"));
        Assert.Equal("receive", received.AsyncState);
        int count = server.EndReceive(received);
        // A receive may return fewer than the 12 bytes sent, so only the prefix that came is
        // compared.
        Assert.Equal("asynchronous".Substring(0, count), System.Text.Encoding.ASCII.GetString(buffer, 4, count));
    }

    [Fact]
    public void ClosingASocketEndsItsOutstandingAccept()
    {
        // The listener is not in a using block because the test closes it itself.
        Socket listener = Listener();
        ManualResetEventSlim ended = new ManualResetEventSlim();
        Exception error = null;
        listener.BeginAccept(result =>
        {
            try { listener.EndAccept(result); }
            catch (Exception e) { error = e; }
            ended.Set();
        }, null);

        // Closing with an accept outstanding must run its callback, where EndAccept throws.
        listener.Close();

        Assert.True(ended.Wait(Bound), "the accept did not end");
        Assert.NotNull(error);
    }

    [Fact]
    public void ConnectingToALoopbackPortWithNoListenerThrowsSocketException()
    {
        int port;
        using (Socket probe = Tcp())
        {
            // Binding without Listen reserves a port, and disposing frees it, so nothing listens
            // there when the client connects.
            probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            port = ((IPEndPoint)probe.LocalEndPoint).Port;
        }
        using Socket client = Tcp();

        SocketException e = Assert.Throws<SocketException>(() => client.Connect(new IPEndPoint(IPAddress.Loopback, port)));
        Assert.Equal(SocketError.HostDown, e.SocketErrorCode); // KErrCouldNotConnect, as Utility maps it
        Assert.False(client.Connected);
    }

    [Fact]
    public void BadArgumentsAndAnUnboundListenAreRefused()
    {
        using Socket socket = Tcp();

        Assert.Throws<ArgumentNullException>(() => socket.Send(null, 0, 0, SocketFlags.None));
        // Offset 2 plus size 3 runs past the 4-byte buffer, which must raise
        // ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => socket.Receive(new byte[4], 2, 3, SocketFlags.None));
        // Listen on a socket that was never bound must throw SocketException.
        Assert.Throws<SocketException>(() => socket.Listen(1));
    }
}
