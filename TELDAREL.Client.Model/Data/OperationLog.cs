using Ixleren.CG.Data;

namespace TELDAREL.Client.Data
{
    /// <summary>
    /// 操作日志，对应表 OperationLog（见 OperationLog.sql）
    /// </summary>
    public class OperationLog : DataEntity
    {
        public long ID { get; set; }
        public string FileNo { get; set; }
        public string FileName { get; set; }
        public string Version { get; set; }
        public string Md5 { get; set; }
        public string Company { get; set; }
        public string CompanyName { get; set; }
        public string Operator { get; set; }
        public string OperatorName { get; set; }
        /// <summary>
        /// The time fields are plain strings; this type enforces no format and parses nothing.
        /// </summary>
        public string CreateTime { get; set; }
        public string DownloadTime { get; set; }
        public string CacheFilePath { get; set; }
        public string OpenTime { get; set; }
        public string UploadTime { get; set; }
        public string NewMd5 { get; set; }
        public string ErrorMessage { get; set; }
    }
}
