// Stand-in for SuperSocket.WebSocket, which the package registry does not serve: a WebSocket
// server with only what the integration server calls. The WebSocket work is handed on to
// websocket-sharp's server, bound to loopback.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;

namespace SuperSocket.WebSocket
{
    /// <summary>One connected client.</summary>
    public class WebSocketSession : WebSocketSharp.Server.WebSocketBehavior
    {
        internal WebSocketServer Server { get; set; }

        public new void Send(string message)
        {
            base.Send(message);
        }

        protected override void OnOpen()
        {
            Server.Sessions[ID] = this;
        }

        protected override void OnClose(WebSocketSharp.CloseEventArgs e)
        {
            WebSocketSession closed;
            Server.Sessions.TryRemove(ID, out closed);
        }

        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            if (e.IsText)
            {
                Server.OnMessageReceived(this, e.Data);
            }
        }
    }

    /// <summary>
    /// Serves WebSocket clients on one loopback port, at any path.
    /// </summary>
    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer _Server;
        internal readonly ConcurrentDictionary<string, WebSocketSession> Sessions = new ConcurrentDictionary<string, WebSocketSession>();

        public event SessionHandler<WebSocketSession, string> NewMessageReceived;

        internal void OnMessageReceived(WebSocketSession session, string message)
        {
            var handler = NewMessageReceived;
            if (handler != null)
            {
                handler(session, message);
            }
        }

        public ILog Logger { get; private set; }

        public ServerConfig Config { get; private set; }

        /// <summary>Prepares the server for a port; false when the port cannot be used.</summary>
        public bool Setup(int port)
        {
            Logger = new Log4NetLog(typeof(WebSocketServer));
            try
            {
                Config = new ServerConfig { Port = port };
                _Server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(Config.Ip), Config.Port);
                _Server.Log.Output = (data, file) => Logger.Info(data.Message);
                _Server.AddWebSocketService<WebSocketSession>("/", session => session.Server = this);
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Setup on port {0} failed: {1}", port, ex.Message);
                return false;
            }
        }

        /// <summary>Starts listening; false when the port is taken.</summary>
        public bool Start()
        {
            try
            {
                _Server.Start();
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Start failed: {0}", ex.Message);
                return false;
            }
        }

        public void Stop()
        {
            if (_Server != null && _Server.IsListening)
            {
                _Server.Stop();
            }
        }

        public IEnumerable<WebSocketSession> GetAllSessions()
        {
            return Sessions.Values;
        }
    }
}
