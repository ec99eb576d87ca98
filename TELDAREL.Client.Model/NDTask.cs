using System;
using System.Threading;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 文档任务：下载、打开编辑、上传
    /// </summary>
    public class NDTask
    {
        public string DownloadUrl { get; set; }

        public NDFile File { get; set; }

        /// <summary>
        /// read 或 write
        /// </summary>
        public string Flag { get; set; }

        public NDTaskStatus Status { get; set; }

        public long OperationLogID { get; set; }

        public Thread DownloadThread { get; set; }

        public Thread UploadThread { get; set; }

        public long TotalBytes { get; set; }

        public long DownloadedBytes { get; set; }

        /// <summary>
        /// 下载进度（百分比）
        /// </summary>
        public float Process { get; set; }

        public string ErrorMessage { get; set; }

        public System.Diagnostics.Process EditProcess { get; set; }

        public IntPtr EditProcessWindowHandle { get; set; }
    }

    public class NDTaskEventArgs : EventArgs
    {
        public NDTaskEventArgs(NDTask theNDTask)
        {
            NDTask = theNDTask;
        }

        public NDTask NDTask { get; private set; }
    }

    /// <summary>
    /// Downloading is fixed at 0 and the rest follow in order, 1 to 6. Inserting or reordering
    /// members changes the numeric values of the later ones.
    /// </summary>
    public enum NDTaskStatus
    {
        /// <summary>
        /// 正在下载
        /// </summary>
        Downloading = 0,
        /// <summary>
        /// 下载完成
        /// </summary>
        Finished,
        /// <summary>
        /// 取消下载
        /// </summary>
        Canceled,
        /// <summary>
        /// 下载出错
        /// </summary>
        Error,
        /// <summary>
        /// 正在编辑
        /// </summary>
        Editing,
        /// <summary>
        /// 正在上传
        /// </summary>
        Uploading,
        /// <summary>
        /// 已创建
        /// </summary>
        Initialized
    }

    /// <summary>
    /// Event signature used for task notifications; the event arguments are of type
    /// NDTaskEventArgs.
    /// </summary>
    public delegate void NDTaskEventHandler(object sender, NDTaskEventArgs e);
}
