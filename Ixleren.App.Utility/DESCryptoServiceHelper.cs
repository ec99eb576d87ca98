/*
 * Turns text into an uppercase hex string by DES-encrypting its UTF-16 bytes with the key and IV
 * held in the two static arrays, and Decrypt reverses it. Both methods run the bytes through a
 * CryptoStream in write mode over a MemoryStream and read the buffer only after FlushFinalBlock.
 * Null and empty strings are returned as they are without touching the cipher.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// DES加密字符串
    /// </summary>
    public class DESCryptoServiceHelper
    {
        /// <summary>
        /// 密码解密所需Key
        /// </summary>
        private static byte[] desKey = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        /// <summary>
        /// 密码解密所需IV
        /// </summary>
        private static byte[] desIV = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 };

        /// <summary>
        /// 加密密码
        /// </summary>
        /// <param name="plainText">密码明文</param>
        /// <returns>密码密文</returns>
        public static string Encrypt(string plainText)
        {
            if (plainText == null)
                return null;
            if (plainText == string.Empty)
                return string.Empty;
            // Encoding.Unicode is UTF-16 little-endian, two bytes per char, so "ab" gives 4 bytes;
            // Decrypt must decode with the same encoding to get the text back.
            byte[] plainTextByte = Encoding.Unicode.GetBytes(plainText);
            MemoryStream memoryStream = new System.IO.MemoryStream();
            DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoServiceProvider.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
            cryptoStream.Write(plainTextByte, 0, plainTextByte.Length);
            // FlushFinalBlock pads and emits the last block; without it memoryStream would miss
            // the final 8 bytes. With the provider's default PKCS7 padding the 4 bytes of "ab"
            // become one 8-byte block.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextByte = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            StringBuilder ret = new StringBuilder();
            for (int i = 0; i < cipherTextByte.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, so that 8-byte block yields 16
                // characters.
                ret.Append(string.Format("{0:X2}", cipherTextByte[i]));
            }
            return ret.ToString();
        }

        /// <summary>
        /// 解密密码DecryptPassword
        /// </summary>
        /// <param name="encryptText">密码密文</param>
        /// <returns>密码明文</returns>
        public static string Decrypt(string encryptText)
        {
            if (encryptText == null)
                return null;
            if (encryptText == string.Empty)
                return string.Empty;
            // Two hex characters per byte; an odd last character is dropped by the integer
            // division, and a non-hex pair makes Byte.Parse throw.
            byte[] cipherTextByte = new byte[encryptText.Length / 2];
            for (int i = 0; i < cipherTextByte.Length; i++)
            {
                cipherTextByte[i] = Byte.Parse(encryptText.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            MemoryStream memoryStream = new System.IO.MemoryStream();
            DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoServiceProvider.CreateDecryptor(desKey, desIV), CryptoStreamMode.Write);
            cryptoStream.Write(cipherTextByte, 0, cipherTextByte.Length);
            // Removes the padding; text not produced by Encrypt can throw CryptographicException
            // here.
            cryptoStream.FlushFinalBlock();
            byte[] plainTextByte = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Encoding.Unicode.GetString(plainTextByte);
        }
    }




}
