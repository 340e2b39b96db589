using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers
{
    /// <summary>
    /// Something that makes monitor groups sample, aggregate or collect an event.
    /// </summary>
    public abstract class Trigger
    {
        public event EventHandler<TriggerEventData> Triggered;

        protected void Fire(Dictionary<string, string> triggerData)
        {
            Triggered?.Invoke(this, new TriggerEventData(this, triggerData));
        }
    }
}
