// Stand-in for the web page that drives the TELDAREL client: a WebSocket client (over the
// served WebSocketSharp-netstandard) that sends commands and receives the answers and events.
using System;
using System.Collections.Concurrent;
using System.Security.Authentication;
using WebSocketSharp;

namespace Page
{
    public class PageClient : IDisposable
    {
        private readonly WebSocket socket;

        /// <summary>
        /// Every message received, in order.
        /// </summary>
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public PageClient(string url)
        {
            socket = new WebSocket(url);
            socket.Log.Output = (data, file) => { };
            if (url.StartsWith("wss:"))
            {
                // The client's certificate is made for localhost by the certificate server; a page trusts it.
                socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                socket.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            socket.OnMessage += (sender, e) => Messages.Add(e.Data);
            socket.Connect();
            if (socket.ReadyState != WebSocketState.Open)
            {
                throw new InvalidOperationException("cannot connect to " + url);
            }
        }

        public void Send(string message)
        {
            socket.Send(message);
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
