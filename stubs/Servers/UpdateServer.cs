// Stands in for the update server (the CDN that publishes Jalvorix Studio's version_manifest.json and installers):
// serves the files of a folder it is given over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs.Servers
{
    /// <summary>
    /// Answers only GET requests for existing files inside the folder, resolving the unescaped
    /// request path to a full path first, and gives 404 for anything else. Each request is served
    /// on its own task; JSON files are typed application/json and all others
    /// application/octet-stream.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public Uri BaseUri => new Uri($"http://127.0.0.1:{Port}/");

        /// <param name="folder">The folder whose files are served, e.g. version_manifest.json and the installers.</param>
        /// <param name="port">The port on 127.0.0.1; 0 takes a free one.</param>
        public UpdateServer(string folder, int port = 0)
        {
            _folder = Path.GetFullPath(folder);
            Port = port == 0 ? GetFreePort() : port;
            _listener.Prefixes.Add(BaseUri.ToString());
        }

        public static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public UpdateServer Start()
        {
            _listener.Start();
            Task.Run(ServeAsync);
            return this;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                string path = Path.GetFullPath(Path.Combine(_folder, relativePath));
                bool inFolder = path.StartsWith(_folder + Path.DirectorySeparatorChar, StringComparison.Ordinal);
                if (context.Request.HttpMethod != "GET" || !inFolder || !File.Exists(path))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                await using FileStream file = File.OpenRead(path);
                response.ContentType = path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream";
                response.ContentLength64 = file.Length;
                await file.CopyToAsync(response.OutputStream);
            }
            catch (HttpListenerException)
            {
                // the client went away
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
