// Stand-in for the product's web server, which cannot be had here, on http://127.0.0.1:<port>/:
// - the certificate server: /ssl/localhost/info.jsp gives the certificate's version and the
//   addresses of IIS.pfx (a certificate for localhost made by openssl at start, in the legacy
//   PKCS#12 form that Mono loads) and of its password;
// - the document server: /files/<name> serves the documents of the given folder; /upload takes
//   an uploaded document (company, operator, file_no, access_token, version in the query),
//   stores it in that folder and answers the next version, or an error for a wrong access token.
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WebServer
{
    public class ProductWebServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly int certVersion;
        private readonly string documentDirectory;
        private readonly string accessToken;
        private readonly string certDirectory;

        public ProductWebServer(int port, int certVersion, string documentDirectory, string accessToken)
        {
            prefix = "http://127.0.0.1:" + port + "/";
            this.certVersion = certVersion;
            this.documentDirectory = documentDirectory;
            this.accessToken = accessToken;
            certDirectory = Path.Combine(Path.GetTempPath(), "webserver-cert-" + Guid.NewGuid().ToString("N"));
            CertPassword = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The password of the certificate that this server hands out.
        /// </summary>
        public string CertPassword { get; private set; }

        public void Start()
        {
            Directory.CreateDirectory(certDirectory);
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 3650 -subj /CN=localhost");
            OpenSsl("pkcs12 -export -legacy -in cert.pem -inkey key.pem -out IIS.pfx -passout pass:" + CertPassword);
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
            Directory.Delete(certDirectory, true);
        }

        private void OpenSsl(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = certDirectory, UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(startInfo))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + ": " + error);
                }
            }
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string document = path.StartsWith("/files/") ? DocumentPath(path.Substring("/files/".Length)) : null;
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
            try
            {
                if (path == "/ssl/localhost/info.jsp")
                {
                    JObject iis = new JObject { { "pfx", prefix + "ssl/localhost/IIS.pfx" }, { "pxf_password", prefix + "ssl/localhost/IIS.pfx_password" } };
                    Reply(context, 200, new JObject { { "ssl-version", certVersion }, { "IIS", iis } }.ToString());
                }
                else if (path == "/ssl/localhost/IIS.pfx")
                {
                    Reply(context, 200, File.ReadAllBytes(Path.Combine(certDirectory, "IIS.pfx")));
                }
                else if (path == "/ssl/localhost/IIS.pfx_password")
                {
                    Reply(context, 200, CertPassword);
                }
                else if (document != null && File.Exists(document))
                {
                    Reply(context, 200, File.ReadAllBytes(document));
                }
                else if (path == "/upload" && context.Request.HttpMethod == "POST")
                {
                    Upload(context);
                }
                else
                {
                    Reply(context, 404, "not found");
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, ex.Message);
            }
        }

        private string DocumentPath(string name)
        {
            return Path.Combine(documentDirectory, Path.GetFileName(Uri.UnescapeDataString(name)));
        }

        private void Upload(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (query["access_token"] != accessToken)
            {
                Reply(context, 200, new JObject { { "code", "error" }, { "msg", "access_token 无效" } }.ToString());
                return;
            }

            byte[] body;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memoryStream);
                body = memoryStream.ToArray();
            }
            // multipart/form-data: the part's headers end at the first empty line, its content at the closing boundary
            string boundary = "--" + context.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            string headers = Encoding.UTF8.GetString(body, 0, headersEnd);
            int start = headersEnd + 4;
            int end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n" + boundary), start);
            string fileName = headers.Split(new[] { "filename=\"" }, StringSplitOptions.None)[1].Split('"')[0];
            File.WriteAllBytes(DocumentPath(fileName), body.Skip(start).Take(end - start).ToArray());

            int version = int.Parse(query["version"]) + 1;
            Reply(context, 200, new JObject { { "code", "success" }, { "version", version.ToString() } }.ToString());
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            throw new InvalidDataException("malformed multipart body");
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Reply(HttpListenerContext context, int status, byte[] data)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
