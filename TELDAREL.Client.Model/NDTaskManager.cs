/*
 * Runs each file task from request to upload: AddNDTask records an operation log entry, then
 * either opens a cached copy at once or starts a thread that streams the file into a timestamped
 * folder under TELDARELConfig.CacheDirectory. BeginOpenFile then starts a second thread that opens
 * the file with its associated program, looks for the editor window, waits until the launched
 * process exits and the cache file is free, and for tasks flagged "write" uploads it when its MD5
 * has changed. Each stage sets the task's Status, updates its operation log entry and raises an
 * event on the worker thread, so handlers run there.
 */
using TELDAREL.Client.Data;
using Ixleren.App.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace TELDAREL.Client.Model
{
    public class NDTaskManager
    {
        private const int BM_CLICK = 0xF5;
        private static NDTaskManager instance;

        private NDTaskManager()
        {
            this.NDTasks = new List<NDTask>();
        }

        public event NDTaskEventHandler NDTaskAdded;

        public event NDTaskEventHandler NDTaskDownloadFinished;

        public event NDTaskEventHandler NDTaskProcessed;

        public event NDTaskEventHandler NDTaskError;

        public event NDTaskEventHandler NDTaskUploaded;

        public event NDTaskEventHandler NDTaskUploadError;

        public event NDTaskEventHandler NDTaskOpenFile;

        public event NDTaskEventHandler NDTaskFileOpened;

        /// <summary>
        /// Logging comes first: if OperationLogManager throws, the exception is rethrown and the
        /// task is neither listed nor started.
        /// </summary>
        public void AddNDTask(NDTask newNDTask)
        {
            try
            {
                Tracer.WriteLine("添加操作日志");
                newNDTask.OperationLogID = OperationLogManager.Instance.AddOperationLog(newNDTask);
                Tracer.WriteLine("添加操作日志完成");
            }
            catch (Exception ex)
            {
                Tracer.WriteLine("添加操作日志失败：" + ex.StackTrace);
                throw ex;
            }

            // Checked before listing; a cached file skips the download, goes straight to editing
            // and raises NDTaskDownloadFinished at once, while an uncached one starts the download
            // thread and raises NDTaskAdded.
            bool isFileCached = NDFileManager.Instance.IsFileCached(newNDTask.File);
            this.NDTasks.Add(newNDTask);
            if (isFileCached)
            {
                NDTaskManager.Instance.BeginOpenFile(newNDTask);
                this.OnNDTaskDownloadFinished(newNDTask);
            }
            else
            {
                StartDownload(newNDTask);
                this.OnNDTaskAdded(newNDTask);
            }
        }

        private void StartDownload(NDTask newNDTask)
        {
            // Kept on the task so Stop can abort it.
            Thread downloadThread = new Thread(new ParameterizedThreadStart(Download));
            newNDTask.DownloadThread = downloadThread;
            downloadThread.Start(newNDTask);
        }

        public void Download(object objParameters)
        {
            NDTask theNDTask = objParameters as NDTask;

            // Example: a task for "a.docx" gets CacheFilePath "<yyyyMMddHHmmss>/a.docx" relative
            // to CacheDirectory; two downloads in the same second share one folder, and
            // FileMode.Create below overwrites a file of the same name.
            string time = DateTime.Now.ToString("yyyyMMddHHmmss");

            theNDTask.Status = NDTaskStatus.Downloading;

            theNDTask.File.CacheFilePath = time + "/" + theNDTask.File.Name;
            
            string filePath = TELDARELConfig.CacheDirectory + "/" + theNDTask.File.CacheFilePath;
            string directory = TELDARELConfig.CacheDirectory + "/" + time;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // 下载文件
            try
            {
                // Both paths are resolved and the file must lie inside the timestamp folder; a
                // Name such as "../x.docx" resolves outside it and the IOException goes to the
                // catch, marking the task Error. The trailing separator stops a sibling folder
                // whose name merely starts with the timestamp from passing.
                string fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(filePath).StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException($"文件名【{theNDTask.File.Name}】无效");
                }

                Tracer.WriteLine($"开始下载文件【{theNDTask.File.Name}】...");
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(theNDTask.DownloadUrl);
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                // ContentLength is -1 when the server sends none; progress then stays 0.
                theNDTask.TotalBytes = httpResponse.ContentLength;
                Stream responseStream = httpResponse.GetResponseStream();
                Stream fileStream = new FileStream(filePath, FileMode.Create);

                long flowSize = 0L;
                byte[] nbytes = new byte[4096];
                int nByteSize;
                // 每次读取4K 数据。
                nByteSize = responseStream.Read(nbytes, 0, nbytes.Length);
                int i = 0;
                while (nByteSize > 0)
                {
                    flowSize = nByteSize + flowSize;
                    System.Windows.Forms.Application.DoEvents();
                    fileStream.Write(nbytes, 0, nByteSize);
                    nByteSize = responseStream.Read(nbytes, 0, nbytes.Length);
                    // Example: 40960 of 102400 bytes gives 40. Reads may return fewer than 4096
                    // bytes, so the percentage comes from bytes counted, not from reads.
                    theNDTask.Process = theNDTask.TotalBytes > 0 ? (float)flowSize / theNDTask.TotalBytes * 100 : 0;
                    theNDTask.DownloadedBytes = flowSize;
                    i++;
                    // Progress is raised once per ten reads, about every 40 KB when reads are
                    // full.
                    if (i % 10 == 0)
                    {
                        this.OnNDTaskProcessed(theNDTask);
                    }
                }
                fileStream.Close();
                responseStream.Close();

                Tracer.WriteLine($"下载文件【{theNDTask.File.Name}】完成");
                // Set before the event so the NDFile that NDFileManager stores carries the time
                // its monitor ages from.
                theNDTask.File.DownloadTime = DateTime.Now;
                // The open runs on its own thread, so this download thread goes on at once to
                // raise the event and update the log.
                NDTaskManager.Instance.BeginOpenFile(theNDTask);
                this.OnNDTaskDownloadFinished(theNDTask);

                Tracer.WriteLine("修改操作日志下载完成时间和缓存文件路径...");
                // If this log update throws, the catch still sets Error and raises NDTaskError
                // although the open thread is already running.
                OperationLog operationLog = OperationLogManager.Instance.GetEntity(theNDTask.OperationLogID);
                operationLog.DownloadTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                operationLog.CacheFilePath = theNDTask.File.CacheFilePath;
                OperationLogManager.Instance.Update(operationLog);
                Tracer.WriteLine("修改操作日志下载完成时间和缓存文件路径完成");
            }
            catch (Exception ex)
            {
                // Any failure here, from the path check, the network or the file write, sets Error
                // and raises NDTaskError.
                theNDTask.Status = NDTaskStatus.Error;
                theNDTask.ErrorMessage = ex.Message;
                Tracer.WriteLine(ex.StackTrace);
                this.OnNDTaskError(theNDTask);
            }
        }

        /// <summary>
        /// Downloading, Error and Finished tasks do not count as running.
        /// </summary>
        public bool HasRunningTask()
        {
            foreach (NDTask theNDTask in this.NDTasks)
            {
                if (theNDTask.Status == NDTaskStatus.Initialized
                    || theNDTask.Status == NDTaskStatus.Editing
                    || theNDTask.Status == NDTaskStatus.Uploading)
                {
                    return true;
                }
            }
            return false;
        }

        public NDTask GetNDTaskByProcessID(int id)
        {
            foreach (NDTask theNDTask in this.NDTasks)
            {
                if (theNDTask.EditProcess == null)
                {
                    continue;
                }
                if (theNDTask.EditProcess.Id == id)
                {
                    return theNDTask;
                }
            }
            return null;
        }

        public NDTask GetNDTaskByFileNo(string fileNo)
        {
            // 最近的任务
            for (int i = this.NDTasks.Count - 1; i >= 0; i--)
            {
                if (this.NDTasks[i].File.No == fileNo)
                {
                    return this.NDTasks[i];
                }
            }
            return null;
        }

        public List<NDTask> NDTasks { get; set; }

        public NDTask CurrentNDTask { get; set; }

        public static NDTaskManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NDTaskManager();
                }
                return instance;
            }
        }

        public void Stop()
        {
            // Aborts each task's download thread and its open/upload thread, swallowing any
            // exception from Abort.
            if (this.NDTasks == null)
            {
                return;
            }
            foreach (NDTask theNDTask in this.NDTasks)
            {
                if (theNDTask.DownloadThread != null)
                {
                    try
                    {
                        theNDTask.DownloadThread.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (theNDTask.UploadThread != null)
                {
                    try
                    {
                        theNDTask.UploadThread.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each raiser builds a fresh NDTaskEventArgs and runs the handlers on the calling thread;
        /// with no subscribers it does nothing.
        /// </summary>
        public void OnNDTaskAdded(NDTask newNDTask)
        {
            if (NDTaskAdded != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskAdded(this, eventArgs);
            }
        }

        public void OnNDTaskDownloadFinished(NDTask newNDTask)
        {
            if (NDTaskDownloadFinished != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskDownloadFinished(this, eventArgs);
            }
        }

        public void OnNDTaskProcessed(NDTask newNDTask)
        {
            if (NDTaskProcessed != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskProcessed(this, eventArgs);
            }
        }

        public void OnNDTaskError(NDTask newNDTask)
        {
            if (NDTaskError != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskError(this, eventArgs);
            }
        }

        public void OnNDTaskUploaded(NDTask newNDTask)
        {
            if (NDTaskUploaded != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskUploaded(this, eventArgs);
            }
        }

        public void OnNDTaskUploadError(NDTask newNDTask)
        {
            if (NDTaskUploadError != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskUploadError(this, eventArgs);
            }
        }

        public void OnNDTaskOpenFile(NDTask newNDTask)
        {
            if (NDTaskOpenFile != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(newNDTask);
                NDTaskOpenFile(this, eventArgs);
            }
        }

        private void OnNDTaskFileOpened(NDTask theNDTask)
        {
            // Stored before notifying so handlers can read CurrentNDTask.
            NDTaskManager.Instance.CurrentNDTask = theNDTask;
            if (NDTaskFileOpened != null)
            {
                NDTaskEventArgs eventArgs = new NDTaskEventArgs(theNDTask);
                NDTaskFileOpened(this, eventArgs);
            }
        }

        public void BeginOpenFile(NDTask theNDTask)
        {
            // Set before the thread starts so HasRunningTask sees the task at once. The thread
            // goes into UploadThread because the same thread later uploads, and Stop aborts it
            // from there.
            theNDTask.Status = NDTaskStatus.Editing;
            Thread thread = new Thread(new ParameterizedThreadStart(OpenFile));
            theNDTask.UploadThread = thread;
            thread.Start(theNDTask);


            Tracer.WriteLine($"修改操作日志打开时间...");
            // Runs on the caller's thread: the download thread, or the thread that called
            // AddNDTask for a cached file.
            OperationLog operationLog = OperationLogManager.Instance.GetEntity(theNDTask.OperationLogID);
            operationLog.OpenTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            OperationLogManager.Instance.Update(operationLog);
            Tracer.WriteLine($"修改操作日志打开时间完成");
        }

        public void OpenFile(object objParameter)
        {
            NDTask theNDTask = objParameter as NDTask;

            NDFile theNDFile = theNDTask.File;

            string filePath = TELDARELConfig.CacheDirectory + "/" + theNDFile.CacheFilePath;

            // Read tasks open a ReadOnly copy with the suffix inserted before the extension, e.g.
            // "dir/a.docx" becomes "dir/a（只读）.docx"; a path without a dot makes LastIndexOf return
            // -1, Substring throws and the task ends in Error.
            if (theNDTask.Flag == "read")
            {
                try
                {
                    string readOnlyFilePath = filePath.Substring(0, filePath.LastIndexOf(".")) + "（只读）" + filePath.Substring(filePath.LastIndexOf("."));
                    if (File.Exists(readOnlyFilePath))
                    {
                        // A previous copy is ReadOnly and File.Delete fails on read-only files, so
                        // the attribute is reset first.
                        File.SetAttributes(readOnlyFilePath, FileAttributes.Normal);
                        File.Delete(readOnlyFilePath);
                    }
                    File.Copy(filePath, readOnlyFilePath);
                    File.SetAttributes(readOnlyFilePath, FileAttributes.ReadOnly);
                    filePath = readOnlyFilePath;
                }
                catch (Exception ex)
                {
                    Tracer.WriteLine("复制文件失败：" + ex.StackTrace);
                    theNDTask.Status = NDTaskStatus.Error;
                    theNDTask.ErrorMessage = ex.Message;
                    this.OnNDTaskError(theNDTask);
                    return;
                }
            }
            // 打开文件
            try
            {
                Thread.Sleep(1);
                // A file held by another program ends the task as Finished, not Error, with an
                // error message.
                bool isOccupied = FileHelper.IsOccupied(filePath);
                if (isOccupied)
                {
                    theNDTask.Status = NDTaskStatus.Finished;
                    theNDTask.ErrorMessage = "文件正在被其它程序使用！";
                    this.OnNDTaskError(theNDTask);
                    return;
                }
                Tracer.WriteLine($"正在打开文件【{theNDTask.File.Name}】...");
                NDTaskManager.Instance.CurrentNDTask = theNDTask;
                this.OnNDTaskOpenFile(theNDTask);
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                processStartInfo.FileName = filePath;
                // Launches the program associated with the file. Process.Start can return null
                // when an already running process takes the file; there is then no process to wait
                // on.
                Process process = Process.Start(processStartInfo);
                // Waits 5 seconds, then polls up to 10 times 100 ms apart for a process whose main
                // window title contains the file name, so the window must appear within about 6
                // seconds to be recorded; if none does, the task still goes on to the waits below
                // without a window handle.
                Thread.Sleep(5000);
                for (int k = 0; k < 10; k++)
                {
                    Thread.Sleep(100);

                    Process[] pro = Process.GetProcesses();
                    bool isBreak = false;
                    foreach (var item in pro)
                    {
                        if (item.MainWindowTitle.Contains(theNDTask.File.Name))
                        {
                            try
                            {
                                theNDTask.EditProcessWindowHandle = item.MainWindowHandle;

                                Tracer.WriteLine($"找到打开文件的进程，窗口句柄：{item.MainWindowHandle}，窗口标题：{item.MainWindowTitle}");

                                this.OnNDTaskFileOpened(theNDTask);
                                isBreak = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                Tracer.Write(ex.StackTrace);
                            }
                        }
                    }
                    if (isBreak)
                    {
                        break;
                    }
                }
                if (process != null)
                {
                    process.WaitForExit();
                    Tracer.WriteLine($"编辑文件【{theNDTask.File.Name}】的启动进程已结束");
                }

                // Polls every second, with no time limit, until AbsoluteCacheFilePath is no longer
                // occupied.
                bool isReleased = !FileHelper.IsOccupied(theNDTask.File.AbsoluteCacheFilePath);
                while (!isReleased)
                {
                    Thread.Sleep(1000);
                    isReleased = !FileHelper.IsOccupied(theNDTask.File.AbsoluteCacheFilePath);
                }

                Tracer.WriteLine($"文件【{theNDTask.File.Name}】已关闭");

                // Any Flag other than "write" finishes here and raises NDTaskDownloadFinished
                // again, which makes NDFileManager append the file once more.
                if (theNDTask.Flag == "write")
                {
                    this.UploadFile(theNDTask);
                }
                else
                {
                    theNDTask.Status = NDTaskStatus.Finished;
                    this.OnNDTaskDownloadFinished(theNDTask);
                }
            }
            catch (Exception ex)
            {
                // Errors while opening or waiting, and any that escape UploadFile, end the task as
                // Finished with NDTaskError.
                theNDTask.Status = NDTaskStatus.Finished;
                Tracer.WriteLine(ex.StackTrace);
                theNDTask.ErrorMessage = ex.Message;
                this.OnNDTaskError(theNDTask);
            }
        }

        private void UploadFile(NDTask theNDTask)
        {
            NDFile theNDFile = theNDTask.File;
            // Each query value is escaped and null becomes empty, e.g. Company "A B" is sent as
            // company=A%20B; the log line below prints only the base UploadUrl.
            string uploadUrl = $"{theNDFile.UploadUrl}?company={Uri.EscapeDataString(theNDFile.Company ?? "")}&operator={Uri.EscapeDataString(theNDFile.Operator ?? "")}&file_no={Uri.EscapeDataString(theNDFile.No ?? "")}&access_token={Uri.EscapeDataString(theNDFile.AccessToken ?? "")}&version={Uri.EscapeDataString(theNDFile.Version ?? "")}";
            Tracer.WriteLine("上传地址：" + theNDFile.UploadUrl);
            try
            {
                Tracer.WriteLine("正在获取文件MD5值...");
                // Lowercased, the same form IsFileCached compares and that is stored after upload.
                var md5 = FileHelper.GetMD5HashFromFile(theNDFile.AbsoluteCacheFilePath);
                md5 = md5.ToLower();
                Tracer.WriteLine($"正在获取文件MD5值完成，原MD5：{theNDFile.MD5}，新MD5：{md5}。");

                bool isReleased = !FileHelper.IsOccupied(theNDTask.File.AbsoluteCacheFilePath);
                while (!isReleased)
                {
                    Thread.Sleep(1000);
                    isReleased = !FileHelper.IsOccupied(theNDTask.File.AbsoluteCacheFilePath);
                }
                // Uploads only when no MD5 is known or the edit changed the file; an unchanged
                // file finishes with no upload, no event and no log update.
                if (theNDFile.MD5 == null || md5 != theNDFile.MD5)
                {
                    Thread.Sleep(1);
                    Tracer.WriteLine($"开始上传文件【{theNDFile.Name}】...");

                    // UploadTimeout is in seconds; e.g. 30 gives a 30000 ms timeout.
                    WebClientPlus wc = new WebClientPlus(1000 * TELDARELConfig.UploadTimeout);
                    wc.Encoding = System.Text.Encoding.UTF8;
                    theNDTask.Status = NDTaskStatus.Uploading;
                    byte[] responseArray = wc.UploadFile(uploadUrl, theNDFile.AbsoluteCacheFilePath);
                    theNDTask.Status = NDTaskStatus.Finished;
                    string result = System.Text.Encoding.UTF8.GetString(responseArray);
                    Tracer.WriteLine($"上传文件【{theNDFile}】响应：{result}");
                    // The response must be a JSON object; a missing "code" gives null and Equals
                    // throws, which the catch reports as an upload error.
                    Newtonsoft.Json.Linq.JObject jObjectResult = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                    string code = (string)jObjectResult.GetValue("code");
                    if (code.Equals("error"))
                    {
                        theNDTask.Status = NDTaskStatus.Finished;
                        theNDTask.ErrorMessage = (string)jObjectResult.GetValue("msg");
                        this.OnNDTaskUploadError(theNDTask);
                    }
                    else
                    {
                        theNDTask.Status = NDTaskStatus.Finished;
                        Tracer.WriteLine($"上传文件【{theNDFile.Name}】完成");
                        // The server's version and the new hash replace the old ones and Save
                        // persists them; the manager's list holds this same NDFile object once the
                        // DownloadFinished handler has added it.
                        theNDFile.Version = (string)jObjectResult.GetValue("version");
                        theNDFile.MD5 = md5;
                        this.OnNDTaskUploaded(theNDTask);
                        NDFileManager.Instance.Save();
                    }

                    Tracer.WriteLine("修改操作日志上传信息...");
                    OperationLog operationLog = OperationLogManager.Instance.GetEntity(theNDTask.OperationLogID);
                    operationLog.UploadTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    operationLog.NewMd5 = md5;
                    // Copied only when set, so a successful upload leaves the log's ErrorMessage
                    // as it was.
                    if (!string.IsNullOrEmpty(theNDTask.ErrorMessage))
                    {
                        operationLog.ErrorMessage = theNDTask.ErrorMessage;
                    }
                    OperationLogManager.Instance.Update(operationLog);
                    Tracer.WriteLine("修改操作日志上传信息完成");
                }
                else
                {
                    theNDTask.Status = NDTaskStatus.Finished;
                }
            }
            catch (Exception ex)
            {
                // If this log update throws too, the exception leaves UploadFile and OpenFile's
                // catch ends the task with NDTaskError instead of NDTaskUploadError.
                Tracer.WriteLine("上传文件失败：" + ex.StackTrace);
                theNDTask.ErrorMessage = ex.Message;

                Tracer.WriteLine("修改操作日志上传失败错误信息...");
                OperationLog operationLog = OperationLogManager.Instance.GetEntity(theNDTask.OperationLogID);
                operationLog.ErrorMessage = theNDTask.ErrorMessage;
                OperationLogManager.Instance.Update(operationLog);
                Tracer.WriteLine("修改操作日志上传失败错误信息完成");

                this.OnNDTaskUploadError(theNDTask);
            }
        }

        /// <summary>
        /// These three checks judge only the newest task for the file number; older tasks for it
        /// are ignored.
        /// </summary>
        public bool IsEditing(string fileNo)
        {
            NDTask theNDTask = GetNDTaskByFileNo(fileNo);
            if (theNDTask == null)
            {
                return false;
            }
            return theNDTask.Status == NDTaskStatus.Editing;
        }

        public bool IsDownloading(string fileNo)
        {
            NDTask theNDTask = GetNDTaskByFileNo(fileNo);
            if (theNDTask == null)
            {
                return false;
            }
            return theNDTask.Status == NDTaskStatus.Downloading;
        }

        public bool IsUploading(string fileNo)
        {
            NDTask theNDTask = GetNDTaskByFileNo(fileNo);
            if (theNDTask == null)
            {
                return false;
            }
            return theNDTask.Status == NDTaskStatus.Uploading;
        }
    }
}
