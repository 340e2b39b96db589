/*
 * WebClient builds each of its requests through GetWebRequest, so the override gives every
 * HttpWebRequest the stored timeouts and decompression; requests of other kinds pass through as
 * the base made them.
 */
using System;
using System.Net;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// WebClient with a proxy, request and read timeouts (milliseconds, 0 keeps the default) and
    /// optional decompression of gzip or deflate answers.
    /// </summary>
    public class CustomWebClient : WebClient
    {
        private readonly int _timeout;
        private readonly int _readTimeout;
        private readonly bool _decompress;

        public CustomWebClient(IWebProxy proxy, int timeout, int readTimeout, bool decompress)
        {
            Proxy = proxy;
            _timeout = timeout;
            _readTimeout = readTimeout;
            _decompress = decompress;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                // Timeout bounds GetResponse and GetRequestStream; ReadWriteTimeout bounds each
                // read or write on the streams.
                if (_timeout > 0)
                    httpRequest.Timeout = _timeout;
                if (_readTimeout > 0)
                    httpRequest.ReadWriteTimeout = _readTimeout;
                // Setting it also adds the Accept-Encoding header for both encodings.
                if (_decompress)
                    httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            return request;
        }
    }
}
