/*
 * Reads and writes support-assist records through the shared UnitOfWork: the latest create-issue
 * hardware diagnostic, unread hard drive and memory alerts, fixable items from the latest full
 * antivirus scan, a subscription entitlement, and data-migration records. Eight of the nine
 * methods wrap their repository work in BeginTransaction and Complete; SaveCDMSubscriptionDetails
 * does neither. On any exception, every method logs the message, calls Rollback and returns an
 * empty, null or false result instead of throwing. Entitlement fields are stored encrypted with
 * EncryptSaString and read back through DecryptSaString. Dates are stored as Unix timestamps and
 * converted to and from DateTime at this boundary.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.CDM;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections.Generic;
using System.Linq;
using CDMSubscription = Torritix.Services.SupportAssist.DomainModel.CDMSubscription;
using AntiVirusDetails = Torritix.Services.SupportAssist.DomainModel.AntiVirusDetails;
using DataMigrationSettings = Torritix.Services.SupportAssist.DomainModel.CDM.DataMigrationSettings;
using DataMigrationCommonFiles = Torritix.Services.SupportAssist.DomainModel.CDM.DataMigrationCommonFiles;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region TechDirect Hardware Tests

        /// <summary>
        /// Get latest Detail from Hardware Scan
        /// </summary>
        public ScanResult GetTechDirectHardwareTestLastScanRecord()
        {
            // Created before the try, so the caller always gets a non-null ScanResult. Its
            // RemoteCommandHardwareScanDetails stays unset when no matching history exists or the
            // query throws.
            ScanResult scanResult = new ScanResult();
            try
            {
                UnitOfWork.BeginTransaction();

                // LaunchContext is matched against the CreateIssue enum name after upper-casing
                // both sides, so "createissue" also matches. The highest ID is taken as the most
                // recent run.
                DiagHistories latestDiagHistory = UnitOfWork.DiagHistories.GetAll().Where(x => x.LaunchContext.ToUpper().Equals(LaunchContext.CreateIssue.ToString().ToUpper())).OrderByDescending(x => x.ID).FirstOrDefault();


                // Null means no CreateIssue diagnostic run is recorded, and the result goes back
                // with no scan details.
                if (latestDiagHistory != null)
                {
                    // The per-device summary is built from the same history row by
                    // GetDeviceTestStatusDetails, before Complete, so any reads it makes fall
                    // inside the open transaction.
                    scanResult.RemoteCommandHardwareScanDetails = new RemoteCommandHardwareScanDetails
                    {
                        OverallScanResult = latestDiagHistory.ScriptResult,
                        DeviceTestSummary = GetDeviceTestStatusDetails(latestDiagHistory)
                    };
                }

                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error("An exception occured in GetTechDirectHardwareTestLastScanRecord : " + e.Message);
                UnitOfWork.Rollback();
            }

            return scanResult;
        }
        #endregion

        #region Get Critical Alerts

        /// <summary>
        /// This method will retrieve list of critical alerts
        /// </summary>
        /// <returns> List of Alerts</returns>
        public List<AlertDetails> GetCriticalAlerts()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Status must equal the Unread enum name exactly (case-sensitive), while Commodity
                // is compared ignoring case, so "harddrive" or "MEMORY" qualify. Rows are ordered
                // newest first by converting the Unix modified time to DateTime.
                var alerts = UnitOfWork.AlertDetails.GetAll()
                    .Where(
                        x =>
                            x.AlertStatus == EAlertStatus.Unread.ToString() &&
                            (String.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0 ||
                             String.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0))
                    .OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp());

                // Where and OrderByDescending are deferred LINQ operators, so the filtering,
                // timestamp conversion and sorting run when Any and ToList enumerate the query
                // below, after Complete.
                UnitOfWork.Complete();

                if (alerts != null && alerts.Any())
                {
                    return alerts.ToList();
                }
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during GetCriticalAlerts : " + e.Message);
                UnitOfWork.Rollback();
            }
            // Reached both when no alert qualifies and after an exception, so callers get null
            // rather than an empty list in either case and cannot tell them apart.
            return null;
        }

        #endregion

        #region Get Available Htdog's
        /// <summary>
        /// Get Available Pup in the system
        /// </summary>
        public IList<AntiVirusDetails> GetPupsAvailableToFix()
        {
            try
            {
                UnitOfWork.BeginTransaction();

               // Picks the full scan with an empty DIY value and the highest ID. The
               // null-conditional guards a null GetAll result.
               var systemLatestScanDetails = UnitOfWork.AntiVirus.GetAll()?.Where(x => string.IsNullOrEmpty(x.DIY) && x.ScanType == ScanType.FullScan.ToString()).OrderByDescending(x => x.ID).FirstOrDefault();

                // Keeps items of that scan only, dropping the ForceRebootMachine ID, items with no
                // AVGroup, and items already fixed. Entries whose AntiVirus link is null never
                // equal the scan ID and drop out. With no qualifying scan this stays null and the
                // details are not queried.
                var antivirusPupsDetails = systemLatestScanDetails == null ? null : UnitOfWork.AntiVirusDetails.GetAll()?.Where(x => x.AntiVirus?.ID == systemLatestScanDetails?.ID && x.ID != ESecurityID.ForceRebootMachine.ToString() && !string.IsNullOrEmpty(x.AVGroup) && !x.IsFix);


                // As in GetCriticalAlerts, the filter above is deferred and is evaluated by Any
                // and GroupBy after Complete.
                UnitOfWork.Complete();
                //Get only one Htdog from the same Group, because states in the same group are interdependent.
                //We have to avoid the duplicate in same group.
                List<AntiVirusDetails> pupsAvailableForFix = new List<AntiVirusDetails>();
                // No qualifying scan or items yields an empty list, not null; unlike
                // GetCriticalAlerts, null is returned here only after an exception.
                if (antivirusPupsDetails != null && antivirusPupsDetails.Any())
                {
                    // One entry per AVGroup: three items in group "A" and one in "B" give two
                    // results. No ordering is applied, so which item of a group is kept follows
                    // the source order.
                    antivirusPupsDetails?.GroupBy(x => x.AVGroup).ForEach(group =>
                    {
                        var pup = group.FirstOrDefault();
                        if (pup != null)
                        {
                            // Copies only group, description and ID into a new domain object,
                            // mapping AVGroup to Group.
                            pupsAvailableForFix.Add(new AntiVirusDetails
                            {
                                Group = pup.AVGroup,
                                Description = pup.Description,
                                ID = pup.ID
                            });
                        }
                    });
                }
                return pupsAvailableForFix;
            }
            catch (Exception ex)
            {
                Logger.Error("Error in GetAntiVirusPupDetails", ex);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Get CDM Subscription details from IoTransactional Database.
        /// </summary>
        /// <returns>Returns CDM Subscription details object.</returns>
        public CDMSubscription GetCDMSubscriptionDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Decrypts each row's ServiceLevelCode and compares it case-sensitively with the
                // CDM enum name, taking the first match. Null-conditionals return null if the
                // repository or its GetAll result is null.
                var exclusiveEntitlement =
                    UnitOfWork.ExclusiveEntitlementDetails?.GetAll()
                        ?.FirstOrDefault(x => DecryptSaString(x.ServiceLevelCode) == ExclusiveEntitlementType.CDM.ToString());

                UnitOfWork.Complete();

                // The decrypted display name must also be exactly "CDM"; a row that matched on
                // service level but not on name still yields null.
                if (exclusiveEntitlement != null && DecryptSaString(exclusiveEntitlement.DisplayName) == "CDM")
                {
                    // The emptiness checks look at the stored encrypted text. An empty value
                    // becomes DateTime.MinValue; otherwise the decrypted text is parsed as an
                    // Int64 Unix timestamp. Text that is not numeric throws FormatException, which
                    // the catch turns into a null result.
                    return new CDMSubscription
                    {
                        StartDate =
                            !string.IsNullOrEmpty(exclusiveEntitlement.StartDate)
                                ? Convert.ToInt64(DecryptSaString(exclusiveEntitlement.StartDate)).ConvertToSystemDateTimeFromUnixTimeStamp()
                                : DateTime.MinValue,
                        EndDate =
                            !string.IsNullOrEmpty(exclusiveEntitlement.EndDate)
                                ? Convert.ToInt64(DecryptSaString(exclusiveEntitlement.EndDate)).ConvertToSystemDateTimeFromUnixTimeStamp()
                                : DateTime.MinValue,
                        ServiceLevelCode = DecryptSaString(exclusiveEntitlement.ServiceLevelCode),
                        DisplayName = DecryptSaString(exclusiveEntitlement.DisplayName),
                        Status = DecryptSaString(exclusiveEntitlement.Status)
                    };
                }
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during Reading CDM Subscription Details : " + e.Message);
                UnitOfWork.Rollback();
            }
            // Null covers no entitlement, a display-name mismatch, and any exception.
            return null;
        }

        /// <summary>
        /// Saves the CDM Subscription details to IoTransactional Database.
        /// </summary>
        /// <returns>Returns a value indicating whether the record has been saved successfully or not.</returns>
        public bool SaveCDMSubscriptionDetails(ExclusiveEntitlementDetail cdmSubscriptionDetails)
        {
            try
            {
                // Same lookup as GetCDMSubscriptionDetails. No BeginTransaction or Complete is
                // called in this method, so the Remove, Add or field updates below are only staged
                // on the UnitOfWork here.
                ExclusiveEntitlementDetails exclusiveEntitlement = UnitOfWork.ExclusiveEntitlementDetails.GetAll().Where(x => DecryptSaString(x.ServiceLevelCode) == ExclusiveEntitlementType.CDM.ToString()).FirstOrDefault();
                // Four cases by presence of input and stored row. Both absent returns false. Input
                // null with a stored row deletes it and returns false. Input with no row inserts a
                // new one. Both present updates in place. Only the last two return true.
                if (cdmSubscriptionDetails == null && exclusiveEntitlement == null)
                {
                    return false;
                }
                else if (cdmSubscriptionDetails == null && exclusiveEntitlement != null)
                {
                    //delete existing record from IoT DB if subscription is removed
                    UnitOfWork.ExclusiveEntitlementDetails.Remove(exclusiveEntitlement);
                    // Returns false even though the row was removed, so false does not mean
                    // nothing changed.
                    return false;
                }
                else if (cdmSubscriptionDetails != null && exclusiveEntitlement == null)
                {
                    // Links the first warranty row found, which is null if there is none. Dates
                    // become Unix timestamps, then strings, then ciphertext, which
                    // GetCDMSubscriptionDetails reverses with DecryptSaString and Convert.ToInt64.
                    UnitOfWork.ExclusiveEntitlementDetails.Add(new ExclusiveEntitlementDetails
                    {
                        Warranty = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault(),
                        StartDate = EncryptSaString(cdmSubscriptionDetails.StartDate.ToUnixTimeStamp().ToString()),
                        EndDate = EncryptSaString(cdmSubscriptionDetails.EndDate.ToUnixTimeStamp().ToString()),
                        ServiceLevelCode = EncryptSaString(cdmSubscriptionDetails.ServiceLevelCode),
                        DisplayName = EncryptSaString(cdmSubscriptionDetails.DisplayName),
                        Status = EncryptSaString(cdmSubscriptionDetails.Status)
                    });
                }
                //update existing record in IoT DB
                else
                {
                    // Every field is overwritten, including re-linking Warranty to the first
                    // warranty row, so any earlier link is replaced.
                    exclusiveEntitlement.Warranty = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault();
                    exclusiveEntitlement.StartDate = EncryptSaString(cdmSubscriptionDetails.StartDate.ToUnixTimeStamp().ToString());
                    exclusiveEntitlement.EndDate = EncryptSaString(cdmSubscriptionDetails.EndDate.ToUnixTimeStamp().ToString());
                    exclusiveEntitlement.ServiceLevelCode = EncryptSaString(cdmSubscriptionDetails.ServiceLevelCode);
                    exclusiveEntitlement.DisplayName = EncryptSaString(cdmSubscriptionDetails.DisplayName);
                    exclusiveEntitlement.Status = EncryptSaString(cdmSubscriptionDetails.Status);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during saving CDM Subscription Details : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Get CDM Activity details from IoTransactional Database.
        /// </summary>
        /// <returns>List of CDM data migration details.</returns>
        public List<CDMDataMigration> GetCDMActivityDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // All DataMigration rows are read with no filter.
                var migrationDetails = UnitOfWork.DataMigration.GetAll();

                UnitOfWork.Complete();

                List<CDMDataMigration> migrationInfo = new List<CDMDataMigration>();
                if (migrationDetails != null)
                {
                    // Reuses the result when it is already an IList, otherwise materialises it
                    // once so Any and Select do not enumerate it twice.
                    var migrationData = migrationDetails as IList<DataMigration> ?? migrationDetails.ToList();
                    if (migrationData.Any())
                    {
                        // Component and status strings are parsed back into their enums, matching
                        // the ToString names SaveCDMDataMigration stores. Timestamps of zero or
                        // less become DateTime.MinValue; for example, a stored EndDate of 0 is
                        // returned as MinValue.
                        migrationInfo.AddRange(
                            migrationData.Select(
                                data =>
                                    new CDMDataMigration
                                    {
                                        Id = data.Id,
                                        ComponentType = EnumUtility<ECDMComponentType>.Parse(data.ComponentType),
                                        EndDate =
                                            data.EndDate > 0
                                                ? Convert.ToInt64(data.EndDate).ConvertToSystemDateTimeFromUnixTimeStamp()
                                                : DateTime.MinValue,
                                        StartDate =
                                            data.StartDate > 0
                                                ? Convert.ToInt64(data.StartDate).ConvertToSystemDateTimeFromUnixTimeStamp()
                                                : DateTime.MinValue,
                                        SourcePC = data.SourcePC,
                                        TimeElapsedInSeconds = data.TimeElapsedInSeconds,
                                        MigrationStatus = EnumUtility<ECDMMigrationStatus>.Parse(data.MigrationStatus)
                                    }));
                        // Only returned when at least one row exists; no rows fall through to null
                        // rather than an empty list.
                        return migrationInfo;
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during fetching Migration details : " + e.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Saves CDM migration settings to IoTransactional Database.
        /// </summary>
        /// <returns>Returns a value indicating whether the record has been saved successfully or not.</returns>
        public bool SaveDataMigrationSettings(DataMigrationSettings dataMigrationSettings)
        {
            try
            {
                // Null input returns false before any transaction begins.
                if (dataMigrationSettings == null)
                    return false;

                UnitOfWork.BeginTransaction();

                // Upsert keyed by DataMigrationId: the first settings row with that ID is updated,
                // otherwise a new row is added. Reassigning DataMigrationId below writes the same
                // value back.
                var migrationSettings = UnitOfWork.DataMigrationSettings.GetAll().Where(x => x.DataMigrationId == dataMigrationSettings.DataMigrationId).FirstOrDefault();
                if (migrationSettings != null)
                {
                    migrationSettings.DataMigrationId = dataMigrationSettings.DataMigrationId;
                    migrationSettings.SuccessSettingsCount = dataMigrationSettings.SuccessSettingsCount;
                    migrationSettings.SkippedSettingsCount = dataMigrationSettings.SkippedSettingsCount;
                    migrationSettings.DataTransferredInBytes = dataMigrationSettings.DataTransferredInBytes;
                }
                else
                {
                    // Fully qualified because the DataMigrationSettings alias at the top names the
                    // domain type, not this persistence entity.
                    UnitOfWork.DataMigrationSettings.Add(new Persistence.IoTEntities.DataMigrationSettings
                    {

                        DataMigrationId = dataMigrationSettings.DataMigrationId,
                        SuccessSettingsCount = dataMigrationSettings.SuccessSettingsCount,
                        SkippedSettingsCount = dataMigrationSettings.SkippedSettingsCount,
                        DataTransferredInBytes = dataMigrationSettings.DataTransferredInBytes

                    });
                }

                // A single Complete commits whichever branch ran, update or insert.
                UnitOfWork.Complete();
                return true;

            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during saving CDM DataMigration Settings : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Saves CDM data migration Common Files details to IoTransactional Database.
        /// </summary>
        /// <returns>Returns a value indicating whether the record has been saved successfully or not.</returns>
        public bool SaveDataMigrationCommonFiles(DataMigrationCommonFiles dataMigrationCommonFiles)
        {
            try
            {
                // Null input returns false before any transaction begins.
                if (dataMigrationCommonFiles == null)
                    return false;

                UnitOfWork.BeginTransaction();

                // Same upsert keyed by DataMigrationId as SaveDataMigrationSettings, applied to
                // the common-files counts.
                var migrationCommonFiles = UnitOfWork.DataMigrationCommonFiles.GetAll().Where(x => x.DataMigrationId == dataMigrationCommonFiles.DataMigrationId).FirstOrDefault();
                if (migrationCommonFiles != null)
                {
                    migrationCommonFiles.DataMigrationId = dataMigrationCommonFiles.DataMigrationId;
                    migrationCommonFiles.SuccessFileCount = dataMigrationCommonFiles.SuccessFileCount;
                    migrationCommonFiles.SkippedFileCount = dataMigrationCommonFiles.SkippedFileCount;
                    migrationCommonFiles.DataTransferredInBytes = dataMigrationCommonFiles.DataTransferredInBytes;
                    migrationCommonFiles.FileBackedUpOrReplacedCount = dataMigrationCommonFiles.FileBackedUpOrReplacedCount;
                }
                else
                {
                    // Fully qualified for the same reason: the DataMigrationCommonFiles alias
                    // refers to the domain type.
                    UnitOfWork.DataMigrationCommonFiles.Add(new Persistence.IoTEntities.DataMigrationCommonFiles
                    {
                        DataMigrationId = dataMigrationCommonFiles.DataMigrationId,
                        SuccessFileCount = dataMigrationCommonFiles.SuccessFileCount,
                        SkippedFileCount = dataMigrationCommonFiles.SkippedFileCount,
                        DataTransferredInBytes = dataMigrationCommonFiles.DataTransferredInBytes,
                        FileBackedUpOrReplacedCount = dataMigrationCommonFiles.FileBackedUpOrReplacedCount
                    });
                }

                UnitOfWork.Complete();
                return true;

            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during saving CDM DataMigration Common Files : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Saves CDM migration details to IoTransactional Database.
        /// </summary>
        /// <returns>Returns a value indicating whether the record has been saved successfully or not.</returns>
        public bool SaveCDMDataMigration(CDMDataMigration cdmDataMigration)
        {
            try
            {
                // Null input returns false before any transaction begins.
                if (cdmDataMigration == null) return false;

                UnitOfWork.BeginTransaction();

                // Looks up an existing migration by Id to decide between update and insert.
                var cdmMigration = UnitOfWork.DataMigration.GetAll().Where(x => x.Id == cdmDataMigration.Id).FirstOrDefault();
                // An update changes only EndDate, status, SourcePC and elapsed time. ComponentType
                // and StartDate keep the values from the first save of that Id.
                if (cdmMigration != null)
                {
                    cdmMigration.EndDate = cdmDataMigration.EndDate.ToUnixTimeStamp();
                    cdmMigration.MigrationStatus = cdmDataMigration.MigrationStatus.ToString();
                    cdmMigration.SourcePC = cdmDataMigration.SourcePC;
                    cdmMigration.TimeElapsedInSeconds = cdmDataMigration.TimeElapsedInSeconds;
                }
                else
                {
                    // Enums are stored by name via ToString and dates as Unix timestamps, the
                    // forms GetCDMActivityDetails parses back.
                    UnitOfWork.DataMigration.Add(new DataMigration
                    {
                        Id = cdmDataMigration.Id,
                        ComponentType = cdmDataMigration.ComponentType.ToString(),
                        SourcePC = cdmDataMigration.SourcePC,
                        StartDate = cdmDataMigration.StartDate.ToUnixTimeStamp(),
                        EndDate = cdmDataMigration.EndDate.ToUnixTimeStamp(),
                        MigrationStatus = cdmDataMigration.MigrationStatus.ToString(),
                        TimeElapsedInSeconds = cdmDataMigration.TimeElapsedInSeconds
                    });
                }

                UnitOfWork.Complete();
                return true;

            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during saving CDM Data Migration : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }
        #endregion
    }
}
