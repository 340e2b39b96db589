/*
 * Holds a download's speed and sizes. The constructor derives the remaining size, so 30 of a total
 * of 100 gives 70; later changes through the setters do not update it.
 */
namespace eSupport.Common.Client.DownloadManager
{
    internal class ProgressSize
    {
        internal ProgressSize(decimal downloadspeed, decimal size, decimal totalSize)
        {
            TotalDownloadedSize = size;
            TotalFileSize = totalSize;
            RemainingDownloadedSize = totalSize - size;
            DownloadSpeed = downloadspeed;
        }

        internal decimal TotalDownloadedSize { get; set; }

        internal decimal TotalFileSize { get; set; }

        internal decimal RemainingDownloadedSize { get; set; }

        internal decimal DownloadSpeed { get; set; }
    }
}
