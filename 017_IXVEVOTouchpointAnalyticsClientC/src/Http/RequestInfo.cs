using System.Net.Http;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Http
{
    /// <summary>
    /// An outbound request for HttpHandler: the address and, for a POST, the body.
    /// </summary>
    public sealed class RequestInfo
    {
        public string Endpoint { get; set; }

        public HttpContent HttpContent { get; set; }

        public override string ToString()
        {
            string body = HttpContent?.ReadAsStringAsync().Result;
            return $"Endpoint :: [{Endpoint}], Content :: [{body ?? "NULL"}]";
        }
    }
}
