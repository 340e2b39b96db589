/*
 * Simulates the process list without a driver by tracking running processes whose path or name
 * contains "notepad" or "mspaint". Start seeds the list from a WMI query joined with
 * Process.GetProcesses and raises ListChanged once. It then starts a ProcessWatcher, whose created
 * and ended events add or remove ids and raise ListChanged again. Start also sets IsDevicePresent
 * to true, which raises IsDevicePresentChanged, so the device reports present from then on.
 * Finally, Start replays a creation event for each notepad process found by a second WMI query.
 * Those ids are already listed, so none is added twice, but ListChanged fires once for each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Collections.ObjectModel;
using System.Management;
using SurfaceDTX.Utility;

namespace SurfaceDTX.Model
{
    internal class MockProcessList : IProcessList, IDisposable
    {
        /// <summary>
        /// Created in Start before the watcher is hooked up, so the created and ended handlers
        /// never see it null.
        /// </summary>
        private List<UInt32> m_allGpuProcesses;
        private ProcessWatcher m_processWatcher;

        /// <summary>
        /// Each entry is matched case-insensitively anywhere in the path. For example,
        /// "C:\Tools\MSPaint.exe" matches "mspaint".
        /// </summary>
        private static readonly string[] s_processesOfInterest = { "notepad", "mspaint" };
        private const string WMI_PROCESS_EVENT_QUERY = "SELECT * FROM Win32_Process WHERE Caption LIKE '%notepad.exe%'";

        public MockProcessList()
        {
        }

        public void Start()
        {
            var processesUsingGpu = ProcessesUsingGpu;
            m_allGpuProcesses = new List<uint>();
            foreach (var process in processesUsingGpu)
            {
                m_allGpuProcesses.Add((uint)process.Id);
            }

            // Only handlers attached before Start receive this initial list. Later subscribers see
            // nothing until the next change.
            FireListChangedEvent();

            m_processWatcher = new ProcessWatcher();
            m_processWatcher.ProcessCreated += OnProcessCreated;
            m_processWatcher.ProcessEnded += OnProcessEnded;
            m_processWatcher.Start();

            // The setter raises the event only on an actual change, so this fires once on the
            // first Start.
            IsDevicePresent = true;

            using (ManagementObjectSearcher processEventSearcher = new ManagementObjectSearcher(WMI_PROCESS_EVENT_QUERY))
            using (ManagementObjectCollection managementObjectCollection = processEventSearcher.Get())
            {
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    uint? pid = managementObject["ProcessId"] as uint?;
                    string fullPath = managementObject["ExecutablePath"] as string ?? managementObject["Name"] as string;
                    // Replays creation for already running matches. Ids already in the list are
                    // not added again, but each call still raises ListChanged.
                    OnProcessCreated(null, new ProcessEventArgs { Pid = pid.Value, FullPath = fullPath });
                }
            }

            return;
        }

        public event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        private void FireDevicePresentChangedEvent(bool present)
        {
            EventHandler<DevicePresentChangedEventArgs> eh = IsDevicePresentChanged;
            if (eh != null)
            {
                DevicePresentChangedEventArgs e = new DevicePresentChangedEventArgs();
                e.Present = present;
                eh(this, e);
            }
        }

        private bool m_isDevicePresent;
        public bool IsDevicePresent
        {
            get
            {
                return m_isDevicePresent;
            }
            private set
            {
                // Guards against raising IsDevicePresentChanged when the value is unchanged.
                if (m_isDevicePresent != value)
                {
                    m_isDevicePresent = value;
                    FireDevicePresentChangedEvent(value);
                }
            }
        }

        public event EventHandler<ProcessListChangedEventArgs> ListChanged;

        private void FireListChangedEvent()
        {
            EventHandler<ProcessListChangedEventArgs> eh = ListChanged;
            if (eh != null)
            {
                ProcessListChangedEventArgs args = new ProcessListChangedEventArgs();
                // Subscribers get a copy, so changes they make cannot alter the tracked list.
                args.ProcessList = new List<UInt32>(m_allGpuProcesses);
                eh(this, args);
            }
        }

        private void OnProcessCreated(object sender, ProcessEventArgs processInfo)
        {
            if (IsProcessOfInterest(processInfo.FullPath))
            {
                // Keeps the list free of duplicate ids. The event below fires even when the id was
                // already present.
                if (!m_allGpuProcesses.Any(p => p == processInfo.Pid))
                {
                    m_allGpuProcesses.Add(processInfo.Pid);
                }
                FireListChangedEvent();
            }
        }

        private void OnProcessEnded(object sender, ProcessEventArgs processInfo)
        {
            // Only ids already tracked trigger an event, so exits of unrelated processes are
            // ignored without checking their path. RemoveAll drops every copy of the id.
            if (m_allGpuProcesses.Contains(processInfo.Pid))
            {
                m_allGpuProcesses.RemoveAll(p => p == processInfo.Pid);
                FireListChangedEvent();
            }
        }

        /// <summary>
        /// Returns false for a null or empty path, otherwise true if any name in
        /// s_processesOfInterest is a case-insensitive substring of it.
        /// </summary>
        public static bool IsProcessOfInterest(string path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                foreach (string processToFind in s_processesOfInterest)
                {
                    if (path.IndexOf(processToFind, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static Collection<ProcessInfo> ProcessesUsingGpu
        {
            get
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath FROM Win32_Process"))
                using (ManagementObjectCollection managementObjectCollection = searcher.Get())
                {
                    Collection<ProcessInfo> processes = new Collection<ProcessInfo>();
                    // Joins live processes with WMI rows on id, casting the WMI uint ProcessId to
                    // int. A process that appears in only one of the two snapshots is dropped.
                    foreach (var process in from p in Process.GetProcesses()
                                            join mo in managementObjectCollection.Cast<ManagementObject>()
                                            on p.Id equals (int)(uint)mo["ProcessId"]
                                            select new { Process = p, Path = (string)mo["ExecutablePath"] })
                    {
                        // Falls back to the process name when WMI gives no ExecutablePath.
                        if (IsProcessOfInterest(process.Path ?? process.Process.ProcessName))
                        {
                            processes.Add(new ProcessInfo((uint)process.Process.Id));
                        }
                    }
                    return processes;
                }
            }
        }

        ~MockProcessList()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the watcher. The finalizer path does nothing.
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
            // Unhooks both handlers before disposing the watcher, so late events do not touch
            // m_allGpuProcesses.
            if (m_processWatcher != null)
            {
                m_processWatcher.ProcessCreated -= OnProcessCreated;
                m_processWatcher.ProcessEnded -= OnProcessEnded;
                m_processWatcher.Dispose();
                m_processWatcher = null;
            }
        }
    }
}
