using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Uninstaller.Telemetry;

// https://stackoverflow.com/questions/317071/how-do-i-find-out-which-process-is-locking-a-file-using-net/20623887#20623887
namespace Uninstaller.Util
{
    /// <summary>
    /// Finds the processes that hold a file open by asking the Windows Restart Manager, using a
    /// throwaway session per query.
    /// </summary>
    internal class FileLockHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        #region RM_REBOOT_REASON enum

        /// <summary>
        ///     Flags that describe the reason that a process is restarted by the Restart Manager.
        /// </summary>
        public enum RM_REBOOT_REASON
        {
            /// <summary>
            ///     The process does not require restart.
            /// </summary>
            RmRebootReasonNone = 0x0,
            /// <summary>
            ///     The current user does not have sufficient privileges to close the process.
            /// </summary>
            RmRebootReasonPermissionDenied = 0x1,
            /// <summary>
            ///     The process is running in a Terminal Services session that is not the current Terminal Services session.
            /// </summary>
            RmRebootReasonSessionMismatch = 0x2,
            /// <summary>
            /// The values from here on carry no doc comments; they are passed through as Restart
            /// Manager defines them.
            /// </summary>
            RmRebootReasonCriticalProcess = 0x4,
            RmRebootReasonCriticalService = 0x8,
            /// <summary>
            /// Decimal 10, not hex, so it overlaps the bits of 0x2 and 0x8 and cannot be tested as
            /// a single flag.
            /// </summary>
            RmRebootReasonDetectedSelf = 10
        }

        #endregion

        #region RM_APP_TYPE enum

        /// <summary>
        ///     Defines a list of application types
        /// </summary>
        public enum RM_APP_TYPE
        {
            /// <summary>
            ///     Application without a user interface (only background process) Value = 0
            /// </summary>
            RmUnknownApp = 0,

            /// <summary>
            ///     Console application Value = 5
            /// </summary>
            RmConsole = 5,

            /// <summary>
            ///     Critical application Value = 1000
            /// </summary>
            RmCritical = 1000,

            /// <summary>
            ///     Explorer shell Value = 4
            /// </summary>
            RmExplorer = 4,

            /// <summary>
            ///     Application with a user interface Value = 1
            /// </summary>
            RmMainWindow = 1,

            /// <summary>
            ///     Application with a hidden user interface Value = 2
            /// </summary>
            RmOtherWindow = 2,

            /// <summary>
            ///     Windows service Value = 3
            /// </summary>
            RmService = 3
        }

        #endregion

        #region Constants

        /// <summary>
        /// The name buffers below are sized one larger than these to leave room for the terminating
        /// null.
        /// </summary>
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;
        private const int ERROR_MORE_DATA = 234;

        #endregion

        #region Nested type: RM_PROCESS_INFO

        /// <summary>
        ///     A structure that contains information about an application that can be shut down and restarted by the Restart
        ///     Manager.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct RM_PROCESS_INFO
        {
            /// <summary>
            ///     The unique process identifier for the application. The members in this structure have the same meaning as the
            ///     corresponding members in the PROCESS_INFORMATION structure.
            /// </summary>
            public RM_UNIQUE_PROCESS Process;

            /// <summary>
            ///     A null-terminated string that contains the friendly name of the application. If this member is an empty string
            ///     (""), the friendly name is in the version information of the executable file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;

            /// <summary>
            ///     If the status member is RmStatusRestarted, the strServiceShortName member contains a null-terminated string that
            ///     can be passed to the RmRestart function to restart the service.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;

            /// <summary>
            ///     An RM_APP_TYPE value that defines the application type.
            /// </summary>
            public RM_APP_TYPE ApplicationType;

            /// <summary>
            ///     A bitmask that describes the current status of the application.
            /// </summary>
            public uint AppStatus;

            /// <summary>
            ///     If the application is a service and the ApplicationType member is RmService, the TSSessionId member contains the
            ///     Terminal Services session identifier of the service.
            /// </summary>
            public uint TSSessionId;

            /// <summary>
            ///     A Win32 Boolean value that indicates whether the application can be restarted by the Restart Manager.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool bRestartable;
        }

        #endregion

        #region Nested type: RM_UNIQUE_PROCESS

        /// <summary>
        ///     A structure that contains a unique identifier for a Win32 process.
        /// </summary>
        public struct RM_UNIQUE_PROCESS
        {
            /// <summary>
            ///     The process identifier.
            /// </summary>
            public int dwProcessId;

            /// <summary>
            ///     A FILETIME structure representing the creation time of the process.
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        #endregion

        #region Import from rstrtmgr.dll

        /// <summary>
        ///     Obtains a list of running applications that are using a specific set of files or services.
        /// </summary>
        /// <param name="pSessionHandle">[in] The handle to a Restart Manager session</param>
        /// <param name="nFiles">
        ///     [in] The number of files listed in the rgsFilenames array. The client sets this member to zero if
        ///     the rgsFilenames array is NULL.
        /// </param>
        /// <param name="rgsFilenames">
        ///     [in] An array of null-terminated strings that contain full filenames. This member can be
        ///     NULL.
        /// </param>
        /// <param name="nApplications">
        ///     [in] The number of RM_UNIQUE_PROCESS structures in the rgApplications array. The client
        ///     sets this member to zero if the rgApplications array is NULL.
        /// </param>
        /// <param name="rgApplications">
        ///     [in] An array of RM_UNIQUE_PROCESS structures for processes that are already registered
        ///     with the Restart Manager. This member can be NULL.
        /// </param>
        /// <param name="nServices">
        ///     [in] The number of service short names in the rgsServiceNames array. The client sets this member to
        ///     zero if the rgsServiceNames array is NULL.
        /// </param>
        /// <param name="rgsServiceNames">
        ///     [in] An array of null-terminated strings that contain the short names of Windows services. This
        ///     member can be NULL.
        /// </param>
        /// <returns>System error code</returns>
        /// <remarks>http://msdn.microsoft.com/library/windows/desktop/cc948948.aspx</remarks>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        public static extern int RmRegisterResources(uint pSessionHandle, // Mandatory input
                                                     uint nFiles, // Number of filenames
                                                     string[] rgsFilenames, // Array of filenames
                                                     // Number of RM_UNIQUE_PROCESS in the rgApplications array, or zero if
                                                     // the rgApplications array is NULL.
                                                     uint nApplications,
                                                     [In] RM_UNIQUE_PROCESS[] rgApplications, // Array of RM_UNIQUE_PROCESS
                                                     // Number of service short names in the rgsServiceNames array, or
                                                     // zero if the rgsServiceNames array is NULL.
                                                     uint nServices,
                                                     string[] rgsServiceNames); // Array of service short names

        /// <summary>
        ///     Ends a Restart Manager session.
        /// </summary>
        /// <param name="pSessionHandle">[in] The handle to an existing Restart Manager session</param>
        /// <returns>System error code</returns>
        /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/cc948914.aspx</remarks>
        [DllImport("rstrtmgr.dll")]
        public static extern int RmEndSession(uint pSessionHandle);

        /// <summary>
        ///     Retrieves a list of applications and services that are currently using resources.
        /// </summary>
        /// <param name="dwSessionHandle">
        ///     [in] The handle to a Restart Manager session. This handle is returned by the RmStartSession
        ///     function.
        /// </param>
        /// <param name="pnProcInfoNeeded">
        ///     [in, out] On input, the number of elements that the caller has allocated for the
        ///     rgAffectedApps array. On output, the number of elements that are required to hold all of the
        ///     RM_PROCESS_INFO structures.
        /// </param>
        /// <param name="pnProcInfo">
        ///     [in, out] On input, the number of elements that the caller has allocated for the rgApplications array. On output,
        ///     the number of elements that were written to the rgApplications array.
        /// </param>
        /// <param name="rgAffectedApps">
        ///     [in, out] An array of RM_PROCESS_INFO structures that are affected by the specified list of resources. You can pass NULL if
        ///     pnProcInfoNeeded is zero.
        /// </param>
        /// <param name="lpdwRebootReasons">
        ///     [in, out] A bitwise combination of the RM_REBOOT_REASON values that describes the
        ///     reason a reboot is recommended. This parameter can be null.
        /// </param>
        /// <returns>
        ///     System error code.
        /// </returns>
        /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/cc948910.aspx</remarks>
        [DllImport("rstrtmgr.dll")]
        public static extern int RmGetList(uint dwSessionHandle,
                                           out uint pnProcInfoNeeded,
                                           ref uint pnProcInfo,
                                           [In] [Out] RM_PROCESS_INFO[] rgAffectedApps,
                                           ref uint lpdwRebootReasons);

        /// <summary>
        ///     Starts a new Restart Manager session.
        /// </summary>
        /// <param name="pSessionHandle">[out] A handle to the Restart Manager session.</param>
        /// <param name="dwSessionFlags">
        ///     [in] This parameter is currently reserved and must be zero.
        /// </param>
        /// <param name="strSessionKey">[in, out] A null-terminated string that contains a session key.</param>
        /// <returns>System error code.</returns>
        /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/cc948913.aspx</remarks>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        public static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        #endregion

        /// <summary>
        /// Wraps the lookup so callers never see an exception; on any failure they get an empty
        /// sequence and the error is logged and pushed to telemetry.
        /// </summary>
        public static IEnumerable<Process> GetProcessesWithALockOn(string path)
        {
            try
            {
                return TryGetProcessesWithALockOn(path);
            }
            catch (Exception e)
            {
                // The message opens a quote before the path but never closes it.
                string details = "Error listing the processes with a handle on '" + path;
                Log.Error(e, details);
                TelemetryHelper.PushExceptionRecord(e, details);
                return Enumerable.Empty<Process>();
            }
        }

        /// <summary>
        /// Throws if any Restart Manager call returns a nonzero code. The session is ended in the
        /// finally block, so it is closed on both success and failure.
        /// </summary>
        public static IEnumerable<Process> TryGetProcessesWithALockOn(string path)
        {
            // A fresh GUID is the session key, so concurrent lookups never share a session.
            int res = RmStartSession(out uint handle, 0, Guid.NewGuid().ToString());
            if (res != 0)
            {
                throw new Exception(string.Format("Error calling RmStartSession. Result code: {0}", res));
            }

            try
            {
                string[] resources = new string[] { path };
                // Only the file is registered; the counts for processes and services are zero
                // because their arrays are null.
                res = RmRegisterResources(handle, (uint) resources.Length, resources, 0, null, 0, null);
                if (res != 0)
                {
                    throw new Exception(string.Format("Error calling RmRegisterResources. Result code: {0}", res));
                }

                // The list starts at 10 entries and RmGetList is called again with a larger
                // buffer while it reports more data.
                uint resultArraySize = 10;
                RM_PROCESS_INFO[] infos = new RM_PROCESS_INFO[resultArraySize];
                // On input this is the buffer capacity; on output it becomes the number of entries
                // actually written.
                uint affectedArraySize = resultArraySize;
                // The reboot reasons are read back into this variable but never used.
                uint ignored = 0;
                res = RmGetList(handle, out resultArraySize, ref affectedArraySize, infos, ref ignored);
                while (res == ERROR_MORE_DATA)
                {
                    infos = new RM_PROCESS_INFO[resultArraySize];
                    affectedArraySize = resultArraySize;
                    res = RmGetList(handle, out resultArraySize, ref affectedArraySize, infos, ref ignored);
                }
                if (res != 0)
                {
                    throw new Exception(string.Format("Error calling RmGetList. Result code: {0}", res));
                }

                // All slots are mapped, including ones the call left unwritten. Those keep
                // process id 0 and are removed by the id-zero filter. The result is lazy, so the
                // process lookups run only when the caller enumerates it, after the session has
                // ended.
                return infos.Select(GetProcessByIdNoThrow).Where(ValidFileLockProcess);
            }
            finally
            {
                RmEndSession(handle);
            }
        }

        /// <summary>
        /// Keeps only real processes. Null stands for a failed lookup, and id 0 comes from unused
        /// slots.
        /// </summary>
        private static bool ValidFileLockProcess(Process p)
        {
            try
            {
                return p != null && p.Id != 0;
            }
            catch (Exception e)
            {
                Log.Trace(e, "Error getting pid");
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing. An ArgumentException means no process with that id is
        /// running any more.
        /// </summary>
        private static Process GetProcessByIdNoThrow(RM_PROCESS_INFO info)
        {
            try
            {
                return Process.GetProcessById(info.Process.dwProcessId);
            }
            catch (ArgumentException)
            {
                Log.Info(
                    "Could not get process by id for process {0}. This likely means the process has already exited.",
                    info.strAppName);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting process by id for process {0}", info.strAppName);
            }

            return null;
        }
    }
}
