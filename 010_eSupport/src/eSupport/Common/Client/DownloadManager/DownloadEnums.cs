/*
 * Declares the enumerations the download manager shares: what to do with downloaded content,
 * commands for a running download, request and per-file states, error categories and install
 * result codes. Several members carry explicit numbers, so code that casts these to or from int
 * depends on them, and renumbering a member changes what those integers mean.
 */
namespace eSupport.Common.Client.DownloadManager
{
    public enum DownloadAction
    {
        DownloadFiles,
        DownloadAndCreateIso,
        DownloadAndCreateBootableIso,
        DownloadManualInstall,
        DownloadAndAutoInstall,
        DownloadInternal,
        DownloadRAEOnly
    }

    /// <summary>
    /// Values start at 1, so a default zero value matches no member.
    /// </summary>
    public enum DownloadControlArgument
    {
        Pause = 1,
        Resume = 2,
        Cancel = 3,
        Restart = 4
    }

    internal enum RequestStatus
    {
        NoUpdate = 0,
        Processing = 1,
        Cancelled = 2,
        Completed = 3,
        SaveDialogCancelled = 4
    }

    public static class ErrorCode
    {
        public enum Error
        {
            General = 0,
            FileNotFound = 1,
            ContentCorrupted = 2,
            CannotConnectServer = 3,
            AccessDenied = 4,
            SecureTokenExpires = 5,
            SecureTokenInvalid = 6,
            NetworkNotAvailable = 7,
            FileUsedByAnotherProcess = 8,
            Timeout = 9,
            ThreadAlreadyAborted = 10,
            InsufficientDiskSpace = 11,
            HttpModuleError = 12,
            TokenNotAvailable = 13,
            InternalServerError = 14,
            ArgumentNullError = 15,
            DirectoryNotFound = 16,
        }
    }

    public enum DupReturnCodes
    {
        ERROR = -1,
        SUCCESSFUL = 0,
        UNSUCCESSFUL=1,
        /// <summary>
        /// Each sum here is just the plain integer, e.g. REBOOT_REQUIRED is 2, continuing the run
        /// after UNSUCCESSFUL.
        /// </summary>
        REBOOT_REQUIRED = (0 + 2),
        DEP_SOFT_ERROR = (0 + 3),
        DEP_HARD_ERROR = (0 + 4),
        ERROR_INSTALL_PLATFORM_UNSUPPORTED = (0 + 5),
        REBOOTING_SYSTEM = (0 + 6),
        PASSWORD_REQUIRED = (0 + 7),
        NO_DOWNGRADE = (0 + 8),
        REBOOT_UPDATE_PENDING = (0+9),
        NOT_APPLICABLE = 100,
        UNKNOWN_OPTION = 1608,
    }

    /// <summary>
    /// Canceled and Error sit at 100 and 101, apart from the progress states 1 through 5, and zero
    /// matches no member.
    /// </summary>
    public enum FileState
    {
        Downloading = 1,
        Paused = 2,
        Downloaded = 3,
        Installing = 4,
        Installed = 5,
        Canceled = 100,
        Error = 101
    }
}
