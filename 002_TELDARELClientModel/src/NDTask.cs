namespace TELDAREL.Client.Model
{
    /// <summary>
    /// Downloading is fixed at 0 and the rest follow in order, 1 to 5. Inserting or reordering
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
        Uploading
    }

    /// <summary>
    /// Event signature used for task notifications; the event arguments are of type
    /// NDTaskEventArgs.
    /// </summary>
    public delegate void NDTaskEventHandler(object sender, NDTaskEventArgs e);
}
