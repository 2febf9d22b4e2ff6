extern alias symbian;

using System;
using System.Net.Sockets;
using System.Text;
using Xunit;
using static Loopback;
using RecvTask = symbian::System.Net.IOTasks.RecvTask;
using Socket = symbian::System.Net.Sockets.Socket;

// A collection moves what is not pinned, also what other tests' outstanding requests use,
// so these tests run alone, after the others.
[CollectionDefinition("Collector", DisableParallelization = true)]
public class CollectorCollection
{
}

[Collection("Collector")]
public class CollectorTests
{
    [Fact]
    public void AReceiveBufferStaysWhereItsDescriptorPointsThroughACollection()
    {
        using Socket listener = Listener();
        var (client, server) = Pair(listener);
        using (client)
        using (server)
        {
            byte[] received = new byte[8];
            // Built before the collections so its descriptor takes the buffer's address now.
            // Invoking it after them shows whether that buffer moved.
            RecvTask receive = new RecvTask(server, received, 0, received.Length, SocketFlags.None);
            client.Send(Ascii("pinned"));

            // Finalizing the tasks of earlier tests frees their pins, so the second collection moves all that is not pinned.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Only six of the eight bytes are filled, so count and text are read from that prefix.
            Assert.Equal(6, receive.Invoke());
            Assert.Equal("pinned", Encoding.ASCII.GetString(received, 0, 6));
        }
    }
}
