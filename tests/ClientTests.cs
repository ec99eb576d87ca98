/*
 * Runs the client end to end. Each test gets a fresh root folder with a documents folder, served
 * by a ProductWebServer on ServerPort, and a copy of the built client whose config is rewritten to
 * use that server and the fixed WebSocket ports. StartClient launches the copy under mono and
 * connects a PageClient, retrying until the port accepts. StopClient closes the client's standard
 * input and expects a clean exit. Each page message is parsed once into received and handed out at
 * most once through Await, so Response and Event can match messages that arrive out of order. The
 * last three tests call the client's singletons in this process instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Ixleren.App.Utility;
using Newtonsoft.Json.Linq;
using Page;
using TELDAREL.Client.Data;
using TELDAREL.Client.Model;
using WebServer;
using Xunit;

/// <summary>
/// The TELDAREL client run as its users run it: the program in a folder of its own, the stand-in
/// of the product's web server, and a page that talks to it over WebSocket.
/// </summary>
public class ClientTests : IDisposable
{
    /// <summary>
    /// The ports are fixed, so every test here needs them free. The constructor also writes WssPort
    /// + 1 as the backup secure port.
    /// </summary>
    const int ServerPort = 38690, WssPort = 38680, WsPort = 38682, BackupWsPort = 38683;

    readonly string root = TestSupport.NewDirectory();
    readonly string documents;
    readonly string clientDirectory;
    readonly ProductWebServer server;
    readonly StringBuilder output = new StringBuilder();
    /// <summary>
    /// Every parsed page message in arrival order. Messages stay here after Await returns them, so
    /// Received can still scan them by index.
    /// </summary>
    readonly List<JObject> received = new List<JObject>();
    /// <summary>
    /// Messages already returned by Await, so a later Await never hands out the same message twice.
    /// </summary>
    readonly HashSet<JObject> taken = new HashSet<JObject>();
    /// <summary>
    /// The last process started by StartClient; it stays null in tests that never start one.
    /// </summary>
    Process client;

    public ClientTests()
    {
        documents = Path.Combine(root, "documents");
        Directory.CreateDirectory(documents);
        // This is the document that OpenFile requests by default as /files/report.sh.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "report.sh"), Path.Combine(documents, "report.sh"));
        // Certificate version 1 and the token "token", which OpenFile sends unless a test passes
        // another one.
        server = new ProductWebServer(ServerPort, 1, documents, "token");
        server.Start();

        clientDirectory = Path.Combine(root, "client");
        Directory.CreateDirectory(clientDirectory);
        // Every file of the build output is copied, so the client reads and writes its config,
        // cache and database inside clientDirectory only.
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
        {
            File.Copy(file, Path.Combine(clientDirectory, Path.GetFileName(file)));
        }
        // The client's shipped settings, not the copy that a run of the built client may have saved.
        XDocument config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELDAREL.Client.App.config"));
        var settings = new Dictionary<string, string>
        {
            { "CertInfoUrl", "http://127.0.0.1:" + ServerPort + "/ssl/localhost/info.jsp" },
            { "WebSocketServerPort", WssPort.ToString() }, { "BackupWebSocketServerPort", (WssPort + 1).ToString() },
            { "WebSocketServerPortWS", WsPort.ToString() }, { "BackupWebSocketServerPortWS", BackupWsPort.ToString() },
        };
        // Only keys already in the shipped appSettings are changed; a key in the dictionary with
        // no matching element is not added.
        foreach (XElement setting in config.Root.Element("appSettings").Elements("add").Where(e => settings.ContainsKey((string)e.Attribute("key"))))
        {
            setting.SetAttributeValue("value", settings[(string)setting.Attribute("key")]);
        }
        // Saved under the exe's own config name, which is the file the client reads when started
        // as TELDAREL.Client.exe.
        config.Save(ConfigPath);
    }

    public void Dispose()
    {
        // The process may already have exited through StopClient, or never been started.
        if (client != null && !client.HasExited)
        {
            client.Kill();
        }
        server.Stop();
    }

    string ConfigPath => Path.Combine(clientDirectory, "TELDAREL.Client.exe.config");

    /// <summary>
    /// Single throws if the key is missing or appears twice.
    /// </summary>
    static XElement SettingElement(XDocument config, string key) => config.Root.Element("appSettings").Elements("add")
        .Single(e => (string)e.Attribute("key") == key);

    /// <summary>
    /// Loads the file again on every call, so values the client saved on exit are seen.
    /// </summary>
    string Setting(string key) => (string)SettingElement(XDocument.Load(ConfigPath), key).Attribute("value");

    PageClient StartClient(int port = WsPort)
    {
        var startInfo = new ProcessStartInfo("mono", "TELDAREL.Client.exe")
        {
            WorkingDirectory = clientDirectory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
        };
        client = Process.Start(startInfo);
        // Output lines arrive on another thread, hence the lock; tests read output only after
        // StopClient.
        client.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
        client.BeginOutputReadLine();
        // At most 61 attempts with 500 ms between them, about 30 seconds. When i reaches 60 the
        // filter fails and the connection error propagates.
        for (int i = 0; ; i++)
        {
            try
            {
                return new PageClient("ws://127.0.0.1:" + port + "/");
            }
            catch (InvalidOperationException) when (i < 60)
            {
                Thread.Sleep(500);
            }
        }
    }

    void StopClient()
    {
        // Closing standard input is what makes the client stop; it must exit within 30 s with code
        // 0.
        client.StandardInput.Close();
        Assert.True(client.WaitForExit(30000), "the client stops when its input closes");
        Assert.Equal(0, client.ExitCode);
    }

    /// <summary>
    /// The oldest message received that matches and was not taken before; events may arrive
    /// before the response to the command that caused them.
    /// </summary>
    JObject Await(PageClient page, Func<JObject, bool> match)
    {
        // Scans already received messages first, so one pulled earlier while waiting for something
        // else is still found. Otherwise it waits up to 30 s for the next message and scans again.
        while (true)
        {
            JObject found = received.FirstOrDefault(m => !taken.Contains(m) && match(m));
            if (found != null)
            {
                taken.Add(found);
                return found;
            }
            string message;
            if (!page.Messages.TryTake(out message, 30000))
            {
                throw new TimeoutException("no such message");
            }
            received.Add(JObject.Parse(message));
        }
    }

    JObject Response(PageClient page, JObject request)
    {
        page.Send(request.ToString());
        // Any unclaimed response matches, so commands must be sent one at a time, each awaited
        // before the next.
        return Await(page, m => (string)m["type"] == "response");
    }

    JObject Event(PageClient page, string name) => Await(page, m => (string)m["event"] == name);

    /// <summary>
    /// from is a received.Count taken earlier, so only later messages count. Only messages that
    /// Await has already pulled from the page are seen.
    /// </summary>
    bool Received(string name, int from = 0) => received.Skip(from).Any(m => (string)m["event"] == name);

    /// <summary>
    /// Builds an open_file command. flag is "read" or "write", and download_url defaults to the
    /// server's /files/&lt;name&gt;.sh.
    /// </summary>
    JObject OpenFile(string flag, string md5, string name = "report", string token = "token", string downloadUrl = null) => new JObject
    {
        { "cmd_no", "open_file" }, { "file_no", "F1" }, { "file_name", name }, { "file_ext", "sh" }, { "file_version", "1" },
        { "file_md5", md5 }, { "company", "C1" }, { "operator", "U1" }, { "flag", flag }, { "access_token", token },
        { "download_url", downloadUrl ?? "http://127.0.0.1:" + ServerPort + "/files/" + name + ".sh" },
        { "upload_url", "http://127.0.0.1:" + ServerPort + "/upload" },
    };

    /// <summary>
    /// Lowercased so it compares equal to the md5 sent in commands and to the values the client
    /// stores.
    /// </summary>
    static string MD5(string path) => FileHelper.GetMD5HashFromFile(path).ToLower();

    string[] CacheFiles() => Directory.GetFiles(Path.Combine(clientDirectory, "Cache"), "report.sh", SearchOption.AllDirectories);

    /// <summary>
    /// Reads the client's own data.db with no condition, ordered by ID, so index 0 is the first
    /// logged operation.
    /// </summary>
    DataRow[] OperationLogs() => new OperationLogMaster { ConnectionString = "Data Source=" + clientDirectory + "/data.db;Version=3;" }
        .GetDataTable((string)null, "ID").Select();

    [Fact]
    public void StartTakesANewCertificateOnceAndServesBothPortsUntilStopped()
    {
        using (PageClient page = StartClient())
        {
            using (PageClient securePage = new PageClient("wss://127.0.0.1:" + WssPort + "/"))
            {
                // The secure port answers with the certificate the client fetched from CertInfoUrl
                // at start.
                JObject answer = Response(securePage, new JObject { { "cmd_no", "query_version" } });
                Assert.Equal("success", (string)answer["code"]);
                Assert.Equal("2", (string)answer["version"]);
            }
            JObject unknown = Response(page, new JObject { { "cmd_no", "delete_everything" } });
            Assert.Equal("error", (string)unknown["code"]);
            Assert.Contains("delete_everything", (string)unknown["error_message"]);
        }
        StopClient();
        string pfx = Path.Combine(clientDirectory, "Cert", "localhost.pfx");
        byte[] certificate = File.ReadAllBytes(pfx);
        // Settings the client saved on exit: the server's certificate version and password, a
        // cache folder inside the client folder, and an empty cache index.
        Assert.Equal("1", Setting("CertVersion"));
        Assert.Equal(server.CertPassword, Setting("CertPassword"));
        Assert.Equal(Path.Combine(clientDirectory, "Cache"), Setting("CacheDirectory"));
        Assert.Equal("[]", File.ReadAllText(Path.Combine(clientDirectory, "CacheFiles.json")));

        // The same version again: nothing is taken. The ws port is taken, so the backup port serves.
        var taken = new TcpListener(IPAddress.Any, WsPort);
        // With WsPort held by this listener, the client must fall back to BackupWsPort. The
        // listener is released in finally so later starts can bind.
        taken.Start();
        try
        {
            using (PageClient page = StartClient(BackupWsPort))
            {
                Assert.Equal("2", (string)Response(page, new JObject { { "cmd_no", "query_version" } })["version"]);
            }
            StopClient();
        }
        finally
        {
            taken.Stop();
        }
        Assert.Contains("没有新证书", output.ToString());
        // The certificate file is byte for byte unchanged because the version did not rise.
        Assert.Equal(certificate, File.ReadAllBytes(pfx));
        Assert.Equal(server.CertPassword, Setting("CertPassword"));

        // A newer certificate whose password cannot be fetched: the old certificate stays in use.
        var newServer = new ProductWebServer(ServerPort + 1, 2, documents, "token");
        newServer.Start();
        try
        {
            string prefix = "http://127.0.0.1:" + ServerPort;
            File.WriteAllText(Path.Combine(documents, "info.json"), new JObject { { "ssl-version", 2 },
                { "IIS", new JObject { { "pfx", "http://127.0.0.1:" + (ServerPort + 1) + "/ssl/localhost/IIS.pfx" }, { "pxf_password", prefix + "/files/missing" } } } }.ToString());
            XDocument config = XDocument.Load(ConfigPath);
            // Points the client at the static info.json instead of the server's info endpoint.
            SettingElement(config, "CertInfoUrl").SetAttributeValue("value", prefix + "/files/info.json");
            config.Save(ConfigPath);
            using (StartClient())
            using (PageClient securePage = new PageClient("wss://127.0.0.1:" + WssPort + "/"))
            {
                Assert.Equal("2", (string)Response(securePage, new JObject { { "cmd_no", "query_version" } })["version"]);
            }
            StopClient();
        }
        finally
        {
            newServer.Stop();
        }
        // After the failed password fetch, the old certificate and version 1 remain.
        Assert.Equal(certificate, File.ReadAllBytes(pfx));
        Assert.Equal("1", Setting("CertVersion"));
    }

    [Fact]
    public void OpenFileDownloadsThenEditsAndUploadsTheChangedFile()
    {
        // The md5 the client must match when it checks the downloaded file.
        string md5 = MD5(Path.Combine(documents, "report.sh")), edited;
        using (PageClient page = StartClient())
        {
            JObject answer = Response(page, OpenFile("read", md5));
            Assert.Equal("success", (string)answer["code"]);
            Assert.Equal("report.sh", (string)answer["file_name"]);
            Event(page, "NDTaskAdded");
            Assert.Equal(100, (float)Event(page, "NDTaskDownloadFinished")["process"]);
            // Under Mono the downloaded document has no execute bit, so the editor cannot start it.
            Assert.Equal("Access denied", (string)Event(page, "NDTaskError")["error_message"]);
            // Exactly one cached copy, identical to the served document.
            string cached = Assert.Single(CacheFiles());
            Assert.Equal(md5, MD5(cached));
            DataRow log = OperationLogs().Single();
            Assert.False(log["DownloadTime"] is DBNull || log["OpenTime"] is DBNull);

            // The desktop's file association: the document becomes executable; the same MD5 opens the cached file.
            Process.Start("chmod", "+x " + cached).WaitForExit();
            // Messages before this index belong to the first download.
            int mark = received.Count;
            Assert.Equal("success", (string)Response(page, OpenFile("write", md5))["code"]);
            // A second write open while the first is still editing is refused with the client's
            // refusal message.
            JObject refused = Response(page, OpenFile("write", md5));
            Assert.Equal("error", (string)refused["code"]);
            Assert.Equal("文件正在编辑，不能重复打开！", (string)refused["msg"]);
            Assert.Equal("2", (string)Event(page, "NDTaskUploaded")["file_version"]);
            // No task was added after the first download, so the cached copy was reused.
            Assert.False(Received("NDTaskAdded", mark));
            edited = MD5(cached);
            Assert.NotEqual(md5, edited);
            Assert.Equal(edited, MD5(Path.Combine(documents, "report.sh")));
            // The log row's NewMd5 can be written after the upload event; poll up to 50 × 100 ms.
            for (int i = 0; i < 50 && OperationLogs()[1]["NewMd5"] is DBNull; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(edited, OperationLogs()[1]["NewMd5"]);
            Assert.IsType<string>(OperationLogs()[1]["UploadTime"]);
            // Row 0 is the read, row 1 the edit, row 2 the refused open.
            Assert.Equal("文件正在编辑，不能重复打开！", OperationLogs()[2]["ErrorMessage"]);

            // A wrong access token: the server's error comes back.
            Response(page, OpenFile("write", edited, token: "wrong"));
            Assert.Equal("access_token 无效", (string)Event(page, "NDTaskUploadError")["error_message"]);
        }
        StopClient();
        // The refused edit is not recorded as the document's MD5.
        Assert.Contains(edited, File.ReadAllText(Path.Combine(clientDirectory, "CacheFiles.json")));
        // The cached file has changed again since then, and that newer md5 must not be in the
        // index.
        Assert.DoesNotContain(MD5(CacheFiles().Single()), File.ReadAllText(Path.Combine(clientDirectory, "CacheFiles.json")));
    }

    [Fact]
    public void ChangedCacheFileIsDownloadedAgain()
    {
        string md5 = MD5(Path.Combine(documents, "report.sh"));
        using (PageClient page = StartClient())
        {
            Response(page, OpenFile("read", md5));
            Event(page, "NDTaskAdded");
            Event(page, "NDTaskError");
            string cached = Assert.Single(CacheFiles());
            File.AppendAllText(cached, "changed here");
            Thread.Sleep(1000);

            int mark = received.Count;
            // Same md5 as the first read, but the cached file no longer matches it. A new task
            // starts and the altered file is removed.
            Response(page, OpenFile("read", md5));
            Event(page, "NDTaskError");
            Assert.True(Received("NDTaskAdded", mark));
            Assert.False(File.Exists(cached));
            Assert.Equal(md5, MD5(Assert.Single(CacheFiles())));
        }
        StopClient();
    }

    [Fact]
    public void ACachedNewerVersionOpensItsOwnCopy()
    {
        string document = Path.Combine(documents, "report.sh");
        using (PageClient page = StartClient())
        {
            // The editor's error may reach the page before the cache entry is added, which is before
            // NDTaskDownloadFinished; NDTaskAdded may come last.
            Action download = () =>
            {
                Response(page, OpenFile("read", MD5(document)));
                Array.ForEach(new[] { "NDTaskAdded", "NDTaskDownloadFinished", "NDTaskError" }, name => Event(page, name));
            };
            download();
            Thread.Sleep(1000);
            // The document changes, so the second download caches a newer version alongside the
            // first.
            File.AppendAllText(document, "# version 2\n");
            download();
            string md5 = MD5(document);
            Func<string[]> readOnlyCopies = () => Directory.GetFiles(Path.Combine(clientDirectory, "Cache"), "report（只读）.sh", SearchOption.AllDirectories);
            // Deletes the read-only copies made so far, so the next open must make exactly one.
            Array.ForEach(readOnlyCopies(), File.Delete);

            int mark = received.Count;
            // The newer md5 is already cached, so no task is added and one read-only copy of that
            // version is made.
            Response(page, OpenFile("read", md5));
            Event(page, "NDTaskError");
            Assert.False(Received("NDTaskAdded", mark));
            Assert.Equal(md5, MD5(Assert.Single(readOnlyCopies())));
        }
        StopClient();
    }

    [Fact]
    public void RefusesWhileDownloadingAndNamesOutsideTheCache()
    {
        // Accepts connections but never answers, so a download from it stays in progress.
        var silent = new TcpListener(IPAddress.Loopback, 38691);
        silent.Start();
        using (PageClient page = StartClient())
        {
            string slowUrl = "http://127.0.0.1:38691/report.sh";
            Assert.Equal("success", (string)Response(page, OpenFile("read", "0", downloadUrl: slowUrl))["code"]);
            // Same file while its download still runs: refused.
            JObject refused = Response(page, OpenFile("read", "0", downloadUrl: slowUrl));
            Assert.Equal("error", (string)refused["code"]);
            Assert.Equal("文件正在下载！", (string)refused["msg"]);
            // Stopping the listener makes the stalled download fail, which yields NDTaskError.
            silent.Stop();
            Event(page, "NDTaskError");

            // A name that climbs out of the cache folder is rejected, and nothing is written at
            // the resulting path.
            Response(page, OpenFile("read", "0", name: "../../outside"));
            Assert.Contains("无效", (string)Event(page, "NDTaskError")["error_message"]);
            Assert.False(File.Exists(Path.Combine(clientDirectory, "outside.sh")));
        }
        StopClient();
    }

    [Fact]
    public void ExpiredCacheEntriesAreRemovedAtStart()
    {
        string cache = Path.Combine(clientDirectory, "Cache");
        var entries = new JArray();
        // One entry 31 days old and one 1 day old, with files under Cache/t and an index written
        // before the client starts.
        foreach (var entry in new[] { new { Name = "old.sh", Days = 31 }, new { Name = "new.sh", Days = 1 } })
        {
            Directory.CreateDirectory(Path.Combine(cache, "t"));
            File.WriteAllText(Path.Combine(cache, "t", entry.Name), entry.Name);
            entries.Add(new JObject { { "No", entry.Name }, { "Name", entry.Name }, { "CacheFilePath", "t/" + entry.Name }, { "DownloadTime", DateTime.Now.AddDays(-entry.Days) } });
        }
        File.WriteAllText(Path.Combine(clientDirectory, "CacheFiles.json"), entries.ToString());

        using (StartClient())
        {
            // Cleanup runs after start; poll up to 50 × 200 ms for the old file to go.
            for (int i = 0; i < 50 && File.Exists(Path.Combine(cache, "t", "old.sh")); i++)
            {
                Thread.Sleep(200);
            }
        }
        StopClient();
        Assert.False(File.Exists(Path.Combine(cache, "t", "old.sh")));
        Assert.True(File.Exists(Path.Combine(cache, "t", "new.sh")));
        JArray saved = JArray.Parse(File.ReadAllText(Path.Combine(clientDirectory, "CacheFiles.json")));
        Assert.Equal("new.sh", (string)saved.Single()["No"]);
    }

    [Fact]
    public void ClearRefusesWhileATaskRuns()
    {
        // This test and the next two use the client's static config and singletons inside the test
        // process.
        TELDARELConfig.CacheDirectory = Path.Combine(root, "Cache");
        Directory.CreateDirectory(Path.Combine(TELDARELConfig.CacheDirectory, "t"));
        File.WriteAllText(Path.Combine(TELDARELConfig.CacheDirectory, "t", "a.sh"), "a");
        // A task in Editing status registered with the shared task manager is what makes Clear
        // refuse.
        var task = new NDTask { File = new NDFile { No = "busy" }, Status = NDTaskStatus.Editing };
        NDTaskManager.Instance.NDTasks.Add(task);
        try
        {
            Assert.Throws<Exception>(() => NDFileManager.Instance.Clear());
            Assert.True(File.Exists(Path.Combine(TELDARELConfig.CacheDirectory, "t", "a.sh")));

            task.Status = NDTaskStatus.Finished;
            NDFileManager.Instance.Clear();
            Assert.Empty(Directory.GetFileSystemEntries(TELDARELConfig.CacheDirectory));
            Assert.Equal("[]", File.ReadAllText(TELDARELConfig.CacheFilesPath));
        }
        finally
        {
            // The singletons outlive this test, so the task is removed and the file manager
            // stopped.
            NDTaskManager.Instance.NDTasks.Remove(task);
            NDFileManager.Instance.Stop();
        }
    }

    [Fact]
    public void TheCacheIndexTakesDownloadsWhileItIsSearched()
    {
        Exception searchError = null;
        var search = new Thread(() =>
        {
            try
            {
                // 200 lookups run while the main thread keeps adding entries. The test passes only
                // if no lookup throws.
                for (int i = 0; i < 200; i++) { NDFileManager.Instance.IsFileCached(new NDFile { No = "none" }); }
            }
            catch (Exception e) { searchError = e; }
        });
        search.Start();
        // Adding stops as soon as the search thread ends, or after 20000 entries.
        for (int i = 0; i < 20000 && search.IsAlive; i++)
        {
            NDFileManager.Instance.AddNDFile(new NDFile { No = "downloaded" + i });
        }
        search.Join();
        NDFileManager.Instance.Stop();
        Assert.Null(searchError);
    }

    [Fact]
    public void WebSocketManagerStopClosesBothServers()
    {
        // Puts the server's certificate and password where WebSocketManager reads them, so its
        // secure server can start.
        HttpHelper.DownloadFile("http://127.0.0.1:" + ServerPort + "/ssl/localhost/IIS.pfx", TELDARELConfig.CertFilePath);
        TELDARELConfig.CertPassword = server.CertPassword;
        WebSocketManager.Instance.Start();
        using (new PageClient("wss://127.0.0.1:38684/"))
        using (new PageClient("ws://127.0.0.1:38686/"))
        {
        }
        // Pages connect and close while a task's thread sends its events.
        Exception sendError = null;
        bool sending = true;
        // Sends continuously while pages connect and disconnect, so sends race with changes to the
        // set of connections.
        var sender = new Thread(() =>
        {
            try { while (sending) { WebSocketManager.Instance.SendMessage("{}"); } }
            catch (Exception e) { sendError = e; }
        });
        sender.Start();
        for (int i = 0; i < 20 && sendError == null; i++)
        {
            new PageClient("ws://127.0.0.1:38686/").Dispose();
        }
        sending = false;
        sender.Join();
        Assert.Null(sendError);
        WebSocketManager.Instance.Stop();
        // Binding each port succeeds only if Stop released both servers' listeners.
        foreach (int port in new[] { 38684, 38686 })
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            listener.Stop();
        }
    }
}
