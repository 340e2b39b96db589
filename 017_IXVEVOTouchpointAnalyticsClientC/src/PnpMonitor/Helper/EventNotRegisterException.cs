using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.PnpMonitor.Helper
{
    /// <summary>
    /// Thrown when a watcher is started before an event handler is registered.
    /// </summary>
    public class EventNotRegisterException : Exception
    {
        public EventNotRegisterException(string message) : base(message) { }
    }
}
