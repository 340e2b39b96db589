using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// The name of a provider and its Windows-event logging under the provider's default error code.
    /// </summary>
    public abstract class ProviderLogInfoUtils
    {
        public abstract string Name { get; }

        public virtual Objects.WindowsEventCodes DefaultErrorCode => Objects.WindowsEventCodes.UNHANDLED_EXCEPTION;

        private IEventLog EventLog => EventLogManager.GetEventLogWrapper(GetType());

        public void LogWindowsEventError(string message, Objects.WindowsEventCodes eventCode) =>
            EventLog.LogWindowsEventError(message, eventCode);
    }
}
