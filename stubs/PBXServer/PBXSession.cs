// Stand-in for one client connection to the PBX (office phone server): it answers the commands
// that PBXCommunicator sends (login, pull, subscribe, unsubscribe, push) and keeps what this
// connection has subscribed to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace PBXServer
{
    public class PBXSession : WebSocketBehavior
    {
        public PBXServer Server { get; set; }
        /// <summary>The logged in user; null until a login is accepted.</summary>
        public PBXSettings.User User { get; private set; }
        /// <summary>Subscribed types (call, sms, fax, presence).</summary>
        public HashSet<string> Subscriptions { get; } = new HashSet<string>();
        /// <summary>DIDs subscribed with "subscribe sms".</summary>
        public HashSet<string> SmsDids { get; } = new HashSet<string>();

        public void Push(JObject message)
        {
            Send(message.ToString(Formatting.None));
        }

        public void Drop()
        {
            Sessions.CloseSession(ID);
        }

        protected override void OnOpen()
        {
            Server.Add(this);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Server.Remove(this);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            JObject reply;
            lock (Server)
            {
                reply = Answer(JObject.Parse(e.Data));
            }
            Push(reply);
        }

        JObject Answer(JObject cmd)
        {
            var command = (string)cmd["command"];
            var type = (string)cmd["type"];
            var id = (string)cmd["id"];
            var data = cmd["data"] as JObject ?? new JObject();
            var settings = Server.Settings;

            if (command == "login")
            {
                var name = (string)data["username"];
                User = settings.Users.FirstOrDefault(u => u.Name == name && u.Password == (string)data["plaintext"]);
                Server.Print("Login {0}: {1}", name, User != null ? "accepted" : "refused");
                return User != null ? new JObject { ["type"] = "auth", ["status"] = true, ["user"] = name }
                                    : Failure(null, "Invalid user name or password");
            }
            if (User == null)
            {
                return Failure(id, "Not logged in");
            }

            var reply = new JObject { ["actionid"] = id, ["response"] = "success", ["status"] = true };
            switch (command + " " + type)
            {
                case "pull config":
                    reply["brand"] = settings.Brand;
                    reply["apps"] = new JArray(settings.Apps);
                    reply["user"] = new JObject { ["displayname"] = User.DisplayName, ["email"] = User.Email, ["phone"] = User.Phone };
                    return reply;
                case "pull smsdids":
                    reply["dids"] = new JArray(settings.Dids);
                    return reply;
                case "pull presencestates":
                    reply["states"] = JArray.FromObject(settings.States);
                    return reply;
                case "pull presence":
                    var state = Server.StateOf(User);
                    reply["type"] = state.Type;
                    reply["presencemessage"] = state.Message;
                    return reply;
                case "pull ping":
                    return reply;
                case "subscribe sms":
                    var did = settings.FindDid((string)data["did"]);
                    if (did == null)
                    {
                        return Failure(id, "Unknown DID " + data["did"]);
                    }
                    SmsDids.Add(did);
                    Subscriptions.Add(type);
                    Server.Print("{0} subscribes to sms for {1}", User.Name, did);
                    return reply;
                case "subscribe call":
                case "subscribe fax":
                case "subscribe presence":
                    Subscriptions.Add(type);
                    Server.Print("{0} subscribes to {1}", User.Name, type);
                    return reply;
                case "unsubscribe call":
                case "unsubscribe sms":
                case "unsubscribe fax":
                case "unsubscribe presence":
                    Subscriptions.Remove(type);
                    if (type == "sms")
                    {
                        SmsDids.Clear();
                    }
                    Server.Print("{0} unsubscribes from {1}", User.Name, type);
                    return reply;
                case "push call":
                    if (string.IsNullOrEmpty((string)data["number"]))
                    {
                        return Failure(id, "No number to dial");
                    }
                    Server.Print("{0} ({1}) dials {2}", User.Name, User.Phone, data["number"]);
                    return reply;
                case "push sms":
                    var from = settings.FindDid((string)data["from"]);
                    if (from == null)
                    {
                        return Failure(id, "Not an SMS DID: " + data["from"]);
                    }
                    Server.Print("SMS from {0} to {1}: {2}", from, data["to"], data["body"]);
                    return reply;
                case "push fax":
                    return SaveFax(id, data, reply);
                case "push presence":
                    var newState = settings.States.FirstOrDefault(s => s.Id == (int?)data["sid"]);
                    if (newState == null)
                    {
                        return Failure(id, "Unknown presence state " + data["sid"]);
                    }
                    Server.SetState(User, newState);
                    return reply;
            }
            return Failure(id, string.Format("Unknown command {0} {1}", command, type));
        }

        /// <summary>Decodes the fax files into a folder of their own under the fax folder.</summary>
        JObject SaveFax(string id, JObject data, JObject reply)
        {
            var files = data["files"] as JArray;
            if (files == null || files.Count == 0)
            {
                return Failure(id, "No files to send");
            }
            try
            {
                var contents = files.Select(f => Convert.FromBase64String((string)f["data"])).ToList();
                var folder = Path.Combine(Server.FaxFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "_" + data["to"]);
                Directory.CreateDirectory(folder);
                for (int i = 0; i < contents.Count; i++)
                {
                    var file = Path.Combine(folder, string.Format("{0}.{1}", i + 1, Common.MIMEAssistant.GetFileExt((string)files[i]["mime"])));
                    File.WriteAllBytes(file, contents[i]);
                }
                Server.Print("Fax from {0} <{1}, {2}> to {3} ({4}), message \"{5}\": {6} file(s) saved in {7}",
                             data["myname"], data["myemail"], data["mytelephone"], data["to"], data["recipientname"],
                             data["message"], contents.Count, folder);
                return reply;
            }
            catch (Exception e)
            {
                return Failure(id, "Fax not sent: " + e.Message);
            }
        }

        /// <summary>A refusal: status false and the message object the client reads its text from.</summary>
        static JObject Failure(string id, string text)
        {
            var reply = new JObject
            {
                ["response"] = "error",
                ["status"] = false,
                ["message"] = new JObject { ["response"] = "error", ["actionid"] = id, ["message"] = text }
            };
            if (id != null)
            {
                reply["actionid"] = id;
            }
            return reply;
        }
    }
}
