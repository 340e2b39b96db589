/*
 * Reads support history through the UnitOfWork repositories and maps it into domain models for
 * three views: driver download-and-install sessions in a date range, antivirus clean/fix scans
 * from the last day, and BSoD alerts in a date range. Each public method begins a transaction,
 * queries, calls Complete, and on any exception logs the message, calls Rollback and returns a
 * list instead of throwing. Install records are grouped into sessions whose overall result is
 * derived by GetDNDInstallationStatus from the per-driver statuses. Antivirus entries pair a CLEAN
 * record with the FIX record sharing its ScanningID.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

using Unity;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region DND
        /// <summary>
        /// Gets the DND installation details.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns >DND entity object</returns>
        public List<DNDHistory> GetDNDInstallationDetails(DateTime startDate, DateTime endDate, bool isInstall = false)
        {
            // Created before the try so the catch path still returns a list: empty if the failure
            // happens before the grouping at the assignment below, otherwise the entries built so
            // far.
            var resultHistories = new List<DNDHistory>();
            try
            {
                UnitOfWork.BeginTransaction();
                var scanReferences = UnitOfWork.DriverScanDetails.GetAll().Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate
                 && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate && x.ScanType != EDriverScanType.DRDCANARY);

                {
                    var driverDetails = UnitOfWork.DriverDetails.GetAll();
                    var installDetails = new List<Persistence.IoTEntities.DriverInstallDetails>();
                    // With isInstall set, only records still INPROGRESS, DOWNLOADED or
                    // NOT_INITIATED are kept; otherwise every record modified inside the inclusive
                    // start–end range is returned, whatever its status.
                    if (isInstall)
                        installDetails = UnitOfWork.DriverInstallDetails.GetAll().Where(
                            x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate
                            && (x.InstallationStatus == EDriverInstallationStatus.INPROGRESS || x.InstallationStatus == EDriverInstallationStatus.DOWNLOADED || x.InstallationStatus == EDriverInstallationStatus.NOT_INITIATED)).ToList();
                    else
                        installDetails = UnitOfWork.DriverInstallDetails.GetAll().Where(
                          x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate).ToList();
                    // installDetails is already materialized with ToList here; driverDetails is
                    // used later in the projection exactly as GetAll returned it.
                    UnitOfWork.Complete();

                    // When no record matches, ToList yields an empty list, so the grouping
                    // produces no entries and resultHistories stays empty.
                    if (installDetails != null)
                    {
                        // Records sharing a modification timestamp and restore point form one
                        // history entry. Triggered and DriversDetails are looked up by timestamp
                        // alone, so groups with the same timestamp see the same records. Each
                        // install record is joined to driver details by RecordID, and its status
                        // is upper-cased for the status check below. Size converts bytes to
                        // megabytes rounded to two decimals, e.g. 1,500,000 / 1024 / 1024 = 1.4305
                        // → 1.43. A missing restore point gives IsRestorePointUsed false and
                        // RestoreId 0.
                        resultHistories = installDetails.GroupBy(g => new { g.ModifiedTimeUnixFormat, g.RestorePoint }).Select(group => new DNDHistory
                        {
                            ScanName = "DRIVERANDDOWNLOADINSTALL",
                            Type = "INSTALL",
                            Triggered = installDetails.FirstOrDefault(installtype => installtype.ModifiedTimeUnixFormat == group.Key.ModifiedTimeUnixFormat).InstallType.ToString(),
                            Time = (group.Key.ModifiedTimeUnixFormat).ConvertToSystemDateTimeFromUnixTimeStamp(),
                            IsRestorePointUsed = group.Key.RestorePoint != null ? group.Key.RestorePoint.IsUsed : false,
                            RestoreId = group.Key.RestorePoint != null ? group.Key.RestorePoint.ID : 0,
                            DriversDetails = installDetails.Where(w => w.ModifiedTimeUnixFormat == group.Key.ModifiedTimeUnixFormat).SelectMany(s => driverDetails.Where(l => l.RecordID == s.DriverDetails.RecordID)?.Select(d => new AvailableDrivers
                            {
                                DriverId = d.DriverScanDetails.ID,
                                DriverName = d.DriverTitle,
                                Version = d.DriverTorritixVersion,
                                Size = Math.Round(Convert.ToDouble(d.DriverSize) / 1024 / 1024, 2),
                                ImportanceLevel = !string.IsNullOrEmpty(d.DriverImportanceLevel) ? d.DriverImportanceLevel.ToUpper() : string.Empty,
                                Status = s.InstallationStatus.ToString().ToUpper()
                            })
                            ).ToList()
                        }).ToList();

                    }
                }
                if (resultHistories.Any())
                {
                    // FinalResult must be set before the Triggered relabelling, but it depends
                    // only on the driver statuses, not on Triggered.
                    resultHistories.ForEach(x =>
                    {
                        x.FinalResult = GetDNDInstallationStatus(x.DriversDetails).ToUpper();
                    });
                    // Maps the install-type enum name to a display label: AUTOMATIC and MANUAL
                    // both become MANUAL, REMOTE becomes TECHDIRECT, and any other value keeps its
                    // enum name unchanged.
                    foreach (var item in resultHistories)
                    {
                        if (item.Triggered.Equals(EDriverInstallType.WEB.ToString()))
                        {
                            item.Triggered = "WEB";
                        }
                        else
                        if (item.Triggered.Equals(EDriverInstallType.SCHEDULED.ToString()))
                        {
                            item.Triggered = "SCHEDULED";
                        }
                        else
                        if (item.Triggered.EqualsAny(new string[] { EDriverInstallType.AUTOMATIC.ToString(), EDriverInstallType.MANUAL.ToString() }))
                        {
                            item.Triggered = "MANUAL";
                        }
                        else if (item.Triggered.Equals(EDriverInstallType.REMOTE.ToString()))
                        {
                            item.Triggered = "TECHDIRECT";
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace; the caller receives a
                // normal list and cannot tell a failure from an empty result.
                Logger.Error("An exception occured during Reading the GetDNDInstallationDetails : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return resultHistories;
        }

        /// <summary>
        /// Failure outranks success: any failed, cancelled, timed-out, aborted or rolled-back
        /// driver makes the session FAILED, even if others completed. Otherwise any COMPLETED,
        /// REBOOT_REQUIRED or REBOOTED driver gives COMPLETED, and everything else, including an
        /// empty list, gives INITIATED. Examples: [COMPLETED, CANCELLED] → FAILED; [INPROGRESS,
        /// REBOOTED] → COMPLETED; [DOWNLOADED] → INITIATED. Matching ignores case.
        /// </summary>
        private string GetDNDInstallationStatus(IEnumerable<AvailableDrivers> driverInstallDetails)
        {
            if (driverInstallDetails.Where(x => x.Status.Equals(EDriverInstallationStatus.DOWNLOAD_FAILED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.INSTALL_FAILED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.CANCELLED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.FAILED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.TIMED_OUT.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.ABORTED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.ROLLED_BACK.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.DOWNLOAD_CANCELLED.ToString(), StringComparison.InvariantCultureIgnoreCase)).Count() > 0)
                return EDriverInstallationStatus.FAILED.ToString();
            else if (driverInstallDetails.Any(x => x.Status.Equals(EDriverInstallationStatus.COMPLETED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.REBOOT_REQUIRED.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                                                x.Status.Equals(EDriverInstallationStatus.REBOOTED.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                return EDriverInstallationStatus.COMPLETED.ToString();
            else
                return EDriverInstallationStatus.INITIATED.ToString();
        }

        #endregion

        #region Hardware Buddy
        /// <summary>
        /// Gets the anti virus scan history for HB.
        /// </summary>
        /// <returns >Antivirus entity object</returns>
        public List<ScanResult> GetAntiVirusScanHistoryForHB()
        {
            var scanResultHistories = new List<ScanResult>();
            try
            {
                UnitOfWork.BeginTransaction();
                // Keeps CLEAN scans whose modification time is at most one day (TotalDays ≤ 1)
                // before the current local time; each becomes the anchor for at most one history
                // entry.
                var fixPlusCleanScanDetails = UnitOfWork.AntiVirus.GetAll().Where(x => ((DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays) <= 1
                                                                                && (x.ScanType == ScanType.CLEAN.ToString()));
                foreach (var data in fixPlusCleanScanDetails)
                {
                    // SingleOrDefault throws if two records share a ScanningID and scan type; the
                    // catch then returns the entries added so far.
                    var cleanDataScan = UnitOfWork.AntiVirus.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == ScanType.CLEAN.ToString()).SingleOrDefault();
                    var fixDataScan = UnitOfWork.AntiVirus.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == ScanType.FIX.ToString()).SingleOrDefault();
                    // With a FIX record, detected counts come from the clean scan and deleted
                    // counts and time from the fix scan; the fix status decides the result unless
                    // it is empty.
                    if (fixDataScan != null)
                    {
                        var cleanFileDetails = cleanDataScan != null ? UnitOfWork.AntiVirusDetails.GetAll().Where(x => x.AntiVirus.ID == cleanDataScan.ID) : null;
                        if (fixDataScan != null)
                        {
                            UnitOfWork.AntiVirusDetails.GetAll().Where(x => x.AntiVirus.ID == fixDataScan.ID);
                        }
                        // An entry is added only if the clean scan has at least one detail row.
                        // One ScanResult is projected per row, but every field comes from the scan
                        // records, so keeping the first loses nothing.
                        if (cleanFileDetails != null && cleanFileDetails.ToList().Count != 0)
                        {
                            var scanResult = cleanFileDetails.Select(cleanFileDetail => new ScanResult
                            {
                                ScanName = "Remove Viruses and Malware",
                                Type = string.IsNullOrEmpty(cleanDataScan.DIY) ? "SCAN" : cleanDataScan.DIY,
                                Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                                FinalResult = !string.IsNullOrEmpty(fixDataScan.Status) ? GetSREScanFinalResult(fixDataScan.Status) : GetSREScanFinalResult(cleanDataScan.Status),
                                Time = (fixDataScan.ModifiedTimeUnixFormat).ConvertToSystemDateTimeFromUnixTimeStamp(),
                                ScannedFiles = cleanDataScan.FilesScanned,
                                VirusDetected = cleanDataScan.VirusDetected,
                                VirusDeleted = fixDataScan.VirusDeleted,
                                SpywareDetected = cleanDataScan.SpywareDetected,
                                SpywareDeleted = fixDataScan.SpywareDeleted
                            }).ToList();
                            scanResultHistories.Add(scanResult.FirstOrDefault());
                        }

                    }
                    else
                    {
                        // Without a FIX record every count, status and time comes from the clean
                        // scan alone, and an empty DIY value gives the lower-case type "scan".
                        var scanResult = new ScanResult
                        {
                            ScanName = "Remove Viruses and Malware",
                            Type = string.IsNullOrEmpty(cleanDataScan.DIY) ? "SCAN".ToLower() : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = cleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            ScannedFiles = cleanDataScan.FilesScanned,
                            VirusDetected = cleanDataScan.VirusDetected,
                            VirusDeleted = cleanDataScan.VirusDeleted,
                            SpywareDetected = cleanDataScan.SpywareDetected,
                            SpywareDeleted = cleanDataScan.SpywareDeleted
                        };
                        scanResultHistories.Add(scanResult);
                    }
                }
                // Complete runs after the whole loop, so all repository reads above happen inside
                // one transaction.
                UnitOfWork.Complete();
                return scanResultHistories;

            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetAntiVirusScanHistoryForHB : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return scanResultHistories;

        }

        /// <summary>
        /// Gets bs o d details.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns >BSoD entity object</returns>
        public List<BSoDAlert> GetBSoDDetailsHistory(DateTime startDate, DateTime endDate)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The inclusive range test converts AlertTimeStampUnixFormat to DateTime on each
                // side, so startDate and endDate are compared against converted values.
                var bsodDetails = UnitOfWork.BsoDDetails.GetAll().Where(
                            x => x.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                UnitOfWork.Complete();

                // Each alert maps one to one, with the constant labels BSOD, ERROR and SCAN; the
                // bug-check code, four parameters and driver fields are copied as stored.
                return bsodDetails.Select(alert => new BSoDAlert
                {
                    ScanName = "BSOD",
                    FinalResult = "ERROR",
                    Type = "SCAN",
                    Time = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    BugCheckCode = alert.BugCheckCode,
                    Parameter1 = alert.Parameter1,
                    Parameter2 = alert.Parameter2,
                    Parameter3 = alert.Parameter3,
                    Parameter4 = alert.Parameter4,
                    DeviceName = alert.DeviceName,
                    DriverVersion = alert.DriverVersion,
                    DriverPath = alert.DriverPath,
                    ReportId = alert.ReportId
                }).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the BSoD details : " + ex.Message);
                UnitOfWork.Rollback();

            }
            // Reached only after an exception, so failures return a fresh empty list rather than a
            // partial one.
            return new List<BSoDAlert>();
        }

        #endregion

    }
}
