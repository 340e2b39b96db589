using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2
{
    /// <summary>
    /// A monitor of an event group: takes no samples; each event trigger makes it collect one data
    /// class (null: nothing to record for this event).
    /// </summary>
    public abstract class EventMonitor<T> : Monitor<Sample, T, TriggerEventData> where T : MonitorDataClass
    {
        protected abstract T CollectEvent(TriggerEventData triggerEventData);

        protected override Sample TakeSample(TriggerEventData triggerEventData) => null;

        protected override T Aggregate(List<Sample> samples, TriggerEventData triggerEventData) => CollectEvent(triggerEventData);
    }
}
