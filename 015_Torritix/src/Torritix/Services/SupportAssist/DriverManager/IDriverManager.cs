using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Entry contract for driver work. Most calls take files as one string, and ICSource defaults
    /// to NA when the caller picks no path.
    /// </summary>
    public interface IDriverManager
    {
        /// <summary>
        /// Returns a bare bool, unlike the other operations here, which return ServiceResponse.
        /// </summary>
        bool CheckSystemSupport(EDriverScanType driverScanType, EDriverScanSource source);

        /// <summary>
        /// Function scan drivers based on manual check or baseline check or current install check
        /// </summary>
        /// <param name="driverScanType"></param>
        /// <param name="source"></param>
        /// <param name="iCSource"></param>
        /// <returns></returns>
        ServiceResponse ScanDrivers(EDriverScanType driverScanType, EDriverScanSource source, ICSource iCSource = ICSource.NA);

        /// <summary>
        /// Function to download and install drivers
        /// </summary>
        /// <param name="files">Name of the files to be downloaded and installed</param>
        /// <param name="driverScanType">derivers scan type</param>
        /// <param name="source">Source of the driver scan</param>
        ServiceResponse DownloadAndInstallDriver(string files, EDriverScanType driverScanType, EDriverScanSource source, ICSource iCSource = ICSource.NA);
        
        /// <summary>
        /// Cancels by scan type alone, with no files or source.
        /// </summary>
        ServiceResponse CancelDriverScan(EDriverScanType driverScanType);

        /// <summary>
        /// Returns nothing, so the caller learns nothing about the cancel's outcome.
        /// </summary>
        void CancelDriverDownloadOnUIClose();

        ServiceResponse CancelDriverDownloadAndInstallation(string files, EDriverScanSource source, ICSource iCSource = ICSource.NA);

        /// <summary>
        /// Gets the driver scan progress in percentage
        /// </summary>
        /// <returns>Driver scan progress as int</returns>
        int GetDriverScanProgress();

        /// <summary>
        /// action defaults to the string "Progress".
        /// </summary>
        ServiceResponse GetDriverInstallationProgress(string files, EDriverScanSource scanSource, string action = "Progress", ICSource iCSource = ICSource.NA);

        /// <summary>
        /// Takes no scan type or scan source, only the files string and an optional ICSource.
        /// </summary>
        ServiceResponse DownloadFiles(string files, ICSource iCSource = ICSource.NA);

        /// <summary>
        /// Method to manually install drivers without native driver client.
        /// </summary>
        /// <param name="filelocation"></param>
        /// <returns></returns>
        ServiceResponse ManualInstall(string filelocation);

        /// <summary>
        /// Function to initialize the bootable iso creation
        /// </summary>
        /// <param name="files"></param>
        ServiceResponse CreateBootableIso(string files);

        /// <summary>
        /// Function to initialize the Iso creation
        /// </summary>
        /// <param name="files"></param>
        ServiceResponse CreateIso(string files);
        /// <summary>
        /// isTriggeredBySA defaults to false, matching the restart call in IDnDOperation.
        /// </summary>
        ServiceResponse RestartSystem(bool isTriggeredBySA = false);
        /// <summary>
        /// Download manual installation driver files
        /// </summary>
        /// <param name="files"> Values of driver files to be Download</param>
        /// <returns></returns>
        ServiceResponse DownloadManualInstall(string files);

        /// <summary>
        /// Get the last driver scan results before the exact scan.
        /// </summary>
        /// <returns></returns>
        ServiceResponse GetScanResults();
        /// <summary>
        /// Gets the last driver scan result
        /// </summary>
        /// <returns></returns>
        ServiceResponse GetLastScanResult();
    }
}
