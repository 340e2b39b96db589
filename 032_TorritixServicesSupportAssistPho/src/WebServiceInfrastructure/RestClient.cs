/*
 * Sends JSON bodies and reads JSON answers over HttpWebRequest. Both public methods build the
 * request through CreateRequest and end in ReadResponse, which buffers the whole answer before
 * deserializing it. PerformAction also serializes the request into the body first, while
 * GetResponse sends no body.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// JSON client over HttpWebRequest with the DataContractJsonSerializer. A failed request (an HTTP
    /// error status included) throws; an empty answer gives the default of the answer type.
    /// </summary>
    public class RestClient : IRestClient
    {
        public TResponse PerformAction<TRequest, TResponse>(HttpRestVerb verb, string url, Dictionary<string, string> headers, TRequest request)
        {
            HttpWebRequest webRequest = CreateRequest(verb, url, headers);
            // The verb must carry a body, such as POST or PUT, because HttpWebRequest throws on
            // GetRequestStream for GET. Disposing the stream finishes the upload before the
            // response is read.
            using (Stream body = webRequest.GetRequestStream())
            {
                new DataContractJsonSerializer(typeof(TRequest)).WriteObject(body, request);
            }

            return ReadResponse<TResponse>(webRequest);
        }

        public T GetResponse<T>(string url, Dictionary<string, string> headers)
        {
            return ReadResponse<T>(CreateRequest(HttpRestVerb.GET, url, headers));
        }

        private static HttpWebRequest CreateRequest(HttpRestVerb verb, string url, Dictionary<string, string> headers)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            // The enum name is sent as the HTTP method text, so HttpRestVerb members must be
            // spelled as valid methods.
            webRequest.Method = verb.ToString();
            webRequest.ContentType = "application/json";
            webRequest.Accept = "application/json";
            webRequest.UserAgent = ApplicationConstant.UserAgentValue;
            // A null dictionary means no extra headers. Restricted headers such as Content-Type or
            // User-Agent cannot be set through this collection and throw, so callers can pass only
            // custom headers.
            foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
            {
                webRequest.Headers[header.Key] = header.Value;
            }

            return webRequest;
        }

        private static T ReadResponse<T>(HttpWebRequest webRequest)
        {
            // GetResponse throws a WebException for HTTP error statuses, so failures reach the
            // caller as exceptions.
            using (WebResponse webResponse = webRequest.GetResponse())
            using (Stream stream = webResponse.GetResponseStream())
            {
                // Buffering lets an empty body, such as a 204 reply, yield default(T) (null for
                // reference types) without reaching the serializer.
                var content = new MemoryStream();
                stream.CopyTo(content);
                if (content.Length == 0)
                {
                    return default(T);
                }

                // CopyTo left the position at the end, so the buffer is rewound before it is read.
                content.Position = 0;
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(content);
            }
        }
    }
}
