/*
 * Runs WebSocket servers that answer JSON commands and broadcast text to connected clients. Start
 * opens a secure listener and then a plain one, and tries a backup port for either one if opening
 * it throws. Each incoming message is parsed, routed by its cmd_no to a handler from
 * MessageHandlerFactory, and the handler's JSON reply goes back to the sender alone. Open and
 * close callbacks keep a shared socket list under a lock, SendMessage pushes to that list, and
 * Stop disposes every server created.
 */
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELDAREL.Client.Data;
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Ixleren.App.Utility;

namespace TELDAREL.Client.Model
{
    public class WebSocketManager
    {
        private static WebSocketManager instance;
        public static WebSocketManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WebSocketManager();
                }
                return instance;
            }
        }

        WebSocketServer server = null;
        private List<WebSocketServer> servers = new List<WebSocketServer>();
        /// <summary>
        /// Each Open replaces this list. The callbacks read the field when they fire, so after
        /// Start, connections from all servers land in the list from the last Open, which
        /// SendMessage reads.
        /// </summary>
        private List<IWebSocketConnection> lstSockets = null;

        public void Start()
        {
            try
            {
                // If the primary wss port fails, the error is printed and the backup is tried. An
                // exception from the backup leaves Start before the ws listener is opened.
                Open(TELDARELConfig.WebSocketServerPort, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Open(TELDARELConfig.BackupWebSocketServerPort, true);
            }

            try
            {
                Open(TELDARELConfig.WebSocketServerPortWS, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Open(TELDARELConfig.BackupWebSocketServerPortWS, false);
            }
        }

        private void Open(int webSocketServerPort, bool useWss = true)
        {
            lstSockets = new List<IWebSocketConnection>();
            server = new WebSocketServer((useWss ? "wss://" : "ws://") + "0.0.0.0:" + webSocketServerPort);
            // The server is added before its certificate load and Start, so Stop also disposes a
            // server whose setup threw.
            servers.Add(server);
            if (useWss)
            {
                // Only the secure listener loads the certificate file. The flags keep the key in
                // the machine store, persisted and exportable. It accepts TLS 1.2 only and
                // restarts listening after a listen error.
                server.Certificate = new X509Certificate2(TELDARELConfig.CertFilePath, TELDARELConfig.CertPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                server.EnabledSslProtocols = SslProtocols.Tls12;
                server.RestartAfterListenError = true;
            }

            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    lock (lstSockets) { lstSockets.Add(socket); }
                    Console.WriteLine("Open!");
                };
                socket.OnClose = () =>
                {
                    lock (lstSockets) { lstSockets.Remove(socket); }
                    Console.WriteLine("Close!");
                };
                socket.OnMessage = message =>
                {
                    try
                    {
                        // A message that is not a JSON object fails this cast and goes to the
                        // catch, which sends an error reply.
                        JObject jo = (JObject)JsonConvert.DeserializeObject(message);
                        string cmd_no = (string)jo.GetValue("cmd_no");

                        // The cmd_no value picks the handler, and the reply goes only to this
                        // socket.
                        MessageHandler messageHandler = MessageHandlerFactory.GetMessageHandler(cmd_no);
                        JObject ret_jo = messageHandler.Process(jo);

                        // This runs after processing, so a message that failed is not printed
                        // here.
                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "-" + message);

                        string retString = JsonConvert.SerializeObject(ret_jo);

                        socket.Send(retString);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // The error reply has type "response", code "error", and the exception
                            // text.
                            JObject ret_jo = new JObject();
                            ret_jo.Add("type", "response");
                            ret_jo.Add("code", "error");
                            ret_jo.Add("error_message", ex.Message);
                            string retString = JsonConvert.SerializeObject(ret_jo);
                            socket.Send(retString);
                        }
                        catch (Exception exx)
                        {
                            // If even the error reply cannot be sent, the failure is only logged.
                            Logger.WriteLine(exx.ToString());
                        }
                    }
                };
            });
        }

        public void SendMessage(string message)
        {
            // Pages connect and close on the server's threads while a task's thread sends.
            IWebSocketConnection[] sockets;
            // The copy is taken under the lock so that callbacks adding or removing sockets cannot
            // change the collection during the loop.
            lock (lstSockets) { sockets = lstSockets.ToArray(); }
            foreach (var socket in sockets)
            {
                try
                {
                    Console.WriteLine("开始发送消息：" + message);
                    Tracer.WriteLine("开始发送消息：" + message);
                    socket.Send(message);
                    Console.WriteLine("发送消息完成：" + message);
                    Tracer.WriteLine("发送消息完成：" + message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("发送消息出错：" + e.ToString() + "，消息内容：" + message);
                    Logger.WriteLine("发送消息出错：" + e.ToString() + "，消息内容：" + message);
                }
            }
        }

        public void Stop()
        {
            // This disposes each server in the list, including backups and any whose setup threw.
            foreach (var theServer in servers)
                theServer.Dispose();
        }
    }
}
