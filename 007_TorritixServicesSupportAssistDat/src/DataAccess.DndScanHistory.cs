/*
 * Builds a driver-scan history for a date range, with one record per scan that gives its result,
 * its trigger source, its time and the driver updates still offered. Scan, driver and install
 * records are read between BeginTransaction and Complete on the unit of work, then filtered in
 * memory. BSoD-related and amber drivers are dropped, and grey drivers that already reached a
 * download or install step are dropped and tied to a later scan. On commercial systems only
 * chipset, NIC and VGA drivers remain. Any exception is logged, the transaction is rolled back and
 * an empty list is returned.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using DriverScanDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverScanDetails;
using DriverDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Method to GetDNDScanDetails
        /// </summary>
        /// <param name="startDate">startDate</param>
        /// <param name="endDate">endDate</param>
        /// <returns></returns>
        public List<DNDHistory> GetDNDScanDetails(DateTime startDate, DateTime endDate)
        {
            // Created before the try so the catch path still returns a non-null list, which stays
            // empty unless the projection at the end completes.
            List<DNDHistory> localDNDHistory = new List<DNDHistory>();
            try
            {
                // Every repository read below sits between this call and Complete, and the catch
                // block rolls back if any step throws.
                UnitOfWork.BeginTransaction();
                // Each stored modification time is a Unix timestamp and is converted before the
                // inclusive comparison with both bounds. Device scans are excluded.
                IEnumerable<DriverScanDetails> scanDetails = UnitOfWork.DriverScanDetails.GetAll().Where(x => ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) >= startDate && ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) <= endDate && x.ScanType != EDriverScanType.Device);
                IEnumerable<DriverDetails> allDriversDetails = UnitOfWork.DriverDetails.GetAll();
                // Drivers are removed if their category is BSoD or if they are flagged as causing
                // a BSoD, so both conditions exclude a driver independently.
                allDriversDetails = allDriversDetails.Where(x => x.FilterCategory != EDriverFilterCategory.BSoD);
                //ApplyBSOD filter here if we have already fetched the data
                allDriversDetails = allDriversDetails.Where(x => !x.IsBSodCausing);
                var allDriverInstallDetails = UnitOfWork.DriverInstallDetails.GetAll();


                UnitOfWork.Complete();

                // These statuses mark a driver that was at least attempted: downloaded, failed,
                // not found or awaiting reboot.
                var grayDriverInstallDetails = allDriverInstallDetails.Where(x => x.InstallationStatus == EDriverInstallationStatus.DownloadFailed ||
                                                                                  x.InstallationStatus == EDriverInstallationStatus.DriverNotFound ||
                                                                                  x.InstallationStatus == EDriverInstallationStatus.Downloaded ||
                                                                                  x.InstallationStatus == EDriverInstallationStatus.InstallFailed ||
                                                                                  x.InstallationStatus == EDriverInstallationStatus.RebootRequired);

                // Grey drivers with at least one attempted install record matched on RecordID. The
                // GroupBy and SelectMany keep every such record but place records with the same
                // DriverId next to each other.
                List<DriverDetails> InstalledGreyList =
                allDriversDetails.Where(driver => driver.FilterCategory == EDriverFilterCategory.Grey &&
                grayDriverInstallDetails.Where(i => i.DriverDetails.RecordID == driver.RecordID).Count() > 0).GroupBy(group => group.DriverId)
                .SelectMany(item => item).ToList();

                //Amber drivers and Grey drivers that were already processed for install are filtered out

                List<DriverDetails> driversDetails = allDriversDetails.Where(x =>
                x.FilterCategory != EDriverFilterCategory.Amber && InstalledGreyList.Where(g => g.DriverId == x.DriverId).Count() == 0).ToList();
               

                // Show only chipset, NIC and VGA drivers for commercial system
                if (isCommercial)
                {
                    // Null-conditional count, so a null or empty list skips the type filter.
                    if (driversDetails?.Count > 0)
                    {
                        // The comparison is case-insensitive because both sides are lowered. For
                        // example, a type name in mixed case still matches the lowered enum name
                        // of the chipset type.
                        driversDetails = driversDetails.Where(x => x != null &&
                                       x.DriverTypeName.ToLower().EqualsAny(
                                            BradburyDriverTypeNames.ChipsetDriver.ToString().ToLower(),
                                            BradburyDriverTypeNames.NICDriver.ToString().ToLower(),
                                            BradburyDriverTypeNames.VGADriver.ToString().ToLower()
                                            )).ToList();
                    }
                }

                // Each attempted grey driver is mapped to the first scan in scanDetails order
                // whose ID is greater than the driver's own scan ID. For example, a driver from
                // scan 5 with scans 3, 7 and 9 maps to 7. With no later scan, ScanID is the
                // default value. Size converts bytes to megabytes rounded to two places, so
                // 5,242,880 bytes gives 5.
                var tempInstalled = (from ig in InstalledGreyList
                                     select new { ScanID = scanDetails.Select(s => s.ID).Where(s => s > ig.DriverScanDetails.ID).FirstOrDefault(),
                                         ig.DriverId, ig.DriverTitle, ModifiedTimeUnixFormat = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(ig.ModifiedTimeUnixFormat),
                                         ig.DriverTorritixVersion,
                                         Size = Math.Round(Convert.ToDouble(ig.DriverSize) / 1024 / 1024, 2),
                                         ImportanceLevel = !string.IsNullOrEmpty(ig.DriverImportanceLevel) ? ig.DriverImportanceLevel.ToUpper() : string.Empty });


                if (scanDetails != null)
                {
                    // Triggered is WEB for a scan from ESupport, SCHEDULED for a Schedule scan,
                    // and otherwise the scan type name in upper case. When some grey driver maps
                    // to this scan, UpdatesAvailable leaves out drivers whose DriverId appears in
                    // any mapped entry. DriversDetails leaves out only the drivers mapped to this
                    // same scan. Otherwise both take all of the scan's remaining drivers.
                    localDNDHistory = scanDetails.Select(scan => new DNDHistory()
                    {
                        ScanName = "DRIVERANDDOWNLOADSCAN",
                        FinalResult = scan.Status.ToString().ToUpper(),
                        Type = "SCAN",
                        Triggered = scan.ScanSource == "ESupport" ? "WEB" :
                        (scan.ScanType.ToString() == "Schedule" ? "SCHEDULED" : scan.ScanType.ToString().ToUpper()),
                        Time = scan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        UpdatesAvailable = InstalledGreyList == null ? driversDetails.Where(x => x.DriverScanDetails.ID == scan.ID).Count() :
                        tempInstalled.Where(g => g.ScanID == scan.ID).Count() > 0 ? driversDetails.Where(x => x.DriverScanDetails.ID == scan.ID && tempInstalled.Where(g => g.DriverId == x.DriverId).Count() == 0).Count() :
                        driversDetails.Where(x => x.DriverScanDetails.ID == scan.ID).Count(),
                        DriversDetails =
                        tempInstalled.Where(g => g.ScanID == scan.ID).Count() > 0 ?
                        driversDetails.Where(d => d.DriverScanDetails.ID == scan.ID && tempInstalled.Where(g => g.ScanID == scan.ID && d.DriverId == g.DriverId).Count() == 0).Select(availableDrivers => new AvailableDrivers()
                        {
                            DriverId = availableDrivers.DriverScanDetails.ID,
                            DriverName = availableDrivers.DriverTitle,
                            Version = availableDrivers.DriverTorritixVersion,
                            Size = Math.Round(Convert.ToDouble(availableDrivers.DriverSize) / 1024 / 1024, 2),
                            ImportanceLevel = !string.IsNullOrEmpty(availableDrivers.DriverImportanceLevel) ? availableDrivers.DriverImportanceLevel.ToUpper() : string.Empty
                        }).ToList() :
                        driversDetails.Where(x => x.DriverScanDetails.ID == scan.ID).Select(availableDrivers => new AvailableDrivers()
                        {
                            DriverId = availableDrivers.DriverScanDetails.ID,
                            DriverName = availableDrivers.DriverTitle,
                            Version = availableDrivers.DriverTorritixVersion,
                            Size = Math.Round(Convert.ToDouble(availableDrivers.DriverSize) / 1024 / 1024, 2),
                            ImportanceLevel = !string.IsNullOrEmpty(availableDrivers.DriverImportanceLevel) ? availableDrivers.DriverImportanceLevel.ToUpper() : string.Empty
                        }).ToList()
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, without its stack trace.
                Logger.Error("An exception occured during Reading the GetDNDScanDetails : " + e.Message);
                UnitOfWork.Rollback();
            }
            // Holds the full history on success and an empty list after any exception.
            return localDNDHistory;
        }
    }
}
