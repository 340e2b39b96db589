namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Finds the parent of a process: on Windows from PROCESS_BASIC_INFORMATION (NtQueryInformationProcess),
    /// elsewhere, by id, from /proc/{id}/stat. Gives null when the parent no longer runs.
    /// </summary>
    public class ProcessUtil : IProcessUtil
    {
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// Gets parent process for the current process
        /// </summary>
        public Process GetParentProcess()
        {
            return this.GetParentProcess(Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Gets parent process for specific process
        /// </summary>
        public Process GetParentProcess(int id)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // The command name sits in parentheses and may hold spaces; the parent id is the second
                // field after it.
                string stat = File.ReadAllText("/proc/" + id + "/stat");
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                return GetProcessOrNull(int.Parse(fields[1]));
            }

            using (Process process = Process.GetProcessById(id))
            {
                return this.GetParentProcess(process.Handle);
            }
        }

        /// <summary>
        /// Gets parent process for process with handle
        /// </summary>
        public Process GetParentProcess(IntPtr handle)
        {
            ParentProcessUtilities pbi = new ParentProcessUtilities();
            int returnLength;
            int status = NtQueryInformationProcess(handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
            if (status != 0)
            {
                throw new Win32Exception(status);
            }

            return GetProcessOrNull(pbi.InheritedFromUniqueProcessId.ToInt32());
        }

        private static Process GetProcessOrNull(int id)
        {
            try
            {
                return Process.GetProcessById(id);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
