using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Http
{
    /// <summary>
    /// A set of proxies tried together; the unit the MRU store remembers.
    /// </summary>
    public class ProxyList
    {
        public List<string> ListOfProxy { get; set; } = new List<string>();
    }

    public sealed class ProxyObjectComparer : IEqualityComparer<ProxyList>
    {
        public bool Equals(ProxyList x, ProxyList y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return (x.ListOfProxy ?? new List<string>()).SequenceEqual(y.ListOfProxy ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
        }

        public int GetHashCode(ProxyList obj)
        {
            return string.Join(";", obj?.ListOfProxy ?? new List<string>()).ToLowerInvariant().GetHashCode();
        }
    }

    /// <summary>
    /// The proxies the system settings give for an address, and the proxy-authentication options.
    /// </summary>
    public static class Proxy
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(Proxy));

        /// <summary>
        /// The system proxy for the address as one list, or an empty list when the address is
        /// reached directly.
        /// </summary>
        public static List<ProxyList> GetAllProxyURLList(string address)
        {
            var result = new List<ProxyList>();
            try
            {
                var uri = new Uri(address);
                IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
                Uri proxy = systemProxy?.GetProxy(uri);
                if (proxy != null && !systemProxy.IsBypassed(uri) && proxy != uri)
                {
                    result.Add(new ProxyList { ListOfProxy = new List<string> { proxy.ToString() } });
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to get the proxy for '{address}' :: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// True when the proxy refused the request asking for NTLM or Negotiate authentication.
        /// </summary>
        public static bool CheckValidNTMLAuthProxyProtocol(HttpWebResponse response)
        {
            if (response == null || response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired)
                return false;
            string schemes = response.Headers?["Proxy-Authenticate"] ?? string.Empty;
            return schemes.IndexOf("NTLM", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   schemes.IndexOf("Negotiate", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Config "proxy.enableUserAuthProxy": retry as the signed-in user (default true).
        /// </summary>
        public static bool IsEnableUserAuthProxy() => ReadFlag("proxy.enableUserAuthProxy");

        /// <summary>
        /// Config "proxy.enableComputerAuthProxy": retry as the service's account (default true).
        /// </summary>
        public static bool IsEnableComputerAuthProxy() => ReadFlag("proxy.enableComputerAuthProxy");

        private static bool ReadFlag(string path)
        {
            try
            {
                return TaConfigurationFile.Instance.ReadBool(path) ?? true;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
