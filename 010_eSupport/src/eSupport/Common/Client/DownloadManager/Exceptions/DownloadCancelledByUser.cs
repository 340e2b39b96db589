using System;

namespace eSupport.Common.Client.DownloadManager.Exceptions
{
    /// <summary>
    /// Thrown by StartDownload when the user dismisses the folder choice of a manual download.
    /// </summary>
    public class DownloadCancelledByUser : Exception
    {
        public DownloadCancelledByUser() : base("The download was cancelled by the user.")
        {
        }
    }
}
