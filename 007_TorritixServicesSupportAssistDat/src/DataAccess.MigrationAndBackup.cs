/*
 * Reads and writes persisted records through a shared UnitOfWork for four areas: data-migration
 * history, exclusive entitlements, recent critical alerts, and the asset record together with
 * reference tables saved before and restored after a reset. Nearly every public method follows the
 * same pattern: BeginTransaction, query or change repositories, Complete on success, and log plus
 * Rollback on any exception. Failures are therefore reported through empty lists, null, false or a
 * false flag rather than thrown. Stored values that are encrypted are decrypted with
 * DecryptSaString on read, and warranty mappings are re-encrypted with a supplied key on restore.
 * GetBackedupEntities and SaveBackedupEntities form a pair: the first returns the warranty
 * mappings already decrypted, and the second encrypts them again before inserting.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.CDM;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EAlertStatus = Torritix.Services.SupportAssist.UtilityFiles.EAlertStatus;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region CDM
        /// <summary>
        /// Returns migration rows whose status is NotStarted, Started or Completed, converting
        /// stored enum names and Unix timestamps to domain types; any failure yields an empty list.
        /// </summary>
        public List<CDMDataMigration> GetMigrationDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                
                // Status is compared lower-cased on both sides, so a stored "completed" or
                // "COMPLETED" still matches. Rows with any other status are left out. The enum
                // parsing and timestamp conversion run inside the try because ToList forces them
                // here, so a bad value goes to the catch.
                var migrationDetails = UnitOfWork.DataMigration.GetAll().Where(x => x.MigrationStatus.ToLower() == ECDMMigrationStatus.NotStarted.ToString().ToLower() 
                                                                            || x.MigrationStatus.ToLower() == ECDMMigrationStatus.Started.ToString().ToLower()
                                                                            || x.MigrationStatus.ToLower() == ECDMMigrationStatus.Completed.ToString().ToLower()).Select(dataMigration => new CDMDataMigration
                                                                            {
                                                                                Id = dataMigration.Id,
                                                                                ComponentType = EnumUtility<ECDMComponentType>.Parse(dataMigration.ComponentType),
                                                                                SourcePC = dataMigration.SourcePC,
                                                                                StartDate = dataMigration.StartDate.ConvertToSystemDateTimeFromUnixTimeStamp(),
                                                                                EndDate = dataMigration.EndDate.ConvertToSystemDateTimeFromUnixTimeStamp(),
                                                                                MigrationStatus = EnumUtility<ECDMMigrationStatus>.Parse(dataMigration.MigrationStatus),
                                                                                TimeElapsedInSeconds = dataMigration.TimeElapsedInSeconds
                                                                            }).ToList();
                // Complete runs only after the list has been fully built, so the transaction
                // covers the whole read.
                UnitOfWork.Complete();
                return migrationDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during fetching Migration details : " + ex.Message);
                // The caller cannot tell a failed read from a table with no matching rows, because
                // both return an empty list.
                UnitOfWork.Rollback();
            }
            return new List<CDMDataMigration>();
        }

        /// <summary>
        /// Builds one MigrationResult per qualifying migration that has both a settings row and a
        /// common-files row. If an exception occurs partway through, the entries added so far are
        /// still returned.
        /// </summary>
        public List<MigrationResult> GetDataMigrationHistory(DateTime startDate, DateTime endDate)
        {
            var migrationDetails = new List<MigrationResult>();
            try
            {
                UnitOfWork.BeginTransaction();

                // A row qualifies only when its whole run falls inside the range, meaning it
                // starts on or after startDate and ends on or before endDate, and when it has one
                // of the same three statuses used by GetMigrationDetails.
                foreach (var data in UnitOfWork.DataMigration.GetAll().Where(x => x.StartDate.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate
                                                    && x.EndDate.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate
                                                    && (x.MigrationStatus.ToLower() == ECDMMigrationStatus.NotStarted.ToString().ToLower()
                                                    || x.MigrationStatus.ToLower() == ECDMMigrationStatus.Started.ToString().ToLower()
                                                    || x.MigrationStatus.ToLower() == ECDMMigrationStatus.Completed.ToString().ToLower()))
                                                    )
                {
                    // The ids are matched by comparing DataMigrationId as a string with data.Id,
                    // and only the first match is used. These two lookups reload the full tables
                    // for each migration row.
                    var data_Migration_Settings = UnitOfWork.DataMigrationSettings.GetAll()
                                                    .Where(x => x.DataMigrationId.ToString() == data.Id)
                                                    .FirstOrDefault();

                    var data_Migration_CommonFiles = UnitOfWork.DataMigrationCommonFiles.GetAll()
                                                    .Where(x => x.DataMigrationId.ToString() == data.Id)
                                                    .FirstOrDefault();

                    // The stored elapsed value is passed to TimeSpan.FromMilliseconds. Only Hours,
                    // Minutes and Seconds are formatted later, so whole days are dropped. For
                    // example, 3,725,000 gives 01:02:05.
                    var timespan = TimeSpan.FromMilliseconds(data.TimeElapsedInSeconds);

                    // A migration that lacks either child row is skipped entirely and does not
                    // appear in the history.
                    if (data_Migration_Settings != null && data_Migration_CommonFiles != null)
                    {
                        // FinalResult is "COMPLETE" for any status containing "Complete" and the
                        // upper-cased status otherwise. FilesNotCopied adds skipped settings to
                        // skipped files as Int64, so 3 and 4 give 7. The byte count is widened to
                        // Int64 before being turned into text.
                        var migrationResult = new MigrationResult()
                        {
                            MigrationId = data.Id,
                            ScanName = "MIGRATIONASSISTANT",
                            Triggered = "MIGRATION",
                            FinalResult = (!string.IsNullOrEmpty(data.MigrationStatus.ToString()) ? (data.MigrationStatus.ToString().Contains("Complete") ? "COMPLETE" : data.MigrationStatus.ToString().ToUpper()) : string.Empty),
                            Time = data.StartDate.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            FilesCopied = data_Migration_CommonFiles.SuccessFileCount,
                            SettingsCopied = data_Migration_Settings.SuccessSettingsCount,
                            DataTransferred = Convert.ToInt64(data_Migration_CommonFiles.DataTransferredInBytes).ToString(),
                            TimeElapsed = string.Format("{0:D2}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds),
                            FilesBackedup = data_Migration_CommonFiles.FileBackedUpOrReplacedCount,
                            FilesNotCopied = Convert.ToInt64(data_Migration_Settings.SkippedSettingsCount) + Convert.ToInt64(data_Migration_CommonFiles.SkippedFileCount)
                        };

                        migrationDetails.Add(migrationResult);
                    }
                }

                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during fetching Migration history details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // This is reached both on success and after a logged failure, so the list may be
            // complete, partial or empty.
            return migrationDetails;
        }

        /// <summary>
        /// Returns null when migrationId is null or empty (without opening a transaction), when no
        /// matching row exists, or when the read fails.
        /// </summary>
        public DomainModel.CDM.DataMigrationCommonFiles GetMigrationCommonFilesByMigrationId(string migrationId)
        {
            DomainModel.CDM.DataMigrationCommonFiles cDMDataMigrationCommonFiles = null;
            if (!string.IsNullOrEmpty(migrationId))
            {
                try
                {
                    UnitOfWork.BeginTransaction();

                    var dataMigrationCommonFiles = UnitOfWork.DataMigrationCommonFiles.GetAll()
                                                    .Where(x => x.DataMigrationId.ToString() == migrationId)
                                                    .FirstOrDefault();

                    // Complete runs before the mapping step, because the copy into the domain
                    // object only uses the already-loaded entity.
                    UnitOfWork.Complete();

                    if (dataMigrationCommonFiles != null)
                    {
                        cDMDataMigrationCommonFiles = new DomainModel.CDM.DataMigrationCommonFiles
                        {
                            DataMigrationId = dataMigrationCommonFiles.DataMigrationId,
                            SuccessFileCount = dataMigrationCommonFiles.SuccessFileCount,
                            SkippedFileCount = dataMigrationCommonFiles.SkippedFileCount,
                            DataTransferredInBytes = dataMigrationCommonFiles.DataTransferredInBytes,
                            FileBackedUpOrReplacedCount = dataMigrationCommonFiles.FileBackedUpOrReplacedCount
                        };
                    }
                    // This info line is logged even when no row matched and the result stays null.
                    Logger.Info("Get Migration CommonFiles details");
                }
                catch (Exception ex)
                {
                    Logger.Error("GetMigrationCommonFilesByMigrationId : " + ex.Message);
                    UnitOfWork.Rollback();
                }
            }
            return cDMDataMigrationCommonFiles;
        }

        /// <summary>
        /// Follows the same flow as GetMigrationCommonFilesByMigrationId but for the settings
        /// table. It copies the success count, the skipped count and the transferred bytes, and
        /// returns null for an empty id, for no match, or on error.
        /// </summary>
        public DomainModel.CDM.DataMigrationSettings GetMigrationSettingsByMigrationId(string migrationId)
        {
            DomainModel.CDM.DataMigrationSettings cDMDataMigrationSettings = null;
            if (!string.IsNullOrEmpty(migrationId))
            {
                try
                {
                    UnitOfWork.BeginTransaction();

                    var dataMigrationSettings = UnitOfWork.DataMigrationSettings.GetAll()
                                                .Where(x => x.DataMigrationId.ToString() == migrationId)
                                                .FirstOrDefault();

                    // The transaction is completed before the null check, so a missing row still
                    // ends in Complete rather than Rollback.
                    UnitOfWork.Complete();

                    if (dataMigrationSettings != null)
                    {
                        cDMDataMigrationSettings = new DomainModel.CDM.DataMigrationSettings
                        {
                            DataMigrationId = dataMigrationSettings.DataMigrationId,
                            SuccessSettingsCount = dataMigrationSettings.SuccessSettingsCount,
                            SkippedSettingsCount = dataMigrationSettings.SkippedSettingsCount,
                            DataTransferredInBytes = dataMigrationSettings.DataTransferredInBytes
                        };
                    }
                    Logger.Info("Get Migration Settings details");
                }
                catch (Exception ex)
                {
                    Logger.Error("GetMigrationSettingsByMigrationId : " + ex.Message);
                    UnitOfWork.Rollback();
                }
            }
            return cDMDataMigrationSettings;
        }

        #endregion


        #region Exclusive Entitlement
        /// <summary>
        /// Gets all Exclusive Entitlements
        /// </summary>
        /// <returns>List of Exclusive Entitlement </returns>
        public List<ExclusiveEntitlementDetail> GetAllExclusiveEntitlements()
        {
            // Wraps the private reader in a transaction. The reader catches its own errors, so
            // this catch and its Rollback only fire when BeginTransaction or Complete throws.
            var result = new List<ExclusiveEntitlementDetail>();
            try
            {
                UnitOfWork.BeginTransaction();
                result = GetExclusiveEntitlements();
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Get All Exclusive Entitlements  : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return result;
        }
        /// <summary>
        /// Gets Exclusive Entitlements
        /// </summary>
        /// <returns>List of Exclusive Entitlement </returns>
        private List<ExclusiveEntitlementDetail> GetExclusiveEntitlements()
        {
            // Each stored field is encrypted. The fields are decrypted one entry at a time, and a
            // failure stops the loop but keeps the entries already added.
            var exclusiveEntitlements = new List<ExclusiveEntitlementDetail>();
            try
            {
                // The null-conditional guards against a missing repository; a null or empty result
                // leaves the list empty.
                IEnumerable<ExclusiveEntitlementDetails> exclusiveEntitlementDetails = UnitOfWork.ExclusiveEntitlementDetails?.GetAll();

                if (exclusiveEntitlementDetails != null && exclusiveEntitlementDetails.Count() > 0)
                {
                    foreach (ExclusiveEntitlementDetails exclusiveEntitlement in exclusiveEntitlementDetails)
                    {
                        // A date is stored as an encrypted Unix timestamp. It is decrypted, parsed
                        // with Convert.ToInt64, and then converted. An empty stored value becomes
                        // DateTime.MinValue, and text that does not parse as a number throws into
                        // the catch below.
                        exclusiveEntitlements.Add(new ExclusiveEntitlementDetail
                        {
                            StartDate = !string.IsNullOrEmpty(exclusiveEntitlement.StartDate) ? Convert.ToInt64(DecryptSaString(exclusiveEntitlement.StartDate)).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue,
                            EndDate = !string.IsNullOrEmpty(exclusiveEntitlement.EndDate) ? Convert.ToInt64(DecryptSaString(exclusiveEntitlement.EndDate)).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue,
                            ServiceLevelCode = DecryptSaString(exclusiveEntitlement.ServiceLevelCode),
                            DisplayName = DecryptSaString(exclusiveEntitlement.DisplayName),
                            Status = DecryptSaString(exclusiveEntitlement.Status)
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                // This logs but does not roll back, because the caller owns the transaction.
                Logger.Error("An exception occured during Reading CDM Subscription Details : " + exception.Message);
            }
            return exclusiveEntitlements;
        }
        #endregion

        #region Alerts
        /// <summary>
        /// Checks whether a recent critical hard drive or memory alert exists
        /// </summary>
        /// <returns>true if such an alert exists</returns>
        public bool IsCriticalAlertExists()
        {
            // Defaults to false, so a failed query reports that no critical alert exists.
            bool isCriticalAlertExists = false;
            try
            {
                UnitOfWork.BeginTransaction();
                // An alert counts when it is Open, or when it is not disabled or out of
                // entitlement and has ShowSkip set. It must also not be a manual case, must have
                // been modified within the last 28 days of local time, and must have a commodity
                // of HardDrive or Memory, compared case-insensitively. For example, an open Memory
                // alert last modified 30 days ago does not count.
                isCriticalAlertExists = UnitOfWork.AlertDetails.GetAll().Any(x =>
                    (EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Open
                        || (!x.IsDisabledOrOoEntitlement && x.ShowSkip == true))
                    && !x.IsManualCase
                    && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28)
                    && (string.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0));
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception occured during isCriticalAlertExists : {0}", ex));
                UnitOfWork.Rollback();
            }
            return isCriticalAlertExists;
        }
        #endregion

        #region Backup and Restore entities


        /// <summary>
        /// Save the Asset Details to DB
        /// </summary>
        /// <param name="assetDetails"></param>
        public void SaveAssetDetails(DomainModel.AssetDetails assetDetails)
        {
            try
            {
                // The asset table is treated as a single-row table: only the first row is ever
                // looked at.
                UnitOfWork.BeginTransaction();
                // If a row already exists, nothing is written and the stored details remain as
                // they were; only a first save inserts.
                var AssetDetails = UnitOfWork.AssetDetails.GetAll().FirstOrDefault();
                if (AssetDetails == null)
                {
                    // A null RetailInfo stores both retail flags as false. ModifiedTimeUnixFormat
                    // records the time of the insert, not a value from the input.
                    UnitOfWork.AssetDetails.Add(new Persistence.IoTEntities.AssetDetails
                    {
                        CompanyNumber = assetDetails.CompanyNumber,
                        LocalChannel = assetDetails.LocalChannel,
                        ProductLOB = assetDetails.ProductLOB,
                        ShippedDate = assetDetails.ShippedDate.ToUnixTimeStamp(),
                        ProductLineDesc = assetDetails.ProductLineDescription,
                        RetailTag = assetDetails.RetailInfo != null ? assetDetails.RetailInfo.RetailTag : false,
                        RetailTagRegistration = assetDetails.RetailInfo != null ? assetDetails.RetailInfo.RetailTagRegistration : false,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving Asset details : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Reads the Asset details from DataBase
        /// </summary>
        /// <returns>Asset Details</returns>
        public DomainModel.AssetDetails GetAssetDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first row is read, which matches the single-row insert in
                // SaveAssetDetails.
                var assetDetails = UnitOfWork.AssetDetails.GetAll().FirstOrDefault();
                UnitOfWork.Complete();
                if (assetDetails != null)
                {
                    // RetailInfo is always built from the two stored flags, so callers receive a
                    // non-null RetailInfo even when the save stored false for both flags.
                    return new DomainModel.AssetDetails
                    {
                        CompanyNumber = assetDetails.CompanyNumber,
                        LocalChannel = assetDetails.LocalChannel,
                        ProductLOB = assetDetails.ProductLOB,
                        ShippedDate = assetDetails.ShippedDate.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ProductLineDescription = assetDetails.ProductLineDesc,
                        RetailInfo = new RetailInfo(assetDetails.RetailTag, assetDetails.RetailTagRegistration)
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the Asset details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Null means either that there is no asset row or that the read failed.
            return null;
        }


        /// <summary>
        /// Gets the entites that are needed to be saved for later from DB.
        /// </summary>
        /// <returns>save entities</returns>
        public Tuple<IEnumerable<Notification>,
                            IEnumerable<WarrantyFeatureMappingEntity>,
                            IEnumerable<FeatureMappingEntity>,
                            IEnumerable<BehaviourMappingEntity>,
                            IEnumerable<Constants>,
                            IEnumerable<ErrorCodeInformation>,
                            bool> GetBackedupEntities()
        {
            // success starts true and becomes false on a read failure or a decryption failure.
            // Sets that were never loaded stay null in the returned tuple.
            bool success = true;
            IEnumerable<Notification> notifications = null;
            IEnumerable<FeatureMappingEntity> features = null;
            IEnumerable<BehaviourMappingEntity> behaviors = null;
            IEnumerable<Constants> constants = null;
            IEnumerable<ErrorCodeInformation> errorCodeInformation = null;
            IEnumerable<WarrantyFeatureMappingEntity> warrantyMappingFeatures = null;
            // BeginTransaction sits outside the try, so if it throws, the exception reaches the
            // caller instead of being logged.
            UnitOfWork.BeginTransaction();
            try
            {
                notifications = UnitOfWork.Notifications.GetAll();
                warrantyMappingFeatures = UnitOfWork.WarrantyFeatureMappingEntity.GetAll();
                features = UnitOfWork.FeatureMappingEntity.GetAll();
                behaviors = UnitOfWork.BehaviourMappingEntity.GetAll();
                constants = UnitOfWork.ConstantsEntity.GetAll();
                errorCodeInformation = UnitOfWork.ErrorCodeInformation.GetAll();
                // The transaction is completed before decryption, so a decryption error below sets
                // the flag but does not roll anything back.
                UnitOfWork.Complete();


                #region Decryption of db content

                try
                {
                    //decrypting the Warranty Feature Mapping
                    if (warrantyMappingFeatures != null && warrantyMappingFeatures.Any())
                    {
                        // The loaded entities are decrypted in place, and only the warranty
                        // mappings are decrypted. The other five sets are returned as stored.
                        // SaveBackedupEntities relies on receiving plain text here, because it
                        // encrypts these two fields again.
                        foreach (WarrantyFeatureMappingEntity warrantyFeatureMappingEntityData in warrantyMappingFeatures)
                        {
                            warrantyFeatureMappingEntityData.FeatureType = DecryptSaString(warrantyFeatureMappingEntityData.FeatureType);
                            warrantyFeatureMappingEntityData.WarrentyType = DecryptSaString(warrantyFeatureMappingEntityData.WarrentyType);
                        }
                    }
                }
                catch (Exception decryptionWarrantyFeatureMappingException)
                {
                    Logger.Error("Error Occured while decrypting the warranty feature " + decryptionWarrantyFeatureMappingException.Message);
                    // The warranty mappings may be left partly decrypted when this happens, and
                    // they are still returned in the tuple.
                    success = false;
                }



                #endregion


            }
            catch (Exception ex)
            {
                // This catch covers failures in the reads or in Complete; Rollback is only
                // meaningful for those failures.
                Logger.Error(string.Format("Error Occured while removing all mapings {0}", ex.Message));
                UnitOfWork.Rollback();
                success = false;
            }

            // The seventh item reports success, and callers should check it before trusting the
            // six sets.
            return Tuple.Create(notifications, warrantyMappingFeatures, features, behaviors, constants, errorCodeInformation, success);
        }

        /// <summary>
        /// Updates the saved entities to DB.
        /// </summary>
        /// <param name="backedupEntities"></param>
        /// <returns></returns>
        public bool SaveBackedupEntities(Tuple<IEnumerable<Notification>,
                            IEnumerable<WarrantyFeatureMappingEntity>,
                            IEnumerable<FeatureMappingEntity>,
                            IEnumerable<BehaviourMappingEntity>,
                            IEnumerable<Constants>,
                            IEnumerable<ErrorCodeInformation>,
                            string> backedupEntities)
        {
            // The restore steps run in a fixed order: notifications, warranty mappings, feature,
            // behaviour, constants, error codes. Each step after the first runs only if every
            // earlier step succeeded. Null or empty sets are skipped and leave status unchanged.
            // The first false stops every later step and is returned.
            bool status = true;
            if ((backedupEntities.Item1 != null) && (backedupEntities.Item1.Any()))
            {
                status = SaveNotificationDefinations(backedupEntities.Item1.ToList());
            }

            //  Warranty Feature mapping restore
            if ((backedupEntities.Item2 != null && backedupEntities.Item2.Any()) && status)
            {
                // Item7 carries the key that the warranty-mapping values are encrypted with before
                // being stored.
                status = RestoreWarrantyFeatureMappings(backedupEntities.Item2, backedupEntities.Item7);
            }

            if ((backedupEntities.Item3 != null && backedupEntities.Item3.Any()) && status)
            {
                status = RestoreFeatureMapping(backedupEntities.Item3);
            }
            if ((backedupEntities.Item4 != null && backedupEntities.Item4.Any()) && status)
            {
                status = RestoreBehaviourMapping(backedupEntities.Item4);
            }
            if ((backedupEntities.Item5 != null && backedupEntities.Item5.Any()) && status)
            {
                status = RestoreConstantsMapping(backedupEntities.Item5);
            }
            if ((backedupEntities.Item6 != null && backedupEntities.Item6.Any()) && status)
            {
                status = RestoreErrorCodeInfo(backedupEntities.Item6);
            }
            // True means every non-empty set was restored, or that there was nothing to restore.
            return status;
        }

        /// <summary>
        /// Restore the warranty feature mapping from DB.
        /// </summary>
        /// <returns></returns>
        private bool RestoreWarrantyFeatureMappings(IEnumerable<WarrantyFeatureMappingEntity> warrantyFeatureMappingEntities, string secureKey)
        {
            // Replaces the whole warranty mapping table with the given plain-text pairs. Each
            // value is trimmed and encrypted with the supplied key. Returns false if anything
            // throws.
            bool status = false;
            try
            {
                Logger.Info("Restoring warranty feature mapping from db.");
                UnitOfWork.BeginTransaction();
                // The existing rows are removed first, and the new rows are added in the same
                // transaction opened above; any exception leads to Rollback rather than Complete.
                var warrantyFeatureMappings = UnitOfWork.WarrantyFeatureMappingEntity.GetAll();
                if (warrantyFeatureMappings != null && warrantyFeatureMappings.Any())
                {
                    UnitOfWork.WarrantyFeatureMappingEntity.RemoveRange(warrantyFeatureMappings);
                }
                foreach (var warrantyFeatureMappingEntity in warrantyFeatureMappingEntities)
                {
                    // Trim is called on each value directly, so a null type in the input throws
                    // and fails the whole restore.
                    string warrantyType = EncryptionDecryption.EncryptString(warrantyFeatureMappingEntity.WarrentyType.Trim(), _supportAssistKeyProvider, null, secureKey);
                    string featureType = EncryptionDecryption.EncryptString(warrantyFeatureMappingEntity.FeatureType.Trim(), _supportAssistKeyProvider, null, secureKey);
                    // A pair is inserted only when both encryptions return non-null, and such
                    // pairs are skipped silently. The restored table can therefore hold fewer rows
                    // than the input.
                    if ((warrantyType != null) && (featureType != null))
                        UnitOfWork.WarrantyFeatureMappingEntity.Add(new WarrantyFeatureMappingEntity { WarrentyType = warrantyType, FeatureType = featureType });
                 
                }
                // status becomes true only after Complete succeeds, so an error during commit
                // still reports false.
                UnitOfWork.Complete();
                Logger.Info("Warranty Feature mapping details restored Successfully.");
                status = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception encountered while restoring Warranty Feature mapping details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return status;
        }
        #endregion
    }
}
