/*
 * Finds the parent of the running process and the executable path of any process, falling back on
 * WMI's Win32_Process class where the Process API can't answer. Both public methods rely on
 * ReadProcessProperty, which queries one property of one process id. Both log any failure and
 * return null.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class ProcessUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(ProcessUtils));

        /// <summary>
        /// The process that started this one (Win32_Process.ParentProcessId), null when it is gone
        /// or unknown.
        /// </summary>
        public static Process GetParentProcess()
        {
            try
            {
                object parentId = ReadProcessProperty(Process.GetCurrentProcess().Id, "ParentProcessId");
                // If no running process has the parent id, GetProcessById throws; the catch turns
                // that into null.
                return parentId == null ? null : Process.GetProcessById(Convert.ToInt32(parentId));
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to find the parent process :: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Full path of the process's executable, null when it can't be read.
        /// </summary>
        public static string GetExecutablePath(Process process)
        {
            try
            {
                // A null process gives null here without throwing. MainModule throws for processes
                // this one can't open, and that sends the call to the WMI fallback below.
                return process?.MainModule?.FileName;
            }
            catch (Exception)
            {
                // Another session's or a protected process: ask WMI.
                try
                {
                    return ReadProcessProperty(process.Id, "ExecutablePath") as string;
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Unable to read the path of process {process?.Id} :: {ex.Message}");
                    return null;
                }
            }
        }

        private static object ReadProcessProperty(int processId, string property)
        {
            using (var searcher = new ManagementObjectSearcher("root\\cimv2", $"SELECT {property} FROM Win32_Process WHERE ProcessId = {processId}"))
            {
                // Only the first matching instance is read. If nothing matches, no process has
                // that id, and the method returns null.
                foreach (ManagementBaseObject instance in searcher.Get())
                {
                    return instance[property];
                }
            }
            return null;
        }
    }
}
