using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// Thrown when no network is up for an outbound request.
    /// </summary>
    public class NetworkNotAvailException : Exception
    {
        public NetworkNotAvailException(string message) : base(message) { }
    }
}
