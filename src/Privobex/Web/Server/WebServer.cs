using System;
using System.IO;
using System.Net;
using System.Web;

namespace Privobex.Web.Server
{
    /// <summary>
    /// Serves the files of a folder on the prefixes of a <see cref="WebServerConfiguration"/>.
    /// </summary>
    public sealed class WebServer
    {
        private static readonly string[] defaultPages = { "default.htm", "default.html", "index.htm", "index.html" };

        private readonly WebServerConfiguration configuration;
        private HttpListener listener;

        /// <summary>
        /// Keeps a copy of the configuration, so later changes to it don't reach the server.
        /// </summary>
        public WebServer(WebServerConfiguration configuration)
        {
            this.configuration = configuration.Clone();
        }

        private string VirtualPath
        {
            get { return (this.configuration.VirtualPath ?? string.Empty).Trim('/'); }
        }

        public void Start()
        {
            this.listener = new HttpListener();
            this.listener.AuthenticationSchemes = this.configuration.OnSelectAuthenticationScheme();
            foreach (var prefix in this.configuration.Prefixes)
                this.listener.Prefixes.Add(prefix + (this.VirtualPath.Length > 0 ? this.VirtualPath + "/" : string.Empty));

            this.listener.Start();
            this.listener.BeginGetContext(this.Accept, this.listener);
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Accept(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(this.Accept, listener);
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The listener was stopped.
                return;
            }

            using (var response = context.Response)
            {
                string file = this.FindFile(context.Request.Url);
                if (file == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                response.ContentType = MimeMapping.GetMimeMapping(file);
                byte[] content = File.ReadAllBytes(file);
                response.ContentLength64 = content.Length;
                response.OutputStream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// The file under PhysicalPath that the URL names, or a folder's default page; null when
        /// there is none.
        /// </summary>
        private string FindFile(Uri url)
        {
            string path = Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/');
            path = path.Length > this.VirtualPath.Length ? path.Substring(this.VirtualPath.Length).TrimStart('/') : string.Empty;

            // The separator ends the root, so that a sibling folder whose name starts alike is outside it.
            string root = Path.GetFullPath(this.configuration.PhysicalPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, path));
            if (!full.StartsWith(root, StringComparison.Ordinal))
                return null;
            if (File.Exists(full))
                return full;
            if (!Directory.Exists(full) || !this.configuration.UseDefaultPages)
                return null;

            foreach (string page in defaultPages)
            {
                if (File.Exists(Path.Combine(full, page)))
                    return Path.Combine(full, page);
            }
            return null;
        }
    }
}
