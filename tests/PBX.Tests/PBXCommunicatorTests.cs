/*
 * Each test drives a Communicator over WebSocket against a PBXServer on a loopback port picked
 * fresh for that test instance, with its own temporary directory. Connect routes every event
 * either into _Call or into a locked list of prefixed strings. Tests then poll with WaitFor until
 * that list or the server's printed log shows the expected line. Configuration.General is shared
 * global state, so DisconnectTimeout is reset to 5000 in the constructor and after every test step
 * that sets it to -1. Tests that need another server stop the current one first so the same port
 * can be bound again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Newtonsoft.Json.Linq;
using PBXCommunicator;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;
using Communicator = PBXCommunicator.PBXCommunicator;

namespace PBX.Tests
{
    /// <summary>
    /// Jobs 2, 18 and 19 and the rules and error paths under the PBX jobs, through
    /// PBXCommunicator against the PBX stand-in on loopback (ws://).
    /// </summary>
    public class PBXCommunicatorTests : IDisposable
    {
        /// <summary>
        /// Holds State.xml and is also handed to the server, so one recursive delete in Dispose
        /// removes both.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "pbx-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The server writes its log here while the test reads it, so Printed takes a lock on this
        /// writer.
        /// </summary>
        readonly StringWriter _Out = new StringWriter();
        /// <summary>
        /// Communicator callbacks can arrive on other threads, so Add and Raised both lock this
        /// list.
        /// </summary>
        readonly List<string> _Events = new List<string>();
        readonly int _Port;
        PBXServer.PBXServer _Server;
        WebSocketServer _OtherServer;
        Communicator _Communicator;
        /// <summary>
        /// Set by IncomingCall; tests reset it to null before waiting for the next pushed call.
        /// </summary>
        InCallData _Call;

        public PBXCommunicatorTests()
        {
            Directory.CreateDirectory(_Dir);
            // Binding port 0 lets the OS choose a free port; the listener is stopped right away so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Tests set this to -1 to force a drop, so every new instance restores 5000.
            Configuration.General.Get().DisconnectTimeout = 5000;
            StartServer(null);
        }

        public void Dispose()
        {
            // Null-conditional because a test may never connect, may null _Server, and starts
            // _OtherServer only when it swaps servers.
            _Communicator?.Stop();
            _Server?.Stop();
            _OtherServer?.Stop();
            Directory.Delete(_Dir, true);
        }

        void StartServer(List<string> apps)
        {
            // Reads pbxserver.json beside the test assembly; a null apps argument keeps the file's
            // app list, otherwise it replaces it.
            var settings = PBXServer.PBXSettings.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pbxserver.json"));
            settings.Apps = apps ?? settings.Apps;
            _Server = new PBXServer.PBXServer(settings, _Dir) { Out = _Out };
            _Server.Start(_Port, null);
        }

        string Printed
        {
            get { lock (_Out) return _Out.ToString(); }
        }

        bool Raised(string text)
        {
            // Prefix match lets a test check a message's start without knowing the rest, as with
            // the trailing colon in the last test.
            lock (_Events) return _Events.Any(e => e.StartsWith(text));
        }

        void Add(string text)
        {
            lock (_Events) _Events.Add(text);
        }

        /// <summary>
        /// Checks every 20 ms and fails the assertion once ms have elapsed, so the default 5000 ms
        /// allows about 250 checks.
        /// </summary>
        static void WaitFor(Func<bool> done, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        Communicator Connect(string user, string password)
        {
            // Kept in _Communicator so Dispose stops it even when an assertion fails midway.
            var c = _Communicator = new Communicator();
            c.IncomingCall += d => _Call = d;
            c.IncomingSms += (number, text) => Add("sms from " + number + ": " + text);
            c.IncomingFax += f => { };
            c.OutgoingCallSuccess += () => Add("call ok");
            c.OutgoingSmsSuccess += () => Add("sms ok");
            c.OutgoingFaxSuccess += () => Add("fax ok");
            c.OutgoingCallError += m => Add("call error: " + m);
            c.OutgoingSmsError += m => Add("sms error: " + m);
            c.OutgoingFaxError += m => Add("fax error: " + m);
            c.SetStateError += m => Add("state error: " + m);
            c.GetPresenceStatesError += m => Add("states error: " + m);
            // Same State.xml path that the Job18 test reopens with its own StateStorage to read
            // LastPing.
            c.Start("ws://localhost:" + _Port, user, password, new ZuluStorage.StateStorage(Path.Combine(_Dir, "State.xml")));
            return c;
        }

        /// <summary>Logged in as alice, with every pull and subscription of the login done.</summary>
        Communicator LoggedIn()
        {
            var c = Connect("alice", "alice123");
            // Waits for state, the presence list, the SMS DIDs and the server's line for
            // subscribing to the second DID.
            WaitFor(() => c.CurrentPresenceState != null && c.PresenceStates.Count > 0 && c.SmsIds != null
                          && Printed.Contains("alice subscribes to sms for 15550002000"));
            return c;
        }

        [Fact]
        public void Job2_LoginPullsConfigAndDidsSubscribesAndPullsTheStates()
        {
            var c = LoggedIn();
            var config = Configuration.General.Get();

            Assert.Equal(PBXCommunicatorStatus.LoggedIn, c.Status);
            Assert.Equal("Zulu PBX", config.Brand);
            Assert.True(config.EnabledCall && config.EnabledSms && config.EnabledFax);
            Assert.Equal(new[] { "Alice Walker", "alice@localhost", "201" }, new[] { config.MyName, config.MyEmail, config.MyPhone });
            // Both DIDs come from the server's config and DID pulls; Job2 also checks that the
            // first DID got its own sms subscription.
            Assert.Equal(new[] { "15550001000", "15550002000" }, c.SmsIds);
            Assert.Equal(new[] { "available", "away", "dnd", "unavailable" }, c.PresenceStates.Select(s => s.Type));
            Assert.Equal("available", c.CurrentPresenceState.Type);
            foreach (var type in new[] { "call", "fax", "presence", "sms for 15550001000" })
            {
                Assert.Contains("alice subscribes to " + type, Printed);
            }
        }

        [Fact]
        public void OnlyTheEnabledAppsAreSubscribedAndAnSmsWithoutDidsGoesWithoutSender()
        {
            _Server.Stop();
            // Restarted with only the call app, so config shows SMS and fax disabled and no DIDs
            // exist to send from.
            StartServer(new List<string> { "call" });
            var c = Connect("alice", "alice123");
            WaitFor(() => c.CurrentPresenceState != null && Printed.Contains("alice subscribes to call"));

            var config = Configuration.General.Get();
            Assert.False(config.EnabledSms || config.EnabledFax);
            Assert.DoesNotContain("subscribes to sms", Printed);
            Assert.DoesNotContain("subscribes to fax", Printed);

            // A null sender with no DIDs is rejected on the client side with "Not an SMS DID".
            c.OutgoingSms(null, "5559876", "Hi");
            WaitFor(() => Raised("sms error: Not an SMS DID"));
        }

        [Fact]
        public void InboundCallPopsAreReadAsUrlContactOrNone()
        {
            LoggedIn();

            // The url= value carries a query string and a percent escape, and it must come back
            // unchanged as Url, with the rest of the line as CallerId.
            _Server.Type("call 5551234 url=http://crm.local/find?n=5551234&x=a%20b John Smith");
            WaitFor(() => _Call != null);
            Assert.Equal(new[] { "5551234", "John Smith", "http://crm.local/find?n=5551234&x=a%20b" }, new[] { _Call.PhoneNumber, _Call.CallerId, _Call.Url });
            Assert.Equal(InCallType.Url, _Call.Type);

            _Call = null;
            _Server.Type("call 5557777 contact Mary Major");
            WaitFor(() => _Call != null);
            Assert.Equal(InCallType.Contact, _Call.Type);
            // For a contact pop the contact name is carried in Url, not in a separate field.
            Assert.Equal("Mary Major", _Call.Url);

            _Call = null;
            _Server.Type("call 5558888");
            WaitFor(() => _Call != null);
            Assert.Equal(InCallType.None, _Call.Type);
        }

        [Fact]
        public void Job18_TickPingsAndSavesLastPingThenSilenceDropsAndTheNextTickLogsInAgain()
        {
            var c = LoggedIn();
            var state = new ZuluStorage.StateStorage(Path.Combine(_Dir, "State.xml"));
            // The first tick pings; the saved LastPing is polled from a second reader of the same
            // file until it turns positive.
            c.OnTimer();
            WaitFor(() => { state.Read(); return state.State.LastPing > 0; });

            // With a timeout of -1 any silence counts as too long, so this tick drops the
            // connection.
            Configuration.General.Get().DisconnectTimeout = -1;
            c.OnTimer();
            WaitFor(() => c.Status == PBXCommunicatorStatus.Disconnected);

            // Restored before the next tick so the reconnect it starts is not dropped again at
            // once.
            Configuration.General.Get().DisconnectTimeout = 5000;
            c.OnTimer();
            WaitFor(() => c.Status == PBXCommunicatorStatus.LoggedIn);
        }

        [Fact]
        public void AConnectionThatNeverOpenedOrWasLostIsReopenedOnTheNextTick()
        {
            _Server.Stop();
            // Accepts TCP connections but never answers the WebSocket handshake, so the
            // communicator stays in Starting.
            var silent = new TcpListener(IPAddress.Loopback, _Port);
            silent.Start();
            var c = Connect("alice", "alice123");
            using (silent.AcceptTcpClient())
            {
                // The accepted socket stays open inside using while the real server takes the port
                // back.
                silent.Stop();
                StartServer(null);
                Thread.Sleep(500);
                Assert.Equal(PBXCommunicatorStatus.Starting, c.Status);
                // The tick with -1 abandons the connection that never opened, and 5000 is restored
                // before waiting so the new one survives.
                Configuration.General.Get().DisconnectTimeout = -1;
                c.OnTimer();
                Configuration.General.Get().DisconnectTimeout = 5000;
                WaitFor(() => c.Status == PBXCommunicatorStatus.LoggedIn);
            }

            // A lost server is noticed without a tick, and Status becomes Disconnected.
            _Server.Stop();
            WaitFor(() => c.Status == PBXCommunicatorStatus.Disconnected);

            StartServer(null);
            c.OnTimer();
            WaitFor(() => c.Status == PBXCommunicatorStatus.LoggedIn);
            // Exactly two logins are accepted: one after the silent listener is replaced and one
            // after the restart, since the handshake with the silent listener never reached a
            // login.
            Assert.Equal(2, Printed.Split('\n').Count(l => l.StartsWith("Login alice: accepted")));
        }

        [Fact]
        public void Job19_StopUnsubscribesAndDisconnects()
        {
            var c = LoggedIn();
            // Stopped is asserted at once, while the server's close and unsubscribe lines are
            // waited for.
            c.Stop();

            Assert.Equal(PBXCommunicatorStatus.Stopped, c.Status);
            WaitFor(() => Printed.Contains("Connection closed (alice)"));
            foreach (var type in new[] { "call", "sms", "fax", "presence" })
            {
                Assert.Contains("alice unsubscribes from " + type, Printed);
            }
        }

        [Fact]
        public void ARefusedLoginStaysConnectedWithoutLoggingIn()
        {
            // The server refuses the wrong password, yet the socket stays open.
            var c = Connect("alice", "wrong");
            WaitFor(() => Printed.Contains("Login alice: refused"));

            c.OutgoingCall("5551234");
            WaitFor(() => Raised("call error: Not logged in"));
            // Refused login leaves Connected, no presence state, and outgoing commands fail with
            // "Not logged in".
            Assert.Equal(PBXCommunicatorStatus.Connected, c.Status);
            Assert.Null(c.CurrentPresenceState);
        }

        [Fact]
        public void AFailedCommandReportsTheServersMessage()
        {
            var c = LoggedIn();
            // An empty number and a fax with no files are both refused by the server, whose
            // message text is passed on to the error events.
            c.OutgoingCall("");
            c.OutgoingFax("5553333", "", "", "", "", "", new FileFaxData_Stream[0]);
            WaitFor(() => Raised("call error: No number to dial") && Raised("fax error: No files to send"));
        }

        /// <summary>A server that logs anyone in, answers a call without a status and an SMS
        /// with a message that is not an object, and pushes a call without caller information.</summary>
        class CarelessPbx : WebSocketBehavior
        {
            protected override void OnMessage(MessageEventArgs e)
            {
                // Each message is parsed as a JSON object and dispatched on its command field;
                // commands it does not handle get no reply.
                var command = JObject.Parse(e.Data);
                if ((string)command["command"] == "login")
                {
                    // Any credentials are accepted, and the reply carries no actionid.
                    Send("{\"type\":\"auth\"}");
                }
                else if ((string)command["command"] == "push")
                {
                    // Echoes the id as actionid with no status, so the call reply lacks a status.
                    var reply = new JObject { ["actionid"] = command["id"] };
                    if ((string)command["type"] == "sms")
                    {
                        // The SMS reply has a false status and a plain string message, which the
                        // test expects to surface as "Invalid response from the PBX: ".
                        reply["status"] = false;
                        reply["message"] = "busy";
                    }
                    Send(reply.ToString());
                }
                else if ((string)command["command"] == "pull" && (string)command["type"] == "config")
                {
                    // user is null, so the config carries no name, email or phone.
                    Send(new JObject { ["actionid"] = command["id"], ["brand"] = "B", ["apps"] = new JArray("call"), ["user"] = null }.ToString());
                }
                else if ((string)command["command"] == "subscribe" && (string)command["type"] == "call")
                {
                    // An inbound call pushed right after the call subscription, with callin but no
                    // caller fields.
                    Send("{\"command\":\"subscription\",\"type\":\"call\",\"data\":{\"action\":\"inbound\",\"callin\":\"5551234\"}}");
                }
            }
        }

        [Fact]
        public void RepliesWithoutStatusOrReadableMessageAreInvalidResponsesAndACallWithoutCallerIsRaised()
        {
            _Server.Stop();
            // Nulled so Dispose does not stop it a second time.
            _Server = null;
            _OtherServer = new WebSocketServer(IPAddress.Loopback, _Port, false);
            _OtherServer.AddWebSocketService<CarelessPbx>("/");
            _OtherServer.Start();
            var c = Connect("anyone", "");
            WaitFor(() => c.Status == PBXCommunicatorStatus.LoggedIn);

            c.OutgoingCall("5551234");
            c.OutgoingSms("15550001000", "5559876", "Hi");
            WaitFor(() => Raised("call error: Invalid response from the PBX"));
            WaitFor(() => Raised("sms error: Invalid response from the PBX: "));
            WaitFor(() => _Call != null);
            // The call is still raised, with PhoneNumber empty even though the push carried
            // callin.
            Assert.Equal("", _Call.PhoneNumber);
        }
    }
}
