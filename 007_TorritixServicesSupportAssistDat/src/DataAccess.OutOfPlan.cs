/*
 * Reads and writes support-assist records through the shared UnitOfWork: the latest antivirus scan
 * counts, a driver scan with its drivers and dependencies, the out-of-plan configuration with its
 * region, commodity and model lists, checksums by type, and manual driver install status. Each
 * method opens a transaction with BeginTransaction, calls Complete once its reads or writes are
 * done, and on any exception logs the message and calls Rollback. Failures are not rethrown;
 * callers get null, false or an empty string instead. Some methods return false on bad input
 * before any transaction is opened.
 */
using System;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;


namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        ///<summary>
        /// Get AntiVirus Last Scan Data
        ///</summary>    
        /// <returns>Store in DomainModel SoftwareScanLastScanTime</returns>
        public SoftwareScanLastScanTime GetAntivirusLastScanRecord()
        {
            try
            {
                // The result object is created before the query, so when no matching antivirus
                // record exists the caller gets an object with unset counts rather than null; null
                // is returned only after an exception.
                var result = new SoftwareScanLastScanTime();
                UnitOfWork.BeginTransaction();
                // Only antivirus rows whose DIY value is null or empty are considered, and the one
                // with the highest ID is treated as the latest scan.
                var antiVirus = UnitOfWork.AntiVirus.GetAll().Where(x =>
                 string.IsNullOrEmpty(x.DIY)).OrderByDescending(x => x.ID).FirstOrDefault();

                // The transaction is completed before mapping, because the remaining work only
                // reads fields of the entity already fetched.
                UnitOfWork.Complete();
                if (antiVirus != null)
                {
                    // Each count is what was detected minus what was deleted; for example 5
                    // spyware detected and 3 deleted gives an AVFixCount of 2.
                    result.AVFixCount = Convert.ToInt32(antiVirus.SpywareDetected - antiVirus.SpywareDeleted);
                    result.VirusCount = Convert.ToInt32(antiVirus.VirusDetected - antiVirus.VirusDeleted);
                }

                return result;
            }
            catch (Exception exp)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error("An exception occured during Reading the GetAntivirusLastScanRecord : " + exp.Message);
                UnitOfWork.Rollback();
            }

            // Reached only through the catch block, so a null return always means the read failed.
            return null;
        }

        /// <summary>
        /// Save Driver Details
        /// </summary>        
        /// <param name="driverScanDetails">Object reference of DriverScanDetails</param>
        /// <param name="driverDetailsList">List of Driver Details</param>
        /// <returns>boolean value indicates if the data is saved</returns>
        public bool SaveDriverDetails(DomainModel.DriverScanDetails driverScanDetails, List<DomainModel.DriverDetails> driverDetailsList)
        {
            try
            {
                // A null scan object is rejected before a transaction is opened, so nothing needs
                // rolling back.
                if (driverScanDetails == null) return false;

                UnitOfWork.BeginTransaction();

                //Save Driver Scan Details

                UnitOfWork.DriverScanDetails.Add(new Persistence.IoTEntities.DriverScanDetails
                {
                    ScanType = driverScanDetails.ScanType,
                    ScanHandler = driverScanDetails.ScanHandler,
                    ScanSource = driverScanDetails.ScanSource,
                    AvailableDriversForUpdate = driverScanDetails.AvailableDriversForUpdate,
                    Status = driverScanDetails.Status,
                    ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)

                });

                // A null driverDetailsList throws here, which rolls back the scan row added above
                // and returns false; an empty list saves only the scan row.
                foreach (var dndDetail in driverDetailsList)
                {
                    // Each driver detail is linked to whichever DriverScanDetails row GetAll
                    // returns with the highest ID, and this lookup is repeated on every pass of
                    // the loop.
                    var driverScanDetailsRecord = UnitOfWork.DriverScanDetails.GetAll().OrderByDescending(x => x.ID)
                        .FirstOrDefault();

                    //Save Driver Details
                    UnitOfWork.DriverDetails.Add(new Persistence.IoTEntities.DriverDetails
                    {
                        DriverScanDetails = driverScanDetailsRecord,
                        ScanPnpId = dndDetail.ScanPnpId,
                        DriverTorritixVersion = dndDetail.DriverTorritixVersion,
                        DriverId = dndDetail.DriverId,
                        DriverTitle = dndDetail.DriverTitle,
                        DriverReleaseDate = dndDetail.DriverReleaseDate,
                        DriverLastUpdateDate = dndDetail.DriverLastUpdateDate,
                        DriverDescription = dndDetail.DriverDescription,
                        DriverIsCertified = dndDetail.DriverIsCertified,
                        DriverCategory = dndDetail.DriverCategory,
                        DriverCategoryName = dndDetail.DriverCategoryName,
                        DriverType = dndDetail.DriverType,
                        DriverTypeName = dndDetail.DriverTypeName,
                        ScanVersion = dndDetail.ScanVersion,
                        CatalogVersion = dndDetail.CatalogVersion,
                        RebootRequired = dndDetail.RebootRequired,
                        DriverImportanceLevel = dndDetail.DriverImportanceLevel,
                        DriverUniqeID = dndDetail.DriverUniqeID,
                        Type = dndDetail.Type,
                        DriverSize = dndDetail.DriverSize,
                        DriverFormat = dndDetail.DriverFormat,
                        FileName = dndDetail.FileName,
                        DownloadUrl = dndDetail.DownloadUrl,
                        IsManual = dndDetail.IsManual,
                        LocalFolder = dndDetail.LocalFolder,
                        FilterCategory = dndDetail.FilterCategory,
                        CatalogPnpId = dndDetail.CatalogPnpId,
                        DeviceDescription = dndDetail.DeviceDescription,
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now),
                        ImportantUrl = dndDetail.ImportantUrl,
                        IsInventoryComponent = dndDetail.IsInventoryComponent,
                        HashAlgorithm = dndDetail.HashAlgorithm,
                        HashValue = dndDetail.HashValue,
                        SortOrder = dndDetail.SortOrder,
                        ComponentIdMatchingInventory = dndDetail.ComponentIdMatchingInventory,
                        InventoryVersion = dndDetail.InventoryVersion,
                        IsDependency = dndDetail.IsDependency,
                        HasDependency = dndDetail.HasDependency,
                        IsDockUpdate = dndDetail.IsDockUpdate,
                        IsIsvLocked = dndDetail.IsIsvLocked,
                        SharedModules = dndDetail.SharedModules,
                        PluginId = dndDetail.PluginId,
                        IsBSodCausing = dndDetail.IsBSodCausing
                    });



                    // Dependency rows are written only when Dependencies is set; its RequiredBy,
                    // Requires and Roots lists must then all be non-null, or the Select call
                    // throws and the whole save rolls back.
                    if (dndDetail.Dependencies != null)
                    {
                        // When several rows share a DriverId, the dependency is attached to the
                        // one with the highest RecordID.
                        var driverDetailsRecord = UnitOfWork.DriverDetails.GetAll().Where(
                            x => x.DriverId == dndDetail.DriverId)
                            .OrderByDescending(x => x.RecordID).FirstOrDefault();

                        //Save Update Dependencies if any
                        UnitOfWork.UpdateDependencyDetails.Add(new UpdateDependencyDetails
                        {
                            DriverDetailsID = driverDetailsRecord,
                            RequiredBy = string.Join(",", dndDetail.Dependencies.RequiredBy.Select(g => g.ToString()).ToArray()),
                            Requires = string.Join(",", dndDetail.Dependencies.Requires.Select(g => g.ToString()).ToArray()),
                            Roots = string.Join(",", dndDetail.Dependencies.Roots.Select(g => g.ToString()).ToArray())


                        });
                    }
                }

                // The scan row, all driver rows and all dependency rows are committed together, so
                // a failure on any one driver discards the whole batch.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occured While saving SaveDriversDownload details : " + exp.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after an exception has been logged and rolled back.
            return false;
        }

        /// <summary>
        /// Save out of plan details
        /// </summary>        
        /// <returns>true if out of plan data is saved else false.</returns>
        public bool SaveOutOfPlanDetailsDetails(SupportAssistOutofPlanConfiguration outofPlanConfiguration)
        {
            try
            {
                // The inner configuration object carries the data; when it is null the method
                // returns false without touching the tables.
                var outOfPlanConfiguration = outofPlanConfiguration.OutOfPlanConfiguration;
                if (outOfPlanConfiguration == null) return false;
                UnitOfWork.BeginTransaction();

                // Every existing region, commodity and model row is deleted, not only those of the
                // current out-of-plan row, so the lists saved below fully replace the stored ones.
                var regionDetails = UnitOfWork.RegionDetails.GetAll();
                if (regionDetails.Any())
                {
                    UnitOfWork.RegionDetails.RemoveRange(regionDetails);
                }

                var commodityDetails = UnitOfWork.CommodityDetails.GetAll();
                if (commodityDetails.Any())
                {
                    UnitOfWork.CommodityDetails.RemoveRange(commodityDetails);
                }

                var modelDetails = UnitOfWork.ModelDetails.GetAll();
                if (modelDetails.Any())
                {
                    UnitOfWork.ModelDetails.RemoveRange(modelDetails);
                }
                // Only the out-of-plan row with the highest Id is reused; any older rows are left
                // untouched.
                var outOfPlanDetails =
                    UnitOfWork.OutOfPlanDetails.GetAll().OrderByDescending(x => x.Id).FirstOrDefault();

                if (outOfPlanDetails != null)
                {
                    // An existing row keeps its identity and only its SystemAge and timestamp
                    // change; its child rows were deleted above and are added again below.
                    outOfPlanDetails.SystemAge = outOfPlanConfiguration.SystemAge.Value;
                    outOfPlanDetails.ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now);
                }
                else
                {
                    // The region, commodity and model rows below point at the row just added;
                    // they are linked by entity reference and not by Id.
                    outOfPlanDetails = new OutOfPlanDetails
                    {
                        SystemAge = outOfPlanConfiguration.SystemAge.Value,
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)
                    };
                    UnitOfWork.OutOfPlanDetails.Add(outOfPlanDetails);
                }



                // Each list is skipped when null or empty, and every string in it becomes one row;
                // for example a RegionInclude of two names adds two RegionDetails rows pointing at
                // the same out-of-plan row.
                if (outOfPlanConfiguration.RegionInclude != null && outOfPlanConfiguration.RegionInclude.Any())
                {
                    foreach (var incudeRegion in outOfPlanConfiguration.RegionInclude)
                    {
                        UnitOfWork.RegionDetails.Add(new RegionDetails { RegionName = incudeRegion, OutOfPlanDetails = outOfPlanDetails });
                    }
                }

                if (outOfPlanConfiguration.CommodityInclude != null && outOfPlanConfiguration.CommodityInclude.Any())
                {
                    foreach (var incudeCommodity in outOfPlanConfiguration.CommodityInclude)
                    {
                        UnitOfWork.CommodityDetails.Add(new CommodityDetails
                        { CommodityName = incudeCommodity, OutOfPlanDetails = outOfPlanDetails });
                    }
                }

                // LOB entries are stored as ModelDetails rows in the ModelName column, and
                // GetOutofPlanConfiguration reads them back into LOB.
                if (outOfPlanConfiguration.LOB != null && outOfPlanConfiguration.LOB.Any())
                {
                    foreach (var incudeLob in outOfPlanConfiguration.LOB)
                    {
                        UnitOfWork.ModelDetails.Add(new ModelDetails { ModelName = incudeLob, OutOfPlanDetails = outOfPlanDetails });
                    }
                }
                // The deletions, the out-of-plan update or insert, and the new child rows are
                // committed as one unit, so a failure leaves the previous configuration in place.
                UnitOfWork.Complete();

                return true;
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occured While saving OutOfPlan details : " + exp.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Get Out of plan details
        /// </summary>
        /// <returns></returns>
        public SupportAssistOutofPlanConfiguration GetOutofPlanConfiguration()
        {
            // Stays null when no out-of-plan row exists or when reading fails, so callers cannot
            // tell those cases apart.
            SupportAssistOutofPlanConfiguration outofplanData = null;
            try
            {
                UnitOfWork.BeginTransaction();
                // Takes the first row GetAll yields, without ordering.
                var OutofPlanDetails = UnitOfWork.OutOfPlanDetails.GetAll().FirstOrDefault();


                if (OutofPlanDetails != null)
                {


                    // Child rows are matched to the parent by entity reference; when none match,
                    // the corresponding array is empty rather than null.
                    outofplanData = new SupportAssistOutofPlanConfiguration()
                    {
                        OutOfPlanConfiguration = new SupportAssistOutofPlanConfigurationOutOfPlanConfiguration()
                        {
                            SystemAge = OutofPlanDetails.SystemAge,
                            CommodityInclude = UnitOfWork.CommodityDetails.GetAll().Where(a => a.OutOfPlanDetails
                            == OutofPlanDetails).Select(c => c.CommodityName).ToArray(),
                            RegionInclude = UnitOfWork.RegionDetails.GetAll().Where(a => a.OutOfPlanDetails == OutofPlanDetails).Select(c => c.RegionName).ToArray(),
                            LOB = UnitOfWork.ModelDetails.GetAll().Where(a => a.OutOfPlanDetails == OutofPlanDetails).Select(c => c.ModelName).ToArray()
                        }
                    };
                }

                // Complete runs after all child queries, because the arrays are built by ToArray
                // inside the transaction.
                UnitOfWork.Complete();
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occured While getting OutofPlanConfiguration  : " + exp.Message);
                UnitOfWork.Rollback();
            }
            return outofplanData;
        }

        /// <summary>
        /// Save check sum details
        /// </summary>        
        /// <returns>true if check sum data is saved else false.</returns>
        public bool SaveCheckSumDetails(DomainModel.CheckSumDetails checkSumData)
        {
            try
            {
                if (checkSumData == null) return false;

                UnitOfWork.BeginTransaction();

                //Save CheckSum Value Details
                var resultCollection = UnitOfWork.CheckSumDetails.GetAll().Where(x => x.Type == checkSumData.Type);
                if (resultCollection.Any())
                {
                    // When several rows share the Type, only the first one returned is updated and
                    // the others are left unchanged.
                    var checkSum = resultCollection.FirstOrDefault();
                    checkSum.Type = checkSumData.Type;
                    checkSum.CheckSumValue = checkSumData.CheckSumValue;
                    checkSum.ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now);
                }
                else
                {
                    // No row with this Type exists yet, so a new one is added with the current
                    // Unix timestamp.
                    UnitOfWork.CheckSumDetails.Add(new Persistence.IoTEntities.CheckSumDetails
                    {
                        Type = checkSumData.Type,
                        CheckSumValue = checkSumData.CheckSumValue,
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)
                    });
                }

                // The update or insert is committed here; an exception before this point rolls it
                // back and returns false.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occured While saving SaveCheckSumDetails : " + exp.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Read the CheckSumDetails value
        /// </summary>   
        /// <param name="heartBeatdata">type of the check sum value</param>
        /// <returns>CheckSum Details of the given type</returns>
        public string GetCheckSumDetails(EDriverType heartBeatdata)
        {
            try
            {
                // This placeholder object is always replaced by the query result below, which may
                // be null.
                var checkSumData = new Persistence.IoTEntities.CheckSumDetails();
                UnitOfWork.BeginTransaction();
                //Get the CheckSum value
                checkSumData = UnitOfWork.CheckSumDetails.GetAll().Where(x => x.Type == heartBeatdata.ToString())
                    .OrderByDescending(x => x.ID).FirstOrDefault();
                UnitOfWork.Complete();

                // A missing row returns an empty string, the same value returned after an
                // exception.
                if (checkSumData == null) return string.Empty;

                return checkSumData.CheckSumValue.ToString();
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occured While getting GetCheckSumDetails  : " + exp.Message);
                UnitOfWork.Rollback();
            }
            return string.Empty;
        }

        /// <summary>
        /// Update the status
        /// </summary> 
        /// <param name="recordId">Record id of the driver details</param> 
        /// <param name="eDriverInstallationStatus">Installation status to set</param> 
        /// <returns>boolean value indicates the updated status</returns>
        public bool UpdateManualDriverStatus(int recordId, EDriverInstallationStatus eDriverInstallationStatus)
        {
            try
            {
                // A record id of 0 is rejected before a transaction is opened; other values,
                // including negatives, are queried normally.
                if (recordId == 0)
                {
                    return false;
                }
                //Update the status
                UnitOfWork.BeginTransaction();

                // Only install rows for this driver record that are still Pending are changed, so
                // rows already moved to another status are never overwritten.
                var driverDetails = UnitOfWork.DriverInstallDetails.GetAll().
                    Where(x => x.DriverDetails.RecordID == recordId && x.InstallationStatus == EDriverInstallationStatus.Pending).ToList();

                if (driverDetails != null)
                {
                    foreach (var updateStatus in driverDetails)
                    {
                        // Every pending row for the record gets the same new status; all of them
                        // are saved by the single Complete call below.
                        updateStatus.InstallationStatus = eDriverInstallationStatus;
                    }
                }
                UnitOfWork.Complete();
                // Returns true even when no pending rows matched, so true means the commit
                // succeeded, not that a status changed.
                return true;
            }
            catch (Exception exp)
            {
                Logger.Error("An exception occured While saving UpdateManualDriverStatus details : " + exp.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after an exception has been logged and rolled back.
            return false;
        }
    }
}
