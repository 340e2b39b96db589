using System.Collections.Generic;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers
{
    /// <summary>
    /// Fires on each power-mode change of the system (resume, suspend, power status change), with
    /// the mode's name in TriggerData["POWER_MODE"]. The settings are not used.
    /// </summary>
    public class PowerModeChangeTrigger : Trigger
    {
        public const string PowerModeKey = "POWER_MODE";

        public PowerModeChangeTrigger(string settings)
        {
            SystemEvents.PowerModeChanged += (sender, e) => Fire(new Dictionary<string, string> { { PowerModeKey, e.Mode.ToString() } });
        }
    }
}
