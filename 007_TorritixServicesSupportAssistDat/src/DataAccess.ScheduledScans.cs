/*
 * Data-access operations over a unit of work for support cases, failure-upload records and
 * scheduled-scan settings. Each public method opens a transaction with BeginTransaction, reads or
 * changes repository rows, and ends it with Complete. On an exception it logs the message, calls
 * Rollback and returns a fallback value: null, false or DateTime.MinValue. Stored rows keep times
 * as Unix timestamps, which are converted to DateTime for filtering and display. Scheduled-scan
 * rows are keyed by the string form of the scan-name enum, so the save, run-time and delete
 * methods all match on that string.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CaseDetails = Torritix.Services.SupportAssist.DomainModel.CaseDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Gets the history of the case details from past.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>List&lt;CaseDetails&gt;.</returns>
        public List<CaseDetails> GetCaseDetailsHistory(DateTime startDate, DateTime endDate)
        {
            // Keeps cases whose modified time falls in the half-open range [startDate, endDate),
            // ordered by creation time. A case modified exactly at endDate is left out. A null
            // result means the read failed, while an empty list means no case matched.
            try
            {
                UnitOfWork.BeginTransaction();
                var caseDetailsList = UnitOfWork.CaseDetails.GetAll().Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() < endDate).OrderBy(s => s.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp());
                // Every alert row is loaded once so that each case can be checked against it
                // below.
                var alertDetails = UnitOfWork.AlertDetails.GetAll();
                UnitOfWork.Complete();
                List<CaseDetails> caseHistoryDetails = new List<CaseDetails>();
                // Reuses the sequence if it is already a list; otherwise it is materialised once
                // so that Any and Select do not enumerate the query twice.
                var managedCases = caseDetailsList as IList<Persistence.IoTEntities.CaseDetails> ?? caseDetailsList.ToList();
                if (managedCases.Any())
                {
                    // Each case becomes a history entry with a fixed ScanName and Type and an
                    // upper-cased status. The title has every match of the application regex
                    // pattern removed.
                    caseHistoryDetails.AddRange(managedCases.Select(cas => new CaseDetails
                    {
                        CaseId = cas.SRNo,
                        Time = cas.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        FinalResult = cas.Status.ToUpper(),
                        Title = string.IsNullOrEmpty(cas.Title) ? string.Empty : Regex.Replace(cas.Title, ApplicationConstant.RegexPattern, ""),
                        ScanName = "SUPPORTREQUEST",
                        Type = "SCAN",
                        IsFRUMail = !string.IsNullOrEmpty(cas.SRNo) ? alertDetails.Where(alert => (alert.CaseId == cas.SRNo &&
                                    cas.SRNo.ToUpper().StartsWith("SR"))).Select(a => (a.ServiceType == EServiceType.DeviceRepairOnly && a.RecommendedServiceType == EServiceType.DeviceRepairOnly)).Any(isRepairOnly => isRepairOnly) : false,
                        CreatedOn = cas.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy h:mm:ss tt")
                    }));
                }


                return caseHistoryDetails.ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured in GetCaseDetailsHistory : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Only reached after the catch, so callers get null, not an empty list, on failure.
            return null;
        }

        /// <summary>
        /// Gets the case details for case id.
        /// </summary>
        /// <param name="caseId">The case id.</param>
        /// <returns>List&lt;CaseDetails&gt;.</returns>
        public List<CaseDetails> GetCaseDetailsForCaseId(string caseId)
        {
            // Returns every case whose SRNo equals caseId exactly (case-sensitive string
            // equality), mapped for display.
            try
            {
                UnitOfWork.BeginTransaction();
                var existingManagedCases = UnitOfWork.CaseDetails.GetAll().Where(x => x.SRNo == caseId);
                UnitOfWork.Complete();
                List<CaseDetails> networkCases = new List<CaseDetails>();
                var managedCases = existingManagedCases as IList<Persistence.IoTEntities.CaseDetails> ?? existingManagedCases.ToList();
                if (managedCases.Any())
                {
                    networkCases.AddRange(managedCases.Select(cas => new CaseDetails
                    {
                        CaseId = cas.SRNo,
                        CreatedOn = cas.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MMM dd, yyyy"),
                        Status = cas.Status,
                        IsClosedByUser = cas.IsClosedByUser,
                        ClosedOn = cas.CaseClosedDateUnixFormat == 0 ? null : cas.CaseClosedDateUnixFormat.ToString(),
                        Title = string.IsNullOrEmpty(cas.Title) ? string.Empty : Regex.Replace(cas.Title, ApplicationConstant.RegexPattern, ""),
                    }));
                }
                return networkCases;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the case Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after an exception, so null here signals a failed read.
            return null;
        }

        /// <summary>
        /// Decides whether the manual case option is offered. It is offered only when no completed
        /// alert was modified within the last 28 days.
        /// </summary>
        public bool ShowManualCase()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Every alert status string is parsed into EAlertStatus for the comparison. Any
                // parse failure ends in the catch block, which returns false.
                List<AlertDetails> existingAlertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Completed
                && (x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()) > DateTime.Now.AddDays(-28)).ToList();
                UnitOfWork.Complete();
                bool showManualCase = true;
                if (existingAlertDetails != null && existingAlertDetails.Any())
                {
                    // One recent completed alert is enough to hide the option. For example, an
                    // alert completed 10 days ago gives false, and one completed 30 days ago does
                    // not count.
                    showManualCase = false;
                }
                return showManualCase;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the manual case details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // On any exception the option is hidden rather than shown.
            return false;
        }

        /// <summary>
        /// Saves the failure uploads.
        /// </summary>
        /// <param name="fileUploads">The file uploads.</param>
        /// <returns>System.Boolean.</returns>
        public bool SaveFailureUploads(Uploads fileUploads)
        {
            // Adds one failure-upload record under its batch. The batch row is created on first
            // use, so several uploads with the same BatchId share one batch row.
            try
            {
                UnitOfWork.BeginTransaction();
                var batchRow = UnitOfWork.BatchDetails.GetAll().FirstOrDefault(x => x.BatchID == fileUploads.BatchId);
                if (batchRow == null)
                {
                    // The new batch row is not saved separately. It is added and linked to the
                    // upload, and both are written by the single Complete below.
                    batchRow = new BatchDetails
                    {
                        BatchID = fileUploads.BatchId,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    };
                    UnitOfWork.BatchDetails.Add(batchRow);
                }
                // FileType is stored as the enum's name so that GetFailureUploads can parse it
                // back.
                UnitOfWork.FailureUploads.Add(new FailureUploads
                {
                    FileName = fileUploads.FileName,
                    FileType = fileUploads.FileType.ToString(),
                    BatchDetails = batchRow,
                    IsToolKitLog = fileUploads.IsToolKitLog,
                    ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                });
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during saving failure uploads details : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return false;
        }

        /// <summary>
        /// Gets the failure uploads.
        /// </summary>
        /// <returns>IEnumerable&lt;Uploads&gt;.</returns>
        public IEnumerable<Uploads> GetFailureUploads()
        {
            // Converts stored upload rows back into Uploads, parsing FileType into EFileType and
            // taking BatchId from the linked batch row.
            try
            {
                UnitOfWork.BeginTransaction();
                var data = UnitOfWork.FailureUploads.GetAll();
                UnitOfWork.Complete();

                // Select is deferred, so the mapping runs when the caller enumerates the result,
                // after Complete has been called.
                return data.Select(upload => new Uploads
                {
                    FileName = upload.FileName,
                    FileType = EnumUtility<EFileType>.Parse(upload.FileType),
                    IsToolKitLog = upload.IsToolKitLog,
                    BatchId = upload.BatchDetails.BatchID
                });
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during fetching failure uploads details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Deletes the failure uploads.
        /// </summary>
        /// <param name="batchId">The batch id.</param>
        /// <returns>System.Boolean.</returns>
        public bool DeleteFailureUploads(string batchId)
        {
            // Removes all failure uploads whose batch has the given BatchId. The batch rows
            // themselves are not touched here.
            try
            {
                UnitOfWork.BeginTransaction();
                var entityForDeletion = UnitOfWork.FailureUploads.GetAll().Where(x => x.BatchDetails.BatchID == batchId);
                // RemoveRange is skipped when nothing matches. The method still returns true, so
                // true means "no error", not "something was deleted".
                if (entityForDeletion.Any())
                    UnitOfWork.FailureUploads.RemoveRange(entityForDeletion);

                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during deletion of failure uploads details : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return false;
        }

        // This method will get the Scheduled scan value.
        public List<ScheduleScan> GetScheduledScanDetails()
        {
            // Stays null when the table is empty or the read fails, so callers must handle null as
            // well as a filled list.
            List<ScheduleScan> scanDetails = null;
            try
            {
                UnitOfWork.BeginTransaction();
                var existingScanDetails = UnitOfWork.ScheduleScanDetails.GetAll().ToList();
                UnitOfWork.Complete();
                if (existingScanDetails != null && existingScanDetails.Count > 0)
                {
                    // A stored scan name that does not parse as EScheduleScanName falls back to
                    // SupportRequest.
                    scanDetails = existingScanDetails.Select(existingScanDetail => new ScheduleScan()
                    {
                        IsAutoScanEnabled = existingScanDetail.IsAutoScanEnabled,
                        // Every stored name is read back as it was saved (Monthly, DriverDownloadScheduleScan, ...):
                        // only Weekly/HardwareScan/SoftwareScan were, so the other schedules never came due.
                        FrequencyType = GetFrequencyType(existingScanDetail.FrequencyType),
                        FrequencyPeriod = existingScanDetail.FrequencyPeriod,
                        FrequencyTime = existingScanDetail.FrequencyTime,
                        ScanName = Enum.TryParse(existingScanDetail.ScanName, out EScheduleScanName scanName) ? scanName : EScheduleScanName.SupportRequest
                    }).ToList();
                }
                Logger.Info("Get Schedule Scan details");
            }
            catch (Exception ex)
            {
                Logger.Error("GetScheduledScanDetails : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return scanDetails;
        }

        /// <summary>
        /// Parses a stored frequency name without regard to case. A null, empty or unparsable value
        /// yields the enum's default value. Enum.TryParse also accepts numeric strings, so a stored
        /// number is turned into that enum value.
        /// </summary>
        private EScanScheduled GetFrequencyType(string frequencyType)
        {
            if (!string.IsNullOrEmpty(frequencyType))
            {
                if (Enum.TryParse(frequencyType, true, out EScanScheduled scanType))
                {
                    return scanType;
                }
            }
            return default(EScanScheduled);
        }

        // This method will save the Scheduled scan value.
        public void SaveScheduleScanDetails(List<ScheduleScan> scanDetails)
        {
            // Upserts each schedule keyed by the scan name's enum string. Existing rows are
            // updated in place and missing ones are added, all within one transaction. A null or
            // empty list does nothing, including the cleanup step below.
            try
            {
                if (scanDetails != null && scanDetails.Count > 0)
                {
                    UnitOfWork.BeginTransaction();
                    foreach (var scanDetail in scanDetails)
                    {
                        var existingScanDetail = UnitOfWork.ScheduleScanDetails.GetAll().FirstOrDefault(x => x.ScanName == scanDetail.ScanName.ToString());
                        if (existingScanDetail != null)
                        {
                            existingScanDetail.IsAutoScanEnabled = scanDetail.IsAutoScanEnabled;
                            existingScanDetail.FrequencyType = scanDetail.FrequencyType.ToString();
                            existingScanDetail.FrequencyPeriod = scanDetail.FrequencyPeriod;
                            existingScanDetail.FrequencyTime = scanDetail.FrequencyTime;
                            // The modified time is refreshed on every update, even when no field
                            // value changed.
                            existingScanDetail.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                            existingScanDetail.ScanName = scanDetail.ScanName.ToString();
                        }
                        else
                        {
                            UnitOfWork.ScheduleScanDetails.Add(new ScheduleScanDetails()
                            {
                                IsAutoScanEnabled = scanDetail.IsAutoScanEnabled,
                                FrequencyType = scanDetail.FrequencyType.ToString(),
                                FrequencyPeriod = scanDetail.FrequencyPeriod,
                                FrequencyTime = scanDetail.FrequencyTime,
                                ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                                ScanName = scanDetail.ScanName.ToString()
                            });
                        }
                    }
                    // Changes are committed before the cleanup, which runs in its own transaction,
                    // so a cleanup failure does not undo the saved schedules.
                    UnitOfWork.Complete();
                    
                    // This will check the default scan setting value is enabled, if enabled delete the old data ( which is stored while upgrading )
                    string installDefaultScanSettings = GetAppSettingValue(EAppSetting.install_default_scan_settings);
                    // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any
                    // other non-empty value throws and is handled by the catch block below.
                    if (!string.IsNullOrEmpty(installDefaultScanSettings) && Convert.ToBoolean(installDefaultScanSettings))
                    {
                        DeleteScheduleScanType();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the Saving the Scheduled scan details : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }

        // This method will delete the existing schedule scan type with empty scan name
        private void DeleteScheduleScanType()
        {
            // Removes at most one row: the first schedule row whose ScanName is null or empty.
            try
            {
                UnitOfWork.BeginTransaction();
                var entityForDeletion = UnitOfWork.ScheduleScanDetails.GetAll().FirstOrDefault(x => string.IsNullOrEmpty(x.ScanName));
                if (entityForDeletion != null)
                    UnitOfWork.ScheduleScanDetails.Remove(entityForDeletion);
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Deleting the Scheduled scan Type : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }

        // This method will get the Schedule Scan Run time.
        public DateTime GetScheduleScanRunTime(string scanName)
        {
            // This value is returned if the lookup or conversion throws, for example when no row
            // has the given name. Callers therefore see DateTime.MinValue rather than an error.
            DateTime lastRunTime = DateTime.MinValue;
            try
            {
                UnitOfWork.BeginTransaction();
                lastRunTime = UnitOfWork.ScheduleScanDetails.GetAll().FirstOrDefault(x => x.ScanName == scanName).LastScanRunTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp();
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("GetScheduleScanRunTime : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return lastRunTime;
        }

        // This method will save the schedule scan run time.
        public bool SaveScheduleScanRunTime(List<string> scanName)
        {
            // Stamps the current time as the last run time on each row whose ScanName matches a
            // given name. Names with no row are skipped silently.
            try
            {
                if (scanName != null && scanName.Count > 0)
                {
                    UnitOfWork.BeginTransaction();
                    foreach (var scan in scanName)
                    {
                        var scanType = UnitOfWork.ScheduleScanDetails.GetAll().FirstOrDefault(x => x.ScanName == scan);
                        if (scanType != null)
                        {
                            scanType.LastScanRunTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        }
                    }
                    UnitOfWork.Complete();
                    // True means the update was committed, even if no name matched a row. A null
                    // or empty list returns false without opening a transaction.
                    return true;
                }
            }
            catch (Exception ex)
            {
                UnitOfWork.Rollback();
                Logger.Error("An exception occured during the Saving the Scheduled scan last run details : " + ex.Message);
                return false;
            }
            return false;
        }

        // This method will convert the EScanScheduled to its string value.
        private string GetFrequencyType(EScanScheduled frequencyType)
        {
            // Weekly and Monthly map to their own names. Every other value, including Daily and
            // any unlisted member, maps to the Daily name.
            switch (frequencyType)
            {
                case EScanScheduled.Weekly:
                    return EScanScheduled.Weekly.ToString();
                case EScanScheduled.Monthly:
                    return EScanScheduled.Monthly.ToString();
                default:
                    return EScanScheduled.Daily.ToString();
            }
        }

        /// <summary>
        /// Deletes at most one schedule row, whichever the repository returns first. Calling it
        /// again removes the next row.
        /// </summary>
        public void DeleteExixtingScheduleScanDetailsForUpgrade()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                var entityForDeletion = UnitOfWork.ScheduleScanDetails.GetAll().FirstOrDefault();
                if (entityForDeletion != null)
                    UnitOfWork.ScheduleScanDetails.Remove(entityForDeletion);
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the deleting the upgrade Scheduled scan details : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }
    }
}
