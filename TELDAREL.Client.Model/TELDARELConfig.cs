/*
 * Exposes the application's settings as static properties read through ConfigurationHelper.
 * Run-time adjustable values sit in static nullable or string fields: each getter reads
 * configuration once while its field is unset, then returns the field, so a setter's value wins
 * over the file for the rest of the process. Path settings are joined to the application's startup
 * folder on every access, and ports, version and URLs are read anew each time. Save copies the
 * run-time directory, days, certificate and auto-start values into the configuration file.
 */
using System;
using Ixleren.App.Utility;
using System.IO;
using System.Windows.Forms;
using System.Configuration;

namespace TELDAREL.Client.Model
{
    public class TELDARELConfig
    {
        /// <summary>
        /// For the two string fields, assigning null through a setter makes the next read go back
        /// to configuration; the int and bool setters take plain values, so once set those fields
        /// stay set for the process.
        /// </summary>
        private static int? certVersion;
        private static string certPassword;
        private static int? cacheDays;
        private static string cacheDirectory;
        private static bool? autoStart;
        private static bool? showWelcome;
        private static int? uploadTimeout;

        /// <summary>
        /// SSL证书路径
        /// </summary>
        public static string CertFilePath
        {
            get
            {
                var pathSetting = ConfigurationHelper.GetSetting("CertFilePath", "Cert/localhost.scanhost.example_ssl.pfx");
                // Recomputed on every access; Path.Combine returns a rooted setting unchanged and
                // joins a relative one, so Images/loading.gif-style values end up under
                // Application.StartupPath.
                return System.IO.Path.Combine(Application.StartupPath, pathSetting);
            }
        }

        /// <summary>
        /// SSL证书密码
        /// </summary>
        public static string CertPassword
        {
            get
            {
                // Read from configuration only on first access, so a password set by CertManager
                // is the one that the wss server uses.
                if (certPassword == null)
                {
                    certPassword = ConfigurationHelper.GetSetting("CertPassword", "<cert-password>");
                }
                return certPassword;
            }
            set
            {
                // The getter reloads only on null, so an empty string set here is kept and
                // returned as is.
                certPassword = value;
            }
        }

        /// <summary>
        /// SSL证书版本
        /// </summary>
        public static int CertVersion
        {
            get
            {
                // Once loaded, later edits to the configuration file are not seen by this process
                // unless the field is set again.
                if (!certVersion.HasValue)
                {
                    certVersion = ConfigurationHelper.GetIntSetting("CertVersion", 1);
                }
                return certVersion.Value;
            }
            set
            {
                certVersion = value;
            }
        }

        /// <summary>
        /// WSS通讯端口
        /// </summary>
        public static int WebSocketServerPort
        {
            // Not cached and without a setter, so each read calls the helper again and the port
            // can only change through configuration.
            get
            {
                //扫描服务端口
                return ConfigurationHelper.GetIntSetting("WebSocketServerPort", 38580);
            }
        }

        /// <summary>
        /// WSS的备用端口
        /// </summary>
        public static int BackupWebSocketServerPort
        {
            get
            {
                //扫描服务端口
                return ConfigurationHelper.GetIntSetting("BackupWebSocketServerPort", 38581);
            }
        }

        /// <summary>
        /// WS普通通讯端口
        /// </summary>
        public static int WebSocketServerPortWS
        {
            get
            {
                //扫描服务端口
                return ConfigurationHelper.GetIntSetting("WebSocketServerPortWS", 38582);
            }
        }

        /// <summary>
        /// WS的备用WS通讯端口
        /// </summary>
        public static int BackupWebSocketServerPortWS
        {
            get
            {
                //扫描服务端口
                return ConfigurationHelper.GetIntSetting("BackupWebSocketServerPortWS", 38583);
            }
        }

        public static string Version
        {
            get
            {
                return ConfigurationHelper.GetSetting("Version", "2");
            }
        }

        /// <summary>
        /// 缓存文件目录
        /// </summary>
        public static string CacheDirectory
        {
            get
            {
                // Unlike the password getter this also treats an empty string as unset, so setting
                // "" makes the next read rebuild the path, e.g. the setting Cache gives
                // StartupPath joined with Cache.
                if (string.IsNullOrEmpty(cacheDirectory))
                {
                    var cachePath = ConfigurationHelper.GetSetting("CacheDirectory", "Cache");
                    cacheDirectory = System.IO.Path.Combine(Application.StartupPath, cachePath);
                }
                return cacheDirectory;
            }
            set
            {
                cacheDirectory = value;
            }
        }

        /// <summary>
        /// 缓存天数
        /// </summary>
        public static int CacheDays
        {
            get
            {
                if (!cacheDays.HasValue)
                {
                    cacheDays = ConfigurationHelper.GetIntSetting("CacheDays", 30);
                }
                return cacheDays.Value;
            }
            set
            {
                cacheDays = value;
            }
        }

        /// <summary>
        /// 缓存索引文件路径
        /// </summary>
        public static string CacheFilesPath
        {
            get
            {
                var pathSetting = ConfigurationHelper.GetSetting("CacheFilesPath", "CacheFiles.json");
                return System.IO.Path.Combine(Application.StartupPath, pathSetting);
            }
        }

        /// <summary>
        /// 证书信息地址
        /// </summary>
        public static string CertInfoUrl
        {
            get
            {
                return ConfigurationHelper.GetSetting("CertInfoUrl", "https://resource.scanhost.example/ssl/localhost/info.jsp");
            }
        }

        public static bool AutoStart
        {
            get
            {
                if (!autoStart.HasValue)
                {
                    autoStart = ConfigurationHelper.GetBoolSetting("AutoStart", true);
                }
                return autoStart.Value;
            }
            set
            {
                autoStart = value;
            }
        }


        public static bool ShowWelcome
        {
            get
            {
                if (!showWelcome.HasValue)
                {
                    showWelcome = ConfigurationHelper.GetBoolSetting("ShowWelcome", true);
                }
                return showWelcome.Value;
            }
            // The value lives only in the static field; Save does not write ShowWelcome, so it is
            // read from configuration again on the next start.
            set
            {
                showWelcome = value;
            }
        }

        /// <summary>
        /// loading.gif文件路径
        /// </summary>
        public static string LoadingGifFilePath
        {
            get
            {
                var pathSetting = ConfigurationHelper.GetSetting("LoadingGifFilePath", "Images/loading.gif");
                return System.IO.Path.Combine(Application.StartupPath, pathSetting);
            }
        }

        /// <summary>
        /// 上传之前判断后台程序是否还在运行的超时时间
        /// </summary>
        public static int UploadTimeout {
            get {
                if (!uploadTimeout.HasValue)
                {
                    uploadTimeout = ConfigurationHelper.GetIntSetting("UploadTimeout", 2147483);
                }
                return uploadTimeout.Value;
            }
            // As with ShowWelcome, Save does not write this value, so a set timeout lasts only for
            // the current process.
            set {
                uploadTimeout = value;
            }
        }

        /// <summary>
        /// Writes the directory, days, certificate version, password and auto-start values back to
        /// the executable's configuration file; values never read or set are written as configured.
        /// </summary>
        public static void Save()
        {
            // ConfigurationUserLevel.None opens the configuration file beside the executable
            // rather than a per-user file.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // The getter returns the combined full path, not the relative setting, so after Save
            // the file holds a path rooted at the startup folder, which Path.Combine then keeps
            // unchanged on later reads.
            ConfigurationHelper.SetSetting(config, "CacheDirectory", CacheDirectory);
            // Numbers and booleans are stored via ToString, so days are written as digits such as
            // 30 and AutoStart as True or False.
            ConfigurationHelper.SetSetting(config, "CacheDays", CacheDays.ToString());
            ConfigurationHelper.SetSetting(config, "CertVersion", CertVersion.ToString());
            ConfigurationHelper.SetSetting(config, "CertPassword", CertPassword);
            ConfigurationHelper.SetSetting(config, "AutoStart", AutoStart.ToString());
            // Nothing reaches disk until this call; the static fields are left as they are, so
            // in-memory values do not change.
            config.Save();
        }
    }
}
