using Torritix.Services.SupportAssist.DomainModel;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// isTriggeredBySA defaults to false on DownloadFiles, RestartSystem, DownloadManualInstall and
    /// DownloadAndAutoInstall, but dlmCommand requires it. File sets are passed as one string,
    /// while driver lists are typed. The driverDetails argument of dlmCommand defaults to null and
    /// is needed only for the list-action command. CheckSystemSupportedByDnD is kept although it is
    /// not supported in Bradbury.
    /// </summary>
    public interface IDnDOperation
    {

        #region Public Methods

        /// <summary>
        /// Not supported in Bradbury, for future use:
        /// Function to check whether DND supports the system
        /// </summary>
        /// <returns>true/false </returns>
        bool CheckSystemSupportedByDnD();

        /// <summary>
        /// Creates a call to DLM download
        /// </summary>
        /// <returns></returns>
        ServiceResponse ScanDrivers();

        /// <summary>
        /// DLM Download and Install Driver
        /// </summary>
        /// <param name="driverDetails"></param>
        /// <returns></returns>
        ServiceResponse DownloadAndInstallDrivers(List<DriverDetails> driverDetails);

        /// <summary>
        /// Cancel Driver Download and Installation
        /// </summary>
        /// <param name="driverDetails"></param>
        /// <returns></returns>
        ServiceResponse CancelDriverInstallation(List<DriverDetails> driverDetails);

        /// <summary>
        /// Get Driver Download/Install Progress
        /// </summary>
        /// <returns></returns>
        ServiceResponse GetDriverInstallationProgress(List<DriverDetails> driverDetails);

        /// <summary>
        /// Download the driver files
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        ServiceResponse DownloadFiles(string files, bool isTriggeredBySA = false);

        /// <summary>
        /// Creates BootableIso
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        ServiceResponse CreateBootableIso(string files);

        /// <summary>
        /// Create ISo
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        ServiceResponse CreateIso(string files);

        /// <summary>
        /// Manages system restart after updates are installed.
        /// </summary>
        /// <returns></returns>
        ServiceResponse RestartSystem(bool isTriggeredBySA = false);

        /// <summary>
        /// dlmCommand method manages the execution of manual DLM actions
        /// </summary>
        /// <param name="action"></param>
        /// <param name="args"></param>
        /// <param name="driverDetails">
        /// This accepts the DriverDetails
        /// for DLM command execution "list-action", and not required for all other DLM commands
        /// </param>
        /// <returns></returns>
        ServiceResponse dlmCommand(string action, string args, bool isTriggeredBySA, List<DriverDetails> driverDetails = null);

        /// <summary>
        /// Download manual installation files.
        /// </summary>
        /// <param name="files">This keep the name of the file to the manually download.</param>
        /// <returns></returns>
        ServiceResponse DownloadManualInstall(string files, bool isTriggeredBySA = false);

        /// <summary>
        /// Get list of driver scan results.
        /// </summary>
        /// <returns></returns>
        ServiceResponse GetScanResults();

        /// <summary>
        /// Download and automatically install manual install drivers.
        /// </summary>
        /// <param name="files">Files to be downloaded.</param>
        /// <param name="driverDetails">Driver details of the files to be downloaded</param>
        /// <returns></returns>
        ServiceResponse DownloadAndAutoInstall(string files, List<DriverDetails> driverDetails, bool isTriggeredBySA = false);
        #endregion
    }
}
