/*
 * Hands out IEventLog objects that write Windows event-log entries under the name of a type. Each
 * GetEventLogWrapper call builds a new wrapper that holds the type's short name. Every method
 * forwards to EventLogUtils.WriteEntryInEvents with its own entry type and that name as the
 * category.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Writes Windows events on behalf of one type.
    /// </summary>
    public interface IEventLog
    {
        void LogWindowsEventError(string message, WindowsEventCodes eventCode);

        void LogWindowsEventWarning(string message, WindowsEventCodes eventCode);

        void LogWindowsEventInformation(string message, WindowsEventCodes eventCode);
    }

    public static class EventLogManager
    {
        public static IEventLog GetEventLogWrapper(Type type)
        {
            // The category is the simple type name, without its namespace, and null when no type
            // is given. ProviderLogInfoUtils calls this on each read of its EventLog property, so
            // nothing is cached.
            return new EventLogWrapper(type?.Name);
        }

        private sealed class EventLogWrapper : IEventLog
        {
            private readonly string _category;

            public EventLogWrapper(string category)
            {
                _category = category;
            }

            public void LogWindowsEventError(string message, WindowsEventCodes eventCode) =>
                EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Error, eventCode, _category);

            public void LogWindowsEventWarning(string message, WindowsEventCodes eventCode) =>
                EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Warning, eventCode, _category);

            public void LogWindowsEventInformation(string message, WindowsEventCodes eventCode) =>
                EventLogUtils.WriteEntryInEvents(message, System.Diagnostics.EventLogEntryType.Information, eventCode, _category);
        }
    }
}
