using System;
using Microsoft.Win32;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Remembers the last power-mode change of the device (suspend/resume), so collection can wait
    /// after a resume.
    /// </summary>
    public static class PowerOptimizationUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(PowerOptimizationUtils));

        public sealed class DeviceResumeAttribute
        {
            public DeviceResumeAttribute(PowerModes powerMode, DateTime recordTime)
            {
                PowerMode = powerMode;
                RecoredTime = recordTime;
            }

            public PowerModes PowerMode { get; }

            public DateTime RecoredTime { get; }
        }

        static PowerOptimizationUtils()
        {
            try
            {
                SystemEvents.PowerModeChanged += (sender, e) => LastDeviceResumeAttribute = new DeviceResumeAttribute(e.Mode, DateTime.Now);
            }
            catch (Exception ex)
            {
                LOG.Debug($"Power-mode changes can't be watched :: {ex.Message}");
            }
        }

        /// <summary>
        /// The last power-mode change seen by this process, null when none was.
        /// </summary>
        public static DeviceResumeAttribute LastDeviceResumeAttribute { get; private set; }

        /// <summary>
        /// True when the system has a battery (an instance of Win32_Battery).
        /// </summary>
        public static bool IsDeviceWithBattery =>
            IXVEVO.TouchpointAnalyticsClient.Commons.Utils.WmiUtils.GetWmiValue("root\\cimv2:Win32_Battery", out _, "Name");
    }
}
