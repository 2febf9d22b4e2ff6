/*
 * Checks that timed receive and send calls on a connected loopback pair throw TimeoutException
 * when the peer sends or reads nothing.
 */
extern alias symbian;

using System;
using System.Net.Sockets;
using Xunit;
using static Loopback;
using Socket = symbian::System.Net.Sockets.Socket;

public class TimeoutTests
{
    [Fact]
    public void ATimedReceiveReturnsDataOrTimesOutAndTheSocketStaysUsable()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            server.receiveTimeout = 200;

            client.Send(Ascii("data"));
            Assert.Equal("data", Receive(server, 4));

            // Nothing more was sent, so this receive waits out the timeout. The send and receive
            // after it show that the socket still works.
            Assert.Throws<TimeoutException>(() => server.Receive(new byte[8]));

            client.Send(Ascii("more"));
            Assert.Equal("more", Receive(server, 4));
        }
    }

    [Fact]
    public void ATimedSendThatThePeerDoesNotTakeTimesOut()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            client.sendTimeout = 200;

            // 64 << 20 is 67,108,864 bytes, and the server never reads, so the send cannot finish
            // before the timeout.
            Assert.Throws<TimeoutException>(() => client.Send(new byte[64 << 20]));
        }
    }
}
