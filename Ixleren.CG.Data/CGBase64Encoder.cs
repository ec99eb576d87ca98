using System;
using System.Text;

namespace Ixleren.CG.Data
{
    public class CGBase64Encoder
    {
        /// <summary>
        /// 将字符串编码为 Base64
        /// </summary>
        /// <param name="plainText">要编码的字符串</param>
        /// <returns>Base64 字符串</returns>
        public static string Encode(string plainText)
        {
            // Null or empty input returns null rather than an empty string, so callers must handle
            // null.
            if (string.IsNullOrEmpty(plainText)) return null;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// 解码 Base64 字符串
        /// </summary>
        /// <param name="base64Text">Base64 字符串</param>
        /// <returns>解码后的字符串</returns>
        public static string Decode(string base64Text)
        {
            if (string.IsNullOrEmpty(base64Text)) return null;
            // Invalid Base64 throws FormatException. The bytes are read back as UTF-8 to match
            // Encode.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64Text));
        }
    }
}
