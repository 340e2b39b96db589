/*
 * Small mutable holders that pair a publisher's data with a set of per-subscriber collection tasks
 * keyed by string. Each task records whether its provider has been started, the data collector it
 * is judged by, and the event monitor group that receives the events.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Providers.EventMonitor;
using System.Collections.Concurrent;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    internal class EventMonitorProviderTask
    {
        public ConcurrentDictionary<string, EventMonitorDataCollectionTask> MonitorDCTasks { get; set; } = new ConcurrentDictionary<string, EventMonitorDataCollectionTask>();
        public PublisherData PublisherDataCollection { get; set; }
    }
    internal class EventMonitorDataCollectionTask 
    {
        /// <summary>
        /// Tracks the started state, so that a start or stop is only applied when the state
        /// actually changes.
        /// </summary>
        public bool ProviderStarted { get; set; }
        public ProviderDataCollector DataCollector { get; set; }

        public IEventMonitorGroup EventSubscriber { get; set; }
    }
}
