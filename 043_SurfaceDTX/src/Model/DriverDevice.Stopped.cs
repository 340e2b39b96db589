using Windows.Devices.Enumeration;

namespace SurfaceDTX.Model
{
    /// <summary>
    /// The rest of DriverDevice: the watcher's stop.
    /// </summary>
    internal partial class DriverDevice
    {
        /// <summary>
        /// Once the watcher has stopped no arrival or removal is reported any more, so the device in use and the
        /// candidates are let go (publishing the device as gone).
        /// </summary>
        private void DeviceWatcherStopped(DeviceWatcher sender, object args)
        {
            m_currentDeviceList.Clear();
            m_deviceId = null;
            Device = null;
        }
    }
}
