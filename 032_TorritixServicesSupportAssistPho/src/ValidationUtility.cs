using System;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Matching of server answers to the alerts they are about.
    /// </summary>
    public static class ValidationUtility
    {
        /// <summary>
        /// True when the answer names the alert: same event source (any case), event id and trap id.
        /// </summary>
        public static bool IsValidAlert(string alertEventSource, string alertEventId, string alertTrapId, string eventSource, string eventId, string trapId)
        {
            return string.Equals(alertEventSource, eventSource, StringComparison.OrdinalIgnoreCase)
                && string.Equals(alertEventId, eventId, StringComparison.Ordinal)
                && string.Equals(alertTrapId, trapId, StringComparison.Ordinal);
        }
    }
}
