using System;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels
{
    /// <summary>
    /// An event an event-monitor publisher hands its subscribers: what happened, when, and which
    /// publisher saw it.
    /// </summary>
    public class MonitorModel
    {
        public string EventType { get; set; }

        public DateTime EventTime { get; set; } = DateTime.Now;

        public string DataSource { get; set; }

        public override string ToString() => $"{GetType().Name} [{EventType}] from [{DataSource}] at [{EventTime:s}]";
    }

    /// <summary>
    /// A plug-and-play device that was detected or went missing ("detected", "missing"), or the
    /// periodic notice ("timetriggered", no device): the Win32_PnPEntity and the device's parent.
    /// </summary>
    public class PnPEntityModel : MonitorModel
    {
        public ManagementBaseObject Message { get; set; }

        public string DeviceParentParent { get; set; }
    }
}
