// Stand-in for the PBX (office phone server) that PBXCommunicator connects to: a WebSocket
// server on loopback (wss with the given certificate, or plain ws) holding its users, brand, apps,
// SMS DIDs and presence states in pbxserver.json. Typed lines on standard input do what the
// phone network's side would: an inbound call, an SMS, a fax, a presence change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace PBXServer
{
    /// <summary>The stand-in's data, read from pbxserver.json.</summary>
    public class PBXSettings
    {
        public class User
        {
            public string Name { get; set; }
            public string Password { get; set; }
            public string DisplayName { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
        }

        public class State
        {
            [JsonProperty("id")]
            public int Id { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("message")]
            public string Message { get; set; }
        }

        public int Port { get; set; } = 8002;
        public string Brand { get; set; }
        public List<string> Apps { get; set; } = new List<string>();
        public List<string> Dids { get; set; } = new List<string>();
        public List<State> States { get; set; } = new List<State>();
        public List<User> Users { get; set; } = new List<User>();
        /// <summary>Where sent faxes are saved; relative to the settings file.</summary>
        public string FaxFolder { get; set; } = "faxes";

        public static PBXSettings Read(string path)
        {
            return JsonConvert.DeserializeObject<PBXSettings>(File.ReadAllText(path));
        }

        /// <summary>The DID given in full or by its last four digits; null when none matches.</summary>
        public string FindDid(string did)
        {
            return string.IsNullOrEmpty(did) ? null : Dids.FirstOrDefault(d => d == did || (did.Length == 4 && d.EndsWith(did)));
        }
    }

    public class PBXServer
    {
        WebSocketServer _Server;
        readonly List<PBXSession> _Sessions = new List<PBXSession>();
        readonly Dictionary<string, PBXSettings.State> _UserStates = new Dictionary<string, PBXSettings.State>();
        int _SmsId;

        public PBXSettings Settings { get; }
        public string FaxFolder { get; }
        public TextWriter Out { get; set; } = Console.Out;

        public PBXServer(PBXSettings settings, string baseFolder)
        {
            Settings = settings;
            FaxFolder = Path.Combine(baseFolder, settings.FaxFolder);
        }

        /// <summary>Serves on loopback; wss when a certificate is given, ws otherwise.</summary>
        public void Start(int port, X509Certificate2 certificate)
        {
            _Server = new WebSocketServer(IPAddress.Loopback, port, certificate != null) { ReuseAddress = true };
            if (certificate != null)
            {
                _Server.SslConfiguration.ServerCertificate = certificate;
                _Server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            }
            _Server.Log.Output = (data, file) => Print("[websocket] {0}", data.Message.Split('\n')[0]);
            _Server.AddWebSocketService<PBXSession>("/", s => s.Server = this);
            _Server.Start();
            Print("PBX stand-in listening on {0}://localhost:{1}", certificate != null ? "wss" : "ws", port);
        }

        public void Stop()
        {
            _Server.Stop();
        }

        public void Print(string format, params object[] args)
        {
            lock (Out)
            {
                Out.WriteLine(format, args);
                Out.Flush();
            }
        }

        public void Add(PBXSession session)
        {
            lock (this) _Sessions.Add(session);
            Print("Connection opened");
        }

        public void Remove(PBXSession session)
        {
            lock (this) _Sessions.Remove(session);
            Print("Connection closed{0}", session.User != null ? " (" + session.User.Name + ")" : "");
        }

        public PBXSettings.State StateOf(PBXSettings.User user)
        {
            PBXSettings.State state;
            return _UserStates.TryGetValue(user.Name, out state) ? state : Settings.States.First();
        }

        /// <summary>Sets the user's presence state and pushes it to that user's presence subscribers.</summary>
        public void SetState(PBXSettings.User user, PBXSettings.State state)
        {
            _UserStates[user.Name] = state;
            Print("Presence of {0} set to {1} ({2})", user.Name, state.Type, state.Message);
            Push("presence", s => s.User == user, s => new JObject { ["type"] = state.Type, ["message"] = state.Message });
        }

        /// <summary>Sends a subscription event to each logged in connection subscribed to the type.</summary>
        int Push(string type, Func<PBXSession, bool> to, Func<PBXSession, JObject> data)
        {
            var sessions = _Sessions.Where(s => s.User != null && s.Subscriptions.Contains(type) && to(s)).ToList();
            foreach (var session in sessions)
            {
                session.Push(new JObject { ["command"] = "subscription", ["type"] = type, ["data"] = data(session) });
            }
            return sessions.Count;
        }

        public const string Help =
            "Typed lines:\n" +
            "  call NUMBER [url=URL|contact] [CALLER NAME]   inbound call (optional URL or contact pop)\n" +
            "  sms DID FROM TEXT                             SMS from FROM to one of the DIDs\n" +
            "  fax FROM FILE [FILE...]                       fax from FROM with the given files\n" +
            "  presence USER TYPE                            set USER's presence state (available, away, ...)\n" +
            "  list                                          connections and their subscriptions\n" +
            "  drop                                          close every connection\n" +
            "  quit                                          stop the stand-in";

        /// <summary>Does what one typed line asks.</summary>
        public void Type(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            try
            {
                lock (this)
                {
                    Run(words);
                }
            }
            catch (Exception e)
            {
                Print("Error: {0}", e.Message);
            }
        }

        void Run(string[] words)
        {
            int sent;
            switch (words[0])
            {
                case "call":
                    if (words.Length < 2) break;
                    var pop = words.Length > 2 && words[2].StartsWith("url=") ? new JObject { ["type"] = "url", ["url"] = Uri.EscapeDataString(words[2].Substring(4)) }
                            : words.Length > 2 && words[2] == "contact" ? new JObject { ["type"] = "contact" } : null;
                    var name = string.Join(" ", words.Skip(pop != null ? 3 : 2));
                    sent = Push("call", s => true, s => new JObject
                    {
                        ["action"] = "inbound",
                        ["callin"] = words[1],
                        ["from"] = new JObject { ["calleridname"] = name, ["calleridnum"] = words[1] },
                        ["to"] = s.User.Phone,
                        ["callpop"] = pop
                    });
                    Print("Inbound call from {0} {1} sent to {2} connection(s)", words[1], name, sent);
                    return;
                case "sms":
                    if (words.Length < 4) break;
                    var did = Settings.FindDid(words[1]);
                    if (did == null)
                    {
                        Print("Not an SMS DID: {0}", words[1]);
                        return;
                    }
                    var id = ++_SmsId;
                    sent = Push("sms", s => s.SmsDids.Contains(did), s => new JObject
                    {
                        ["id"] = id.ToString(),
                        ["from"] = words[2],
                        ["body"] = string.Join(" ", words.Skip(3)),
                        ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
                    });
                    Print("SMS to {0} sent to {1} connection(s)", did, sent);
                    return;
                case "fax":
                    if (words.Length < 3) break;
                    var files = new JArray(words.Skip(2).Select(f => new JObject
                    {
                        ["mime"] = Common.MIMEAssistant.GetMIMEType(f),
                        ["data"] = Convert.ToBase64String(File.ReadAllBytes(f))
                    }));
                    sent = Push("fax", s => true, s => new JObject { ["callid"] = words[1] + " PBX-Fax", ["files"] = files });
                    Print("Fax from {0} with {1} file(s) sent to {2} connection(s)", words[1], files.Count, sent);
                    return;
                case "presence":
                    if (words.Length < 3) break;
                    var user = Settings.Users.FirstOrDefault(u => u.Name == words[1]);
                    var state = Settings.States.FirstOrDefault(s => string.Equals(s.Type, words[2], StringComparison.OrdinalIgnoreCase));
                    if (user == null || state == null)
                    {
                        Print("Unknown user or state");
                        return;
                    }
                    SetState(user, state);
                    return;
                case "list":
                    foreach (var s in _Sessions)
                    {
                        Print("{0}: {1} [{2}] DIDs [{3}]", s.ID, s.User != null ? s.User.Name : "(not logged in)",
                              string.Join(" ", s.Subscriptions), string.Join(" ", s.SmsDids));
                    }
                    return;
                case "drop":
                    foreach (var s in _Sessions.ToList())
                    {
                        s.Drop();
                    }
                    return;
            }
            Print(Help);
        }

        /// <summary>
        /// PBXServer.exe [--settings FILE] (--cert FILE.pfx [--password PASS] | --ws) [--port N]
        /// </summary>
        public static int Main(string[] args)
        {
            var settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pbxserver.json");
            string certPath = null, certPassword = "";
            bool plain = false;
            int port = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--settings": settingsPath = args[++i]; break;
                    case "--cert": certPath = args[++i]; break;
                    case "--password": certPassword = args[++i]; break;
                    case "--ws": plain = true; break;
                    case "--port": port = int.Parse(args[++i]); break;
                }
            }
            if (certPath == null && !plain)
            {
                Console.Error.WriteLine("Usage: PBXServer.exe [--settings FILE] (--cert FILE.pfx [--password PASS] | --ws) [--port N]");
                return 2;
            }

            var settings = PBXSettings.Read(settingsPath);
            var server = new PBXServer(settings, Path.GetDirectoryName(Path.GetFullPath(settingsPath)));
            server.Start(port != 0 ? port : settings.Port, plain ? null : new X509Certificate2(certPath, certPassword));
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                server.Type(line);
            }
            // Without standard input (run in the background) it serves until it is killed.
            if (line == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Stop();
            return 0;
        }
    }
}
