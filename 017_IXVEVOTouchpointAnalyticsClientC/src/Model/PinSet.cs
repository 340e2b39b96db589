using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Model
{
    /// <summary>
    /// A signed pin list: the pinned certificate of each domain, the domains (regular
    /// expressions) let through without a pin, and the switches of the feature.
    /// </summary>
    public class PinSet
    {
        public List<CertificateDetails> Certificates { get; set; } = new List<CertificateDetails>();

        public List<string> WhitelistedDomains { get; set; } = new List<string>();

        /// <summary>Pinning is supported by this list's issuer.</summary>
        public bool Feature { get; set; }

        /// <summary>Pinning is switched on.</summary>
        public bool Enabled { get; set; }

        /// <summary>A failed pin is only logged and the request let through.</summary>
        public bool Logging { get; set; }
    }

    public class CertificateDetails
    {
        public string Domain { get; set; }

        /// <summary>Base64 of the compared certificate data (see ValidationStrategy).</summary>
        public string CertData { get; set; }
    }
}
