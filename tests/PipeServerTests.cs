/*
 * Opens a client on a named pipe given a random name and sends one line each way through
 * PipeMessagingServer. A second test checks that PipeMessagingClient's constructor throws.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Welsavex.Communications;
using Xunit;

namespace Welsavex.Tests
{
  public class PipeServerTests
  {
    [Fact]
    public void ClientLineReachesMessageReceivedAndSendMessageReachesClient()
    {
      string name = Guid.NewGuid().ToString();
      string received = null;
      var got = new ManualResetEvent(false);
      var server = new PipeMessagingServer(name);
      // The handler stores the message before setting the event, so the test thread can read it
      // safely once WaitOne returns.
      server.MessageReceived += m => { received = m; got.Set(); };
      using (var client = new NamedPipeClientStream(".", name, PipeDirection.InOut))
      {
        client.Connect(5000);
        var writer = new StreamWriter(client);
        writer.WriteLine("/hocr");
        // StreamWriter buffers, so without the flush the line would never reach the server.
        writer.Flush();
        Assert.True(got.WaitOne(5000));
        Assert.Equal("/hocr", received);
        Assert.True(server.SendMessage("/terminate"));
        // SendMessage must end the message with a line break, or ReadLine would not return.
        Assert.Equal("/terminate", new StreamReader(client).ReadLine());
      }
      server.Disconnect();
    }

    // PipeServerHelpers.I hides the server's machine name (null), so the worker's client cannot
    // be made.
    [Fact]
    public void ClientCannotBeMadeWithoutTheHiddenServerName()
    {
      Assert.Throws<ArgumentNullException>(() => new PipeMessagingClient("any"));
    }
  }
}
