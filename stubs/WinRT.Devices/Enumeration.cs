// Stand-in for Windows.Devices.Enumeration: a DeviceWatcher reports the DeviceStandIn objects that DeviceRegistry holds
// for the interface named in its selector, as they are plugged and unplugged.
using System.Collections.Generic;
using Windows.Foundation;
using WinRT.Devices;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        internal DeviceInformation(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties) => new DeviceWatcher(aqsFilter);
    }

    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public enum DeviceWatcherStatus { Created, Started, EnumerationCompleted, Stopping, Stopped, Aborted }

    public sealed class DeviceWatcher
    {
        internal DeviceWatcher(string selector)
        {
            Selector = selector;
        }

        internal string Selector { get; }

        public DeviceWatcherStatus Status { get; private set; }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        /// <summary>
        /// Reports every device already plugged for the selector, then each later arrival and removal.
        /// </summary>
        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            foreach (DeviceStandIn device in DeviceRegistry.Watch(this))
            {
                OnAdded(device.Id);
            }
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            if (DeviceRegistry.Unwatch(this))
            {
                Stopped?.Invoke(this, null);
            }
        }

        internal void OnAdded(string id) => Added?.Invoke(this, new DeviceInformation(id));

        internal void OnRemoved(string id) => Removed?.Invoke(this, new DeviceInformationUpdate(id));
    }
}
