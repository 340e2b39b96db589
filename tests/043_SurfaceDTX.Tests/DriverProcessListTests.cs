using System;
using System.Collections.Generic;
using SurfaceDTX.Model;
using WinRT.Devices;
using Xunit;

namespace SurfaceDTX.Tests
{
    public class DriverProcessListTests : IDisposable
    {
        private readonly DeviceStandIn m_device = new DeviceStandIn(Device.ProcessList, "gpu-process-list");
        private readonly DriverProcessList m_list = new DriverProcessList();
        private readonly List<List<uint>> m_reports = new List<List<uint>>();
        /// <summary>
        /// Records whether the device is still plugged, so Dispose does not unplug it twice.
        /// </summary>
        private bool m_plugged;

        public DriverProcessListTests()
        {
            m_device.SetReply(Device.List, Device.Processes(11, 22));
            DeviceRegistry.Plug(m_device);
            m_plugged = true;
            m_list.Start();
            // Subscribed once the device is present, as the view model does.
            m_list.ListChanged += (s, e) => { lock (m_reports) m_reports.Add(e.ProcessList); };
        }

        public void Dispose()
        {
            m_list.Dispose();
            if (m_plugged)
            {
                DeviceRegistry.Unplug(m_device);
            }
        }

        private int Reports
        {
            get { lock (m_reports) return m_reports.Count; }
        }

        [Fact]
        public void ListChanged_ReadsTheDriversListOnEachNotification()
        {
            // The list must have its ListChanged call outstanding before the notification is
            // raised.
            Assert.True(m_device.WaitPending(Device.ListChanged, 5000));
            m_device.SetReply(Device.List, Device.Processes(11, 22, 33));

            // The payload is one byte; the list then reads the new list through List and should
            // get 11, 22, 33.
            m_device.Raise(Device.ListChanged, new byte[] { 0 });

            Assert.True(Device.Until(() => Reports == 1));
            Assert.Equal(new uint[] { 11, 22, 33 }, m_reports[0]);
            Assert.Equal(new uint[] { 11, 22, 33 }, m_list.GetProcessIds());
        }

        [Fact]
        public void DeviceLeaving_TellsListenersTheListIsEmpty()
        {
            Assert.True(m_device.WaitPending(Device.ListChanged, 5000));
            var presence = new List<bool>();
            m_list.IsDevicePresentChanged += (s, e) => presence.Add(e.Present);

            // Unplugging is expected to report absence at once and then deliver one empty process
            // list.
            DeviceRegistry.Unplug(m_device);
            m_plugged = false;

            Assert.Equal(new[] { false }, presence);
            Assert.True(Device.Until(() => Reports == 1));
            Assert.Empty(m_reports[0]);
            Assert.Empty(m_list.GetProcessIds());
        }
    }
}
