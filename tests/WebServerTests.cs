/*
 * Runs WebServer against a temp folder holding a.txt and sub/index.html under the virtual path
 * /files, fetching over HTTP on a free loopback port. One test covers files, default pages, 404s
 * and how a server treats configuration changed after it was built; the other checks that a
 * subscriber's authentication scheme reaches the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Privobex.Web.Server;
using Xunit;

namespace Privobex.Tests
{
    public class WebServerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly WebServerConfiguration configuration = new WebServerConfiguration { VirtualPath = "/files", };
        private readonly HttpClient client = new HttpClient();
        private readonly string address;

        public WebServerTests()
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "sub"));
            File.WriteAllText(Path.Combine(this.folder, "a.txt"), "file");
            File.WriteAllText(Path.Combine(this.folder, "sub", "index.html"), "page");
            this.configuration.PhysicalPath = this.folder;

            // Binding port 0 lets the system pick a free port, which is read and released for the
            // server; another process could still take it before the server starts.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.configuration.Prefixes.Add("localhost", port);
            // The trailing slash matches the /files/ prefix that WebServer builds from
            // VirtualPath.
            this.address = "http://localhost:" + port + "/files/";
        }

        public void Dispose()
        {
            this.client.Dispose();
            Directory.Delete(this.folder, true);
        }

        private HttpResponseMessage Get(string path)
        {
            // Blocks on the task with Result, so the test methods stay synchronous.
            return this.client.GetAsync(this.address + path).Result;
        }

        [Fact]
        public void ServesFilesAndDefaultPagesUnderTheVirtualPath()
        {
            var server = new WebServer(this.configuration);
            // Changed after construction, so the first server keeps default pages on and still
            // answers sub/ with index.html.
            this.configuration.UseDefaultPages = false;
            server.Start();
            try
            {
                var file = this.Get("a.txt");
                Assert.Equal("file", file.Content.ReadAsStringAsync().Result);
                Assert.Equal("text/plain", file.Content.Headers.ContentType.MediaType);
                Assert.Equal("page", this.Get("sub/").Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.NotFound, this.Get("missing.txt").StatusCode);
            }
            finally
            {
                server.Stop();
            }

            // A new server takes the changed setting, so the same folder request now finds no file
            // and gets 404.
            server = new WebServer(this.configuration);
            server.Start();
            try
            {
                Assert.Equal(HttpStatusCode.NotFound, this.Get("sub/").StatusCode);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UsesTheSchemeThatASubscriberPicks()
        {
            this.configuration.SelectAuthenticationScheme += (sender, e) => e.AuthenticationScheme = AuthenticationSchemes.Basic;
            var server = new WebServer(this.configuration);
            server.Start();
            try
            {
                // Without credentials the listener answers 401; any Basic credentials then pass,
                // since WebServer never inspects the user.
                Assert.Equal(HttpStatusCode.Unauthorized, this.Get("a.txt").StatusCode);
                this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")));
                Assert.Equal(HttpStatusCode.OK, this.Get("a.txt").StatusCode);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
