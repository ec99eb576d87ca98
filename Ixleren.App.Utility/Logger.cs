/*
 * Appends text to a log file whose path is worked out again on every write. LogFilePath takes the
 * logFilePath setting or RootPath\Log\log.txt, inserts the current time formatted by the suffix
 * before the extension, giving one file per day by default, and replaces {{Startup}} with the
 * executable's folder. WriteLine and Write first check the logEnabled setting, then write under a
 * lock on the Logger type and send any exception raised while writing to Debug output.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Web;
using System.Configuration;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// 一个简单的日志类
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// RootPath is read once, when the type is first used, so the default path depends on
        /// whether an HttpContext existed at that moment.
        /// </summary>
        private static readonly string defaultLogFilePath = RootPath + "\\Log\\log.txt";
        private static readonly string defaultLogFileSuffix = "yyyy-MM-dd";
        /// <summary>
        /// A non-null value overrides the logFileSuffix setting; it is a DateTime format string.
        /// </summary>
        public static string LogFileSuffix = null;
        private static bool LogEnabled
        {
            get
            {
                string logEnabled = ConfigurationManager.AppSettings["logEnabled"];
                if (string.IsNullOrEmpty(logEnabled))
                    return true;
                // Only "true" or "false" in any case parse; other text throws FormatException,
                // which escapes WriteLine and Write because this check runs before their try.
                return Convert.ToBoolean(logEnabled);
            }
        }
        /// <summary>
        /// 获取文件路径,支持特殊变量{{Startup}}
        /// </summary>
        private static string LogFilePath
        {
            get
            {
                string logFilePath = ConfigurationManager.AppSettings["logFilePath"];
                if (string.IsNullOrEmpty(logFilePath))
                    logFilePath = defaultLogFilePath;
                string suffix = LogFileSuffix ?? ConfigurationManager.AppSettings["logFileSuffix"] ?? defaultLogFileSuffix;
                if (suffix != null)
                {
                    string extension = Path.GetExtension(logFilePath);
                    // The ?? chain ends with a non-null default, so this always runs:
                    // ...\Log\log.txt becomes ...\Log\log plus the formatted date plus .txt, and a
                    // new file starts when the date changes.
                    logFilePath = logFilePath.Substring(0, logFilePath.Length - extension.Length) + DateTime.Now.ToString(suffix) + extension;
                }
                //替换路径中的特殊变量
                if (logFilePath.Contains("{{Startup}}"))
                {
                    logFilePath = logFilePath.Replace("{{Startup}}", System.Windows.Forms.Application.StartupPath);
                }
                return logFilePath;
            }
        }

        /// <summary>
        /// 应用程序根目录
        /// </summary>
        private static string RootPath
        {
            get
            {
                if (HttpContext.Current == null)
                    return ConfigurationHelper.GetSetting("RootPath", System.Windows.Forms.Application.StartupPath);
                else
                {
                    return System.Web.HttpContext.Current.Server.MapPath("~");
                }
            }
        }


        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        public static void WriteLine(string message)
        {
            //是否进行日志记录
            if (!LogEnabled)
                return;
            lock (typeof(Logger))
            {
                try
                {
                    string path = Path.GetDirectoryName(LogFilePath);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    using (System.IO.StreamWriter logWriter = new StreamWriter(LogFilePath, true, Encoding.UTF8))
                    {
                        logWriter.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "]");
                        logWriter.WriteLine(message);
                        logWriter.Close();
                    }
                }
                catch(Exception ex) {
                    Debug.Write(ex.Message);
                }
            }
            
        }

        /// <summary>
        /// Writes the message with no timestamp header or line break, so it continues the current
        /// entry.
        /// </summary>
        public static void Write(string message) {
            if (!LogEnabled)
                return;
            lock (typeof(Logger))
            {
                try
                {
                    string path = Path.GetDirectoryName(LogFilePath);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    using (System.IO.StreamWriter logWriter = new StreamWriter(LogFilePath, true, Encoding.UTF8))
                    {
                        logWriter.Write(message);
                    }

                }
                catch (Exception ex)
                {
                    Debug.Write(ex.Message);
                }
            }
        }
    }
}
