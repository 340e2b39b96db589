// Stand-in for the remote telemetry endpoints that the native telemetry library talks to (the
// stream and object-store upload services, the out-of-band GET and the throttle configuration
// host): an HttpListener on 127.0.0.1, on the port its caller chooses, that keeps every request it
// is sent and serves the documents its caller gives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace TelemetryServer
{
    public sealed class Request
    {
        public string Method;
        public string Path;
        public string Query;
        public byte[] Body;
        public string Text => Encoding.UTF8.GetString(Body);
    }

    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<Request> requests = new List<Request>();
        readonly Dictionary<string, Tuple<string, string>> documents = new Dictionary<string, Tuple<string, string>>();

        public Server(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        /// <summary>When set, uploads (POST) are answered 503 and not kept.</summary>
        public bool RefuseUploads { get; set; }

        public List<Request> Requests { get { lock (requests) return requests.ToList(); } }

        /// <summary>GET on this path answers the text with this ETag (304 when the client has it).</summary>
        public void Serve(string path, string text, string etag)
        {
            lock (documents) documents["/" + path.TrimStart('/')] = Tuple.Create(text, etag);
        }

        /// <summary>Waits until the server holds a request that matches, or the timeout passes.</summary>
        public List<Request> WaitFor(Func<List<Request>, bool> done, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (requests)
            {
                while (!done(requests) && DateTime.UtcNow < end) Monitor.Wait(requests, TimeSpan.FromMilliseconds(100));
                return requests.ToList();
            }
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(c); }
                catch (Exception) { c.Response.Abort(); }
            }
        }

        void Answer(HttpListenerContext c)
        {
            var body = new MemoryStream();
            c.Request.InputStream.CopyTo(body);
            var r = new Request { Method = c.Request.HttpMethod, Path = c.Request.Url.AbsolutePath, Query = c.Request.Url.Query, Body = body.ToArray() };
            int status = 200;
            string text = "";
            if (r.Method == "GET")
            {
                Tuple<string, string> doc;
                lock (documents) documents.TryGetValue(r.Path, out doc);
                if (doc != null && doc.Item2 != null && c.Request.Headers["If-None-Match"] == doc.Item2) status = 304;
                else if (doc != null) { text = doc.Item1; if (doc.Item2 != null) c.Response.Headers["ETag"] = doc.Item2; }
            }
            else if (RefuseUploads) status = 503;
            if (status != 503)
                lock (requests) { requests.Add(r); Monitor.PulseAll(requests); }
            c.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(text);
            if (status != 304) c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
