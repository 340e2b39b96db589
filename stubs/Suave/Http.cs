// Stand-in for the Suave web server library: the request/response context and the web parts
// (functions from a context to Some answered context, or None when the part does not handle it).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WebPart = Microsoft.FSharp.Core.FSharpFunc<Suave.Http.HttpContext, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.FSharpOption<Suave.Http.HttpContext>>>;

namespace Suave.Http
{
    /// <summary>A request: its path and its query string, raw and as (name, value) pairs.</summary>
    public sealed class HttpRequest
    {
        public HttpRequest(string path, string rawQuery)
        {
            this.path = path;
            this.rawQuery = rawQuery ?? "";
            query = ListModule.OfSeq(this.rawQuery.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(pair =>
            {
                int equals = pair.IndexOf('=');
                string name = Uri.UnescapeDataString((equals < 0 ? pair : pair.Substring(0, equals)).Replace('+', ' '));
                return Tuple.Create(name, equals < 0 ? null : FSharpOption<string>.Some(Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '))));
            }));
        }

        public string path { get; }
        public string rawQuery { get; }
        public FSharpList<Tuple<string, FSharpOption<string>>> query { get; }

        /// <summary>The value of the first query parameter with the name, or a message saying it is missing.</summary>
        public FSharpChoice<string, string> queryParam(string name)
        {
            var found = query.FirstOrDefault(p => p.Item1 == name);
            return found?.Item2 != null
                ? FSharpChoice<string, string>.NewChoice1Of2(found.Item2.Value)
                : FSharpChoice<string, string>.NewChoice2Of2("Couldn't find key '" + name + "' in query string");
        }
    }

    /// <summary>The answer: status code, content and its type.</summary>
    public sealed class HttpResult
    {
        public HttpResult(int status, byte[] content, string contentType) { this.status = status; this.content = content; this.contentType = contentType; }
        public int status { get; }
        public byte[] content { get; }
        public string contentType { get; }
    }

    public sealed class HttpContext
    {
        public HttpContext(HttpRequest request, HttpResult response) { this.request = request; this.response = response; }
        public HttpRequest request { get; }
        public HttpResult response { get; }
        internal HttpContext WithResponse(HttpResult result) => new HttpContext(request, result);
    }
}

namespace Suave
{
    using Suave.Http;

    internal static class Answer
    {
        internal static WebPart With(int status, byte[] content, string contentType) =>
            FSharpFunc<HttpContext, FSharpAsync<FSharpOption<HttpContext>>>.FromConverter(ctx =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Return(FSharpOption<HttpContext>.Some(ctx.WithResponse(new HttpResult(status, content, contentType)))));

        internal static WebPart Text(int status, string text) => With(status, System.Text.Encoding.UTF8.GetBytes(text ?? ""), "text/html; charset=utf-8");
    }

    public static class Successful
    {
        public static WebPart OK(string body) => Answer.Text(200, body);
    }

    public static class RequestErrors
    {
        public static WebPart BAD_REQUEST(string body) => Answer.Text(400, body);
        public static WebPart FORBIDDEN(string body) => Answer.Text(403, body);
        public static WebPart NOT_FOUND(string body) => Answer.Text(404, body);
    }

    public static class Files
    {
        /// <summary>The file's bytes; 404 when it does not exist.</summary>
        public static WebPart file(string path) =>
            File.Exists(path) ? Answer.With(200, File.ReadAllBytes(path), Path.GetExtension(path) == ".ttf" ? "font/ttf" : "application/octet-stream")
                              : RequestErrors.NOT_FOUND("File not found");
    }
}
