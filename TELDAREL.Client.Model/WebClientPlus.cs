using System;
using System.Net;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 扩展的WebClient类
    /// </summary>
    public class WebClientPlus : WebClient
    {
        /// <summary>
        /// 下载超时时间
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="timeout">下载超时时间</param>
        public WebClientPlus(int timeout)
        {
            // The value is in milliseconds, as WebRequest.Timeout expects, and -1 means no limit.
            this.Timeout = timeout;
        }

        /// <summary>
        /// 重载方法
        /// </summary>
        /// <param name="address">Web资源的URI</param>
        /// <returns>WebRequest</returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            // Applies to every request this client creates. A negative value other than -1 throws
            // here.
            webRequest.Timeout = this.Timeout;
            return webRequest;
        }

    }
}
