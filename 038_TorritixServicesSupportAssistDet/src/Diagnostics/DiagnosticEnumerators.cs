/*
 * Defines two nested enumerations that name integer exit codes, one for an application updater
 * process and one for diagnostic commands; the class holds no state and no methods.
 */
namespace Torritix.Services.SupportAssist.DetectAdminService.Diagnostics
{
    public static class DiagnosticEnumerators
    {
        public enum AppUpdaterExitCodes
        {
            Process_was_requested_to_be_closed_by_WM_CLOSE = 0,
            Process_exited_abnormally = 1,
            No_update_found = 2,
            Update_found = 3,
            PCDoctor_Application_installed_is_not_compatible_with_the_current_version_of_the_Diagnostics_Interface = 4,
            Application_installed_successfully = 5,
            User_clicked_the_Cancel_while_downloaded = 6
        }

        /// <summary>
        /// Codes 0 and 1 are plain success and failure, and specific conditions are numbered from
        /// 100 upward; 103 has no name, so casting 103 to this enum yields an unnamed value.
        /// </summary>
        public enum CommandExitCodes
        {
            SUCCESS = 0,
            FAILED = 1,
            IO_ERROR = 100,
            OUT_OF_MEMORY = 101,
            EXE_LAUNCH_ERROR = 102,
            IN_PROGRESS_UP_TO_DATE_CHECK = 104,
            CLIENT_RUNNING = 105,
            IN_PROGRESS_GET_SYSINFO = 106,
            IN_PROGRESS_RUN_DIAGS = 107,
            IN_PROGRESS_BOOTSTRAP = 108,
            DOWNLOAD_ERROR = 109,
            DIAGNOSTIC_NOT_FOUND = 110,
            DEVICE_NOT_FOUND = 111,
            ISSUE_NOT_FOUND = 112,
            IN_PROGRESS_GET_NOTIFICATIONS = 113,
            REBOOT_REQUIRED = 114
        }
    }
}
