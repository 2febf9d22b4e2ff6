/*
 * Tests how the library socket reports its state. Available and Poll are checked before and after
 * data arrives, and a refused UDP datagram is reported through Poll and the Error option. Other
 * tests check that non-blocking mode refuses synchronous calls, that a one-way Shutdown still lets
 * the peer send, and that IOControl's select call waits for the requested readiness. The select
 * tests pass flag bits as 4-byte ints and read the ready flags back the same way.
 */
extern alias symbian;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static Loopback;
using Socket = symbian::System.Net.Sockets.Socket;

public class SocketStateTests
{
    /// <summary>
    /// These are the IOControl code for select and its read and write flag bits; asking for both
    /// passes 1 | 2 = 3.
    /// </summary>
    private const int KIOctlSelect = 1;
    private const int KSockSelectRead = 1, KSockSelectWrite = 2;

    [Fact]
    public void AvailableAndPollTellWhatIsWaiting()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            // A fresh connected pair has nothing to read and no error, but can already write.
            Assert.Equal(0, server.Available);
            Assert.False(server.Poll(0, SelectMode.SelectRead));
            Assert.True(server.Poll(0, SelectMode.SelectWrite));
            Assert.False(server.Poll(0, SelectMode.SelectError));

            // With nothing to report, a 1000-microsecond poll waits out its time and returns
            // false.
            Assert.False(server.Poll(1000, SelectMode.SelectError));
            Task sending = Task.Run(async () => { await Task.Delay(100); client.Send(Ascii("waiting")); });
            // Poll takes microseconds, so Bound becomes 20,000,000. The 100 ms delay before the
            // send means the poll is already waiting when "waiting" arrives.
            Assert.True(server.Poll((int)Bound.TotalMicroseconds, SelectMode.SelectRead));

            Assert.True(sending.Wait(Bound));
            // Available may lag behind Poll, so it is polled until it shows all 7 bytes.
            Assert.True(SpinWait.SpinUntil(() => server.Available == 7, Bound));
            Assert.True(server.Poll(0, SelectMode.SelectRead));
        }
    }

    [Fact]
    public void PollAndTheErrorOptionReportARefusedDatagram()
    {
        int port;
        // The probe binds a port and releases it on dispose, leaving a loopback port that most
        // likely has no listener.
        using (Socket probe = Udp())
        {
            port = ((IPEndPoint)probe.LocalEndPoint).Port;
        }
        using Socket socket = Udp();
        // Connecting a UDP socket only sets its default destination, so Send can be used below.
        socket.Connect(new IPEndPoint(IPAddress.Loopback, port));

        socket.Send(Ascii("anyone?"));

        // The refusal comes back some time after the send, so Poll is retried until it reports an
        // error.
        Assert.True(SpinWait.SpinUntil(() => socket.Poll(0, SelectMode.SelectError), Bound));
        Assert.Equal(-34, socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error)); // KErrCouldNotConnect
        // Reading the Error option clears it, so the next error poll is false.
        Assert.False(socket.Poll(0, SelectMode.SelectError));
    }

    [Fact]
    public void ANonBlockingSocketRefusesSynchronousCalls()
    {
        using Socket listener = Listener();
        using Socket socket = Tcp();
        // With Blocking false, each synchronous call must throw InvalidOperationException, Connect
        // included.
        socket.Blocking = false;

        Assert.Throws<InvalidOperationException>(() => socket.Connect(listener.LocalEndPoint));
        Assert.Throws<InvalidOperationException>(() => socket.Send(new byte[1]));
        Assert.Throws<InvalidOperationException>(() => socket.Receive(new byte[1]));
    }

    [Fact]
    public void ShuttingDownSendingEndsThePeersReceivesOnly()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            client.Shutdown(SocketShutdown.Send);

            // After the client shuts down sending, the server's Receive returns 0, but the server
            // can still send the other way.
            Assert.Equal(0, server.Receive(new byte[8]));
            server.Send(Ascii("still"));
            Assert.Equal("still", Receive(client, 5));
        }
    }

    [Fact]
    public void IOControlSelectWaitsForAndReturnsTheReadyFlags()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            byte[] ready = new byte[4];
            // The input is the flags 3; the 4-byte output holds the ready flags. No data has been
            // sent, so only write is ready, giving 2.
            Assert.Equal(4, server.IOControl(KIOctlSelect, BitConverter.GetBytes(KSockSelectRead | KSockSelectWrite), ready));
            Assert.Equal(KSockSelectWrite, BitConverter.ToInt32(ready));

            // A select for read alone runs on a task. Wait(100) failing shows it blocks; after one
            // byte is sent it returns with 1.
            Task<int> readable = Task.Run(() => server.IOControl(KIOctlSelect, BitConverter.GetBytes(KSockSelectRead), ready));
            Assert.False(readable.Wait(100));
            client.Send(Ascii("x"));
            Assert.True(readable.Wait(Bound));
            Assert.Equal(KSockSelectRead, BitConverter.ToInt32(ready));

            // An unknown control code is refused with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => server.IOControl(0x1234, new byte[4], ready));
        }
    }
}
