/*
 * Main builds one UTF-8 payload from the arguments and sends it from the client to the accepted
 * socket and back again, all on one thread, while ReceiveAll gathers the expected byte count at
 * each end.
 */
extern alias symbian;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Socket = symbian::System.Net.Sockets.Socket;

// Sends the words given on the command line over a loopback connection made with the
// library's Socket, echoes them back from the accepted socket, and prints what came back.
static class Example
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: make example ARGS=\"some words\"");
            // With no arguments there is nothing to send, so the program exits with code 2 before
            // any socket is opened.
            return 2;
        }
        byte[] words = Encoding.UTF8.GetBytes(string.Join(" ", args));

        using Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Port 0 lets the system pick a free port, which LocalEndPoint then reports.
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Listen(1);
        Console.WriteLine("listening on " + listener.LocalEndPoint);

        using Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Connecting first queues the connection, so the Accept that follows on this same thread
        // returns instead of blocking.
        client.Connect(listener.LocalEndPoint);
        using Socket accepted = listener.Accept();
        Console.WriteLine("connected " + client.LocalEndPoint + " to " + client.RemoteEndPoint);

        client.Send(words);
        byte[] echo = ReceiveAll(accepted, words.Length);
        accepted.Send(echo);
        Console.WriteLine("came back: " + Encoding.UTF8.GetString(ReceiveAll(client, words.Length)));
        return 0;
    }

    static byte[] ReceiveAll(Socket socket, int count)
    {
        byte[] buffer = new byte[count];
        for (int received = 0; received < count;)
        {
            // Receive may return fewer bytes than were asked for: with 8 expected and 5 received,
            // the next call reads 3 bytes at offset 5.
            received += socket.Receive(buffer, received, count - received, SocketFlags.None);
        }
        return buffer;
    }
}
