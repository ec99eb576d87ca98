/*
 * Keeps the list of NDFile records for files downloaded into the local cache, loaded from and
 * saved as a JSON array at TELDARELConfig.CacheFilesPath, and decides whether a requested file can
 * be opened from that cache. The single instance, built on first use, loads the list, appends each
 * file that NDTaskManager reports through NDTaskDownloadFinished, and runs a monitor thread that
 * expires entries older than TELDARELConfig.CacheDays. After construction, list access goes
 * through the instance lock, taken either by lock(this) or by the Synchronized attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixleren.App.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TELDAREL.Client.Model
{
    public class NDFileManager
    {
        private static NDFileManager instance;

        /// <summary>
        /// The list must be loaded before the handler or the monitor thread can touch it;
        /// subscribing also creates NDTaskManager.Instance if it does not exist yet.
        /// </summary>
        private NDFileManager()
        {
            this.Load();
            NDTaskManager.Instance.NDTaskDownloadFinished += new NDTaskEventHandler(Instance_DownloadTaskFinished);
            this.BeginMonitor();
        }

        private void BeginMonitor()
        {
            // A foreground thread, so it keeps the process alive until Stop aborts it.
            this.monitorThread = new Thread(new ThreadStart(Monitor));
            this.monitorThread.Start();
        }

        private void Monitor()
        {
            while (true)
            {
                try
                {
                    bool isNeedSave = false;
                    // The same lock as the Synchronized methods below, which the download, upload
                    // and message threads call.
                    lock (this)
                    {
                        // Walks backwards so RemoveAt does not shift the entries still to visit.
                        for (int i = this.NDFiles.Count - 1; i >= 0; i--)
                        {
                            NDFile theNDFile = this.NDFiles[i];
                            // Example: with CacheDays 7, an entry downloaded at 09:00 is removed
                            // on the first pass after 09:00 seven days later.
                            if (theNDFile.DownloadTime.AddDays(TELDARELConfig.CacheDays) < DateTime.Now)
                            {
                                isNeedSave = true;
                                try
                                {
                                    // Removal comes first, so if File.Delete throws, the record is
                                    // already gone, the file stays on disk and the loop goes on.
                                    NDFiles.RemoveAt(i);
                                    File.Delete(theNDFile.AbsoluteCacheFilePath);
                                }
                                catch (Exception ex)
                                {
                                    Tracer.WriteLine(ex.StackTrace);
                                }
                            }
                        }
                    }
                    if (isNeedSave)
                    {
                        // Outside the lock; Save takes the same lock itself through its attribute.
                        Save();
                    }
                    Thread.Sleep(10000);
                }
                catch (Exception ex)
                {
                    Tracer.WriteLine(ex.StackTrace);
                }
            }
        }

        public void Load()
        {
            this.NDFiles = new List<NDFile>();
            this.LoadFromFile();
        }

        private void LoadFromFile()
        {
            if (!File.Exists(TELDARELConfig.CacheFilesPath))
            {
                return;
            }
            string filesText = File.ReadAllText(TELDARELConfig.CacheFilesPath);
            if (string.IsNullOrEmpty(filesText))
            {
                return;
            }
            // The text must be a JSON array of objects; anything else throws out of Load and so
            // out of the constructor.
            JArray jArray = (JArray)JsonConvert.DeserializeObject(filesText);
            for (int i = 0; i < jArray.Count; i++)
            {
                JObject jo = (JObject)jArray[i];
                NDFile theNDFile = new NDFile();
                theNDFile.No = (string)jo.GetValue("No");
                theNDFile.Name = (string)jo.GetValue("Name");
                theNDFile.Version = (string)jo.GetValue("Version");
                theNDFile.MD5 = (string)jo.GetValue("MD5");
                theNDFile.Company = (string)jo.GetValue("Company");
                theNDFile.Operator = (string)jo.GetValue("Operator");
                theNDFile.AccessToken = (string)jo.GetValue("AccessToken");
                theNDFile.Version = (string)jo.GetValue("Version");
                theNDFile.UploadUrl = (string)jo.GetValue("UploadUrl");
                theNDFile.CacheFilePath = (string)jo.GetValue("CacheFilePath");
                // A missing DownloadTime becomes DateTime.MinValue, so the monitor expires that
                // entry on its first pass.
                theNDFile.DownloadTime = Convert.ToDateTime(jo.GetValue("DownloadTime"));
                NDFiles.Add(theNDFile);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Save()
        {
            string filesText = JsonConvert.SerializeObject(NDFiles);
            File.WriteAllText(TELDARELConfig.CacheFilesPath, filesText);
        }

        private void Instance_DownloadTaskFinished(object sender, NDTaskEventArgs e)
        {
            // The event fires after a download, for a cached file and after a non-write edit, and
            // AddNDFile appends without looking for an existing entry, so one No can have several
            // entries; GetNDFile returns the earliest.
            AddNDFile(e.NDTask.File);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddNDFile(NDFile file)
        {
            NDFiles.Add(file);
        }

        public void Stop()
        {
            try
            {
                this.monitorThread.Abort();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only an entry with the same No and the same MD5 counts. It returns true only if that
        /// cached file still exists and its recomputed lowercase MD5 equals the requested one, and
        /// then copies the cached relative path onto the requested file so the task opens that
        /// copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsFileCached(NDFile newNDFile)
        {
            Tracer.WriteLine($"正在检查文件是否有缓存，新文件:{newNDFile.No}，{newNDFile.Name}，MD5：{newNDFile.MD5}");

            foreach (NDFile item in NDFiles)
            {
                if (item.No != newNDFile.No)
                {
                    continue;
                }
                if (newNDFile.MD5 == item.MD5)
                {
                    Tracer.WriteLine($"内存中找到相同MD5文件，文件名：{newNDFile.Name}，MD5：{newNDFile.MD5}");

                    if (!File.Exists(item.AbsoluteCacheFilePath))
                    {
                        Tracer.WriteLine($"本地文件已删除，文件名：{newNDFile.Name}");
                        return false;
                    }
                    string md5 = FileHelper.GetMD5HashFromFile(item.AbsoluteCacheFilePath).ToLower();
                    if (md5 != newNDFile.MD5)
                    {
                        Tracer.WriteLine($"本地文件已修改，文件名：{newNDFile.Name}，MD5：{newNDFile.MD5}");
                        // Attributes are cleared because File.Delete fails on a read-only file;
                        // the entry stays in the list and the caller downloads afresh.
                        File.SetAttributes(item.AbsoluteCacheFilePath, FileAttributes.Normal);
                        File.Delete(item.AbsoluteCacheFilePath);
                        return false;
                    }
                    Tracer.WriteLine($"本地文件MD5相同，文件名：{newNDFile.Name}，MD5：{newNDFile.MD5}");
                    newNDFile.CacheFilePath = item.CacheFilePath;
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public NDFile GetNDFile(string no)
        {
            foreach (NDFile theNDFile in NDFiles)
            {
                if (theNDFile.No == no)
                {
                    return theNDFile;
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Clear()
        {
            // Refuses while any task is Initialized, Editing or Uploading.
            bool isRunning = NDTaskManager.Instance.HasRunningTask();
            if (isRunning)
            {
                throw new Exception("还在正在执行的任务！");
            }
            // Replaced before Save so the file is rewritten as an empty array; the cache
            // directory's contents are removed last.
            NDFiles = new List<NDFile>();
            this.Save();
            DirectoryHelper.Clear(TELDARELConfig.CacheDirectory);
        }

        private List<NDFile> NDFiles
        {
            get;
            set;
        }

        private Thread monitorThread
        {
            get;
            set;
        }

        public static NDFileManager Instance
        {
            get
            {
                // The first read runs the constructor, which loads the list and starts the monitor
                // thread.
                if (instance == null)
                {
                    instance = new NDFileManager();
                }
                return instance;
            }
        }
    }
}
