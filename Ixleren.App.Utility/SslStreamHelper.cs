/*
 * Loops over SslStream.Read until count bytes have arrived or Read returns 0 at end of stream,
 * then returns the number of bytes actually written into buffer from offset on.
 */
namespace Ixleren.App.Utility
{
    public class SslStreamHelper
    {
        public static int Read(System.Net.Security.SslStream sslStream, byte[] buffer, int offset, int count)
        {
            int totalLen = 0;

            for (int i = 0; i < count; )
            {
                int nlen = sslStream.Read(buffer, offset, count - totalLen);
                if (nlen <= 0)    // 读取完成
                    break;
                totalLen += nlen;
                offset += nlen;  // 从实际读取到的字节数开始 
                i += nlen;       // 从实际读取到的字节数开始 
            }

            return totalLen;
        }
    }
}
