using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    /// <summary>
    /// The claims of the device token the client uses: the entitlement (service) names.
    /// </summary>
    public sealed class JwtTokenPayload : IEquatable<JwtTokenPayload>
    {
        /// <summary>
        /// Set by whoever read the payload from a token or the cached file; not stored.
        /// </summary>
        [JsonIgnore]
        public bool HasVaildPayload { get; set; }

        [JsonProperty("service_name")]
        public List<string> ServiceName { get; set; } = new List<string>();

        /// <summary>
        /// Same entitlements, ignoring order and case.
        /// </summary>
        public bool Equals(JwtTokenPayload other)
        {
            if (other == null)
                return false;
            return Normalized(ServiceName).SequenceEqual(Normalized(other.ServiceName));
        }

        public override bool Equals(object obj) => Equals(obj as JwtTokenPayload);

        public override int GetHashCode() => string.Join(",", Normalized(ServiceName)).GetHashCode();

        public override string ToString()
        {
            return $"HasVaildPayload :: [{HasVaildPayload}], ServiceName :: [{string.Join(", ", ServiceName ?? new List<string>())}]";
        }

        private static IEnumerable<string> Normalized(IEnumerable<string> names)
        {
            return (names ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => n.Trim().ToLowerInvariant()).Distinct().OrderBy(n => n, StringComparer.Ordinal);
        }
    }
}
