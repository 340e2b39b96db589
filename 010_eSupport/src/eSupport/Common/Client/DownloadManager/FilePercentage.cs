/*
 * One file's entry in the progress reply. getFilePercentage fills it from a downloader, with
 * Status as the status name and DownloadedMB as "total - total" once the download is done.
 */
namespace eSupport.Common.Client.DownloadManager
{
    public class FilePercentage
    {
        public string Status { get; set; }
        public string FileUniqueId { get; set; }
        public int PercentCompleted { get; set; }
        public string FileName { get; set; }
        public double TotalFileSize { get; set; }
        public string ErrorMessage { get; set; }
        public string SavedFolder { get; set; }
        public string DownloadTimeElapsed { get; set; }
        public string DownloadedMB { get; set; }
        public string DownloadSpeed { get; set; }

    }
}
