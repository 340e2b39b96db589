// Stand-in for the Suave web server library: serves a web part over HttpListener on one address
// and port until the configuration's cancellation token is cancelled.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Suave.Http;
using WebPart = Microsoft.FSharp.Core.FSharpFunc<Suave.Http.HttpContext, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpOption<Suave.Http.HttpContext>>>;

namespace Suave
{
    public sealed class SuaveConfig
    {
        /// <summary>
        /// The real Suave SuaveConfig is an F# record with many fields, such as a list of bindings,
        /// an error handler and buffer sizes; this stub keeps only one address, one port and the
        /// token.
        /// </summary>
        public SuaveConfig(IPAddress address, ushort port, CancellationToken cancellationToken)
        {
            this.address = address;
            this.port = port;
            this.cancellationToken = cancellationToken;
        }

        public IPAddress address { get; }
        public ushort port { get; }
        public CancellationToken cancellationToken { get; }
    }

    public static class Web
    {
        /// <summary>
        /// Listens on http://address:port/ as soon as it is called; the returned async serves requests
        /// until the token is cancelled. A request the web part does not handle gets 404.
        /// </summary>
        public static FSharpAsync<Unit> startWebServerAsync(SuaveConfig config, WebPart app)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + config.address + ":" + config.port + "/");
            listener.Start();
            config.cancellationToken.Register(() => { try { listener.Close(); } catch (ObjectDisposedException) { } });
            // Real Suave returns a pair of asyncs, one that reports the started listeners and one
            // that serves; this stub returns only the serving async.
            return FSharpAsync.AwaitTask(Task.Run(() =>
            {
                while (!config.cancellationToken.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) when (config.cancellationToken.IsCancellationRequested || !listener.IsListening) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context, app));
                }
            }));
        }

        private static void Serve(HttpListenerContext context, WebPart app)
        {
            try
            {
                var request = new HttpRequest(context.Request.Url.AbsolutePath, context.Request.Url.Query.TrimStart('?'));
                FSharpOption<HttpContext> result = FSharpAsync.RunSynchronously(app.Invoke(new HttpContext(request, null)), null, null);
                HttpResult response = result?.Value.response ?? new HttpResult(404, System.Text.Encoding.UTF8.GetBytes("Not found"), "text/plain");
                context.Response.StatusCode = response.status;
                context.Response.ContentType = response.contentType;
                context.Response.OutputStream.Write(response.content, 0, response.content.Length);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
