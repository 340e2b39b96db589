using System;
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Writes an entry to the Windows event log (and to the log file). A failure to write, e.g.
    /// a source that can't be registered, is only logged.
    /// </summary>
    public static class EventLogUtils
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(EventLogUtils));

        /// <param name="category">Component named in front of the message.</param>
        /// <param name="categoryEntryType">Lowest severity the entry is written with.</param>
        /// <param name="logName">Event log the entry goes to.</param>
        /// <param name="source">Event source of the entry.</param>
        public static void WriteEntryInEvents(string message, EventLogEntryType entryType, WindowsEventCodes eventCode,
            string category = null, EventLogEntryType categoryEntryType = EventLogEntryType.Information,
            string logName = "Application", string source = "IXVEVO Analytics")
        {
            // EventLogEntryType numbers grow as severity falls (Error 1, Warning 2, Information 4).
            EventLogEntryType type = (EventLogEntryType)Math.Min((int)entryType, (int)categoryEntryType);
            string text = string.IsNullOrEmpty(category) ? message : $"[{category}] {message}";
            LOG.Info($"Event {eventCode} ({type}) in '{logName}': {text}");
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, logName);
                }
                EventLog.WriteEntry(source, text, type, (int)eventCode);
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to write event {eventCode} :: {ex.Message}");
            }
        }
    }
}
