/*
 * Checks a remote certificate info document and, when its ssl-version differs from the stored
 * version, downloads the new certificate and updates the stored password and version. CheckCert is
 * the entry point: it fetches and parses the JSON, then calls UpdateCert to download the file next
 * to the current one with a .new suffix. UpdateConfiguration then fetches the password, copies the
 * .new file over the current certificate and saves the config. Both helpers read their URLs from
 * the IIS object of the same JSON, and any exception along the way is logged and swallowed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixleren.App.Utility;
using System;
using System.IO;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 类名：CertManager 
    /// </summary>
    public class CertManager
    {
        #region 单例相关

        private static CertManager instance;

        public static CertManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CertManager();
                }
                return instance;
            }
        }

        private CertManager()
        {
        }

        #endregion

        public void CheckCert()
        {
            try
            {
                Tracer.WriteLine("正在检查证书...");
                string ret = HttpHelper.Get(TELDARELConfig.CertInfoUrl);
                JObject jCertInfo = (JObject)JsonConvert.DeserializeObject(ret);
                int certVersion = (int)jCertInfo.GetValue("ssl-version");

                // Any difference counts as new, including a lower remote version; only an equal
                // version skips the update.
                if (certVersion == TELDARELConfig.CertVersion)
                {
                    Tracer.WriteLine("没有新证书");
                }
                else
                {
                    Tracer.WriteLine("有新证书");
                    // The order matters, because UpdateConfiguration copies the .new file that
                    // UpdateCert has just downloaded.
                    UpdateCert(jCertInfo);
                    UpdateConfiguration(jCertInfo);
                }

            }
            catch (Exception ex)
            {
                // Failures such as an unreachable URL, JSON that is not an object, or a missing
                // IIS key end up here and are not rethrown.
                Tracer.WriteLine("检查证书失败：" + ex.StackTrace);
            }
        }

        private void UpdateConfiguration(JObject jCertInfo)
        {
            JObject iisInfo = jCertInfo.GetValue("IIS") as JObject;
            string url = (string)iisInfo.GetValue("pxf_password");

            Tracer.WriteLine("正在获取新证书密码...");
            string certPassword = HttpHelper.Get(url).Trim();
            Tracer.WriteLine("获取新证书密码完成");
            // 取得密码后才替换证书，获取密码失败时保留原证书和密码
            File.Copy(TELDARELConfig.CertFilePath + ".new", TELDARELConfig.CertFilePath, true);
            File.Delete(TELDARELConfig.CertFilePath + ".new");

            TELDARELConfig.CertPassword = certPassword;  
            TELDARELConfig.CertVersion = (int)jCertInfo.GetValue("ssl-version");
            TELDARELConfig.Save();
            Tracer.WriteLine("更新配置完成");
        }

        private void UpdateCert(JObject jCertInfo)
        {
            JObject iisInfo = jCertInfo.GetValue("IIS") as JObject;
            string url = (string)iisInfo.GetValue("pfx");

            Tracer.WriteLine("正在下载新证书...");
            HttpHelper.DownloadFile(url, TELDARELConfig.CertFilePath + ".new");
            Tracer.WriteLine("下载新证书完成");
        }
    }
}
