namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the exit code return by TechAgent
    /// </summary>
   public enum CommandExitCodes
        {
        /// <summary>
        ///success status
        /// </summary>
        SUCCESS = 0,

        /// <summary>
        /// Fail status
        /// </summary>
        FAILED = 1,

        /// <summary>
        /// IO ERROR
        /// </summary>
        IO_ERROR = 100,

        /// <summary>
        /// OUT_OF_MEMORY
        /// </summary>
        OUT_OF_MEMORY = 101,

        /// <summary>
        /// EXE_LAUNCH_ERROR
        /// </summary>
        EXE_LAUNCH_ERROR = 102,

        /// <summary>
        /// IN_PROGRESS_UP_TO_DATE_CHECK
        /// </summary>
        IN_PROGRESS_UP_TO_DATE_CHECK = 104,

        /// <summary>
        /// CLIENT_RUNNING
        /// </summary>
        CLIENT_RUNNING = 105,

        /// <summary>
        /// IN_PROGRESS_GET_SYSINFO
        /// </summary>
        IN_PROGRESS_GET_SYSINFO = 106,

        /// <summary>
        /// IN_PROGRESS_RUN_DIAGS
        /// </summary>
        IN_PROGRESS_RUN_DIAGS = 107,

        /// <summary>
        /// IN_PROGRESS_BOOTSTRAP
        /// </summary>
        IN_PROGRESS_BOOTSTRAP = 108,

        /// <summary>
        /// DOWNLOAD_ERROR
        /// </summary>
        DOWNLOAD_ERROR = 109,

        /// <summary>
        /// DIAGNOSTIC_NOT_FOUND
        /// </summary>
        DIAGNOSTIC_NOT_FOUND = 110,

        /// <summary>
        /// DEVICE_NOT_FOUND
        /// </summary>
        DEVICE_NOT_FOUND = 111,

        /// <summary>
        /// ISSUE_NOT_FOUND
        /// </summary>
        ISSUE_NOT_FOUND = 112,
        
        /// <summary>
        /// IN_PROGRESS_GET_NOTIFICATIONS
        /// </summary>
        IN_PROGRESS_GET_NOTIFICATIONS = 113,

        /// <summary>
        /// Reboot Required
        /// </summary>
        REBOOT_REQUIRED = 114
    }
}
