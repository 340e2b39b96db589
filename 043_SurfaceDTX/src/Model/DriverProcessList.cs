/*
 * Exposes a list of process ids kept by a device driver interface and passes on the driver's
 * device-presence and list-changed notifications. The constructor opens a DriverDevice by
 * interface GUID and wraps the list-changed IOCTL in a DriverEvent. Start must then be called to
 * start the device. The first ListChanged subscriber hooks that DriverEvent and removing the last
 * one unhooks it, so driver notifications are only handled while someone listens. Each
 * notification, and each presence change, runs ListChangedEvent, which calls UpdateProcessIds and
 * hands subscribers a copy of m_processIds. Dispose drops every ListChanged subscriber before
 * releasing the device.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Custom;
using System.Runtime.InteropServices;

namespace SurfaceDTX.Model
{
    internal partial class DriverProcessList : IProcessList, IDisposable
    {
        private static readonly Guid g_GpuProcessListInterfaceId = new Guid("FA11FABE-64AF-4cac-AA3E-67BBEC093752");
        private const UInt16 g_functionBase = 0x800;
        private const UInt16 g_deviceType = 0x8000;
        /// <summary>
        /// Both codes share the device type, read access and buffered transfer, and differ only in
        /// function number: 0x800 for the list query and 0x801 for the change notification.
        /// </summary>
        private static readonly IOControlCode g_processListIoctl = new IOControlCode(
            g_deviceType, g_functionBase, IOControlAccessMode.Read, IOControlBufferingMethod.Buffered);
        private static readonly IOControlCode g_listChangedIoctl = new IOControlCode(
            g_deviceType, ((UInt16)(g_functionBase + 1)), IOControlAccessMode.Read, IOControlBufferingMethod.Buffered);

        /// <summary>
        /// GetProcessIds locks this list while copying it. Callers only ever receive copies.
        /// </summary>
        private List<UInt32> m_processIds = new List<UInt32>();

        private DriverDevice m_sidUmDevice;
        private DriverEvent<NoOutArgs> m_listChangedEvent;

        public event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        public DriverProcessList()
        {
            m_sidUmDevice = new DriverDevice(g_GpuProcessListInterfaceId);
            m_sidUmDevice.IsDevicePresentChanged += DriverDevicePresentChanged;

            m_listChangedEvent = new DriverEvent<NoOutArgs>(m_sidUmDevice, g_listChangedIoctl);
        }

        public void Start()
        {
            m_sidUmDevice.Start();
        }

        private void DriverDevicePresentChanged(object sender, DevicePresentChangedEventArgs e)
        {
            IsDevicePresentChanged?.Invoke(this, e);

            // A presence change is also treated as a list change, so subscribers get a refreshed
            // list whenever the device arrives or leaves.
            ListChangedEvent(m_listChangedEvent, default(NoOutArgs));
        }

        public bool IsDevicePresent
        {
            get
            {
                return m_sidUmDevice.IsDevicePresent;
            }
        }

        public List<uint> GetProcessIds()
        {
            lock (m_processIds)
            {
                return new List<uint>(m_processIds);
            }
        }

        public event EventHandler<ProcessListChangedEventArgs> ListChanged
        {
            add
            {
                // The first subscriber also attaches to the driver event, so the driver
                // notification is hooked once no matter how many handlers join.
                if (m_listChanged == null)
                {
                    m_listChanged += value;
                    m_listChangedEvent.Event += ListChangedEvent;
                }
                else
                {
                    lock (m_listChanged)
                    {
                        m_listChanged += value;
                    }
                }
            }
            remove
            {
                if (m_listChanged != null)
                {
                    lock (m_listChanged)
                    {
                        m_listChanged -= value;
                        // Once the last handler is gone, the driver event is detached. A later add
                        // finds m_listChanged null again and re-attaches it.
                        if (m_listChanged == null && m_listChangedEvent != null)
                        {
                            m_listChangedEvent.Event -= ListChangedEvent;
                        }
                    }
                }
            }
        }

        private EventHandler<ProcessListChangedEventArgs> m_listChanged;

        private void ListChangedEvent(object sender, NoOutArgs e)
        {
            // Reads the delegate into a local once, so the null check and the invocation use the
            // same delegate even if a handler is removed between them.
            var listChanged = m_listChanged;
            if (listChanged != null)
            {
                UpdateProcessIds();
                listChanged(this, new ProcessListChangedEventArgs
                {
                    ProcessList = new List<uint>(m_processIds)
                });
            }
        }

        private void ListChangedUnsubscribeAll()
        {
            if (m_listChanged != null)
            {
                lock (m_listChanged)
                {
                    var invocationList = m_listChanged.GetInvocationList();
                    // Walks the snapshot array and removes each handler through the ListChanged
                    // accessor rather than the field. This means the final removal also detaches
                    // from m_listChangedEvent.
                    for (int i = invocationList.Length - 1; i >= 0; --i)
                    {
                        ListChanged -= (EventHandler<ProcessListChangedEventArgs>)invocationList[i];
                    }
                }
            }
        }

        ~DriverProcessList()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only on an explicit Dispose. The finalizer path does nothing,
        /// because the objects it would touch may already have been finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        private void ReleaseManagedResources()
        {
            ListChangedUnsubscribeAll();

            if (m_sidUmDevice != null)
            {
                // Unhooks before disposing, so a presence change raised during teardown no longer
                // reaches this object.
                m_sidUmDevice.IsDevicePresentChanged -= DriverDevicePresentChanged;
                m_sidUmDevice.Dispose();
                m_sidUmDevice = null;
            }
        }

        /// <summary>
        /// With Pack = 1 the layout is a 4-byte count followed by 128 four-byte ids, 516 bytes with
        /// no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct ProcessListOutArgs
        {
            public UInt32 NumberOfProcesses;
            public fixed UInt32 ProcessIdList[128];
        }
    }
}
