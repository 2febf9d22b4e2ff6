/*
 * Drives HTTPRequestTask and HTTPResponseTask against a small framework-side HTTP server. Connect
 * starts a TcpListener on an OS-chosen loopback port and connects a library socket to it; the
 * connection waits in the backlog until Serve accepts it. Serve reads one request head, writes the
 * canned response, then disposes the connection, so the client sees end of stream. The test
 * compares the task's result with that response and the request text Serve returns with what was
 * sent.
 */
extern alias symbian;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Loopback;
using HTTPRequestTask = symbian::System.Net.IOTasks.HTTPRequestTask;
using HTTPResponseTask = symbian::System.Net.IOTasks.HTTPResponseTask;
using Socket = symbian::System.Net.Sockets.Socket;

public class HttpTaskTests
{
    /// <summary>
    /// This is an HTTP/1.0 head ending in CRLF CRLF, the marker on which Serve's read loop stops.
    /// </summary>
    private const string Request = "GET /index.html HTTP/1.0\r\nHost: localhost\r\n\r\n";

    // A small HTTP server on a loopback listener: reads one request head, answers with the given response.
    private static async Task<string> Serve(TcpListener listener, string response)
    {
        using TcpClient connection = await listener.AcceptTcpClientAsync();
        NetworkStream stream = connection.GetStream();
        StringBuilder request = new StringBuilder();
        byte[] buffer = new byte[256];
        // Reads continue until the blank line that ends the head arrives, even if it is split
        // across reads.
        while (!request.ToString().Contains("\r\n\r\n"))
        {
            int n = await stream.ReadAsync(buffer);
            // A zero-byte read means the peer closed; breaking here keeps an early close from
            // looping forever.
            if (n == 0) break;
            request.Append(Encoding.ASCII.GetString(buffer, 0, n));
        }
        // An empty response writes nothing, so the client only sees the connection close.
        await stream.WriteAsync(Ascii(response));
        return request.ToString();
    }

    private static (TcpListener, Socket) Connect()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Socket socket = Tcp();
        socket.Connect(listener.LocalEndpoint);
        return (listener, socket);
    }

    [Fact]
    public void ARequestIsSentAndItsResponseHeadReturned()
    {
        var (listener, socket) = Connect();
        Task<string> server = Serve(listener, "HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n");

        // With true, Invoke sends the request, reads the response head and returns it; here that
        // head is the whole response.
        object head = new HTTPRequestTask(socket, Ascii(Request), true).Invoke();

        Assert.Equal("HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n", head);
        Assert.True(server.Wait(Bound));
        Assert.Equal(Request, server.Result);
        socket.Close();
        listener.Stop();
    }

    [Fact]
    public void AResponseCutShortEndsTheTaskWithWhatCame()
    {
        var (listener, socket) = Connect();
        // The response lacks its closing blank line. The server then closes, so the task has to
        // end on end of stream with the partial head.
        Task<string> server = Serve(listener, "HTTP/1.0 200 OK\r\n");
        HTTPRequestTask task = new HTTPRequestTask(socket, Ascii(Request), true);

        IAsyncResult result = task.BeginInvoke(null, null);

        // The wait is bounded so that a task that never ends fails the test instead of hanging it.
        Assert.True(result.AsyncWaitHandle.WaitOne(Bound), "the task did not end");
        Assert.Equal("HTTP/1.0 200 OK\r\n", task.EndInvoke(result));
        Assert.True(server.Wait(Bound));
        socket.Close();
        listener.Stop();
    }

    [Fact]
    public void WithoutAResponseTheTaskEndsOnceTheRequestIsSent()
    {
        var (listener, socket) = Connect();
        Task<string> server = Serve(listener, "");

        // With false, no response is read, and Invoke returns the number of bytes sent, which is
        // the request length.
        Assert.Equal(Request.Length, new HTTPRequestTask(socket, Ascii(Request), false).Invoke());

        Assert.True(server.Wait(Bound));
        Assert.Equal(Request, server.Result);
        socket.Close();
        listener.Stop();
    }

    [Fact]
    public void PartialResponseDataLeadsTheResponseHead()
    {
        var (listener, socket) = Connect();
        Task<string> server = Serve(listener, "Location: /elsewhere\r\n\r\n");
        // The request is sent by hand here, so only the response task runs.
        socket.Send(Ascii(Request));

        // The bytes given to HTTPResponseTask count as the already-received start of the head. The
        // result is those bytes followed by what the server sent, up to the blank line.
        object head = new HTTPResponseTask(socket, Ascii("HTTP/1.0 302 Found\r\n")).Invoke();

        Assert.Equal("HTTP/1.0 302 Found\r\nLocation: /elsewhere\r\n\r\n", head);
        socket.Close();
        listener.Stop();
    }
}
