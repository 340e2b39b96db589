using System.Collections.Concurrent;
using System.Management;
using System.Timers;

using Newtonsoft.Json;

using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.Config;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;

using log4net;

using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.MTR;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.ZoomRooms;

using HPCaaSClientLib.Code.Models.MTR;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib
{
    /// <summary>
    /// Contract for a watcher that follows plug-and-play arrival and removal of one kind of
    /// conference peripheral. Register and unregister attach and detach the WMI watcher, while
    /// Start and Stop only switch event handling on and off.
    /// </summary>
    public interface IPeripheralsChangeEvent
    {
        // Device name of the peripheral
        string Name { get; }

        // Used to register PeripheralsWatcher, 
        // PeripheralsWatcher is WMI API to get events when ever a PnP device is added or removed
        void RegisterWmiWatcher();

        // Used to un register PeripheralsWatcher
        void UnRegisterWmiWatcher();

        // sets the event to start
        void Start();

        // sets the event to stop
        void Stop();
    }
}
