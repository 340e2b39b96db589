using System;
using System.Globalization;
using System.Timers;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Triggers
{
    /// <summary>
    /// Fires every period; the settings are the period in seconds.
    /// </summary>
    public class TimeTrigger : Trigger
    {
        private readonly Timer _timer;

        public TimeTrigger(string settings)
        {
            _timer = new Timer(TimeSpan.FromSeconds(double.Parse(settings.Trim(), CultureInfo.InvariantCulture)).TotalMilliseconds);
            _timer.Elapsed += (sender, e) => Fire(null);
            _timer.Start();
        }
    }
}
