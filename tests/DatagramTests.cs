/*
 * Exercises the library's UDP socket over loopback. Udp() binds each socket to a loopback port
 * that the OS picks, so tests address each other through LocalEndPoint. The three tests cover
 * three cases: a synchronous SendTo followed by ReceiveFrom and Receive; an asynchronous receive
 * that is already waiting when a delayed asynchronous send arrives; and closing a socket while a
 * receive is outstanding.
 */
extern alias symbian;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static Loopback;
using Socket = symbian::System.Net.Sockets.Socket;

public class DatagramTests
{
    [Fact]
    public void SendToAndReceiveFromCarryDatagrams()
    {
        using Socket sender = Udp();
        using Socket receiver = Udp();
        byte[] buffer = new byte[64];

        Assert.Equal(4, sender.SendTo(Ascii("ping"), receiver.LocalEndPoint));
        // The any-address value is only a starting value; ReceiveFrom replaces it with the
        // sender's end point, which is then compared with sender.LocalEndPoint.
        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
        Assert.Equal(4, receiver.ReceiveFrom(buffer, ref from));
        Assert.Equal("ping", Encoding.ASCII.GetString(buffer, 0, 4));
        Assert.Equal(sender.LocalEndPoint, from);

        sender.SendTo(Ascii("second"), receiver.LocalEndPoint);
        // A plain Receive still gets the next datagram, just without its source: "second" is 6
        // bytes.
        Assert.Equal(6, receiver.Receive(buffer));
        Assert.Equal("second", Encoding.ASCII.GetString(buffer, 0, 6));
    }

    [Fact]
    public void AsynchronousReceiveFromEndsWithTheSendersEndPoint()
    {
        using Socket sender = Udp();
        using Socket receiver = Udp();
        byte[] buffer = new byte[64];
        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
        // The receive is started before anything is sent. The sender then waits 300 ms on another
        // thread, so the datagram reaches a receive that is already outstanding.
        IAsyncResult pending = receiver.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref from, null, null);

        byte[] data = Ascii("datagram");
        Task<IAsyncResult> send = Task.Run(async () =>
        {
            await Task.Delay(300);
            // "sendto" is the state object, and it must come back as AsyncState on the result.
            return Await(callback => sender.BeginSendTo(data, 0, data.Length, SocketFlags.None, receiver.LocalEndPoint, callback, "sendto"));
        });
        // This blocks until the datagram is in and rewrites from with the sender's end point.
        int count = receiver.EndReceiveFrom(pending, ref from);

        Assert.True(send.Wait(Bound));
        Assert.Equal("sendto", send.Result.AsyncState);
        Assert.Equal(data.Length, sender.EndSendTo(send.Result));
        Assert.Equal("datagram", Encoding.ASCII.GetString(buffer, 0, count));
        Assert.Equal(sender.LocalEndPoint, from);
    }

    [Fact]
    public void ClosingASocketEndsItsOutstandingReceiveFrom()
    {
        // The socket is not in a using block because the test closes it itself while the receive
        // is pending.
        Socket socket = Udp();
        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
        ManualResetEventSlim ended = new ManualResetEventSlim();
        Exception error = null;
        socket.BeginReceiveFrom(new byte[16], 0, 16, SocketFlags.None, ref from, result =>
        {
            try { socket.EndReceiveFrom(result, ref from); }
            catch (Exception e) { error = e; }
            ended.Set();
        }, null);

        // Close runs on a task so that a hang fails after Bound instead of stopping the test run.
        Assert.True(Task.Run(socket.Close).Wait(Bound), "Close hung");
        Assert.True(ended.Wait(Bound), "the receive did not end");
        // The callback's EndReceiveFrom must throw once the socket is closed; only that some
        // exception arrives is checked.
        Assert.NotNull(error);

        using Socket other = Udp();
        // A fresh socket sending one byte to itself shows that UDP still works after the close.
        Assert.Equal(1, other.SendTo(new byte[1], other.LocalEndPoint));
    }
}
