// Stand-in for the eSupport catalog, download, settings and remote-log server: serves the files of a
// folder over HTTP on 127.0.0.1 (GET and HEAD, with Content-Length and Last-Modified; the query string is
// ignored, so "Drivers/abc.gz?app=SA" is the file Drivers/abc.gz) and records the forms POSTed to it (the
// remote log). The eSupport settings point at it: DorreRaConfig.Url, DorreRaConfig.Post and
// DorreRaConfig.DriversDownloadLocation = http://127.0.0.1:<port>/...
// As a program: CatalogServer.exe <folder> [port]; it prints each POST and stops on Enter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CatalogServer
{
    public sealed class CatalogServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();
        private readonly Thread loop;

        /// <summary>Serves root on the given port of 127.0.0.1, or on a free one when port is 0.</summary>
        public CatalogServer(string root, int port = 0)
        {
            Root = Path.GetFullPath(root);
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true, Name = "CatalogServer" };
            loop.Start();
        }

        public string Root { get; }

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>Bytes a second sent for each download; 0 sends at full speed.</summary>
        public int BytesPerSecond { get; set; }

        /// <summary>Raised for each form POSTed: the request path under "path", then the form fields.</summary>
        public event Action<Dictionary<string, string>> Posted;

        public List<Dictionary<string, string>> Posts
        {
            get { lock (posts) return new List<Dictionary<string, string>>(posts); }
        }

        /// <summary>Waits until a POST matches, up to timeout; true when one did.</summary>
        public bool WaitForPost(Func<Dictionary<string, string>, bool> match, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (posts)
            {
                while (!posts.Exists(p => match(p)))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(posts, left);
                }
                return true;
            }
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CatalogServer <folder> [port]");
                Environment.Exit(2);
            }
            using (CatalogServer server = new CatalogServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                server.Posted += form => Console.WriteLine("POST " + string.Join("&", form));
                Console.WriteLine("Serving {0} at {1}", server.Root, server.BaseUrl);
                Console.ReadLine();
            }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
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
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (context.Request.HttpMethod == "POST")
                    Record(context.Request);
                else
                    Serve(context.Request, response);
            }
            catch (Exception)
            {
                // The client went away (cancelled or paused download).
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string relative = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(Root, relative));
            if (!path.StartsWith(Root, StringComparison.Ordinal) || !File.Exists(path))
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            response.Headers.Set(HttpResponseHeader.LastModified, File.GetLastWriteTimeUtc(path).ToString("R"));
            byte[] content = File.ReadAllBytes(path);
            response.ContentLength64 = content.Length;
            if (request.HttpMethod == "HEAD")
                return;

            int chunk = BytesPerSecond > 0 ? Math.Max(BytesPerSecond / 10, 1) : content.Length;
            for (int offset = 0; offset < content.Length; offset += chunk)
            {
                response.OutputStream.Write(content, offset, Math.Min(chunk, content.Length - offset));
                response.OutputStream.Flush();
                if (BytesPerSecond > 0)
                    Thread.Sleep(100);
            }
        }

        private void Record(HttpListenerRequest request)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Dictionary<string, string> form = new Dictionary<string, string> { { "path", request.Url.AbsolutePath } };
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                form[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : string.Empty;
            }
            lock (posts)
            {
                posts.Add(form);
                Monitor.PulseAll(posts);
            }
            Posted?.Invoke(form);
        }

        private static string Unescape(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
