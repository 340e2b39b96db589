using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    /// <summary>
    /// The entitlement names of the device token, with the last names obtained from the discovery
    /// service kept in memory.
    /// </summary>
    public static class JwtTokenFuncUtils
    {
        private static readonly object _lock = new object();
        private static List<string> _cachedNames = new List<string>();

        /// <summary>
        /// The token's entitlement names, or the cached ones when the token has none.
        /// </summary>
        public static IEnumerable<string> GetCachedEntitlementName(JwtTokenPayload payload, out StringBuilder message)
        {
            message = new StringBuilder();
            lock (_lock)
            {
                List<string> names = payload != null && payload.HasVaildPayload
                    ? payload.ServiceName.ConvertToValidEntitlementName().ToList()
                    : new List<string>();
                message.Append($"Entitlement(s) in token :: [{string.Join(", ", names)}]");
                if (names.Count == 0 && _cachedNames.Count > 0)
                {
                    names = _cachedNames.ToList();
                    message.Append($", cached :: [{string.Join(", ", names)}]");
                }
                return names;
            }
        }

        /// <summary>
        /// Caches the names and returns them.
        /// </summary>
        public static IEnumerable<string> SetCachedEntitlementName(List<string> names, out StringBuilder message)
        {
            message = new StringBuilder();
            lock (_lock)
            {
                _cachedNames = names.ConvertToValidEntitlementName().ToList();
                message.Append($"Cached entitlement(s) :: [{string.Join(", ", _cachedNames)}]");
                return _cachedNames.ToList();
            }
        }
    }
}
