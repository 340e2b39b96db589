/*
 * Turns WMI Win32_Process instance events, checked with a one-second WITHIN interval, into
 * ProcessCreated and ProcessEnded events that carry a pid and a path. The ManagementEventWatcher
 * is built and hooked in the constructor but delivers nothing until Start. Stop pauses it. Dispose
 * unhooks the handler, stops the watcher and releases it.
 */
using System;
using System.Management;

namespace SurfaceDTX.Model
{
    public class ProcessEventArgs : EventArgs
    {
        public UInt32 Pid { get; set; }
        public string FullPath { get; set; }
    }

    public class ProcessWatcher : IDisposable
    {
        private ManagementEventWatcher watcher;
        /// <summary>
        /// __InstanceOperationEvent also covers modification events, which fall through the switch
        /// in the handler and are ignored.
        /// </summary>
        private const string WMI_PROCESS_EVENT_QUERY = "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_Process'";

        public event EventHandler<ProcessEventArgs> ProcessCreated;
        public event EventHandler<ProcessEventArgs> ProcessEnded;

        public ProcessWatcher()
        {
            watcher = new ManagementEventWatcher(new WqlEventQuery(WMI_PROCESS_EVENT_QUERY));
            watcher.EventArrived += ProcessWatcherEventHandler;
        }

        public void Start()
        {
            watcher.Start();
        }

        public void Stop()
        {
            watcher.Stop();
        }

        private void ProcessWatcherEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Dispatches on the concrete event class; any class other than creation or deletion is
            // ignored.
            switch (e.NewEvent.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    // Event arguments are built only when someone is subscribed.
                    if (ProcessCreated != null)
                    {
                        ManagementBaseObject baseObject = e.NewEvent["TargetInstance"] as ManagementBaseObject;
                        uint pid;
                        // ProcessId is read through ToString and parsed. A value that does not
                        // parse is reported as pid 0.
                        if (!uint.TryParse(baseObject["ProcessId"].ToString(), out pid))
                        {
                            pid = 0;
                        }
                        // Uses ExecutablePath when present and otherwise the instance Name, so a
                        // caller still gets a matchable string such as "notepad.exe".
                        string fullPath = baseObject["ExecutablePath"] as string ?? baseObject["Name"] as string;
                        ProcessCreated(this, new ProcessEventArgs { Pid = pid, FullPath = fullPath });
                    }
                    break;
                case "__InstanceDeletionEvent":
                    if (ProcessEnded != null)
                    {
                        ManagementBaseObject baseObject = e.NewEvent["TargetInstance"] as ManagementBaseObject;
                        uint pid;
                        // Same parsing as for creation: an unparsable id becomes 0.
                        if (!uint.TryParse(baseObject["ProcessId"].ToString(), out pid))
                        {
                            pid = 0;
                        }
                        string fullPath = baseObject["ExecutablePath"] as string ?? baseObject["Name"] as string;
                        ProcessEnded(this, new ProcessEventArgs { Pid = pid, FullPath = fullPath });
                    }
                    break;
            }
        }

        ~ProcessWatcher()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        private void ReleaseManagedResources()
        {
            if (watcher != null)
            {
                // Detaches the handler before stopping, so no event raised during teardown reaches
                // this object.
                watcher.EventArrived -= ProcessWatcherEventHandler;
                watcher.Stop();
                watcher.Dispose();
                watcher = null;
            }
        }
    }
}
