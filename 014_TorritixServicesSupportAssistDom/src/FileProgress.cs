/*
 * Shapes download and install progress reports. A Message holds a list of FileProgress entries,
 * one per file, plus a DriverOverallProgress summary, the overall install status and a
 * cancelled-file count. Percentages and item counters are ints and the total file size is a float.
 * Sizes, speeds and elapsed times come as text.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    public class Message
    {
        public List<FileProgress> FileProgress { get; set; }

        public DriverOverallProgress OverallProgress { get; set; }
        public string InstallationStatus { get; set; }
        /// <summary>
        /// The cancelled count is text, and the same two status fields also appear on each
        /// FileProgress.
        /// </summary>
        public string CancelledFilesCount { get; set; }
    }

    public class DriverOverallProgress
    {
        public string CurrentItemStatus { get; set; }
        public string CurrentItemName { get; set; }
        public string CurrentItemVersion { get; set; }
        /// <summary>
        /// A whole-number percentage; CurrentItemNumber and TotalItemNumber give the position, for
        /// example item 2 of 5.
        /// </summary>
        public int PercentCompleted { get; set; }
        public int CurrentItemNumber { get; set; }
        public int TotalItemNumber { get; set; }
        public string CurrentItemSize { get; set; }
        public string TotalItemSize { get; set; }
        public bool OverallErrorStatus { get; set; }
    }

    public class FileProgress
    {
        public string RecordID { get; set; }
        public string Status { get; set; }
        public int PercentCompleted { get; set; }
        public string FileName { get; set; }
        public string ErrorMessage { get; set; }
        public string SavedFolder { get; set; }
        public string FileUniqueId { get; set; }
        public string DownloadedMB { get; set; }
        public string DownloadedTimeElapsed { get; set; }
        /// <summary>
        /// TotalFileSize is a float while DownloadedMB is text, so comparing the two needs a parse.
        /// </summary>
        public float TotalFileSize { get; set; }
        public string InstallationStatus { get; set; }
        public string CancelledFilesCount { get; set; }
        public string DownloadSpeed { get; set; }
        public string DriverId { get; set; }
        public string DriverTitle { get; set; }
        /// <summary>
        /// to get progress status
        /// </summary>
        public string BradburyStatus { get; set; }
    }
}
