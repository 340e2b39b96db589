/*
 * Reads the most recent TechDirect antivirus scan and the most recent driver scan from storage and
 * turns each into a domain ScanResult, running its queries inside UnitOfWork transactions. The
 * antivirus path takes a DETECT row and looks for the CLEAN row with the same ScanningID, then
 * merges fields from both. The driver path finds the latest LAUNCH_STELLANT_UI scan from the past
 * seven days that was not cancelled. It loads that scan's drivers through
 * GetDriverDetailsForDriverScanId and splits them into installed and yet-to-be-installed lists
 * using GetInstallDrivers. Each method catches any exception, logs it, rolls back, and returns
 * whatever object it had built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.CommonUtilities;

using Unity;

using DriverScanDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverScanDetails;
using Exception = System.Exception;
using AntiVirusDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.AntiVirusDetails;
namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Data access layer which performs the requested database operations
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        #region Public Methods

        /// <summary>
        /// Provides Last TechDirect Anti-virus Scan Record.
        /// </summary>
        /// <returns>Scan Result Object.</returns>
        public DomainModel.ScanResult GetLastTechDirectAntiVirusScanRecord()
        {
            // Starts as an empty ScanResult, so when no TechDirect detect scan exists, or a
            // failure occurs, the caller gets a blank object rather than null.
            var lastTechDirectAntiVirusScanRecord = new DomainModel.ScanResult();
            try
            {
                UnitOfWork.BeginTransaction();
                // Takes the DETECT row with the highest ID among TechDirect launches. Launch
                // context is compared case-insensitively by upper-casing both sides.
                var antivirusData = UnitOfWork.AntiVirus.GetAll().Where(x => x.LaunchContext.ToUpper().Equals(LaunchContext.TechDirect.ToString().ToUpper()) && x.ScanType == ScanType.DETECT.ToString()).OrderByDescending(x => x.ID).FirstOrDefault();
                if (antivirusData != null)
                {
                    // SingleOrDefault throws if more than one DETECT row shares this ScanningID;
                    // the catch then returns the empty result.
                    var avCleanDataScan = UnitOfWork.AntiVirus.GetAll().Where(x => x.ScanningID == antivirusData.ScanningID && x.ScanType == ScanType.DETECT.ToString()).SingleOrDefault();
                    // Whether a CLEAN row exists decides between merging detect and clean data and
                    // reporting the detect data alone.
                    var avFixDataScan = UnitOfWork.AntiVirus.GetAll().Where(x => x.ScanningID == antivirusData.ScanningID && x.ScanType == ScanType.CLEAN.ToString()).SingleOrDefault();

                    if (avFixDataScan != null)
                    {
                        // Detail rows are linked to their parent scan through the parent AntiVirus
                        // ID.
                        IEnumerable<AntiVirusDetails> avCleanDetails = avCleanDataScan != null ? UnitOfWork.AntiVirusDetails.GetAll().Where(x => x.AntiVirus.ID == avCleanDataScan.ID) : null;
                        IEnumerable<AntiVirusDetails> avFixDetails = avFixDataScan != null ? UnitOfWork.AntiVirusDetails.GetAll().Where(x => x.AntiVirus.ID == avFixDataScan.ID) : null;
                        // If the detect scan has no detail rows, nothing is built even though a
                        // clean row exists, and the empty object is returned.
                        if (avCleanDetails != null && avCleanDetails.ToList().Count != 0)
                        {
                            // The projection runs once per detail row, but every pass builds the
                            // same values from the two parent rows, so only the first is kept.
                            lastTechDirectAntiVirusScanRecord = avCleanDetails.Select(avScanResult =>
                            {
                                var scanData = new DomainModel.ScanResult();
                                scanData.ScanName = "SECURITY";
                                scanData.Type = string.IsNullOrEmpty(avCleanDataScan.DIY) ? "SCAN" : avCleanDataScan.DIY;
                                scanData.Triggered = LaunchContext.TechDirect.ToString().ToUpper();
                                // Takes the clean row's status first, then the detect row's,
                                // otherwise empty. A status containing "Complete" (case-sensitive)
                                // becomes "COMPLETE", and any other status is upper-cased. For
                                // example, clean "Completed" gives "COMPLETE"; an empty clean
                                // status with detect "Failed" gives "FAILED".
                                scanData.FinalResult = !string.IsNullOrEmpty(avFixDataScan.Status) ? (avFixDataScan.Status.Contains("Complete") ? "COMPLETE" : avFixDataScan.Status.ToUpper()) : (!string.IsNullOrEmpty(avCleanDataScan.Status) ? (avCleanDataScan.Status.Contains("Complete") ? "COMPLETE" : avCleanDataScan.Status.ToUpper()) : string.Empty);
                                // Time and deletion counts come from the clean row, while files
                                // scanned, detections, unknowns and upload data come from the
                                // detect row.
                                scanData.Time = avFixDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp();
                                scanData.ScannedFiles = avCleanDataScan.FilesScanned;
                                scanData.VirusDetected = avCleanDataScan.VirusDetected;
                                scanData.VirusDeleted = avFixDataScan.VirusDeleted;
                                scanData.SpywareDetected = avCleanDataScan.SpywareDetected;
                                scanData.SpywareDeleted = avFixDataScan.SpywareDeleted;
                                scanData.TotalUnknowns = avCleanDataScan.TotalUnknowns;
                                scanData.UploadedtoSGS = avCleanDataScan.UploadedtoSGS;

                                // Lists the distinct non-empty AVGroup values of the clean-scan
                                // details, joined by ", ". For example, groups Trojan, Adware,
                                // Trojan give "Trojan, Adware". Convert.ToString treats a null
                                // group as empty, so it is skipped.
                                scanData.FixDescription = (string.Join(", ",
                                avFixDetails.GroupBy(x => new { x.AVGroup })
                                 .Where(x => !string.IsNullOrEmpty(Convert.ToString(x.Key.AVGroup)))
                                 .Select(x => x.Key.AVGroup)));

                                // Built the same way from the detect-scan details, so the scan and
                                // fix descriptions can differ.
                                scanData.ScanDescription = (string.Join(", ",
                                 avCleanDetails.GroupBy(x => new { x.AVGroup })
                                 .Where(x => !string.IsNullOrEmpty(Convert.ToString(x.Key.AVGroup)))
                                 .Select(x => x.Key.AVGroup)));

                                return scanData;
                            }).ToList().FirstOrDefault();
                        }
                    }
                    else
                    {
                        // Only a detect scan exists, so every field comes from it.
                        // ScanDescription, FixDescription, TotalUnknowns and UploadedtoSGS are
                        // left unset here.
                        DomainModel.ScanResult scanData = new DomainModel.ScanResult();
                        scanData.ScanName = "SECURITY";
                        scanData.Type = string.IsNullOrEmpty(avCleanDataScan.DIY) ? "SCAN" : avCleanDataScan.DIY;
                        scanData.Triggered = LaunchContext.TechDirect.ToString().ToUpper();
                        scanData.FinalResult = !string.IsNullOrEmpty(avCleanDataScan.Status) ? (avCleanDataScan.Status.Contains("Complete") ? "COMPLETE" : avCleanDataScan.Status.ToUpper()) : string.Empty;
                        scanData.Time = avCleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp();
                        scanData.ScannedFiles = avCleanDataScan.FilesScanned;
                        scanData.VirusDetected = avCleanDataScan.VirusDetected;
                        scanData.VirusDeleted = avCleanDataScan.VirusDeleted;
                        scanData.SpywareDetected = avCleanDataScan.SpywareDetected;
                        scanData.SpywareDeleted = avCleanDataScan.SpywareDeleted;
                        lastTechDirectAntiVirusScanRecord = scanData;
                    }
                }
                // Ends the unit of work only after all the reads have run; on failure the catch
                // rolls back instead.
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during Reading the GetLastTechDirectAntiVirusScanRecord : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return lastTechDirectAntiVirusScanRecord;
        }

        /// <summary>
        /// Provides Last TechDirect Driver and download scan record.
        /// </summary>
        /// <returns>Scan Result Object.</returns>
        public DomainModel.ScanResult GetLastTechDirectDriversAndDownloadsScanRecord()
        {
            // Stays empty when no qualifying scan is found, and stays partly filled if a later
            // step fails.
            var lastTechDirectDriversAndDownloadsScanRecord = new DomainModel.ScanResult();
            try
            {
                UnitOfWork.BeginTransaction();
                // Keeps only UI-launched scans modified within seven days of the current local
                // time, excluding cancelled ones, and takes the highest ID.
                DriverScanDetails lastScanAllDriverSuccess = UnitOfWork.DriverScanDetails.GetAll().Where(
                    d => d.ScanType.ToString().ToUpper().Equals(
                        EDriverScanType.LAUNCH_STELLANT_UI.ToString().ToUpper()) && 
                        d.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now.AddDays(-7)
                     && d.Status != EDriverScanStatus.SCAN_CANCELLED).OrderByDescending(x => x.ID).FirstOrDefault();
                // The transaction is completed right after this single query;
                // GetDriverDetailsForDriverScanId below opens its own.
                UnitOfWork.Complete();

                if (lastScanAllDriverSuccess != null)
                {
                    // Created as soon as a scan is found, so a scan with no drivers still yields a
                    // non-null details object whose lists are unset.
                    lastTechDirectDriversAndDownloadsScanRecord.RemoteCommandDriversAndDownloadsDetails = new RemoteCommandDriversAndDownloadsDetails();
                    // Convert.ToInt32 throws for an ID outside the Int32 range, which ends in the
                    // catch.
                    List<DomainModel.DriverDetails> lastScanDriversData = GetDriverDetailsForDriverScanId(Convert.ToInt32(lastScanAllDriverSuccess.ID));

                    if (lastScanDriversData != null && lastScanDriversData.Count > 0)
                    {
                        List<DomainModel.DriverInstallDetails> lastScanDriverInstallData = GetInstallDrivers(lastScanDriversData);
                        if (lastScanDriverInstallData != null && lastScanDriverInstallData.Count > 0)
                        {
                            // Collects the RecordIDs of installs whose status is SUCCESS; an
                            // install without DriverDetails contributes a null entry.
                            var successfullyInstalledDriverIds = lastScanDriverInstallData.Where(x => x.InstallationStatus == EDriverInstallationStatus.SUCCESS)?.Select(x => x.DriverDetails?.RecordID) ?? new List<long?>();
                            // Removes every scanned driver whose RecordID matches a successful
                            // install. For example, scanned records 1, 2 and 3 with a success for
                            // 2 leave 1 and 3. Except also drops duplicate entries.
                            var yetToBeInstalledDrivers = lastScanDriversData.Except(lastScanDriversData.Where(scannedDriver => successfullyInstalledDriverIds.Contains(scannedDriver.RecordID))).ToList();
                            // When every scanned driver installed successfully,
                            // YetToBeInstalledDrivers stays unset rather than becoming an empty
                            // list.
                            if (yetToBeInstalledDrivers != null && yetToBeInstalledDrivers.Count > 0)
                            {
                                lastTechDirectDriversAndDownloadsScanRecord.RemoteCommandDriversAndDownloadsDetails.YetToBeInstalledDrivers = yetToBeInstalledDrivers;
                            }
                            // Holds every install record for these drivers, failed ones included,
                            // not only the successes.
                            lastTechDirectDriversAndDownloadsScanRecord.RemoteCommandDriversAndDownloadsDetails.InstalledDrivers = lastScanDriverInstallData;
                        }
                        else
                        {
                            // With no install records at all, every scanned driver counts as yet
                            // to be installed.
                            lastTechDirectDriversAndDownloadsScanRecord.RemoteCommandDriversAndDownloadsDetails.YetToBeInstalledDrivers = lastScanDriversData;
                        }
                        // Set whenever the scan has drivers, whichever branch ran above.
                        lastTechDirectDriversAndDownloadsScanRecord.RemoteCommandDriversAndDownloadsDetails.DriversScanned = lastScanDriversData;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during Reading the GetLastScanAllDriverDetails : ", exception);
                UnitOfWork.Rollback();
            }
            return lastTechDirectDriversAndDownloadsScanRecord;
        }

        /// <summary>
        /// Gets scanned driver details for the scan id.
        /// </summary>
        /// <param name="driverScanID">The driver scan id.</param>
        public List<DomainModel.DriverDetails> GetDriverDetailsForDriverScanId(int driverScanID)
        {
            var driverList = new List<DomainModel.DriverDetails>();
            try
            {
                // isCommercial is a field of the class and is overwritten on every call. A missing
                // or empty setting means false; a non-boolean value makes Convert.ToBoolean throw,
                // and an empty list is returned.
                var commercialSettingValue = GetAppSettingValue(EAppSetting.isCommercial);
                isCommercial = !string.IsNullOrEmpty(commercialSettingValue) ? Convert.ToBoolean(commercialSettingValue) : false;
                UnitOfWork.BeginTransaction();
                var lastScan = UnitOfWork.DriverScanDetails.GetAll().Where(d => d.ID == driverScanID).Take(1);
                // Drivers in the OHTER_UPDATES filter category are never returned.
                var driverSourceList = UnitOfWork.DriverDetails.GetAll().Where(x => x.FilterCategory != EDriverFilterCategory.OHTER_UPDATES);
                UnitOfWork.Complete();

                // Copies each driver of the at-most-one matching scan into a domain object,
                // including a summary of its scan. IsBios is true only when DriverType equals
                // "BIOS" exactly. An unknown scan ID yields an empty list.
                driverList = lastScan?.SelectMany(scan => driverSourceList?.Where(x => x.DriverScanDetails.ID == scan.ID)?.Select(driver => new DomainModel.DriverDetails()
                {
                    RecordID = driver.RecordID,
                    ScanPnpId = driver.ScanPnpId,
                    CatalogPnpId = driver.CatalogPnpId,
                    DriverTorritixVersion = driver.DriverTorritixVersion,
                    DriverDescription = driver.DriverDescription,
                    DriverType = driver.DriverType,
                    DriverTypeName = driver.DriverTypeName,
                    ScanVersion = driver.ScanVersion,
                    DriverId = driver.DriverId,
                    DriverTitle = driver.DriverTitle,
                    DriverReleaseDate = driver.DriverReleaseDate,
                    DriverLastUpdateDate = driver.DriverLastUpdateDate,
                    DriverIsCertified = driver.DriverIsCertified,
                    DriverCategory = driver.DriverCategory,
                    DriverCategoryName = driver.DriverCategoryName,
                    CatalogVersion = driver.CatalogVersion,
                    RebootRequired = driver.RebootRequired,
                    DriverImportanceLevel = driver.DriverImportanceLevel,
                    DriverUniqeID = driver.DriverUniqeID,
                    Type = driver.Type,
                    DriverSize = driver.DriverSize,
                    DriverFormat = driver.DriverFormat,
                    FileName = driver.FileName,
                    DownloadUrl = driver.DownloadUrl,
                    FilterCategory = driver.FilterCategory,
                    IsManual = driver.IsManual,
                    ImportantUrl = driver.ImportantUrl,
                    IsInventoryComponent = driver.IsInventoryComponent,
                    HashAlgorithm = driver.HashAlgorithm,
                    HashValue = driver.HashValue,
                    SortOrder = driver.SortOrder,
                    LocalFolder = driver.LocalFolder,
                    ComponentIdMatchingInventory = driver.ComponentIdMatchingInventory,
                    InventoryVersion = driver.InventoryVersion,
                    IsDependency = driver.IsDependency,
                    HasDependency = driver.HasDependency,
                    IsDockUpdate = driver.IsDockUpdate,
                    IsIsvLocked = driver.IsIsvLocked,
                    IsBios = driver.DriverType == "BIOS" ? true : false,
                    SharedModules = driver.SharedModules,
                    PluginId = driver.PluginId,
                    DriverScanDetails = new DomainModel.DriverScanDetails()
                    {
                        ID = driver.DriverScanDetails.ID,
                        AvailableDriversForUpdate = driver.DriverScanDetails.AvailableDriversForUpdate,
                        ModifiedTime = driver.DriverScanDetails.ModifiedTime,
                        ScanHandler = driver.DriverScanDetails.ScanHandler,
                        ScanSource = driver.DriverScanDetails.ScanSource,
                        ScanType = driver.DriverScanDetails.ScanType,
                        Status = driver.DriverScanDetails.Status
                    },
                })).ToList();
                // In commercial mode, only drivers whose DriverTypeName matches DISPLAY, NETWORK
                // or BIOS case-insensitively are kept. For example, types Display, Audio and BIOS
                // leave Display and BIOS.
                if (isCommercial && driverList?.Count > 0)
                {
                    driverList = driverList.Where(x => x != null &&
                    x.DriverTypeName.ToLower().EqualsAny(BradburyDriverTypeNames.DISPLAY.ToString().ToLower(), BradburyDriverTypeNames.NETWORK.ToString().ToLower(), BradburyDriverTypeNames.BIOS.ToString().ToLower())).ToList();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during Reading the GetDriverDetailsForDriverScanId : ", exception);
                UnitOfWork.Rollback();
            }
            // If the commercial filter throws, driverList still holds the unfiltered list already
            // assigned, and that list is returned.
            return driverList;
        }
        #endregion Public Methods
    }
}
