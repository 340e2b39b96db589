/*
 * Lists driver operations; None is 0 and the rest count up by one in declaration order, so
 * reordering members changes their numeric values.
 */
namespace Torritix.Services.SupportAssist.DriverManager
{
    public enum EDriverOperation
    {
         None = 0,
         CheckSystemSupport,
         ScanDrivers,
         DownloadAndInstall,
         ScanProgress,
         DownloadProgress,
         DownloadFiles,
         DownloadManualInstall,
         ManualInstall,
         CreateBootableIso,
         CreateIso,
         RestartSystem,
         CancelDriverScan,
         CancelDownloadAndInstall
    }
}
