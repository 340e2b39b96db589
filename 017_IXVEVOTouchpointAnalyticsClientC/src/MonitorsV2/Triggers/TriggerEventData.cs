using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers
{
    /// <summary>
    /// What a trigger hands its handlers: the trigger that fired and its data (e.g. "POWER_MODE").
    /// </summary>
    public class TriggerEventData : EventArgs
    {
        public TriggerEventData(Trigger sourceTrigger, Dictionary<string, string> triggerData)
        {
            SourceTrigger = sourceTrigger;
            TriggerData = triggerData ?? new Dictionary<string, string>();
        }

        public Trigger SourceTrigger { get; }

        public Dictionary<string, string> TriggerData { get; }
    }
}
