/*
 * Keeps one WebSocket session with a PBX server: connects, logs in, subscribes to call, SMS, fax
 * and presence events, and sends calls, SMS, faxes and presence changes, reporting outcomes
 * through events. Each typed command gets a random action ID whose one-shot reply handler waits in
 * _ActionCallbacks, while handlers for pushed events stay in _Subscriptions keyed by event type;
 * OnMessageReceived routes each incoming JSON message to one of them. Start comes first, then
 * periodic OnTimer calls ping and reconnect, and Stop ends the session. Login is sent on open, and
 * the server's "auth" message triggers the configuration request and the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using Common;
using System.IO;
using log4net;
using ZuluStorage;

namespace PBXCommunicator
{
    public class PBXCommunicator
    {
        /// <summary>
        /// Pairs an event type with the handler run for every pushed event of that type; unlike an
        /// action callback it is not removed after use, only by an unsubscribe reply.
        /// </summary>
        class Subscription
        {
            public string Type { get; set; }
            public FuncCallback Callback { get; set; }
        }

        /// <summary>
        /// Receives the whole top-level JSON message; nested objects and arrays arrive as
        /// Newtonsoft JToken values, which is why handlers call ToString on them and parse the text
        /// again.
        /// </summary>
        delegate void FuncCallback(IDictionary<string, object> resultDic);

        public delegate void OnIncomingCall(InCallData inCallData);
        public delegate void OnIncomingSms(string number, string text);
        public delegate void OnIncomingFax(InFaxData inFaxData);
        public delegate void OnResultSuccess();
        public delegate void OnResultError(string errorText);
        public delegate void OnGetPresenceStates(IEnumerable<string> states);

        public event OnIncomingCall IncomingCall;
        public event OnIncomingSms IncomingSms;
        public event OnIncomingFax IncomingFax;
        public event OnResultSuccess OutgoingCallSuccess;
        public event OnResultSuccess OutgoingSmsSuccess;
        public event OnResultSuccess OutgoingFaxSuccess;
        public event OnResultError OutgoingCallError;
        public event OnResultError OutgoingSmsError;
        public event OnResultError OutgoingFaxError;
        public event OnResultError SetStateError;
        public event OnResultError GetPresenceStatesError;

        /// <summary>
        /// Moves to Connected on open, LoggedIn on the auth message and Disconnected on close, and
        /// to Stopping then Stopped inside Stop; OnTimer decides what to do from it.
        /// </summary>
        public PBXCommunicatorStatus Status { get; private set; }
        public PresenceState CurrentPresenceState { get; private set; }
        public List<string> SmsIds { get; private set; }
        /// <summary>
        /// Filled from the GetPresenceStates reply after login; SetPresenceState looks types up
        /// here, so before that reply no state can be set.
        /// </summary>
        public List<PresenceState> PresenceStates { get; private set; }

        /// <summary>
        /// Shared instance, created lazily by Get.
        /// </summary>
        private static PBXCommunicator _Communicator;
        string UserName { get; set; }
        string Password { get; set; }
        string _ServerUrl;
        StateStorage _StateStorage;
        PBXSocketClient _SocketClient = new PBXSocketClient();
        /// <summary>
        /// Guards _SocketClient, which ConnectSocketClient replaces.
        /// </summary>
        readonly object _SocketLock = new object();
        /// <summary>
        /// Pending reply handlers keyed by action ID; OnMessageReceived runs each one once and then
        /// removes it, and SendTypedCommand never assigns an ID that is still pending here.
        /// </summary>
        Dictionary<string, FuncCallback> _ActionCallbacks = new Dictionary<string, FuncCallback>();
        /// <summary>
        /// Push handlers keyed by event type such as "sms", "call", "fax" or "presence";
        /// registering a type again replaces its entry, so at most one handler exists per type.
        /// </summary>
        Dictionary<string, Subscription> _Subscriptions = new Dictionary<string, Subscription>();
        Random _Random = new Random();
        /// <summary>
        /// Set by OnClose and reset by DisconnectSocketClient just before it closes the socket, so
        /// Stop can wait for the close; it starts unset.
        /// </summary>
        ManualResetEvent _DisconnectEvent = new ManualResetEvent(false);

        /// <summary>
        /// Refreshed on open, on every received message and on a repeated first attempt; OnTimer
        /// compares it against DisconnectTimeout.
        /// </summary>
        DateTime _LastDataReceived = DateTime.Now;

        ILog Logger
        {
            get
            {
                return LogManager.GetLogger(typeof(PBXCommunicator));
            }
        }

        #region Construction
        /// <summary>
        /// Starting makes OnTimer wait DisconnectTimeout, measured from construction, before
        /// retrying the first connection; PresenceStates starts empty and SmsIds null.
        /// </summary>
        public PBXCommunicator()
        {
            PresenceStates = new List<PresenceState>();
            Status = PBXCommunicatorStatus.Starting;
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on later calls;
        /// the public constructor still allows separate instances.
        /// </summary>
        public static PBXCommunicator Get()
        {
            if (_Communicator == null)
            {
                _Communicator = new PBXCommunicator();
            }

            return _Communicator;
        }

        /// <summary>
        /// Errors are logged and not rethrown, so a failed start leaves Status as it was and
        /// OnTimer reconnects while Status is Disconnected, or still Starting past DisconnectTimeout.
        /// </summary>
        public void Start(string serverUrl, string userName, string password, StateStorage stateStorage)
        {
            try
            {
                Logger.Info("Connecting PBX...");

                UserName = userName;
                Password = password;

                _ServerUrl = serverUrl;
                _StateStorage = stateStorage;

                // Saved state is loaded before connecting, so Login can send the stored LastPing
                // as LastConnected.
                if (stateStorage != null)
                {
                    stateStorage.Read();
                }

                // Accepts a server certificate only when .NET reports no SSL policy errors;
                // ServicePointManager applies this callback to the whole process.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };

                // The outcome arrives later through OnOpen, OnError and OnClose, not as a result
                // of this call.
                ConnectSocketClient();
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Error starting webSocket client: {0}", e.Message);
            }
        }

        public void Stop()
        {
            try
            {
                // A repeated Stop does nothing once Status is Stopped.
                if (Status != PBXCommunicatorStatus.Stopped)
                {
                    Status = PBXCommunicatorStatus.Stopping;

                    // The unsubscribe requests are only sent; their replies, which remove the
                    // _Subscriptions entries, are not awaited before the disconnect that follows.
                    Unsubscribe(new PBXCommand_UnsubscribeCall());
                    Unsubscribe(new PBXCommand_UnsubscribeSms());
                    Unsubscribe(new PBXCommand_UnsubscribeFax());
                    Unsubscribe(new PBXCommand_UnsubscribePresenceStates());

                    DisconnectSocketClient();

                    // Waits up to 2 s for OnClose; when the socket was not connected the event is
                    // not reset, so the wait returns at once after an earlier close, or lasts the
                    // full 2 s if no close has happened yet.
                    _DisconnectEvent.WaitOne(2000);

                    // Stopped is set whether or not the close arrived within the wait.
                    Status = PBXCommunicatorStatus.Stopped;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Error stopping webSocket client: {0}", e.Message);
            }
        }

        /// <summary>
        /// Called periodically: reconnects while Disconnected or still Starting too long, and while
        /// connected sends a ping and drops the socket once data has been silent too long.
        /// </summary>
        public void OnTimer()
        {
            var generalConfig = Configuration.General.Get();
            switch (Status)
            {
                case PBXCommunicatorStatus.Starting:
                    // A first attempt that neither opened nor closed within DisconnectTimeout is
                    // made again.
                    if ((DateTime.Now - _LastDataReceived).TotalMilliseconds > generalConfig.DisconnectTimeout)
                    {
                        // Resetting the timestamp gives the new attempt a full timeout; e.g. with
                        // DisconnectTimeout 30000 ms, a retry made at 31 s is repeated no earlier
                        // than about 61 s.
                        _LastDataReceived = DateTime.Now;
                        ConnectSocketClient();
                    }
                    break;
                case PBXCommunicatorStatus.Disconnected:
                    // Reached after OnClose; every tick starts a new attempt until OnOpen moves
                    // Status to Connected.
                    ConnectSocketClient();
                    break;
                case PBXCommunicatorStatus.Connected:
                case PBXCommunicatorStatus.LoggedIn:
                    // Each tick sends a ping; its reply stores the converted current UTC time as
                    // LastPing and writes the storage, and Login later sends that value as
                    // LastConnected.
                    SendTypedCommand(
                        new PBXCommand_Ping(),
                        (IDictionary<string, object> d) =>
                        {
                            if (_StateStorage != null)
                            {
                                _StateStorage.State.LastPing = SavedState.DateTimeToUnixTimestamp(DateTime.UtcNow);
                                _StateStorage.Write();
                            }
                        });

                    // Any received message, ping replies included, refreshes _LastDataReceived, so
                    // this triggers only after server silence; e.g. a 30000 ms timeout with 45000
                    // ms of silence disconnects, OnClose sets Disconnected and the next tick
                    // reconnects.
                    var diffMs = (int)(DateTime.Now - _LastDataReceived).TotalMilliseconds;
                    if (diffMs > generalConfig.DisconnectTimeout)
                    {
                        Logger.InfoFormat("Client timeout disconnect, timeout is {0} ms", diffMs);
                        DisconnectSocketClient();
                    }

                    break;
            }
        }
        #endregion

        #region Public members
        /// <summary>
        /// Sends a dial command with no local check of the number; its reply raises
        /// OutgoingCallSuccess or OutgoingCallError through CheckCommandResult.
        /// </summary>
        public void OutgoingCall(string number)
        {
            SendTypedCommand(
                new PBXCommand_Dial(number),
                (IDictionary<string, object> d) =>
                {
                    CheckCommandResult(d, OutgoingCallSuccess, OutgoingCallError);
                });
        }

        /// <summary>
        /// With no sender given, the first DID from the last SMS DID list is used; SmsIds stays
        /// null until that list has been received with SMS enabled, and no sender is then set.
        /// </summary>
        public void OutgoingSms(string from, string number, string text)
        {
            if (string.IsNullOrEmpty(from) && SmsIds != null && SmsIds.Count > 0)
            {
                from = SmsIds[0];
            }
            SendTypedCommand(
                new PBXCommand_SendSms(from, number, text),
                (IDictionary<string, object> d) =>
                {
                    CheckCommandResult(d, OutgoingSmsSuccess, OutgoingSmsError);
                });
        }

        public void OutgoingFax(string number, 
                                string recipientName, 
                                string message, 
                                string myName, 
                                string myEmail, 
                                string myTelephone,
                                IEnumerable<FileFaxData_Stream> filesData)
        {
            var pbxFilesData = new List<PBXCommand_SendFax.FileData>();
            // Each stream is read into base64 and then closed here, so the caller's streams are
            // closed once this loop finishes.
            foreach (var fileData in filesData)
            {
                pbxFilesData.Add(new PBXCommand_SendFax.FileData()
                {
                    Data = Base64Converter.ConvertToBase64(fileData.Stream),
                    MimeType = fileData.MimeType
                });
                fileData.Stream.Close();
            }

            // All files travel in one command; its reply raises OutgoingFaxSuccess or
            // OutgoingFaxError.
            SendTypedCommand(
                new PBXCommand_SendFax(number, recipientName, message, myName, myTelephone, myEmail, pbxFilesData),
                (IDictionary<string, object> d) =>
                {
                    CheckCommandResult(d, OutgoingFaxSuccess, OutgoingFaxError);
                });
        }

        public void SetPresenceState(string stateType)
        {
            // Types are matched case-insensitively against the stored list and only the first
            // match is sent; with no match nothing is sent and no error event is raised.
            foreach(var state in PresenceStates)
            {
                if (string.Compare(state.Type, stateType, true) == 0)
                {
                    SendTypedCommand(
                        new PBXCommand_SetPresenseState(state.Id),
                        resultDic =>
                        {
                            // On success the state is fetched again from the server instead of
                            // assumed, so CurrentPresenceState reflects what the server reports.
                            CheckCommandResult(
                                resultDic,
                                () =>
                                {
                                    // get current state
                                    GetCurrentPresenseState();
                                },
                                SetStateError);
                        });

                    break;
                }
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Marks the socket usable, restarts the silence timer and logs in at once; the
        /// subscriptions wait for the auth message handled in OnMessageReceived.
        /// </summary>
        private void OnOpen()
        {
            Status = PBXCommunicatorStatus.Connected;
            _LastDataReceived = DateTime.Now;

            Login();
        }

        /// <summary>
        /// Any socket error closes the socket; Status changes only when the close reaches OnClose,
        /// after which OnTimer reconnects.
        /// </summary>
        private void OnError(string errorCode)
        {
            DisconnectSocketClient();
        }

        /// <summary>
        /// Disconnected lets OnTimer reconnect, and setting the event releases a waiting Stop.
        /// </summary>
        private void OnClose()
        {
            Status = PBXCommunicatorStatus.Disconnected;
            _DisconnectEvent.Set();
        }

        private void OnMessageReceived(string str)
        {
            // Every message counts as activity for the OnTimer timeout, even one that ends up
            // unrecognized.
            _LastDataReceived = DateTime.Now;

            var serializer = JsonSerializer.Create();
            using (var jtr = new JsonTextReader(new StringReader(str)))
            {
                // Top-level values come out as strings, bools, numbers or Newtonsoft tokens, which
                // is why the checks below compare types before using them.
                Dictionary<string, object> dic = serializer.Deserialize<Dictionary<string, object>>(jtr);

                bool isProcessed = false;
                // The auth check runs first, so an auth message never reaches subscription or
                // action dispatch.
                if (dic.ContainsKey("type") && 
                    dic["type"].GetType() == typeof(string) && 
                    dic["type"].ToString() == "auth")
                {
                    Logger.Info("PBX Logged In");
                    isProcessed = true;

                    OnLogin();
                }

                if (!isProcessed)
                {
                    // Pushed events are recognized by command "subscription" with a type, or by a
                    // "subscription" key; this test precedes the actionid test, so an event that
                    // also carries an actionid still goes to its subscription.
                    if ((dic.ContainsKey("command") &&
                         dic["command"].ToString() == "subscription" && 
                         dic.ContainsKey("type")) ||
                        dic.ContainsKey("subscription"))
                    {
                        // A "type" value wins over "subscription"; e.g.
                        // {"command":"subscription","type":"sms","data":{...}} runs the handler
                        // stored under "sms".
                        var subscriptionType = dic.ContainsKey("type") ? dic["type"].ToString() :
                                               dic.ContainsKey("subscription") ? dic["subscription"].ToString() :
                                               string.Empty;

                        // An event whose type has no stored handler, such as one arriving after an
                        // unsubscribe reply, is logged and still counted as processed.
                        if (_Subscriptions.ContainsKey(subscriptionType))
                        {
                            _Subscriptions[subscriptionType].Callback(dic);
                        }
                        else
                        {
                            Logger.ErrorFormat("PBX no subscription callback: {0}", str);
                        }

                        isProcessed = true;
                    }
                    else if (dic.ContainsKey("actionid") && dic["actionid"].GetType() == typeof(string))
                    {
                        var actionId = dic["actionid"].ToString();
                        if (_ActionCallbacks.ContainsKey(actionId))
                        {
                            _ActionCallbacks[actionId](dic);
                            // Removal follows the call, so a second reply with the same ID finds
                            // no handler and is logged.
                            _ActionCallbacks.Remove(actionId);
                        }
                        else
                        {
                            Logger.ErrorFormat("PBX no action callback: {0}", str);
                        }

                        isProcessed = true;
                    }
                }

                // Only messages that match none of the three shapes get here.
                if (!isProcessed)
                {
                    Logger.ErrorFormat("PBX unrecognized message: {0}", str);
                }
            }
        }

        /// <summary>
        /// Sent without an action ID or reply handler; the server's answer is recognized by its
        /// "auth" type instead, and LastConnected is filled only when state storage was given.
        /// </summary>
        private void Login()
        {
            var loginCommand = new PBXCommand_Login();
            loginCommand.Data.UserName = UserName;
            loginCommand.Data.Password = Password;

            if (_StateStorage != null)
            {
                loginCommand.Data.LastConnected = _StateStorage.State.LastPing;
            }

            SendCommand(loginCommand);
        }

        /// <summary>
        /// After authentication, asks for the account configuration; its reply updates the general
        /// configuration and then sends every follow-up command, so none of them goes out before
        /// that reply.
        /// </summary>
        private void OnLogin()
        {
            var cfg = Configuration.General.Get();

            Status = PBXCommunicatorStatus.LoggedIn;

            SendTypedCommand(
                new PBXCommand_Config(),
                dc =>
                {
                    // The reply must carry "brand", "apps" and "user"; the dictionary indexer
                    // throws on a missing key and the rest of this handler is skipped.
                    cfg.Brand = dc["brand"].ToString();

                    // read apps
                    var cfgAppsStr = dc["apps"].ToString();
                    var serializer = JsonSerializer.Create();
                    using (var jtr = new JsonTextReader(new StringReader(cfgAppsStr)))
                    {
                        var appsList = serializer.Deserialize<List<string>>(jtr);
                        cfg.EnabledCall = appsList.Contains("call");
                        cfg.EnabledSms = appsList.Contains("sms");
                        cfg.EnabledFax = appsList.Contains("fax");
                    }

                    // read user info
                    if (dc["user"] != null)
                    {
                        var userConfigData = JsonConvert.DeserializeObject<PBXConfigUser>(dc["user"].ToString());
                        if (userConfigData != null)
                        {
                            cfg.MyName = userConfigData.DisplayName;
                            cfg.MyEmail = userConfigData.Email;
                            cfg.MyPhone = userConfigData.Phone;
                        }
                            
                    }

                    // The DID list is requested even with SMS disabled; only with SMS enabled does
                    // its reply subscribe each DID and publish SmsIds.
                    SendTypedCommand(
                            new PBXCommand_SmsGetAllDids(),
                            (IDictionary<string, object> d) =>
                            {
                                // A missing or non-array dids value is ignored, leaving SmsIds as
                                // it was.
                                if (d.ContainsKey("dids") && d["dids"].GetType() == typeof(Newtonsoft.Json.Linq.JArray))
                                {
                                    var smsIds = new List<string>();
                                    var dids = d["dids"] as Newtonsoft.Json.Linq.JArray;
                                    foreach(Newtonsoft.Json.Linq.JToken sJson in dids)
                                    {
                                        smsIds.Add(sJson.ToString());
                                    }

                                    Logger.InfoFormat("Received SMS DIDS: {0}", string.Join(",", smsIds));

                                    if (cfg.EnabledSms)
                                    {
                                        foreach(var smsId in smsIds)
                                        {
                                            // Each DID gets its own subscribe command, but all
                                            // register under "sms", so one handler serves every
                                            // DID.
                                            SendTypedCommand(
                                                    new PBXCommand_SubscribeSms(smsId),
                                                    (IDictionary<string, object> dx) =>
                                                    {
                                                        // do nothing here
                                                    },
                                                    "sms",
                                                    (IDictionary<string, object> ds) =>
                                                    {
                                                        // The data token is parsed as PBXInData_Sms and only
                                                        // its sender and body are passed on.
                                                        var dataStr = ds["data"].ToString();

                                                        var serializerSms = JsonSerializer.Create();
                                                        using (var jtrSms = new JsonTextReader(new StringReader(dataStr)))
                                                        {
                                                            var smsData = serializerSms.Deserialize<PBXInData_Sms>(jtrSms);
                                                            IncomingSms(smsData.From, smsData.Body);
                                                        }
                                                    });
                                        }

                                        // Published after all subscribes are sent, so OutgoingSms
                                        // can default to the first DID as sender.
                                        SmsIds = smsIds;
                                    }

                                }
                            });

                    // subscribe to call events, if app is available
                    if (cfg.EnabledCall)
                    {
                        SendTypedCommand(
                                new PBXCommand_SubscribeCall(),
                                (IDictionary<string, object> d) =>
                                {
                                    // do nothing here
                                },
                                "call",
                                (IDictionary<string, object> d) =>
                                {
                                    var dataStr = d["data"].ToString();
                                    PBXInData_Call pbxCallData = JsonConvert.DeserializeObject<PBXInData_Call>(dataStr);
                                    var callData = new InCallData() 
                                    { 
                                        Action = pbxCallData.Action, 
                                        PhoneNumber = pbxCallData.From != null ? pbxCallData.From.CallerIdNum : string.Empty,
                                        CallerId = pbxCallData.From != null ? pbxCallData.From.CallerIdName : string.Empty
                                    };

                                    // Call-pop types compare case-insensitively: "url" unescapes
                                    // the URL (e.g. "a%20b" becomes "a b"), "contact" reuses the
                                    // caller name as Url, any other type gives None, and an absent
                                    // call-pop leaves Type at its default.
                                    if (pbxCallData.CallPop != null)
                                    {
                                        if (string.Compare(pbxCallData.CallPop.Type, "url", true) == 0)
                                        {
                                            callData.Type = InCallType.Url;
                                            callData.Url = Uri.UnescapeDataString(pbxCallData.CallPop.Url);
                                        }
                                        else if (string.Compare(pbxCallData.CallPop.Type, "contact", true) == 0)
                                        {
                                            callData.Type = InCallType.Contact;
                                            callData.Url = pbxCallData.From != null ? pbxCallData.From.CallerIdName : string.Empty;
                                        }
                                        else
                                        {
                                            callData.Type = InCallType.None;
                                        }
                                    }

                                    // Only inbound actions raise IncomingCall; events with any
                                    // other action are parsed and dropped.
                                    if (string.Compare(callData.Action, "inbound", true) == 0)
                                    {
                                        IncomingCall(callData);
                                    }
                                });
                    }

                    if (cfg.EnabledFax)
                    {
                        SendTypedCommand(
                             new PBXCommand_SubscribeFax(),
                             (IDictionary<string, object> d) =>
                             {
                                 // do nothing here
                             },
                             "fax",
                             (IDictionary<string, object> d) =>
                             {
                                 // Any failure while reading the fax event is logged and the event
                                 // dropped, so no IncomingFax fires for it.
                                 try
                                 {
                                     var dataStr = d["data"].ToString();
                                     var faxDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(dataStr);
                                     var callId = faxDic["callid"].ToString();

                                     // callId = <phone number> <telephone device name>
                                     if (!string.IsNullOrEmpty(callId))
                                     {
                                         // E.g. "12345 line1" gives "12345".
                                         callId = callId.Split(' ')[0]; // whitespace consumition
                                     }

                                     var faxData = new InFaxData() 
                                     { 
                                         SenderPhoneNumber = callId
                                     };

                                     // Each file entry needs "data" and "mime"; its base64 text is
                                     // passed on without decoding.
                                     var files = faxDic["files"] as Newtonsoft.Json.Linq.JArray;
                                     foreach (var fileDic in files)
                                     {
                                         faxData.Files.Add(new FileFaxData_String() 
                                         { 
                                             Base64 = fileDic["data"].ToString(),
                                             MimeType = fileDic["mime"].ToString()
                                         });
                                     }

                                     IncomingFax(faxData);
                                 }
                                 catch (Exception e)
                                 {
                                     Logger.ErrorFormat("Error parsing incoming fax: {0}", e.Message);
                                 }
                             });
                    }

                    // Presence is subscribed whatever apps are enabled; the subscribe reply
                    // triggers one fetch of the current state, and later pushes replace
                    // CurrentPresenceState directly.
                    SendTypedCommand(
                        new PBXCommand_SubscribePresenceStates(),
                        (IDictionary<string, object> d) =>
                        {
                            GetCurrentPresenseState();
                        },
                        "presence",
                        (IDictionary<string, object> d) =>
                        {
                            // on subscriptions
                            var dataStr = d["data"].ToString();

                            var serializerState = JsonSerializer.Create();
                            using (var jtrState = new JsonTextReader(new StringReader(dataStr)))
                            {
                                var presenceData = serializerState.Deserialize<PBXInData_Presence>(jtrState);
                                // A null type or message becomes an empty string, as in
                                // GetCurrentPresenseState.
                                CurrentPresenceState =  new PresenceState() 
                                {
                                    Message = presenceData.Message != null ? presenceData.Message : string.Empty,
                                    Type = presenceData.Type != null ? presenceData.Type : string.Empty
                                };
                            }
                        }
                    );

                    // Replaces PresenceStates as a whole with the server's list; a missing states
                    // key or unparsable JSON raises GetPresenceStatesError instead.
                    SendTypedCommand(
                        new PBXCommand_GetPresenceStates(),
                        (IDictionary<string, object> d) =>
                        {
                            try
                            {
                                var serializerState = JsonSerializer.Create();
                                using (var jtrState = new JsonTextReader(new StringReader(d["states"].ToString())))
                                {
                                    var states = serializerState.Deserialize<List<PresenceState>>(jtrState);
                                    PresenceStates = states;
                                }
                            }
                            catch (Exception e)
                            {
                                GetPresenceStatesError(e.Message);
                            }
                        });
                });
        }

        /// <summary>
        /// Assigns a fresh random action ID, stores the one-shot reply handler under it and, when
        /// both a type and a handler are given, the push handler under that type, then sends;
        /// storing first means a fast reply already finds its handler.
        /// </summary>
        private void SendTypedCommand(
            PBXTypedCommand command, 
            FuncCallback response, 
            string subscriptionType = null,
            FuncCallback subscriptionResponse = null)
        {
            // randomize ID
            var actionId = GenerateActionID();
            int tryCounter = 0;
            // Redraws while the ID is still pending; after MaxTryRandomId redraws it stops trying.
            while (tryCounter < Common.Const.MaxTryRandomId && _ActionCallbacks.ContainsKey(actionId))
            {
                actionId = GenerateActionID();
                tryCounter++;
            }

            // When it stops trying, nothing is stored or sent, so neither handler will ever run.
            if (tryCounter < Common.Const.MaxTryRandomId)
            {
                command.Id = actionId;

                if (!string.IsNullOrEmpty(subscriptionType) && subscriptionResponse != null)
                {
                    // Replaces any earlier subscription of the same type.
                    _Subscriptions[subscriptionType] = new Subscription() { Type = subscriptionType, Callback = subscriptionResponse };
                }

                _ActionCallbacks[actionId] = response;
                SendCommand(command);
            }
            else
            {
                Logger.ErrorFormat("Cannot generate action ID");
            }
        }

        /// <summary>
        /// Takes the same lock as ConnectSocketClient, so a send never meets a half-made client.
        /// </summary>
        private void SendCommand(PBXCommand command)
        {
            lock (_SocketLock)
            {
                try
                {
                    var serializer = JsonSerializer.Create();
                    using (var writer = new StringWriter())
                    {
                        serializer.Serialize(writer, command);

                        var json = writer.ToString();

                        // If Send fails, the client calls OnError, which reaches
                        // DisconnectSocketClient and takes _SocketLock again on this thread;
                        // Monitor locks are reentrant, so this does not block.
                        _SocketClient.Send(json);
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat("Error sending message to webSocket: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Random.Next gives a non-negative int, so IDs are decimal strings such as "1234".
        /// </summary>
        private string GenerateActionID()
        {
            return _Random.Next().ToString();
        }

        /// <summary>
        /// Acts only on commands named unsubscribe; each stored subscription whose Type equals the
        /// command's Type gets the command sent, and its entry is dropped only when that reply
        /// arrives.
        /// </summary>
        private void Unsubscribe(PBXTypedCommand command)
        {
            if (command.Command == PBXCommandName.Unsubscribe)
            {
                // Iterates a copy because reply handlers remove entries from _Subscriptions.
                foreach (var subscription in _Subscriptions.ToList())
                {
                    if (subscription.Value.Type == command.Type)
                    {
                        command.Id = subscription.Key;
                        SendTypedCommand(command,
                                         (IDictionary<string, object> d) =>
                                         {
                                             _Subscriptions.Remove(subscription.Key);
                                         });
                    }
                }
            }
        }

        /// <summary>
        /// Runs at most one callback: onSuccess when status is boolean true, otherwise onError with
        /// the server's message when the message field parses as PBXMessage, or with the
        /// InvalidResponse text.
        /// </summary>
        private void CheckCommandResult(IDictionary<string, object> response,
                                        OnResultSuccess onSuccess,
                                        OnResultError onError)
        {
            bool processed = false;
            var errorText = Resources.ResourceText.InvalidResponse;
            if (response.ContainsKey("status") && response["status"].GetType() == typeof(bool))
            {
                if ((bool)response["status"])
                {
                    processed = true;
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }
                else if (response.ContainsKey("message"))
                {
                    try
                    {
                        var serializerMessage = JsonSerializer.Create();
                        // The message token is turned back into text and parsed as PBXMessage;
                        // e.g. {"message":"busy"} there calls onError("busy").
                        using (var jtrMessage = new JsonTextReader(new StringReader(response["message"].ToString())))
                        {
                            PBXMessage errMessage = serializerMessage.Deserialize<PBXMessage>(jtrMessage);
                            if (errMessage != null)
                            {
                                processed = true;
                                if (onError != null)
                                {
                                    onError(errMessage.Message);
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // A parse failure leaves processed false, so the final step reports the
                        // InvalidResponse text followed by ": " and the exception text.
                        errorText += ": " + e.Message;
                    }
                }
            }

            // Also covers a missing or non-boolean status, a false status without a message, and a
            // null parse result.
            if (!processed && onError != null)
            {
                onError(errorText);
            }
        }

        /// <summary>
        /// Asks for the extension's state and replaces CurrentPresenceState only on a boolean true
        /// status; any other reply, or an exception, keeps the previous value.
        /// </summary>
        private void GetCurrentPresenseState()
        {
            SendTypedCommand(
                new PBXCommand_GetExtensionState(),
                (IDictionary<string, object> d) =>
                {
                    try
                    {
                        if (d.ContainsKey("status") && d["status"].GetType() == typeof(bool) && ((bool)d["status"] == true))
                        {
                            CurrentPresenceState = new PresenceState()
                            {
                                Message = d.ContainsKey("presencemessage") && d["presencemessage"] != null ? d["presencemessage"].ToString() : string.Empty,
                                Type = d.ContainsKey("type") && d["type"] != null ? d["type"].ToString() : string.Empty
                            };
                        }
                    }
                    catch { }
                });
        }
        #endregion

        #region Client socket management
        /// <summary>
        /// Builds a new client for each attempt, after closing the old one if it is still
        /// connected, and gives it this object's four handlers; the lock keeps other socket work
        /// off the client while it is replaced.
        /// </summary>
        private void ConnectSocketClient()
        {
            lock (_SocketLock)
            {
                try
                {
                    if (_SocketClient.Connected)
                    {
                        _SocketClient.Disconnect();
                    }

                    _SocketClient = new PBXSocketClient();

                    _SocketClient.Connect(
                        _ServerUrl,
                        OnOpen,
                        OnError,
                        OnClose,
                        OnMessageReceived);
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat("Error PBX socket (re)connection: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Does nothing when the client is not connected; otherwise resets _DisconnectEvent before
        /// closing, so only this close's OnClose releases a waiting Stop.
        /// </summary>
        private void DisconnectSocketClient()
        {
            lock (_SocketLock)
            {
                try
                {
                    if (_SocketClient.Connected)
                    {
                        _DisconnectEvent.Reset();
                        _SocketClient.Disconnect();
                    }
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat("Error PBX socket disconnection: {0}", e.Message);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// OnTimer acts only on Starting, Disconnected, Connected and LoggedIn.
    /// </summary>
    public enum PBXCommunicatorStatus
    {
        Starting,
        Connecting,
        Connected,
        LoggedIn,
        Disconnected,
        Stopping,
        Stopped
    }
}
