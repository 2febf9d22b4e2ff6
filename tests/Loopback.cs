extern alias symbian;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Socket = symbian::System.Net.Sockets.Socket;

// Sockets of the library on loopback, and bounded waits for their asynchronous calls.
static class Loopback
{
    /// <summary>
    /// Every wait is bounded by this, so a hung call fails its test instead of blocking the run.
    /// </summary>
    public static readonly TimeSpan Bound = TimeSpan.FromSeconds(20);

    public static Socket Tcp()
    {
        return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    }

    public static Socket Udp()
    {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        // Port 0 gives each UDP socket its own free loopback port, read back through
        // LocalEndPoint.
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return socket;
    }

    public static Socket Listener()
    {
        Socket listener = Tcp();
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Listen(4);
        return listener;
    }

    // A connected pair: the client, and the socket the listener accepted.
    public static (Socket Client, Socket Server) Pair(Socket listener)
    {
        Socket client = Tcp();
        client.Connect(listener.LocalEndPoint);
        return (client, listener.Accept());
    }

    public static byte[] Ascii(string text)
    {
        return Encoding.ASCII.GetBytes(text);
    }

    // Receives exactly count bytes from a stream socket.
    public static string Receive(Socket socket, int count)
    {
        byte[] buffer = new byte[count];
        for (int received = 0; received < count;)
        {
            int n = socket.Receive(buffer, received, count - received, SocketFlags.None);
            // A zero means the peer closed before count bytes came. Without this check the loop
            // would never end.
            Assert.NotEqual(0, n);
            received += n;
        }
        return Encoding.ASCII.GetString(buffer);
    }

    // Starts an asynchronous call with a callback, and returns what the callback was handed.
    public static IAsyncResult Await(Func<AsyncCallback, IAsyncResult> begin)
    {
        IAsyncResult handed = null;
        ManualResetEventSlim called = new ManualResetEventSlim();
        IAsyncResult started = begin(result => { handed = result; called.Set(); });
        Assert.True(called.Wait(Bound), "the callback did not run");
        // The callback must be handed the same result the Begin call returned.
        Assert.Same(started, handed);
        return handed;
    }
}
