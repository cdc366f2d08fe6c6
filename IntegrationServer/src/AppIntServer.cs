/*
 * Runs a SuperSocket WebSocket server that takes JSON text messages, parses each into an
 * IntCommandFromClient and passes it to the delegate registered under its CommandName in
 * CommandHandlers. Outgoing data is serialized to JSON, stored as a string in an
 * IntMessageFromServer, serialized again and sent to one session or to all of them. Handlers are
 * looked up per message, so a command only reaches a handler added before it arrives; otherwise it
 * is logged as unrecognized.
 */
using System;
using System.Collections.Generic;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;
using Common;
using Newtonsoft.Json;

namespace IntegrationServer
{
    /// <summary>
    /// Class for encapsulating the integration server
    /// </summary>
    public class AppIntServer
    {
        public delegate void OnCommand(IntCommandFromClient command, WebSocketSession session);
        /// <summary>
        /// Lookups use the default string comparer, so command names are case-sensitive and each
        /// name maps to one handler.
        /// </summary>
        public Dictionary<string, OnCommand> CommandHandlers { get; private set; }

        WebSocketServer _Server = new WebSocketServer();

        public AppIntServer()
        {
            CommandHandlers = new Dictionary<string, OnCommand>();
        }

        /// <summary>
        /// Start this servicing on a port number
        /// </summary>
        /// <param name="port"></param>
        /// <returns>true if started w/o error</returns>
        public bool Start(int port)
        {
            // On setup failure the message handler is never attached and the server is not
            // started.
            if (!_Server.Setup(port))
            {
                _Logger.Error("Integration Server setup error. Probably cannot setup the port");
                return false;
            }

            _Server.NewMessageReceived += new SessionHandler<WebSocketSession, string>(Server_NewMessageReceived);

            //start the server..
            if (!_Server.Start())
            {
                _Logger.Error("Integration Server start error");
                return false;
            }

            _Logger.Info("Integration server started successully");
            return true;
        }

        /// <summary>
        /// Stop this servicing
        /// </summary>
        public void Stop()
        {
            _Server.Stop();
        }

        private SuperSocket.SocketBase.Logging.ILog _Logger
        {
            get { return _Server.Logger; }
        }

        /// <summary>
        /// Send a command
        /// </summary>
        public void Send(string commandName, Object data, WebSocketSession session)
        {
            // Data is serialized separately, so it travels as a JSON string inside the outer JSON;
            // for example, an object with a = 1 becomes the string {"a":1} in Data, and the
            // receiver must parse twice.
            string serializedData = JsonConvert.SerializeObject(data);

            IntMessageFromServer msg = new IntMessageFromServer
            {
                CommandName = commandName,
                Data = serializedData
            };


            string serializedMessage = JsonConvert.SerializeObject(msg);

            //send to everyone if no session specified
            if (session == null)
            {
                foreach (WebSocketSession client in _Server.GetAllSessions())
                {
                    client.Send(serializedMessage);
                }
            }
            else
            {
                session.Send(serializedMessage);
            }
        }

        private void Server_NewMessageReceived(WebSocketSession session, string message)
        {
            _Logger.DebugFormat("IntServer: message received: {0}", message);

            // A null message, malformed JSON, a null CommandName (ContainsKey throws) or a
            // throwing handler all end in this catch and are only logged.
            try
            {
                //We expect a JSON string formatted as IntCommandFromClient
                IntCommandFromClient command = JsonConvert.DeserializeObject<IntCommandFromClient>(message);

                //Call the handler if we have one..
                if (CommandHandlers.ContainsKey(command.CommandName))
                {
                    _Logger.DebugFormat("Handler found for command: {0}", command.CommandName);
                    // The handler runs inside this callback with the sending session, so it can
                    // reply by passing that session to Send.
                    CommandHandlers[command.CommandName](command, session);
                }
                else
                {
                    _Logger.ErrorFormat("Unrecognized command: {0}", command.CommandName);
                }
            }
            catch (Exception ex)
            {
                _Logger.ErrorFormat("Error receivng command: {0}", ex.Message);
            }
        }
    }
}
