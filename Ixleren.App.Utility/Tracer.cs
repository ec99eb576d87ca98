using System.Diagnostics;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// 跟踪输出，写到 System.Diagnostics.Trace 的监听器
    /// </summary>
    public class Tracer
    {
        /// <summary>
        /// Trace calls compile away unless the TRACE symbol is defined for this assembly.
        /// </summary>
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void Write(string message)
        {
            Trace.Write(message);
        }
    }
}
