/*
 * Writes and expires browser cookies through the current HttpContext. Add sends a cookie expiring
 * at DateTime.MaxValue so that it persists. Remove resends a requested cookie with its expiry set
 * to now, so the browser discards it.
 */
using System;
using System.Web;

namespace Ixleren.App.Utility
{
    public class HttpCookieHelper
    {
        public static void Add(string name, string value)
        {
            HttpCookie theHttpCookie = new HttpCookie(name, value);
            theHttpCookie.Expires = DateTime.MaxValue;
            HttpContext.Current.Response.Cookies.Add(theHttpCookie);
        }
        public static void Remove(string name)
        {
            if (HttpContext.Current.Request.Cookies[name] == null) { return; }
            HttpCookie theHttpCookie = HttpContext.Current.Request.Cookies[name];
            theHttpCookie.Expires = DateTime.Now;
            HttpContext.Current.Response.AppendCookie(theHttpCookie);
        }
    }
}
