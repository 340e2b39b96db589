// Stand-in for OWIN/Katana self-hosting: WebApp.Start<TStartup> builds the startup class, lets its
// Configuration(IAppBuilder) register a request handler with app.Run, and serves that handler over an
// HttpListener on the start options' addresses. The appSettings key OwinHostName (e.g. 127.0.0.1), when
// set, replaces a wildcard host ("+" or "*") of those addresses, so a try can bind the loopback only.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions()
        {
        }

        public StartOptions(string url)
        {
            Urls.Add(url);
        }

        public IList<string> Urls { get; } = new List<string>();

        public int? Port { get; set; }

        public string ServerFactory { get; set; }
    }

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            var app = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            MethodInfo configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) });
            if (configuration == null)
            {
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration");
            }
            configuration.Invoke(startup, new object[] { app });
            return new ListenerHost(options, app.Handler);
        }
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public Func<IOwinContext, Task> Handler { get; private set; }

        public void SetHandler(Func<IOwinContext, Task> handler)
        {
            Handler = handler;
        }
    }

    internal sealed class ListenerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        private readonly Func<IOwinContext, Task> _handler;

        public ListenerHost(StartOptions options, Func<IOwinContext, Task> handler)
        {
            _handler = handler ?? (context => { context.Response.StatusCode = 404; return Task.FromResult(0); });
            string host = ConfigurationManager.AppSettings["OwinHostName"];
            foreach (string url in options.Urls)
            {
                var address = url.EndsWith("/") ? url : url + "/";
                if (!string.IsNullOrEmpty(host))
                {
                    address = address.Replace("://+:", "://" + host + ":").Replace("://*:", "://" + host + ":");
                }
                _listener.Prefixes.Add(address);
            }
            _listener.Start();
            Task.Run(() => Loop());
        }

        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Task serve = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            try
            {
                await _handler(new OwinContext(context)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Makes the handler the end of the pipeline: every request goes to it.
        /// </summary>
        public static void Run(this IAppBuilder app, Func<IOwinContext, Task> handler)
        {
            ((Microsoft.Owin.Hosting.AppBuilder)app).SetHandler(handler);
        }
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; }

        PathString Path { get; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ContentType { get; set; }

        Task WriteAsync(string text);
    }

    public interface IHeaderDictionary
    {
        string this[string key] { get; }
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    internal sealed class OwinContext : IOwinContext, IOwinRequest, IOwinResponse, IHeaderDictionary
    {
        private readonly HttpListenerContext _context;

        public OwinContext(HttpListenerContext context)
        {
            _context = context;
        }

        public IOwinRequest Request => this;

        public IOwinResponse Response => this;

        public string Method => _context.Request.HttpMethod;

        public PathString Path => new PathString(_context.Request.Url.AbsolutePath);

        public IHeaderDictionary Headers => this;

        public Stream Body => _context.Request.InputStream;

        public string this[string key] => _context.Request.Headers[key];

        public int StatusCode
        {
            get { return _context.Response.StatusCode; }
            set { _context.Response.StatusCode = value; }
        }

        public string ContentType
        {
            get { return _context.Response.ContentType; }
            set { _context.Response.ContentType = value; }
        }

        public async Task WriteAsync(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            await _context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }
    }
}
