using Ixleren.CG.Data;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows.Forms;
using TELDAREL.Client.Model;

namespace TELDAREL.Client
{
    /// <summary>
    /// The TELDAREL client: checks the certificate, opens the WebSocket servers for the pages,
    /// loads the file cache and hands the task events on to the pages, until standard input
    /// closes.
    /// </summary>
    class Program
    {
        static void Main()
        {
            CGDBHelper.ExecuteNonQuery(File.ReadAllText(Path.Combine(Application.StartupPath, "OperationLog.sql")));
            CertManager.Instance.CheckCert();
            WebSocketManager.Instance.Start();
            NDFileManager fileManager = NDFileManager.Instance;

            NDTaskManager taskManager = NDTaskManager.Instance;
            taskManager.NDTaskAdded += (sender, e) => SendEvent("NDTaskAdded", e.NDTask);
            taskManager.NDTaskDownloadFinished += (sender, e) => SendEvent("NDTaskDownloadFinished", e.NDTask);
            taskManager.NDTaskProcessed += (sender, e) => SendEvent("NDTaskProcessed", e.NDTask);
            taskManager.NDTaskError += (sender, e) => SendEvent("NDTaskError", e.NDTask);
            taskManager.NDTaskUploaded += (sender, e) => SendEvent("NDTaskUploaded", e.NDTask);
            taskManager.NDTaskUploadError += (sender, e) => SendEvent("NDTaskUploadError", e.NDTask);
            taskManager.NDTaskOpenFile += (sender, e) => SendEvent("NDTaskOpenFile", e.NDTask);
            taskManager.NDTaskFileOpened += (sender, e) => SendEvent("NDTaskFileOpened", e.NDTask);

            Console.WriteLine("TELDAREL client started; close standard input to stop.");
            while (Console.ReadLine() != null)
            {
            }

            WebSocketManager.Instance.Stop();
            taskManager.Stop();
            fileManager.Save();
            fileManager.Stop();
        }

        private static void SendEvent(string name, NDTask theNDTask)
        {
            JObject message = new JObject();
            message.Add("type", "event");
            message.Add("event", name);
            message.Add("file_no", theNDTask.File.No);
            message.Add("file_name", theNDTask.File.Name);
            message.Add("flag", theNDTask.Flag);
            message.Add("status", theNDTask.Status.ToString());
            message.Add("file_version", theNDTask.File.Version);
            message.Add("error_message", theNDTask.ErrorMessage);
            message.Add("process", theNDTask.Process);
            WebSocketManager.Instance.SendMessage(message.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
