/*
 * Decides whether the current ASP.NET request comes from a mobile device by searching its
 * lowercased User-Agent for a list of device and browser tokens; a missing or empty User-Agent
 * also counts as mobile.
 */
using System;
using System.Web;
namespace Ixleren.App.Utility
{
    /// <summary>
    /// Http请求帮助类
    /// </summary>
    public class HttpRequestHelper
    {
        /// <summary>
        /// 手机端访问
        /// </summary>
        /// <returns></returns>
        public static bool IsWap()
        {
            // HttpContext.Current is null outside a request, and this line then throws
            // NullReferenceException.
            string strUserAgent = (HttpContext.Current.Request.UserAgent ?? "").ToLower().Trim();
            if (strUserAgent == "" || strUserAgent.IndexOf("mobile") != -1 || strUserAgent.IndexOf("mobi") != -1 || strUserAgent.IndexOf("nokia") != -1 ||
                strUserAgent.IndexOf("samsung") != -1 || strUserAgent.IndexOf("sonyericsson") != -1 || strUserAgent.IndexOf("mot") != -1 ||
                strUserAgent.IndexOf("blackberry") != -1 || strUserAgent.IndexOf("lg") != -1 || strUserAgent.IndexOf("htc") != -1 ||
                strUserAgent.IndexOf("j2me") != -1 || strUserAgent.IndexOf("ucweb") != -1 || strUserAgent.IndexOf("opera mini") != -1 ||
                strUserAgent.IndexOf("mobi") != -1)
            {
                return true;
            }
            return false;
        }
    }
}
