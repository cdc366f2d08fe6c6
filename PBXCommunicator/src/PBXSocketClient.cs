/*
 * Wraps a WebSocket4Net socket for PBXCommunicator, forwarding its open, error, close and message
 * events to the four callbacks given to Connect and tracking whether the socket is open. Failures
 * in Connect and Send are logged and also reported through the error callback instead of being
 * thrown. Connect must come before Send and Disconnect, which use the socket it creates.
 */
using System;
using System.Linq;
using log4net;

namespace PBXCommunicator
{
    public class PBXSocketClient
    {
        WebSocket4Net.WebSocket _WebSocket;
        ILog Logger
        {
            get
            {
                return LogManager.GetLogger(typeof(PBXSocketClient));
            }
        }

        Action OnOpen;
        Action<string> OnError;
        Action OnClose;
        Action<string> OnMessageReceived;
        long _LastReceivedDataTick = DateTime.Now.Ticks;

        public PBXSocketClient()
        { 
        }

        public bool Connected
        {
            get;
            private set;
        }

        /// <summary>
        /// The callbacks are stored before the socket is created, so events raised during Open
        /// already reach them; the outcome is reported through those events, not returned.
        /// </summary>
        public void Connect(string serverUrl, Action onOpen, Action<string> onError, Action onClose, Action<string> onMessageReceived)
        {
            OnOpen = onOpen;
            OnClose = onClose;
            OnError = onError;
            OnMessageReceived = onMessageReceived;

            lock (this)
            {
                try
                {
                    _WebSocket = new WebSocket4Net.WebSocket(serverUrl);

                    _WebSocket.Opened += Websocket_Opened;
                    _WebSocket.Error += Websocket_Error;
                    _WebSocket.Closed += Websocket_Closed;
                    _WebSocket.MessageReceived += Websocket_MessageReceived;

                    _WebSocket.Open();
                }
                catch (Exception e)
                {
                    Logger.ErrorFormat("Error PBX socket connection: {0}", e.Message);

                    if (OnError != null)
                    {
                        OnError(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Errors while closing, including a socket that was never created, are swallowed;
        /// Connected turns false only when the Closed event arrives.
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                try
                {
                    _WebSocket.Close();
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Errors are logged and passed to the error callback, which in PBXCommunicator closes the
        /// connection.
        /// </summary>
        public void Send(string str)
        {
            try
            {
                Logger.DebugFormat("SEND: {0}", str);
                _WebSocket.Send(str);
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("Error PBX socket connection: {0}", e.Message);

                if (OnError != null)
                {
                    OnError(e.Message);
                }
            }
        }

        #region Callbacks
        private void Websocket_Opened(object sender, EventArgs e)
        {
            Logger.Info("PBX socket connected successfully");
            Connected = true;
            if (OnOpen != null)
            {
                OnOpen();
            }
        }

        private void Websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            Logger.ErrorFormat("Error PBX socket connection: {0}", e.Exception.Message);
            if (OnError != null)
            {
                OnError(e.Exception.Message);
            }
        }

        /// <summary>
        /// Disposes the socket before notifying, so this client is not reopened; PBXCommunicator
        /// builds a new client for each connection.
        /// </summary>
        private void Websocket_Closed(object sender, EventArgs e)
        {
            Connected = false;
            Logger.Info("PBX socket disconnected");
            _WebSocket.Dispose();
            if (OnClose != null)
            {
                OnClose();
            }
        }

        private void Websocket_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            // Only the first 400 characters are logged, but the whole message is forwarded.
            Logger.DebugFormat("RECEIVE: {0}", e.Message.Substring(0, Math.Min(e.Message.Length, 400)));

            if (OnMessageReceived != null)
            {
                OnMessageReceived(e.Message);
            }
        }
        #endregion
    }
}
