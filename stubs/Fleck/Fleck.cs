// Stand-in for the Fleck WebSocket server library, which NuGet does not serve here: only the
// members that WebSocketManager uses. The protocol itself (ws://, and wss:// with the given
// certificate) is handed on to the served WebSocketSharp-netstandard package.
using System;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        void Send(string message);
    }

    public class WebSocketServer : IDisposable
    {
        private readonly Uri location;
        private WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            this.location = new Uri(location);
        }

        public X509Certificate2 Certificate { get; set; }

        public SslProtocols EnabledSslProtocols { get; set; }

        /// <summary>
        /// Kept for the caller; the listener of WebSocketSharp goes on accepting after a failed
        /// connection by itself.
        /// </summary>
        public bool RestartAfterListenError { get; set; }

        /// <summary>
        /// Listens on the location's address and port; config is called for each new connection
        /// before its OnOpen. Throws when the port is taken.
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            bool secure = location.Scheme == "wss";
            server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(location.Host), location.Port, secure);
            if (secure)
            {
                server.SslConfiguration.ServerCertificate = Certificate;
                server.SslConfiguration.EnabledSslProtocols = EnabledSslProtocols;
            }
            server.AddWebSocketService<Session>("/", session => config(session.Connection));
            server.Start();
        }

        public void Dispose()
        {
            if (server != null && server.IsListening)
            {
                server.Stop();
            }
        }

        private class Connection : IWebSocketConnection
        {
            public Session Session;
            public Action OnOpen { get; set; } = () => { };
            public Action OnClose { get; set; } = () => { };
            public Action<string> OnMessage { get; set; } = message => { };

            public void Send(string message)
            {
                Session.SendText(message);
            }
        }

        private class Session : WebSocketBehavior
        {
            public readonly Connection Connection = new Connection();

            public Session()
            {
                Connection.Session = this;
            }

            public void SendText(string message)
            {
                Send(message);
            }

            protected override void OnOpen()
            {
                Connection.OnOpen();
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Connection.OnClose();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Connection.OnMessage(e.Data);
            }
        }
    }
}
