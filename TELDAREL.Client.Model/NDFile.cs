using System;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 缓存的文档
    /// </summary>
    public class NDFile
    {
        public string No { get; set; }

        /// <summary>
        /// 文件名（含扩展名）
        /// </summary>
        public string Name { get; set; }

        public string Version { get; set; }

        public string MD5 { get; set; }

        public string Company { get; set; }

        public string CompanyName { get; set; }

        public string Operator { get; set; }

        public string OperatorName { get; set; }

        public string AccessToken { get; set; }

        public string UploadUrl { get; set; }

        /// <summary>
        /// 缓存目录下的相对路径
        /// </summary>
        public string CacheFilePath { get; set; }

        /// <summary>
        /// NDFileManager.Monitor removes the entry and its file CacheDays after this time.
        /// </summary>
        public DateTime DownloadTime { get; set; }

        /// <summary>
        /// 缓存文件的完整路径，与下载时的路径相同
        /// </summary>
        internal string AbsoluteCacheFilePath
        {
            get
            {
                // Joined with "/" with no checks. For example, CacheDirectory "C:/cache" and
                // "<stamp>/a.docx" give "C:/cache/<stamp>/a.docx".
                return TELDARELConfig.CacheDirectory + "/" + CacheFilePath;
            }
        }
    }
}
