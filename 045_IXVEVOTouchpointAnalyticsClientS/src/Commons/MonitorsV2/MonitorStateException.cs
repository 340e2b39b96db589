using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Exceptions
{
    /// <summary>
    /// A monitor group was asked for something its type does not allow.
    /// </summary>
    public class MonitorStateException : Exception
    {
        public MonitorStateException(string message) : base(message)
        {
        }
    }
}
