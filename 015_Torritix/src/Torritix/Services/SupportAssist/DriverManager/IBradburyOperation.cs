using Torritix.Obviria.Update;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Contract for the Bradbury driver path: scan, download and install, cancel, and progress
    /// reporting. ScanDrivers returns ApplicableUpdatesData directly, while the other operations
    /// return ServiceResponse. DownaloadAndInstallDrivers keeps that spelling, so implementations
    /// and callers must match it exactly.
    /// </summary>
    public interface IBradburyOperation
    {
        /// <summary>
        /// Read-only in the contract; implementations decide how it is filled.
        /// </summary>
        ApplicationInfo ApplicationInfo { get; }
        /// <summary>
        /// Checks if any driver operation is running
        /// </summary>
        /// <returns></returns>
        bool CheckAnyOperationRunning();

        /// <summary>
        /// Function to check whether bradbury supports the system
        /// </summary>
        /// <returns>true/false </returns>
        bool CheckSystemSupportedByBradbury();
        /// <summary>
        /// Scan for drivers
        /// </summary>
        /// <returns>ApplicableUpdatesData</returns>
        ApplicableUpdatesData ScanDrivers();

        /// <summary>
        /// Method to download and install drivers
        /// </summary>
        /// <param name="driverDetails"> List of drivers to be precessed."/></param>
        /// <param name="source">Driver scan source</param>
        /// <returns>ServiceResponse</returns>
        ServiceResponse DownaloadAndInstallDrivers(List<DriverDetails> driverDetails, EDriverScanSource source);

        /// <summary>
        /// Method to cancel current opertion
        /// </summary>
        /// <returns>ServiceResponse</returns>
        ServiceResponse CancelCurrentOperation();

        /// <summary>
        /// Method to get driver installation progress
        /// </summary>
        /// <returns>ServiceResponse</returns>
        ServiceResponse GetDriverInstallationProgress();

        /// <summary>
        /// Method to download drivers
        /// </summary>
        /// <param name="driverDetails"> List of drivers to be precessed."/></param>
        /// <param name="isDownloadOnly">Is Download Only</param>
        /// <returns>ServiceResponse</returns>
        ServiceResponse DownloadFiles(List<DriverDetails> driverDetails, bool isDownloadOnly);

        /// <summary>
        /// Method to send event to the tray
        /// </summary>
        /// <param name="operationProgress"> Driver Install Progress</param>
        /// <param name="driverDetails"> List of drivers to be precessed."/></param>
        void ReportDriverInstallProgress(OperationProgress operationProgress, List<DriverDetails> driverDetails);

        /// <summary>
        /// Method to get instance handler
        /// </summary>
        IInstanceHandler GetInstanceHandler();
    }
}
