/*
 * Converts strings to and from Base64 through their UTF-8 bytes, and returns null in both
 * directions for null or empty input.
 */
using System;
using System.Text;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// Base64编码/解码
    /// </summary>
    public class Base64Encoder
    {
        /// <summary>
        /// 编码
        /// </summary>
        public static string Encode(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return null;
            }
            else
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// 解码
        /// </summary>
        public static string Decode(string base64Text)
        {
            // Input that is not valid Base64 makes FromBase64String throw FormatException, and it
            // is not caught here.
            if (string.IsNullOrEmpty(base64Text))
            {
                return null;
            }
            else
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64Text));
        }
    }
}
