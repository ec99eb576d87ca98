using System.IO;
using System.Net;
using System.Text;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// HTTP请求帮助类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// 获取页面内容(UTF-8)
        /// </summary>
        public static string Get(string url)
        {
            using (WebClient webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                return webClient.DownloadString(url);
            }
        }

        /// <summary>
        /// 下载文件，目标目录不存在时创建
        /// </summary>
        public static void DownloadFile(string url, string filePath)
        {
            // GetFullPath resolves a relative name against the current directory, so a bare file
            // name still yields a directory. CreateDirectory does nothing when the directory
            // already exists.
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(directory);
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(url, filePath);
            }
        }
    }
}
