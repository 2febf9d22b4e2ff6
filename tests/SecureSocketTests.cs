/*
 * Tests the library's TLS layer against the framework's SslStream server on loopback. The server
 * uses a certificate for localhost loaded from the data folder. ConnectSecure has to connect
 * first, then call ConstructSecureSocket, and only then run the handshake with the expected host
 * name. One test sends three requests, each echoed, with a different call style for each. The
 * other checks that a host name the certificate lacks makes the handshake throw on the client and
 * fail on the server.
 */
extern alias symbian;

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Loopback;
using Socket = symbian::System.Net.Sockets.Socket;

public class SecureSocketTests
{
    /// <summary>
    /// The certificate and key files are read from a data folder next to the test assembly.
    /// </summary>
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

    // The framework's TLS server on loopback: echoes each message it reads, then closes.
    private static async Task<string> Serve(TcpListener listener, int messages)
    {
        // The certificate is loaded from PEM together with its private key, which
        // AuthenticateAsServerAsync needs to act as a server.
        X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(
            Path.Combine(Data, "localhost.crt"), Path.Combine(Data, "localhost.key"));
        using TcpClient connection = await listener.AcceptTcpClientAsync();
        using SslStream tls = new SslStream(connection.GetStream());
        await tls.AuthenticateAsServerAsync(certificate);
        StringBuilder received = new StringBuilder();
        byte[] buffer = new byte[256];
        // Each pass reads once and echoes what it read, so messages must match the client's sends.
        // The client waits for each echo before sending again, which keeps two requests from
        // arriving in one read.
        for (int i = 0; i < messages; i++)
        {
            int n = await tls.ReadAsync(buffer);
            received.Append(Encoding.ASCII.GetString(buffer, 0, n));
            await tls.WriteAsync(Ascii("echo:" + Encoding.ASCII.GetString(buffer, 0, n)));
        }
        // ShutdownAsync ends the TLS session before the connection is disposed; the client's later
        // Receive returning 0 depends on this.
        await tls.ShutdownAsync();
        return received.ToString();
    }

    private static Socket ConnectSecure(TcpListener listener, string hostName)
    {
        Socket socket = Tcp();
        socket.Connect(listener.LocalEndpoint);
        socket.ConstructSecureSocket();
        // Begin is followed at once by End, which waits, so the handshake completes before
        // ConnectSecure returns; the host name is matched against the certificate.
        socket.EndSecureSocketHandshake(socket.BeginSecureSocketHandshake(hostName, null, null));
        return socket;
    }

    [Fact]
    public void RequestsAndTheirEchoesCrossTheHandshakenConnection()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task<string> server = Serve(listener, 3);

        using Socket socket = ConnectSecure(listener, "localhost");
        Assert.True(socket.socketSecured);

        Assert.Equal(5, socket.Send(Ascii("GET 1")));
        // The echo is 10 bytes: "echo:" plus the 5-byte request. The Receive helper loops until
        // all of them have arrived.
        Assert.Equal("echo:GET 1", Receive(socket, 10));

        byte[] request = Ascii("GET 2"), echo = new byte[64];
        // The second exchange goes through BeginSend and BeginReceive with callbacks; Await checks
        // that each callback is handed its own result.
        IAsyncResult sent = Await(callback => socket.BeginSend(request, 0, request.Length, SocketFlags.None, callback, null));
        Assert.Equal(5, socket.EndSend(sent));
        IAsyncResult received = Await(callback => socket.BeginReceive(echo, 0, echo.Length, SocketFlags.None, callback, null));
        Assert.Equal("echo:GET 2", Encoding.ASCII.GetString(echo, 0, socket.EndReceive(received)));

        // The third exchange runs with 10000 ms send and receive timeouts set directly on the
        // socket's fields.
        socket.sendTimeout = socket.receiveTimeout = 10000;
        Assert.Equal(5, socket.Send(Ascii("GET 3")));
        Assert.Equal("echo:GET 3", Receive(socket, 10));

        Assert.True(server.Wait(Bound));
        Assert.Equal("GET 1GET 2GET 3", server.Result);
        // After the server's shutdown, a receive on the secured socket returns 0.
        Assert.Equal(0, socket.Receive(echo));

        socket.Close();
        // Close is required to release the secure socket object.
        Assert.Null(socket.csecureSocket);
        listener.Stop();
    }

    [Fact]
    public void AHandshakeWithANameTheCertificateDoesNotCarryFails()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task<string> server = Serve(listener, 1);

        // The mismatched name must make the handshake throw IOException.
        Assert.Throws<IOException>(() => ConnectSecure(listener, "elsewhere.example"));

        // The task is waited on as an IAsyncResult, because server.Wait would rethrow the server's
        // fault.
        Assert.True(((IAsyncResult)server).AsyncWaitHandle.WaitOne(Bound));
        Assert.True(server.IsFaulted);
        listener.Stop();
    }
}
