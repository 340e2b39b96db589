using System.Net;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// Web clients and requests for the catalog, settings and log calls. Each call tries the proxy
    /// kinds in the order GetProxies gives; the one that worked last is tried first until
    /// ResetProxy.
    /// </summary>
    public static class Utility
    {
        /// <summary>The machine's proxy settings.</summary>
        public const byte SystemProxy = 0;

        /// <summary>A direct connection.</summary>
        public const byte NoProxy = 1;

        private static byte? _currentProxy;

        /// <summary>Progress of the running driver scan, in percent.</summary>
        public static int ScanProgress { get; set; }

        public static void ResetProxy()
        {
            _currentProxy = null;
        }

        public static void SetCurrentProxy(byte proxy)
        {
            _currentProxy = proxy;
        }

        public static byte[] GetProxies()
        {
            if (_currentProxy == NoProxy)
                return new byte[] { NoProxy, SystemProxy };
            return new byte[] { SystemProxy, NoProxy };
        }

        /// <summary>
        /// Timeouts are in milliseconds, 0 keeps the default; decompress accepts gzip or deflate
        /// encoded answers.
        /// </summary>
        public static CustomWebClient GetWebClient(byte proxy, int timeout = 0, int readTimeout = 0, bool decompress = false)
        {
            return new CustomWebClient(GetProxy(proxy), timeout, readTimeout, decompress);
        }

        public static HttpWebRequest getWebRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = GetProxy(_currentProxy ?? SystemProxy);
            return request;
        }

        private static IWebProxy GetProxy(byte proxy)
        {
            return proxy == NoProxy ? null : WebRequest.GetSystemWebProxy();
        }
    }
}
