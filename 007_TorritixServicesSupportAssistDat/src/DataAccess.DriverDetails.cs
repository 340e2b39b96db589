/*
 * Reads driver-update data for the latest qualifying driver scan and maps it into domain
 * DriverDetails objects, and parses per-driver dependency GUID lists. Each of the three methods
 * opens a UnitOfWork transaction, queries repositories through GetAll with LINQ filters, and calls
 * Complete. On any exception it logs the message, calls Rollback and returns null, so callers must
 * treat null as failure and an empty list as no matching data. Both list methods use at most one
 * scan, the highest-ID scan modified within the past seven days whose status is not Failed, and
 * they drop drivers in the Red filter category. GetDriverDetailsInfoList also removes installed
 * drivers, narrows the result by driver type on commercial builds, and sets the isCommercial field
 * as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using DriverDetails = Torritix.Services.SupportAssist.DomainModel.DriverDetails;
using DriverDetailsEntity = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverDetails;
using DriverScanDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverScanDetails;
using DriverInstallDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverInstallDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Data Access class for IOT updates and dependencies
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// This method will Retrieve the Driver Details of the last scan from Database, filtered by the source Parameter when one is given
        /// </summary>
        public List<DriverDetails> GetLastScanAllDriverDetails(string source = null)
        {
            // Any exception from the queries or the mapping is caught below, so this method
            // returns either a list, possibly empty, or null on failure.
            try
            {
                UnitOfWork.BeginTransaction();

                List<DriverScanDetails> driverScanDetails;
                // A null or empty source means no ScanSource filter; otherwise ScanSource must
                // equal source exactly, using a case-sensitive string comparison.
                if (!string.IsNullOrEmpty(source))
                {
                    // The seven-day window compares the converted Unix timestamp against local
                    // DateTime.Now. OrderByDescending on ID plus Take(1) keeps only the newest
                    // qualifying scan, so the list holds zero or one element; for example, scans
                    // 10 and 12 both inside the window yield only scan 12.
                    driverScanDetails = UnitOfWork.DriverScanDetails.GetAll().Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now.AddDays(-7) && x.Status != EDriverScanStatus.Failed && x.ScanSource == source).OrderByDescending(x => x.ID).Take(1).ToList();
                }
                else
                {
                    driverScanDetails = UnitOfWork.DriverScanDetails.GetAll().Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now.AddDays(-7) && x.Status != EDriverScanStatus.Failed).OrderByDescending(x => x.ID).Take(1).ToList();
                }

                // Red-category drivers are excluded here across all scans; matching drivers to the
                // selected scan happens in the projection below.
                IEnumerable<DriverDetailsEntity> driverList = UnitOfWork.DriverDetails.GetAll().Where(x => x.FilterCategory != EDriverFilterCategory.Red);
                // The Where on driverList is deferred, so it is evaluated when the return
                // statement enumerates it, after this call.
                UnitOfWork.Complete();

                // Drivers are matched to the selected scan by DriverScanDetails.ID, and with no
                // qualifying scan the result is an empty list rather than null. IsBios is true
                // only when DriverType is exactly "BIOS", compared case-sensitively. Unlike
                // GetDriverDetailsInfoList, this projection leaves DriverDependencyDetails and
                // IsBSodCausing unset.
                return driverScanDetails?.SelectMany(scan => driverList?.Where(x => x.DriverScanDetails.ID == scan.ID)
                        .Select(driver => new DriverDetails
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
                            IsBios = driver.DriverType == "BIOS",
                            SharedModules = driver.SharedModules,
                            PluginId = driver.PluginId
                        })).ToList();
            }
            catch (Exception exc)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error("An exception occured during Reading the GetLastScanAllDriverDetails : " + exc.Message);
                UnitOfWork.Rollback();
            }

            // Reached only after an exception, so null signals failure.
            return null;
        }

        /// <summary>
        /// This method will Retrieve the Driver Details from Database 
        /// </summary>
        public List<DriverDetails> GetDriverDetailsInfoList()
        {
            try
            {
                // The IsCommercialBuild setting is read before the transaction begins. An empty
                // value means non-commercial, while a value Convert.ToBoolean cannot parse throws
                // and makes the method return null.
                string isEnable = GetAppSettingValue(EAppSetting.IsCommercialBuild);
                // isCommercial is stored on the instance rather than in a local, so this call also
                // updates the value seen by any other code reading that field.
                isCommercial = !String.IsNullOrEmpty(isEnable) && Convert.ToBoolean(isEnable);
                UnitOfWork.BeginTransaction();
                List<DriverDetails> driverDetailsInfoList = new List<DriverDetails>();

                // Only scans whose ScanSource is the Lite source name qualify. The seven-day
                // window, the Failed exclusion and the newest-by-ID Take(1) match
                // GetLastScanAllDriverDetails.
                List<DriverScanDetails> driverScanDetails = UnitOfWork.DriverScanDetails.GetAll()
                   .Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= DateTime.Now.AddDays(-7) && x.Status != EDriverScanStatus.Failed && x.ScanSource == EDriverScanSource.Lite.ToString()).OrderByDescending(x => x.ID)
                   .Take(1).ToList();

                IEnumerable<DriverDetailsEntity> driverList = UnitOfWork.DriverDetails.GetAll().Where(x => x.FilterCategory != EDriverFilterCategory.Red);
                // These three statuses count a driver record as already installed.
                IEnumerable<DriverInstallDetails> driverInstallDetails = UnitOfWork.DriverInstallDetails.GetAll()?.Where(x => x.InstallationStatus == EDriverInstallationStatus.InstalledSuccesfully ||
                                                                                            x.InstallationStatus == EDriverInstallationStatus.InstalledWithout2ndIteration || x.InstallationStatus == EDriverInstallationStatus.InstalledWithRebootFailure);
                // The gray check uses a wider status set that adds UpdateRecommended and
                // NotInstalled, so a gray driver with any such record counts as handled.
                IEnumerable<DriverInstallDetails> grayDriverInstallDetails = UnitOfWork.DriverInstallDetails.GetAll()?.Where(x => x.InstallationStatus == EDriverInstallationStatus.InstalledSuccesfully ||
                                                                                            x.InstallationStatus == EDriverInstallationStatus.InstalledWithout2ndIteration || x.InstallationStatus == EDriverInstallationStatus.InstalledWithRebootFailure ||
                                                                                            x.InstallationStatus == EDriverInstallationStatus.UpdateRecommended || x.InstallationStatus == EDriverInstallationStatus.NotInstalled);
                // Collects gray drivers from any scan that have at least one matching install
                // record by RecordID. GroupBy on DriverId followed by SelectMany only reorders the
                // same elements, so every match is kept; the list is used below only to look up
                // DriverIds.
                var InstalledGreyList = driverList?.Where(driver => driver.FilterCategory == EDriverFilterCategory.Gray && grayDriverInstallDetails?.Where(i => i.DriverDetails.RecordID == driver.RecordID).Count() > 0).GroupBy(group => group.DriverId).SelectMany(item => item).ToList();
                // A scan driver is kept only when no gray-list entry shares its DriverId and no
                // installed record references its RecordID. Because the gray list spans all scans,
                // a gray driver D with a NotInstalled record in an older scan hides the current
                // scan's driver D even though its RecordID differs. GetDriverDependency runs once
                // per kept driver while the transaction is still open.
                driverDetailsInfoList = driverScanDetails?.SelectMany(scan => driverList?.Where(x => x.DriverScanDetails.ID == scan.ID &&
                (InstalledGreyList?.Where(grey => grey.DriverId == x.DriverId).Count() == 0 && driverInstallDetails.Where(m => m.DriverDetails.RecordID == x.RecordID).Count() == 0)).Select(driver => new DriverDetails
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
                    DriverDependencyDetails = GetDriverDependency(driver.RecordID),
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
                    IsBios = driver.DriverType == "BIOS",
                    SharedModules = driver.SharedModules,
                    PluginId = driver.PluginId,
                    IsBSodCausing = driver.IsBSodCausing
                })).ToList();

                // Complete runs only after ToList has enumerated the query and the per-driver
                // dependency lookups.
                UnitOfWork.Complete();

                // On commercial builds with a non-empty list, only drivers whose lowercased
                // DriverTypeName matches the lowercased RE, Driver or BIOS enum names through
                // EqualsAny are returned. Non-commercial builds, or an empty list, get the list
                // unchanged. A null DriverTypeName makes ToLower throw, which ends in the catch
                // block and a null result.
                return isCommercial && driverDetailsInfoList?.Count > 0 ? driverDetailsInfoList.Where(x => x != null && x.DriverTypeName.ToLower().EqualsAny(BradburyDriverTypeNames.RE.ToString().ToLower(), BradburyDriverTypeNames.Driver.ToString().ToLower(), BradburyDriverTypeNames.BIOS.ToString().ToLower())).ToList() : driverDetailsInfoList;
            }
            catch (Exception exc)
            {
                Logger.Error("An exception occured during Reading the GetDriverDetails : " + exc.Message);
                UnitOfWork.Rollback();
            }

            // Null here means failure, while an empty list means no driver passed the filters.
            return null;
        }

        /// <summary>
        /// This method will Retrieve the Update Dependency from Database based on the driver record id
        /// </summary>
        public UpdateDependency GetDependencyDetails(long recordId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                UpdateDependency updateDependency = new UpdateDependency();

                // Only the first dependency record for the RecordID is used; any further records
                // with the same RecordID are ignored.
                UpdateDependencyDetails updateDependencyDetails = UnitOfWork.UpdateDependencyDetails.GetAll().Where(x => x.DriverDetailsID.RecordID == recordId).FirstOrDefault();

                // The GUID parsing below happens after the transaction has been completed.
                UnitOfWork.Complete();

                // When no record exists, the newly constructed UpdateDependency is returned
                // without its lists being assigned here.
                if (updateDependencyDetails != null)
                {
                    // Each field holds comma-separated GUID strings: two GUIDs joined by a comma
                    // yield a two-element list, and null or empty yields an empty list. Any
                    // segment that is not a valid GUID, including the empty segment left by a
                    // trailing comma, makes new Guid throw, so the method returns null.
                    updateDependency.Roots = string.IsNullOrEmpty(updateDependencyDetails.Roots) ? new List<Guid>() : Array.ConvertAll(updateDependencyDetails.Roots.Split(','), s => new Guid(s)).ToList();
                    updateDependency.Requires = string.IsNullOrEmpty(updateDependencyDetails.Requires) ? new List<Guid>() : Array.ConvertAll(updateDependencyDetails.Requires.Split(','), s => new Guid(s)).ToList();
                    updateDependency.RequiredBy = string.IsNullOrEmpty(updateDependencyDetails.RequiredBy) ? new List<Guid>() : Array.ConvertAll(updateDependencyDetails.RequiredBy.Split(','), s => new Guid(s)).ToList();
                }

                return updateDependency;
            }
            catch (Exception exc)
            {
                Logger.Error("An exception occured during Reading the GetDependencyDetails : " + exc.Message);
                UnitOfWork.Rollback();
            }

            // Null is returned only after an exception; a missing dependency record returns a
            // non-null object instead.
            return null;
        }
    }
}
