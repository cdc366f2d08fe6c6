/*
 * Runs the real AppIntServer on a free loopback port and talks to it with a WebSocket client. A
 * malformed message and an unknown command are sent ahead of a valid Config command. The handler
 * passes the command to the test thread through a BlockingCollection and answers over the same
 * session. After Stop, the log4net MemoryAppender is checked for the lines logged for the two bad
 * messages.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common;
using IntegrationServer;
using log4net.Appender;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    /// <summary>Job 17: the local integration server, with a WebSocket client on loopback.</summary>
    public class IntegrationServerTests
    {
        static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read and then released for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CommandReachesItsHandlerWhichAnswersTheClientAfterMalformedAndUnknownOnesAreLogged()
        {
            var log = new MemoryAppender();
            // All log4net output goes to the memory appender, which is where the error lines are
            // checked.
            log4net.Config.BasicConfigurator.Configure(log);
            var server = new AppIntServer();
            var commands = new BlockingCollection<IntCommandFromClient>();
            // The handler runs on the server's thread; the collection carries the command over to
            // the test thread.
            server.CommandHandlers[IntCommandName.Config] = (cmd, session) =>
            {
                commands.Add(cmd);
                server.Send(IntCommandName.Config, new ConfigData { Brand = "Acme", EnableSms = true }, session);
            };
            int port = FreePort();
            Assert.True(server.Start(port));
            try
            {
                var replies = new BlockingCollection<string>();
                using (var client = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + port + "/"))
                {
                    client.OnMessage += (s, e) => replies.Add(e.Data);
                    client.Connect();
                    client.Send("{not json");
                    client.Send("{\"CommandName\":\"Dance\"}");
                    client.Send("{\"CommandName\":\"Config\",\"RecipientPhoneNumber\":\"5551234\",\"Text\":\"hi\"}");

                    IntCommandFromClient command;
                    // Each TryTake waits at most 5000 ms and returns false on timeout, which fails
                    // the test instead of letting it hang.
                    Assert.True(commands.TryTake(out command, 5000));
                    Assert.Equal("5551234", command.RecipientPhoneNumber);
                    Assert.Equal("hi", command.Text);

                    string reply;
                    Assert.True(replies.TryTake(out reply, 5000));
                    // The reply is an envelope whose Data is itself a JSON string, so it is
                    // deserialized twice.
                    var message = JsonConvert.DeserializeObject<IntMessageFromServer>(reply);
                    Assert.Equal("Config", message.CommandName);
                    var config = JsonConvert.DeserializeObject<ConfigData>(message.Data);
                    Assert.Equal("Acme", config.Brand);
                    Assert.True(config.EnableSms);
                    // EnableFax was never set in the handler, so it arrives as false.
                    Assert.False(config.EnableFax);
                }
            }
            finally
            {
                server.Stop();
            }
            // The log is read after Stop, when the server has handled all three messages.
            var errors = log.GetEvents().Select(e => e.RenderedMessage).ToList();
            // The text is matched as the server logs it.
            Assert.Contains(errors, m => m.StartsWith("Error receivng command"));
            Assert.Contains("Unrecognized command: Dance", errors);
        }

        [Fact]
        public void StartFailsOnAPortInUse()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // On a port that is already bound, Start returns false rather than throwing.
                Assert.False(new AppIntServer().Start(((IPEndPoint)listener.LocalEndpoint).Port));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
