using System;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Settings
{
    /// <summary>
    /// The "args" of a PnPDeviceChanged publisher setting: which events to watch ("detected",
    /// "removed"; empty: both), the device classes (empty: all), the hours between timed notices
    /// and the WMI polling seconds of each watcher (0 or less: the defaults).
    /// </summary>
    public class DeviceChangedSettingArgs
    {
        public string Events { get; set; }

        public Guid[] GUIDs { get; set; }

        public int UpdateFrequency { get; set; }

        public int DetectedEventPollingInterval { get; set; }

        public int RemoveEventPollingInterval { get; set; }
    }
}
