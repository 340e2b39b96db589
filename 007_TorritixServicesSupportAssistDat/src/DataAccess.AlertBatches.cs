/*
 * Reads and writes alert and file-upload records through the shared UnitOfWork, turning stored
 * rows into the Alert, FusDetails and batch-id results used by callers. Each method opens a
 * transaction, filters a repository's GetAll() with LINQ, calls Complete, and on any exception
 * logs the message and calls Rollback instead of rethrowing. Failure is therefore visible to
 * callers only as a fallback value: an empty string, false, null or a new empty object, which
 * differs from method to method. Several alert queries keep only records whose Unix timestamp,
 * converted per record, falls within the 28 days before DateTime.Now. GetLatestBatchIdToProcess
 * prefers not-processed alerts over processed ones, and SaveFusDetails resolves the batch before
 * linking a new upload record to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Get the AlertDetails for processing or processed 
        /// </summary>
        public string GetLatestBatchIdToProcess()
        {
            // Starts empty so that the method returns an empty string when neither status has any
            // alerts or when the reads fail before a batch id is assigned.
            var batchId = string.Empty;
            try
            {
                UnitOfWork.BeginTransaction();
                // Not-processed alerts are ordered newest first by modification time, and that
                // ordered sequence is what GetBatchIdFromAlerts receives.
                var alerts = UnitOfWork.AlertDetails.GetAll().
                    Where(x => x.AlertStatus == EAlertStatus.NotProcessed.ToString()).OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp());
                // Complete is called before each early return, so the transaction is closed on
                // every path that finds alerts.
                if (alerts != null && alerts.Any())
                {
                    Logger.Info("Returning ready to process alerts");
                    batchId = GetBatchIdFromAlerts(alerts);
                    UnitOfWork.Complete();
                    return batchId;
                }
                // Reached only when no NotProcessed alert exists; processed alerts are then used
                // with the same newest-first ordering.
                var completedAlerts = UnitOfWork.AlertDetails.GetAll().
                        Where(x => x.AlertStatus == EAlertStatus.Processed.ToString()).OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp());
                if (completedAlerts != null && completedAlerts.Any())
                {
                    Logger.Info("Returning processed alerts");
                    batchId = GetBatchIdFromAlerts(completedAlerts);
                    UnitOfWork.Complete();
                    return batchId;
                }
                // Neither status has records, so the transaction is closed and execution falls
                // through to return the empty batch id.
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Reading the alert details : " + exception.Message);
                // If Complete throws after batchId was assigned, the assigned id is still returned
                // below.
                UnitOfWork.Rollback();
            }
            Logger.Info("No Batch Id found");
            return batchId;
        }

        /// <summary>
        /// check whether a case is opened any time in the past 28 days
        /// </summary>
        public bool IsValidAlertToProcess()
        {
            try
            {
                // if the ApplicationMode is commercial, need to check whether case id is IN or SR. Skip the check if the case is IN case
                string applicationMode = GetAppSettingValue(EAppSetting.ApplicationMode);
                // Stores the mode in the isCommercial field rather than a local. A missing or
                // empty setting means non-commercial. Text that Convert.ToBoolean cannot parse
                // throws, which is caught below and makes the method return false.
                isCommercial = !string.IsNullOrEmpty(applicationMode) ? Convert.ToBoolean(applicationMode) : false;
                UnitOfWork.BeginTransaction();
                // An alert qualifies when its recommendation is not NoActionRequired, it is not a
                // manual case, and it was modified in the last 28 days. It must also be
                // NotProcessed, or Processed with ShowSkip set and not excluded by the commercial
                // INC rule. Example: a Processed alert with ShowSkip true and CaseId "inc42" is
                // excluded in commercial mode, because "INC42" contains "INC", but it counts in
                // non-commercial mode.
                var alerts = UnitOfWork.AlertDetails.GetAll().Where(x => EnumUtility<ERecommendationStatus>.Parse(x.RecommendationStatus) != ERecommendationStatus.NoActionRequired
                    && (EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.NotProcessed
                    || (EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Processed
                    && !(isCommercial && !string.IsNullOrEmpty(x.CaseId) && x.CaseId.ToUpper().Contains("INC")) && x.ShowSkip == true))
                    && !x.IsManualCase
                    && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28));
                UnitOfWork.Complete();
                // True when at least one alert meets every condition above.
                return alerts.Any();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Reading the alert details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after an exception, so a read failure reads as "nothing to process".
            return false;
        }

        /// <summary>
        /// Get the hardware status from the alerts of the past 28 days
        /// </summary>
        public EHardwareStatus GetHardWareStatus(out bool isValidAlertToProcess, out bool isAnyBatteryAlert)
        {
            // The out values are assigned before the try, so the exception path still leaves them
            // defined as false.
            isValidAlertToProcess = false;
            isAnyBatteryAlert = false;
            EHardwareStatus hardwareAlertAvailable = EHardwareStatus.NoAlert;
            try
            {
                UnitOfWork.BeginTransaction();
                // Unlike IsValidAlertToProcess, only NotProcessed alerts count here. Being
                // RecommendedForPurchage is enough even when the recommendation is
                // NoActionRequired.
                var alerts = UnitOfWork.AlertDetails.GetAll().Where(x => (EnumUtility<ERecommendationStatus>.Parse(x.RecommendationStatus) != ERecommendationStatus.NoActionRequired
                    || x.RecommendedForPurchage) && (EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.NotProcessed && !x.IsManualCase) && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28));
                UnitOfWork.Complete();
                if (alerts.Any())
                {
                    isValidAlertToProcess = true;
                    // A HardDrive or Memory commodity, compared case-insensitively, gives
                    // AlertAvailable, and any other mix gives NoHardWarePartAffected. Example:
                    // commodities "battery" and "Fan" give NoHardWarePartAffected and set
                    // isAnyBatteryAlert to true.
                    hardwareAlertAvailable = alerts.Any(x => String.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0) ? EHardwareStatus.AlertAvailable : EHardwareStatus.NoHardWarePartAffected;
                    isAnyBatteryAlert = alerts.Any(x => String.Compare(x.Commodity, "Battery", StringComparison.OrdinalIgnoreCase) == 0);

                }
                else
                {
                    // Fallback when nothing is pending. It reads skipped alerts from the last 28
                    // days of any status, excluding disabled or out-of-entitlement ones, and
                    // leaves isValidAlertToProcess false.
                    UnitOfWork.BeginTransaction();
                    var skippedAlerts = UnitOfWork.AlertDetails.GetAll().Where(x => x.ShowSkip == true && !x.IsDisabledOrOoEntitlement
                        && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28));
                    UnitOfWork.Complete();
                    // With no skipped alerts either, the status stays NoAlert.
                    if (skippedAlerts.Any())
                    {
                        hardwareAlertAvailable = skippedAlerts.Any(x =>
                               String.Compare(x.Commodity, "HardDrive", StringComparison.OrdinalIgnoreCase) == 0
                               || String.Compare(x.Commodity, "Memory", StringComparison.OrdinalIgnoreCase) == 0)
                                 ? EHardwareStatus.AlertAvailable : EHardwareStatus.NoHardWarePartAffected;
                        isAnyBatteryAlert = skippedAlerts.Any(x => String.Compare(x.Commodity, "Battery", StringComparison.OrdinalIgnoreCase) == 0);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Reading the alert details : " + exception.Message);
                // On failure the out flags keep whatever values were set before the exception, and
                // the status keeps its last assignment.
                UnitOfWork.Rollback();
            }
            return hardwareAlertAvailable;
        }

        /// <summary>
        /// Get the alerts for support dashboard
        /// </summary>
        public List<Alert> GetAlertsForSupportDashboard()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The window here uses the alert timestamp, not the modification time. Only
                // NotProcessed alerts with a NotNeeded recommendation and a non-empty diagnostic
                // id and event source are returned. The status checks are ordinal, case-sensitive
                // string comparisons.
                var alerts = UnitOfWork.AlertDetails.GetAll().Where(x =>
                    x.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28) &&
                    x.RecommendationStatus.Equals(ERecommendationStatus.NotNeeded.ToString()) && !string.IsNullOrEmpty(x.ODEDiagnosticId) && !string.IsNullOrEmpty(x.EventSource)
                    && x.AlertStatus.Equals(EAlertStatus.NotProcessed.ToString()));
                UnitOfWork.Complete();
                // Alerts without a recommendation code still get a RecommendationDetails with
                // their diagnostic id, rather than null.
                return alerts.Select(alert => new Alert(string.Empty)
                {
                    TrapId = alert.TrapID,
                    EventId = alert.EventID,
                    Message = alert.AlertMessage,
                    TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    EventSource = alert.EventSource,
                    Severity = EnumUtility<ESeverity>.Parse(alert.Severity),
                    Commodity = alert.Commodity,
                    EpsaValidationCode = alert.EpsaValidationCode,
                    RecommendationDetails = !string.IsNullOrEmpty(alert.RecommendationCode) ?
                            new RecommendationDetails()
                            {
                                RecommendationId = alert.RecommendationId,
                                Code = alert.RecommendationCode,
                                Message = alert.RecommendationMessage,
                                Status = EnumUtility<ERecommendationStatus>.Parse(alert.RecommendationStatus),
                                ODEDiagnosticId = alert.ODEDiagnosticId
                            } : new RecommendationDetails() { ODEDiagnosticId = alert.ODEDiagnosticId }
                }).ToList();
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error occurred while getting alerts fro eSupport Dashboard{0}", exception.Message));
                UnitOfWork.Rollback();
            }
            // Failure yields null, not an empty list, while a query with no matches yields an
            // empty list.
            return null;
        }

        /// <summary>
        /// Returns at most 10 alerts of the batch that were modified in the last 28 days, one per
        /// TrapID, EventID and EventSource combination. Within each combination the
        /// earliest-modified record is kept: records modified at 100, 200 and 300 collapse to the
        /// one at 100. Take applies after grouping, and the groups are given no explicit order
        /// before it.
        /// </summary>
        public List<Alert> GetAlertDetails(string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                var alerts = UnitOfWork.AlertDetails.GetAll().Where(x => x.BatchDetails.BatchID == batchId && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28))
                    .GroupBy(x => new { x.TrapID, x.EventID, x.EventSource })
                    .Select(grp => grp.OrderBy(x => x.ModifiedTimeUnixFormat).First())
                    .Take(10).ToList();
                UnitOfWork.Complete();

                // Unlike the dashboard mapping, this passes the record's ServiceTag to the Alert
                // constructor. A missing recommendation code yields an empty
                // RecommendationDetails, missing BSoD details yield a null BsoDAlert, and a null
                // or empty AlertType becomes an empty string.
                return alerts.Select(alert => new Alert(alert.ServiceTag)
                {
                    Severity = EnumUtility<ESeverity>.Parse(alert.Severity),
                    Message = alert.AlertMessage,
                    TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    EventId = alert.EventID,
                    EventSource = alert.EventSource,
                    TrapId = alert.TrapID,
                    Commodity = alert.Commodity,
                    EPpid = alert.EPpid,
                    EpsaValidationCode = alert.EpsaValidationCode,
                    ModifiedTime = alert.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    AutoCaseType = alert.AutoCaseType,
                    AlertType = !string.IsNullOrEmpty(alert.AlertType) ? alert.AlertType : string.Empty,
                    RecommendationDetails = !string.IsNullOrEmpty(alert.RecommendationCode) ?
                    new RecommendationDetails()
                    {
                        RecommendationId = alert.RecommendationId,
                        Code = alert.RecommendationCode,
                        Message = alert.RecommendationMessage,
                        Status = EnumUtility<ERecommendationStatus>.Parse(alert.RecommendationStatus)
                    } : new RecommendationDetails(),
                    BsoDAlert = alert.BsoDDetails != null ? new BSoDAlert()
                    {
                        BugCheckCode = alert.BsoDDetails.BugCheckCode,
                        Parameter1 = alert.BsoDDetails.Parameter1,
                        Parameter2 = alert.BsoDDetails.Parameter2,
                        Parameter3 = alert.BsoDDetails.Parameter3,
                        Parameter4 = alert.BsoDDetails.Parameter4,
                        DeviceName = alert.BsoDDetails.DeviceName,
                        DriverVersion = alert.BsoDDetails.DriverVersion,
                        DriverPath = alert.BsoDDetails.DriverPath,
                        ReportId = alert.BsoDDetails.ReportId
                    } : null,
                }).ToList();

            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Reading the alert details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            // Null only on an exception, since a batch with no qualifying alerts produces an empty
            // list.
            return null;
        }

        /// <summary>
        /// Save the details of the alerts
        /// </summary>
        /// <param name="fusDetails"></param>
        /// <param name="batchId"></param>
        public bool SaveFusDetails(FusDetails fusDetails, string batchId)
        {
            try
            {
                // The batch is looked up before this method's transaction begins.
                var batchDetails = GetBatchDetails(batchId);
                UnitOfWork.BeginTransaction();
                // An unknown batch id adds nothing, yet Complete still runs and the method returns
                // true. False means only that an exception occurred.
                if (batchDetails != null)
                {
                    // Add the recently performed scan details to database
                    UnitOfWork.FileUpload.Add(new FileUploadDetails()
                    {
                        FusToken = fusDetails.FusId,
                        Status = fusDetails.ResponseStatusCode,
                        StatusDescription = fusDetails.ResponseMessage,
                        UploadType = fusDetails.FileType.ToString(),
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                        BatchDetails = batchDetails
                    });
                }
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While saving FUS details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Get the file upload details of the given FUS id
        /// </summary>
        /// <param name="fusId"></param>
        public FileUploadDetails GetFusDetails(string fusId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Returns the first upload whose token matches exactly, or null when none matches.
                var fileUploadDetail = UnitOfWork.FileUpload.GetAll().FirstOrDefault(x => x.FusToken == fusId);
                UnitOfWork.Complete();
                return fileUploadDetail;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While saving FUS details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            // A new empty object is returned on failure, so callers see null for "not found" but
            // an empty instance for "error".
            return new FileUploadDetails();
        }

        /// <summary>
        ///  Check whether any file upload and entry exists in the database
        /// </summary>
        /// <returns></returns>
        public bool IsAnyFusUpload()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Any upload record counts, whatever its type or batch.
                var anyRecord = UnitOfWork.FileUpload.GetAll().Any();
                UnitOfWork.Complete();
                return anyRecord;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While checking FUS details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        ///  Get the last fus data uploaded and if not found then the last bsod uploaded 
        /// </summary>
        /// <returns></returns>
        public FusDetails GetLastFusDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Sorts every upload newest first, then takes the first whose type is Fus or Bsod.
                // Example: if the newest record has another type and the next is Bsod, the Bsod
                // record is returned.
                var fileUploadDetail = UnitOfWork.FileUpload.GetAll().OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp())
                   .FirstOrDefault(x => x.UploadType == EFileType.Fus.ToString() || x.UploadType == EFileType.Bsod.ToString());
                UnitOfWork.Complete();
                if (fileUploadDetail != null)
                {
                    return new FusDetails()
                    {
                        ResponseMessage = fileUploadDetail.StatusDescription,
                        ResponseStatusCode = fileUploadDetail.Status,
                        FileType = EnumUtility<EFileType>.Parse(fileUploadDetail.UploadType),
                        FusId = fileUploadDetail.FusToken,
                        UploadedDate = fileUploadDetail.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()
                    };
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While saving FUS details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            // The same empty FusDetails is returned both when no Fus or Bsod upload exists and
            // when the read fails.
            return new FusDetails();
        }

        /// <summary>
        ///  Get the Fus Id based on batch Id
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public string GetFusId(string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Takes the first upload linked to the batch with no ordering. When a batch has
                // several uploads, which token comes back depends on the repository's enumeration
                // order.
                var fileUploadDetail = UnitOfWork.FileUpload.GetAll().FirstOrDefault(x => x.BatchDetails.BatchID == batchId);
                UnitOfWork.Complete();
                if (fileUploadDetail != null)
                {
                    return fileUploadDetail.FusToken;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While saving FUS details : " + exception.Message);
                UnitOfWork.Rollback();
            }
            // Empty string both when the batch has no upload and after an exception.
            return string.Empty;
        }
    }
}
