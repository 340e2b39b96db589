/*
 * This partial of DataAccess tracks which alert batches are enqueued, records the agent's
 * installation details, and purges rows older than a given age. Most methods wrap their repository
 * work in BeginTransaction and Complete on the shared UnitOfWork. On an exception they log the
 * message, call Rollback and return a fallback (an empty list, false, null, string.Empty or the
 * current time) instead of rethrowing. SaveInstallationDetails reads the stored version and
 * install date through the getters below before it replaces every install row. The purge methods
 * compare each row's ModifiedTimeUnixFormat with DateTime.Now in whole or fractional days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logging = Torritix.Services.SupportAssist.Logger;
using Persistence = Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
   public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Gets the list of Batch Id from Alert details with IsEnqued value true.
        /// </summary>
        public IEnumerable<string> GetEnquedBatches(double alertProcessingFrequency)
        {
            // Collects batch IDs. The success path returns them deduplicated; the exception path
            // returns whatever had been added before the failure.
            List<string> sentBatchesDeatils = new List<string>();
            try
            {
                // The last run time is kept as a Unix timestamp string in app settings and
                // throttles how often the alert table is scanned.
                string AppsettingsResult = GetAppSettingValue(EAppSetting.LastProcessedAlertsTriggeredTime);
                bool isTriggeredProcessAlert = true;
                if (!string.IsNullOrEmpty(AppsettingsResult))
                {
                    // Example: with alertProcessingFrequency 60 and a last run 45 minutes ago, 45
                    // > 60 is false, so the scan is skipped and an empty result is returned. A
                    // non-numeric setting makes Convert.ToInt64 throw, which lands in the catch.
                    var previousTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(AppsettingsResult));
                    isTriggeredProcessAlert = (DateTime.Now - previousTime).TotalMinutes > alertProcessingFrequency;
                }
                if(isTriggeredProcessAlert)
                {
                    UnitOfWork.BeginTransaction();
                    // Keeps alerts that are enqueued and were modified within the last 28 days. An
                    // alert last touched 30 days ago is ignored even if still enqueued. Where is
                    // deferred, so this predicate is evaluated when Any and AddRange enumerate it,
                    // after Complete.
                    IEnumerable<Persistence.IoTEntities.AlertDetails> alertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => x.IsEnqued && ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) > DateTime.Now.AddDays(-28));
                    UnitOfWork.Complete();
                    if (alertDetails.Any())
                    {
                        // Alerts with no batch or an empty batch ID are skipped. Several alerts
                        // can share one batch, so the same ID may be added more than once here.
                        sentBatchesDeatils.AddRange(alertDetails.Where(alertDetails => alertDetails is not null && alertDetails.BatchDetails is not null && !string.IsNullOrEmpty(alertDetails.BatchDetails.BatchID)).Select(alertDetails => alertDetails.BatchDetails.BatchID));
                        // The throttle timestamp moves forward only when at least one enqueued
                        // alert was found. With none, the next call scans again regardless of the
                        // frequency.
                        SaveAppSettingValue(EAppSetting.LastProcessedAlertsTriggeredTime, Convert.ToString(ExtensionUtility.ToUnixTimeStamp(DateTime.Now)), false);
                    }
                }
                // Distinct collapses the duplicate batch IDs collected from alerts sharing a
                // batch.
                return sentBatchesDeatils.Distinct();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While reading Enqued alerts details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after an exception.
            return sentBatchesDeatils;
        }

        /// <summary>
        /// Updates the enqueue details in the alert details.
        /// </summary>
        /// <param name="isEnqued">The status to be updated in the table.</param>
        /// <param name="batchId">The batch Id of the enqueued notification.</param>
        public bool UpdateEnqueBatches(bool isEnqued , string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction(); 
                // ToList materialises the matching alerts before they are mutated. Every alert
                // linked to batchId gets the new flag, and alerts without a batch are skipped. An
                // unknown batchId matches nothing and the method still returns true.
                UnitOfWork.AlertDetails.GetAll().Where(x => x.BatchDetails is not null && x.BatchDetails.BatchID == batchId).ToList().ForEach(x =>
                {
                    x.IsEnqued = isEnqued;
                });
                UnitOfWork.Complete();                
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While updating enqued alerts : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Adds the batch details if it doesn't exist.
        /// </summary>
        /// <param name="batchId">The batch Id to be saved in the Batch details table.</param> 
        public bool SaveBatchDetails(string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Insert only when no row has this batch ID, so repeated calls are idempotent. An
                // existing batch keeps its first timestamp, which is the one DeleteBatchDetails
                // ages from. Both paths return true.
                if(UnitOfWork.BatchDetails.GetAll().FirstOrDefault(x => x.BatchID == batchId) is null)
                {
                    UnitOfWork.BatchDetails.Add(new Persistence.IoTEntities.BatchDetails()
                    {
                        BatchID = batchId,                        
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)
                    });
                }                
                UnitOfWork.Complete();                
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving Batch details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Gets the batch details if exists.
        /// </summary>
        /// <param name="batchId">The batch Id to be fetched in the Batch details table.</param> 
        public Persistence.IoTEntities.BatchDetails GetBatchDetails(string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Returns null both when the batch is absent and after an exception, so callers
                // cannot tell the two apart.
                var batchDetails = UnitOfWork.BatchDetails.GetAll().FirstOrDefault(x => x.BatchID == batchId);
                UnitOfWork.Complete();
                return batchDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Getting batch details details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Saves the installation details of agent.
        /// </summary>
        public void SaveInstallationDetails(bool isUpgrade)
        {
            try
            {
                // Install directory and version come from the agent's bootstrapper properties, not
                // from the database. They are the new values to store.
                string dir = BootstrapperUtility.GetPropertyValue("SOFTWARE\\Torritix\\SupportAssistAgent", "InstallDir");
                string version = BootstrapperUtility.GetPropertyValue("SOFTWARE\\Torritix\\SupportAssistAgent", "Version");
                Logger.Debug("Installed version: " + version + " Installed Directory: " + dir);
                // The previous version must be read before the table is cleared below. Otherwise
                // the UpgradedFromVersion row would have nothing to carry over.
                string oldVersion = GetInstalledVersion();
                Logger.Debug($"Is Upgrade: {isUpgrade} Existing Version: {oldVersion}");
                List<Persistence.IoTEntities.InstallDetails> installDetailsToSave = new()
                {
                    new()
                    {
                        // GetInstallationDate returns the stored date when one exists, so the
                        // original install date survives reinstalls and upgrades. Only a first
                        // install, or an unreadable value, records the current time.
                        Key = EInstallSetting.InstallDate.ToString(),
                        Value = ExtensionUtility.ToUnixTimeStamp(GetInstallationDate()).ToString(),
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)
                    },
                    new()
                    {
                        Key = EInstallSetting.InstalledVersion.ToString(),
                        Value = version,
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)
                    },
                    new()
                    {
                        Key = EInstallSetting.InstallDir.ToString(),
                        Value = dir,
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now)
                    }
                };
                // UpgradedFromVersion is written only for upgrades. Because all rows are deleted
                // below, a non-upgrade save drops any earlier UpgradedFromVersion row.
                if(isUpgrade)
                {
                    installDetailsToSave.Add(new()
                    {
                        Key = EInstallSetting.UpgradedFromVersion.ToString(),
                        ModifiedTimeUnixFormat = ExtensionUtility.ToUnixTimeStamp(DateTime.Now),
                        Value = oldVersion
                    });
                }
                // The getters above each ran and completed their own transaction. This transaction
                // only performs the replace.
                UnitOfWork.BeginTransaction();
                IEnumerable<Persistence.IoTEntities.InstallDetails> existingInstallDetails = UnitOfWork.InstallDetails.GetAll();
                // Every existing install row is removed and the new set inserted in the same
                // transaction. The table therefore ends up holding exactly the three or four keys
                // built above, or is left unchanged if Complete fails and Rollback runs.
                if (existingInstallDetails != null && existingInstallDetails.Any())
                {
                    foreach(var detail in existingInstallDetails)
                    {
                        UnitOfWork.InstallDetails.Remove(detail);
                    }
                }
                foreach (var installDetail in installDetailsToSave)
                {
                    // Fresh entities are added with copies of the prepared values rather than the
                    // list items themselves.
                    UnitOfWork.InstallDetails.Add(new()
                    {
                        Key = installDetail.Key,
                        Value = installDetail.Value,
                        ModifiedTimeUnixFormat = installDetail.ModifiedTimeUnixFormat
                    });
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred while saving Installation Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Gets the Date of installation.
        /// </summary>
        public DateTime GetInstallationDate()
        {
            // The current time is the fallback when no date is stored, the stored value is empty,
            // or the read fails.
            var installationDate = DateTime.Now;
            try
            {
                UnitOfWork.BeginTransaction();
                var installDetails = UnitOfWork.InstallDetails.GetAll().FirstOrDefault(x => x.Key == EInstallSetting.InstallDate.ToString());
                UnitOfWork.Complete();
                if (installDetails is not null && !string.IsNullOrEmpty(installDetails.Value))
                {
                    long unixTime;
                    // A non-numeric stored value such as "abc" fails TryParse and falls back to
                    // the current timestamp. The method then returns roughly the current time
                    // instead of throwing.
                    unixTime = long.TryParse(installDetails.Value, out long result) ? result : ExtensionUtility.ToUnixTimeStamp(DateTime.Now);
                    ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(unixTime);
                    installationDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(unixTime);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred while getting Installation Date : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return installationDate;
        }

        /// <summary>
        /// Gets the Installed version from Installation details.
        /// </summary>
        public string GetInstalledVersion()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Returns string.Empty when the row is missing, its value is empty, or the read
                // throws. SaveInstallationDetails relies on this for a first install.
                var installDetails = UnitOfWork.InstallDetails.GetAll().FirstOrDefault(x => x.Key == EInstallSetting.InstalledVersion.ToString());
                UnitOfWork.Complete();
                if (installDetails is not null && !string.IsNullOrEmpty(installDetails.Value))
                {
                    return installDetails.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred while getting Installated Version : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the installation dir of agent.
        /// </summary>
        public string GetInstallationDir()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Unlike the other getters, this returns the stored Value without an empty check,
                // so a row with a null or empty Value comes back as-is. Only a missing row or an
                // exception yields string.Empty.
                var installDetails = UnitOfWork.InstallDetails.GetAll().FirstOrDefault(x => x.Key == EInstallSetting.InstallDir.ToString());
                UnitOfWork.Complete();
                if (installDetails is not null)
                {
                    return installDetails.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred while getting Installation Directory : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the Upgrade version from Installation details.
        /// </summary>
        public string GetUpgradedFromVersion()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The row exists only after an upgrade save, so a fresh install yields
                // string.Empty.
                var installDetails = UnitOfWork.InstallDetails.GetAll().FirstOrDefault(x => x.Key == EInstallSetting.UpgradedFromVersion.ToString());
                UnitOfWork.Complete();
                if (installDetails is not null && !string.IsNullOrEmpty(installDetails.Value))
                {
                    return installDetails.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Getting UpgradedFrom Version from Installation details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes the alert details older than the given number of days.
        /// </summary>
        public bool DeleteAlertDetails(int frequency)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // frequency is an age in days, compared strictly. With frequency 30, an alert
                // modified 30.5 days ago is removed and one modified 29 days ago is kept. Zero
                // removes every row modified before now.
                var alertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (alertDetails.Any())
                {
                    UnitOfWork.AlertDetails.RemoveRange(alertDetails);
                }
                // Complete runs whether or not anything matched, and the method returns true even
                // when no row was old enough.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the alert details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Deletes the Case details older than the given number of days.
        /// </summary>
        public bool DeleteCaseDetails(int frequency)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Same strict day-age rule as the alert purge, applied to case rows by their own
                // modified time.
                var casedetails = UnitOfWork.CaseDetails.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (casedetails.Any())
                {
                    UnitOfWork.CaseDetails.RemoveRange(casedetails);
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the case details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Deletes the Failure uploads older than the given number of days.
        /// </summary>
        public bool DeleteFailureUploadsForPurgeDB(int frequency)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Failure-upload rows are aged by their own timestamp. An empty table still
                // returns true.
                var failureupload = UnitOfWork.FailureUploads.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (failureupload.Any())
                {
                    UnitOfWork.FailureUploads.RemoveRange(failureupload);
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the failure uploads for Purge DB: " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Deletes the Batch details older than the given number of days.
        /// </summary>
        public bool DeleteBatchDetails(int frequency)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Batch age is measured from the timestamp set when SaveBatchDetails first
                // inserted the row, because later saves of the same ID do not update it.
                var batch = UnitOfWork.BatchDetails.GetAll().Where(x=> (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if(batch.Any())
                {
                    UnitOfWork.BatchDetails.RemoveRange(batch);
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the batch details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Deletes the file upload details older than the given number of days.
        /// </summary>
        public bool DeleteFusDetails(int frequency)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // File upload rows are purged on the same strict day threshold.
                var fus = UnitOfWork.FileUpload.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (fus.Any())
                {
                    UnitOfWork.FileUpload.RemoveRange(fus);
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the fus details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Deletes clean file details older than the given number of days.
        /// </summary>
        public void DeleteCleanFiles(int frequency)
        {
            try
            {
                // The clean-file purge runs as two independent transactions. A failure in this
                // first step is logged and rolled back, and the second step still runs. The method
                // returns nothing, so callers cannot see either failure.
                UnitOfWork.BeginTransaction();
                var cleanfdetails = UnitOfWork.CleanFileDetails.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (cleanfdetails.Any())
                {
                    UnitOfWork.CleanFileDetails.RemoveRange(cleanfdetails);
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the Clean file Details: " + ex.Message);
                UnitOfWork.Rollback();
            }

            try
            {
                UnitOfWork.BeginTransaction();
                // Clean file rows are aged by their own timestamp, independently of the detail
                // rows removed above.
                var cleanfiles = UnitOfWork.CleanFile.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (cleanfiles.Any())
                {
                    UnitOfWork.CleanFile.RemoveRange(cleanfiles);
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the Clean file : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Deletes diag histories details older than the given number of days.
        /// </summary>
        public void DeleteDiagHistories(int frequency)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Detail rows are aged by their parent diagHistory's timestamp, not their own. A
                // detail whose diagHistory is null throws inside the predicate, so only this first
                // step is rolled back.
                var diagIDDetails = UnitOfWork.DiagHistoryDetails.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.diagHistory.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (diagIDDetails.Any())
                {
                    UnitOfWork.DiagHistoryDetails.RemoveRange(diagIDDetails);
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the diag history Details: " + ex.Message);
                UnitOfWork.Rollback();
            }

            // Removes the history rows themselves in a separate transaction after their details,
            // using the same day threshold.
            try
            {
                UnitOfWork.BeginTransaction();
                var diagIDs = UnitOfWork.DiagHistories.GetAll().Where(x => (DateTime.Now - ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat)).TotalDays > frequency);
                if (diagIDs.Any())
                {
                    UnitOfWork.DiagHistories.RemoveRange(diagIDs);
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While removing the Diag history : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }        
    }
}
