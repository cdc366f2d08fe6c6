// Stand-in for SuperSocket.SocketBase (SuperSocket.Engine), which the package registry does not
// serve: only what the integration server calls.
using System;

namespace SuperSocket.SocketBase
{
    /// <summary>Handler of a session's event, such as a received text message.</summary>
    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);
}

namespace SuperSocket.SocketBase.Config
{
    /// <summary>Where a server listens: always the loopback address here.</summary>
    public class ServerConfig
    {
        public string Ip { get; set; } = "127.0.0.1";
        public int Port { get; set; }
    }
}

namespace SuperSocket.SocketBase.Logging
{
    /// <summary>The server's logger.</summary>
    public interface ILog
    {
        void Error(object message);
        void Info(object message);
        void DebugFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }

    /// <summary>Hands the server's logging on to log4net.</summary>
    public class Log4NetLog : ILog
    {
        private readonly log4net.ILog _Log;

        public Log4NetLog(Type type)
        {
            _Log = log4net.LogManager.GetLogger(type);
        }

        public void Error(object message) { _Log.Error(message); }
        public void Info(object message) { _Log.Info(message); }
        public void DebugFormat(string format, params object[] args) { _Log.DebugFormat(format, args); }
        public void ErrorFormat(string format, params object[] args) { _Log.ErrorFormat(format, args); }
    }
}
