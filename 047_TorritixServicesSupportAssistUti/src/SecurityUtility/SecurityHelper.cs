using System;

namespace Torritix.Services.SupportAssist.SecurityUtility
{
    /// <summary>
    /// Address check of the agent's server clients before they send anything, and of the addresses the UI asks
    /// the wire (034) about.
    /// </summary>
    public class SecurityHelper
    {
        /// <summary>
        /// The same check as ValidateDomain, for callers holding an instance.
        /// </summary>
        public bool ValidateUrl(string url)
        {
            return ValidateDomain(url);
        }

        /// <summary>
        /// True for an https address in the maker's domain (the one its server certificates are
        /// checked against) and for an http(s) address on this machine (loopback); false for any other
        /// address and for text that is no absolute address.
        /// </summary>
        public static bool ValidateDomain(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return false;
            }

            if (uri.IsLoopback)
            {
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
            }

            return uri.Scheme == Uri.UriSchemeHttps && uri.Host.EndsWith(".torritix.com", StringComparison.OrdinalIgnoreCase);
        }
    }
}
