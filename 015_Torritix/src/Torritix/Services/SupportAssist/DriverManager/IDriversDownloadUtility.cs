/*
 * Declares the operations used around driver downloads and installs: turning a scan result into
 * saved driver lists, writing install feed files, handling restore points, starting automatic or
 * manual installation, tracking Bradbury exception retries and logging status to eSupport. Results
 * come back through return values and out parameters, since the contract declares no shared
 * fields.
 */
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using eSupport.Common.Client.DownloadManager;

namespace Torritix.Services.SupportAssist.DriverManager
{
    public interface IDriversDownloadUtility
    {
        List<DriverDetails> SaveDriversUpdate(IDriverScanResult driverScanResult, EDriverScanStatus installationStatus, EDriverScanType scanType);
        void GenerateDriverInstallFeedFile(List<DriverDetails> driverDetails, bool isManualInstallation = false);

        /// <summary>
        /// create restore point prior to installing drivers
        /// </summary>
        /// <returns></returns>
        RestorePoint CreateRestorePoint();

        /// <summary>
        /// GetRestorePoint Get the latest restore point 
        /// </summary>
        /// <param name="RestorepointName"></param>
        /// <returns></returns>
        RestorePoint GetRestorePoint(string RestorepointName = null);

        /// <summary>
        /// Returns the restore point and reports through the out flag whether System Restore is
        /// enabled.
        /// </summary>
        RestorePoint ConfigureRestorePoint(out bool isSystemRestoreEnabled);

        ServiceResponse InitializeDriverDownloadAndInstallation(EDriverDownloadAndInstallation eDriverDownloadAndInstallation, IEnumerable<File> fileList);

        /// <summary>
        /// Hands the manual installation's exit code back through the out parameter alongside the
        /// ServiceResponse.
        /// </summary>
        ServiceResponse InitializeManualDriversInstallation(string serilizdeDrivers, out string exitCode);

        void _HandleJson(string Files, bool CreateIso, bool Bootable, bool Install, bool ManualInstall);

        bool IsBradburySupportRetryPreconditionsMet();

        bool IsBradburyExceptionExists();

        void UpdateBradburyExceptionRetryCount();

        bool CheckTorritixUpdateServiceBusy(System.Exception exception);

        void DetermineDriverBSodRateFilter(List<DriverDetails> driverDetailsList);
        void LogBradburyStatusToEsupport(string exitCode, List<DriverDetails> driverDetails);
        /// <summary>
        /// Overload of the list-based method above that logs for a single install file name, with
        /// an optional log text that defaults to empty.
        /// </summary>
        void LogBradburyStatusToEsupport(string exitCode, string installFileName, string log = "");
        void LogBradburyStatusToEsupportOnFailure(string exitCode, string installFileName, string logPath);
    }
}
