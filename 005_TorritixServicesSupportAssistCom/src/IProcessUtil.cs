namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Interface for checking if parent process is alive
    /// </summary>
    public interface IProcessUtil
    {
        /// <summary>
        /// Gets parent process for the current process
        /// </summary>
        /// <returns></returns>
        Process GetParentProcess();

        /// <summary>
        /// Gets parent process for specific process
        /// </summary>
        /// <param name="id">target process id</param>       
        /// <returns></returns>
        Process GetParentProcess(int id);

        /// <summary>
        /// Gets parent process for process with handle
        /// </summary>
        /// <param name="handle">target process handle</param>
        /// <returns></returns>
        Process GetParentProcess(IntPtr handle);
    }

    /// <summary>
    /// Process utility to find parent
    /// </summary>
    public struct ParentProcessUtilities
    {
        // These members must match PROCESS_BASIC_INFORMATION
        internal IntPtr Reserved1;
        internal IntPtr PebBaseAddress;
        /// <summary>
        /// The native Reserved2 is a two-pointer array, split into two fields to keep the layout
        /// without a marshaled array.
        /// </summary>
        internal IntPtr Reserved2_0;
        internal IntPtr Reserved2_1;
        internal IntPtr UniqueProcessId;
        /// <summary>
        /// Holds the parent process ID. IntPtr keeps each field pointer-sized in both 32-bit and
        /// 64-bit processes.
        /// </summary>
        internal IntPtr InheritedFromUniqueProcessId;
    }
}
