/*
 * The object that getFilePercentage serializes as the reply to a progress command: a progress
 * entry per file plus request-wide installation and cancelled counts, both as text.
 */
namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// User for the conversion of DownloadProgress object into json response
    /// </summary>
    public class DownloadProgress
    {
        /// <summary>
        /// InstallationStatus and CancelledFilesCount stay null with this overload.
        /// </summary>
        public DownloadProgress(System.Collections.Generic.List<FilePercentage> fileProgress)
        {
            FileProgress = fileProgress;
        }
        public DownloadProgress(System.Collections.Generic.List<FilePercentage> fileProgress, string installState, string cancelledFilesCount)
        {
            FileProgress = fileProgress;
            InstallationStatus = installState;
            CancelledFilesCount = cancelledFilesCount;
        }

        public System.Collections.Generic.List<FilePercentage> FileProgress { get; set; }
        public string InstallationStatus { get; set; }
        public string CancelledFilesCount { get; set; }
    }

}
