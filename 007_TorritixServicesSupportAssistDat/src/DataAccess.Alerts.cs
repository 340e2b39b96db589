/*
 * Saves, reads and updates alert records through the shared UnitOfWork, as part of the partial
 * DataAccess class. Each method opens a transaction, queries AlertDetails and its related
 * BatchDetails and BsoDDetails rows, changes the entities it got back, then calls Complete. On an
 * exception it logs only the message, calls Rollback and returns false, null or nothing rather
 * than throwing. SaveAlertDetails either updates the alerts already stored under a batch ID or
 * creates the batch and inserts new alert rows; UpdateAlertStatus and UpdateAlertStatusToProcessed
 * later rewrite AlertStatus on those rows. GetAllDroppedAlerts reads alerts that still carry a
 * LastAlertSentTimestamp, and UpdateAlertSentTimestamp clears that value. Statuses are stored as
 * enum names through ToString and read back through EnumUtility parsing.
 */
namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    using System.Collections.Generic;
    using System.Linq;

    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Persistence.IoTEntities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
    using System.Globalization;
    using System;
    using System.Data;

    /// <summary>
    /// Class which performing alert operations.
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// The method to save alert details in db
        /// </summary>
        /// <param name="alertDetails">A list of alert instances.</param>
        /// <param name="isAlertProcessedToServer">bool to show that alert is send to server.<see cref="bool"/></param>
        /// <param name="batchId">alert batch id.</param>
        /// <param name="isEnqued">Weather alert is enqueued.</param>
        /// <param name="isManualAlert">If the alert is manually created</param>
        /// <param name="isSkip">Skip option is displayed in the alert</param>
        /// <param name="isExpiredWarranty">if the device is out of warranty</param>
        /// <returns>returns boolean value.<see cref="bool"/></returns>
        public bool SaveAlertDetails(IEnumerable<Alert> alertDetails, bool isAlertProcessedToServer, string batchId, bool isEnqued, bool isManualAlert = false, bool? isSkip = null, bool isExpiredWarranty = false)
        {
            // Both the update path and the insert path run inside one transaction, so a failure on
            // any alert, such as a bad timestamp string, rolls back the whole batch, including a
            // newly created BatchDetails row.
            try
            {
                this.UnitOfWork.BeginTransaction();
                // Where is deferred, so Any and each FirstOrDefault below run the batch filter
                // again instead of working on a stored snapshot.
                var dbAlertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => x.BatchDetails.BatchID == batchId);
                // If any alert already exists for this batch ID, only the matching stored rows are
                // updated; incoming alerts with no matching row are not added in this branch.
                // Otherwise every incoming alert is inserted.
                if (dbAlertDetails != null && dbAlertDetails.Any())
                {
                    foreach (var alert in alertDetails)
                    {
                        // A stored alert matches on EventID, EventSource and TrapID within the
                        // same batch; if several rows match, only the first one is updated.
                        var dbAlert = dbAlertDetails.FirstOrDefault(x => x.EventID == alert.EventId && x.EventSource == alert.EventSource && x.TrapID == alert.TrapId && x.BatchDetails.BatchID == batchId);
                        if (dbAlert != null)
                        {
                            // The recommendation fields are overwritten only when the incoming
                            // alert has RecommendationDetails, and otherwise keep their stored
                            // values. Id, code and message are copied even when they are null
                            // inside non-null details, while ServiceType, RecommendedServiceType,
                            // ReplacebleUnit and ODEDiagnosticId also need a non-null value.
                            dbAlert.RecommendationId = (alert.RecommendationDetails != null) ? alert.RecommendationDetails.RecommendationId : dbAlert.RecommendationId;
                            dbAlert.RecommendationCode = (alert.RecommendationDetails != null) ? alert.RecommendationDetails.Code : dbAlert.RecommendationCode;
                            dbAlert.RecommendationMessage = (alert.RecommendationDetails != null) ? alert.RecommendationDetails.Message : dbAlert.RecommendationMessage;
                            dbAlert.ServiceType = (alert.RecommendationDetails != null && alert.RecommendationDetails.ServiceType != null) ? alert.RecommendationDetails.ServiceType : dbAlert.ServiceType;
                            dbAlert.RecommendedServiceType = (alert.RecommendationDetails != null && alert.RecommendationDetails.RecommendedServiceType != null) ? alert.RecommendationDetails.RecommendedServiceType : dbAlert.RecommendedServiceType;
                            // RequestTechnician and the flags below are overwritten whether or not
                            // recommendation details are present.
                            dbAlert.RequestTechnician = alert.RequestTechnician;
                            dbAlert.ReplacebleUnit = (alert.RecommendationDetails != null && alert.RecommendationDetails.ReplacebleUnit != null) ? alert.RecommendationDetails.ReplacebleUnit : dbAlert.ReplacebleUnit;
                            dbAlert.RecommendationStatus = (alert.RecommendationDetails == null) ? dbAlert.RecommendationStatus : alert.RecommendationDetails.Status.ToString();
                            dbAlert.IsAlertProcessedToServer = isAlertProcessedToServer;
                            dbAlert.IsEnqued = isEnqued;                            
                            // The refreshed modification time matters later:
                            // UpdateAlertStatusToProcessed picks the newest manual alert by this
                            // value.
                            dbAlert.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                            // A non-empty incoming timestamp is parsed with the invariant culture
                            // and stored as a Unix timestamp string, which GetAllDroppedAlerts
                            // turns back into a date with Convert.ToInt64. A null or empty value
                            // is stored as it is. An unparsable string throws, and the catch block
                            // rolls back the whole save.
                            dbAlert.LastAlertSentTimestamp = !string.IsNullOrEmpty(alert.LastAlertSentTimestamp) ? DateTime.Parse(alert.LastAlertSentTimestamp, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString() : alert.LastAlertSentTimestamp;                            
                            dbAlert.IsDisabledOrOoEntitlement = alert.IsDisabledOrOoEntitlement;                            
                            dbAlert.AutoCaseType = alert.AutoCaseType;
                            // ShowSkip takes isSkip even when it is null, so leaving the argument
                            // out clears a value stored earlier.
                            dbAlert.ShowSkip = isSkip;
                            dbAlert.RecommendedForPurchage = isExpiredWarranty;
                            dbAlert.ODEDiagnosticId = (alert.RecommendationDetails != null && alert.RecommendationDetails.ODEDiagnosticId != null) ? alert.RecommendationDetails.ODEDiagnosticId : dbAlert.ODEDiagnosticId;
                            // A null AlertType is stored as an empty string, never as null.
                            dbAlert.AlertType = !string.IsNullOrEmpty(alert.AlertType) ? alert.AlertType : string.Empty;
                            // BSoD details are written only when the incoming alert has a
                            // non-empty BugCheckCode.
                            if (alert.BsoDAlert != null && !string.IsNullOrEmpty(alert.BsoDAlert.BugCheckCode))
                            {
                                // This looks for any stored BSoD row, under any alert, whose bug
                                // check code, alert timestamp, four parameters, device name,
                                // driver path and driver version all match. If one exists, nothing
                                // is written, so the same crash is not recorded twice.
                                var dbBsodAlert = this.UnitOfWork.BsoDDetails.GetAll().Where(x =>
                                x.BugCheckCode == alert.BsoDAlert.BugCheckCode && 
                                x.AlertTimeStampUnixFormat == alert.TimeStamp.ToUnixTimeStamp() &&
                                x.Parameter1 == alert.BsoDAlert.Parameter1 && 
                                x.Parameter2 == alert.BsoDAlert.Parameter2 && 
                                x.Parameter3 == alert.BsoDAlert.Parameter3 && 
                                x.Parameter4 == alert.BsoDAlert.Parameter4 && 
                                x.DeviceName == alert.BsoDAlert.DeviceName && 
                                x.DriverPath == alert.BsoDAlert.DriverPath && 
                                x.DriverVersion == alert.BsoDAlert.DriverVersion);

                                if (dbBsodAlert == null || !dbBsodAlert.Any())
                                {
                                    // An alert that already has a BsoDDetails entity reuses it,
                                    // and its fields are overwritten, so an alert never gets a
                                    // second BSoD row from this path.
                                    if (dbAlert.BsoDDetails == null)
                                    {
                                        dbAlert.BsoDDetails = new BSoDDetails();
                                    }
                                    
                                    dbAlert.BsoDDetails.BugCheckCode = alert.BsoDAlert.BugCheckCode;
                                    dbAlert.BsoDDetails.AlertTimeStampUnixFormat = alert.TimeStamp.ToUnixTimeStamp();
                                    dbAlert.BsoDDetails.Parameter1 = alert.BsoDAlert.Parameter1;
                                    dbAlert.BsoDDetails.Parameter2 = alert.BsoDAlert.Parameter2;
                                    dbAlert.BsoDDetails.Parameter3 = alert.BsoDAlert.Parameter3;
                                    dbAlert.BsoDDetails.Parameter4 = alert.BsoDAlert.Parameter4;
                                    dbAlert.BsoDDetails.DeviceName = alert.BsoDAlert.DeviceName;
                                    dbAlert.BsoDDetails.DriverVersion = alert.BsoDAlert.DriverVersion;
                                    dbAlert.BsoDDetails.DriverPath = alert.BsoDAlert.DriverPath;
                                    dbAlert.BsoDDetails.ReportId = alert.BsoDAlert.ReportId;
                                    // The back reference keeps both sides of the alert–BSoD
                                    // relation pointing at each other.
                                    dbAlert.BsoDDetails.AlertDetails = dbAlert;
                                }
                            }                                     
                        }
                    }
                }
                else
                {
                    // A batch row with this ID may exist while no alerts reference it; it is
                    // reused so that the new alerts join it instead of a duplicate batch.
                    var batchDetails = this.UnitOfWork.BatchDetails.GetAll().FirstOrDefault(x => x.BatchID == batchId);
                    if (batchDetails == null)
                    {
                        batchDetails = new BatchDetails
                        {
                            BatchID = batchId,
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                        };
                        this.UnitOfWork.BatchDetails.Add(batchDetails);
                    }

                    foreach (var alertDetail in alertDetails)
                    {
                        // A new row always starts with AlertStatus NotSent. For a manual alert the
                        // RecommendationStatus is always Pending. For any other alert it is empty
                        // when there are no recommendation details, and otherwise the status name.
                        // With no details, the id, code and message default to empty strings,
                        // while the service fields default to null.
                        var alert = new AlertDetails
                        {                            
                            EventID = alertDetail.EventId,
                            EventSource = alertDetail.EventSource,
                            TrapID = alertDetail.TrapId,
                            Severity = alertDetail.Severity.ToString(),
                            AlertMessage = alertDetail.Message,
                            AlertTimeStampUnixFormat = alertDetail.TimeStamp.ToUnixTimeStamp(),
                            Commodity = alertDetail.Commodity,
                            ServiceTag = alertDetail.ServiceTag,
                            EPpid = alertDetail.EPpid,
                            EpsaValidationCode = alertDetail.EpsaValidationCode,
                            ODEDiagnosticId = (alertDetail.RecommendationDetails != null ? alertDetail.RecommendationDetails.ODEDiagnosticId : null),
                            ServiceType = (alertDetail.RecommendationDetails == null ? null : alertDetail.RecommendationDetails.ServiceType),
                            RecommendedServiceType = (alertDetail.RecommendationDetails == null ? null : alertDetail.RecommendationDetails.RecommendedServiceType),
                            RequestTechnician = alertDetail.RequestTechnician,
                            ReplacebleUnit = (alertDetail.RecommendationDetails == null ? null : alertDetail.RecommendationDetails.ReplacebleUnit),
                            RecommendationId = (alertDetail.RecommendationDetails != null ? alertDetail.RecommendationDetails.RecommendationId : string.Empty),
                            RecommendationCode = (alertDetail.RecommendationDetails != null ? alertDetail.RecommendationDetails.Code : string.Empty),
                            RecommendationMessage = (alertDetail.RecommendationDetails != null ? alertDetail.RecommendationDetails.Message : string.Empty),
                            RecommendationStatus = !isManualAlert ? alertDetail.RecommendationDetails == null ? string.Empty : alertDetail.RecommendationDetails.Status.ToString() : ERecommendationStatus.Pending.ToString(),
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            IsAlertProcessedToServer = isAlertProcessedToServer,
                            IsEnqued = isEnqued,
                            AlertStatus = EAlertStatus.NotSent.ToString(),
                            IsManualCase = isManualAlert,
                            BatchDetails = batchDetails,
                            LastAlertSentTimestamp = !string.IsNullOrEmpty(alertDetail.LastAlertSentTimestamp) ? DateTime.Parse(alertDetail.LastAlertSentTimestamp, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString() : alertDetail.LastAlertSentTimestamp,
                            IsDisabledOrOoEntitlement = alertDetail.IsDisabledOrOoEntitlement,                            
                            AutoCaseType = alertDetail.AutoCaseType,
                            ShowSkip = isSkip,
                            AlertType = !string.IsNullOrEmpty(alertDetail.AlertType) ? alertDetail.AlertType : string.Empty,
                            RecommendedForPurchage = isExpiredWarranty
                        };

                        // This uses the same duplicate check as the update path: if an identical
                        // BSoD row already exists anywhere, the new alert gets no BsoDDetails.
                        if (alertDetail.BsoDAlert != null && !string.IsNullOrEmpty(alertDetail.BsoDAlert.BugCheckCode))
                        {
                            var dbBsodAlert = this.UnitOfWork.BsoDDetails.GetAll().Where(x =>
                           x.BugCheckCode == alertDetail.BsoDAlert.BugCheckCode &&
                           x.AlertTimeStampUnixFormat == alertDetail.TimeStamp.ToUnixTimeStamp() &&
                           x.Parameter1 == alertDetail.BsoDAlert.Parameter1 &&
                           x.Parameter2 == alertDetail.BsoDAlert.Parameter2 &&
                           x.Parameter3 == alertDetail.BsoDAlert.Parameter3 &&
                           x.Parameter4 == alertDetail.BsoDAlert.Parameter4 &&
                           x.DeviceName == alertDetail.BsoDAlert.DeviceName &&
                           x.DriverPath == alertDetail.BsoDAlert.DriverPath &&
                           x.DriverVersion == alertDetail.BsoDAlert.DriverVersion);

                            if (dbBsodAlert == null || !dbBsodAlert.Any())
                            {
                                alert.BsoDDetails = new BSoDDetails
                                {
                                    BugCheckCode = alertDetail.BsoDAlert.BugCheckCode,
                                    AlertTimeStampUnixFormat = alertDetail.TimeStamp.ToUnixTimeStamp(),
                                    Parameter1 = alertDetail.BsoDAlert.Parameter1,
                                    Parameter2 = alertDetail.BsoDAlert.Parameter2,
                                    Parameter3 = alertDetail.BsoDAlert.Parameter3,
                                    Parameter4 = alertDetail.BsoDAlert.Parameter4,
                                    DeviceName = alertDetail.BsoDAlert.DeviceName,
                                    DriverVersion = alertDetail.BsoDAlert.DriverVersion,
                                    DriverPath = alertDetail.BsoDAlert.DriverPath,
                                    ReportId = alertDetail.BsoDAlert.ReportId,
                                    AlertDetails = alert
                                };
                            }
                        }

                        // Nothing in this branch checks for duplicates, so two identical incoming
                        // alerts become two rows in the batch.
                        UnitOfWork.AlertDetails.Add(alert);
                    }
                }

                // Returning true means both paths reached Complete without an exception, even if
                // the update path matched no rows.
                this.UnitOfWork.Complete();

                return true;
            }
            catch (System.Exception e)
            {
                // The exception itself is not rethrown; callers see only the false return value.
                Logger.Error("An exception occured While saving the alert details : " + e.Message);
                this.UnitOfWork.Rollback();
            }

            return false;
        }

        /// <summary>
        /// The method to read the alerts dropped while SA was disabled or OOE.
        /// </summary>
        /// <returns>List of alerts</returns>
        public List<Alert> GetAllDroppedAlerts()
        {            
            try
            {
                this.UnitOfWork.BeginTransaction();
                // Only alerts flagged IsDisabledOrOoEntitlement with a non-empty
                // LastAlertSentTimestamp qualify. Once UpdateAlertSentTimestamp nulls that
                // timestamp, the alert drops out of this result.
                var alertDetails = this.UnitOfWork.AlertDetails.GetAll().Where(x => x.IsDisabledOrOoEntitlement && !string.IsNullOrEmpty(x.LastAlertSentTimestamp));
                // The query is deferred, so it is actually run by Any and ToList below, after
                // Complete has been called.
                this.UnitOfWork.Complete();

                // When nothing matches, the method returns null rather than an empty list, so
                // callers must check for null.
                if (alertDetails != null && alertDetails.Any())
                {
                    // Only identity, severity, message, timestamps and the flag are mapped. The
                    // stored Unix string goes through Convert.ToInt64, and a non-numeric value
                    // throws and ends in the catch block. The result is turned back into text with
                    // DateTime.ToString, which uses the current culture, not the invariant one
                    // SaveAlertDetails parses with.
                    return alertDetails.Select(alert => new Alert(string.Empty)
                    {
                        TrapId = alert.TrapID,
                        EventId = alert.EventID,
                        EventSource = alert.EventSource,
                        Severity = EnumUtility<ESeverity>.Parse(alert.Severity),
                        Message = alert.AlertMessage,
                        TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        LastAlertSentTimestamp = Convert.ToInt64(alert.LastAlertSentTimestamp).ConvertToSystemDateTimeFromUnixTimeStamp().ToString(),
                        IsDisabledOrOoEntitlement = alert.IsDisabledOrOoEntitlement
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occurred while fetching alert details. {0}", ex.Message));
                this.UnitOfWork.Rollback();
            }

            // Errors and empty results both come out as null.
            return null;
        }

        /// <summary>
        /// The method to Update Alert Sent Timestamp if SA is disabled or OOE.
        /// </summary>
        public void UpdateAlertSentTimestamp(Alert alert)
        {
            try
            {
                this.UnitOfWork.BeginTransaction();
                // Matching uses only EventID, EventSource and TrapID, across all batches and
                // regardless of the disabled flag, so every stored copy of the same event is
                // cleared.
                foreach (var alertDetail in UnitOfWork.AlertDetails.GetAll()
                    .Where(x => x.EventID == alert.EventId
                            && x.EventSource == alert.EventSource
                            && x.TrapID == alert.TrapId))
                {
                    // A null timestamp fails the IsNullOrEmpty test in GetAllDroppedAlerts, which
                    // removes the alert from the dropped list.
                    alertDetail.LastAlertSentTimestamp = null;
                }

                this.UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                // Failures are logged and rolled back, and the caller gets no signal because the
                // method returns void.
                Logger.Error(string.Format("Error Occurred while updating alert lastTimeStamp. {0}", ex.Message));
                this.UnitOfWork.Rollback();
            }           
        }

        /// <summary>
        /// The method to Read alert details.
        /// </summary>
        /// <returns>List of alerts</returns>
        public List<Alert> GetAlertDetails()
        {
            try
            {
                this.UnitOfWork.BeginTransaction();
                // Every alert row is read, with no batch or status filter.
                var alertDetails = this.UnitOfWork.AlertDetails.GetAll();
                this.UnitOfWork.Complete();
                // A non-null GetAll result gives a list, which may be empty. Null is returned only
                // when GetAll gives null or an exception is caught.
                if (alertDetails != null)
                {
                    // Only severity, message, timestamp, case ID and RequestTechnician are mapped;
                    // the other Alert properties keep their default values.
                    return alertDetails.Select(alert => new Alert(string.Empty)
                    {
                        Severity = EnumUtility<ESeverity>.Parse(alert.Severity),
                        Message = alert.AlertMessage,
                        TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        CaseId = alert.CaseId,
                        RequestTechnician = alert.RequestTechnician
                    }).ToList();
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("An exception occured While Reading the alert details : " + e.Message);
                this.UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// Update alert parcel status
        /// </summary>
        /// <param name="batchId">BatchID</param>
        /// <param name="alertStatus">the status to set on the alerts of the batch</param>
        /// <param name="isExpiredWarranty">if the device is out of warranty</param>
        public void UpdateAlertStatus(string batchId, EAlertStatus alertStatus, bool isExpiredWarranty = false)
        {
            try
            {
                this.UnitOfWork.BeginTransaction();
                // The query selects every alert whose batch has this ID.
                var alerts = this.UnitOfWork.AlertDetails.GetAll().Where(x => x.BatchDetails.BatchID == batchId);
                // Alerts with RecommendationStatus NotEligible are left untouched only when the
                // new status is not NotSent and the warranty has not expired. For example, setting
                // Sent on a batch under warranty skips NotEligible alerts, while setting NotSent
                // resets every alert in the batch.
                if (alerts != null && alertStatus != EAlertStatus.NotSent && !isExpiredWarranty)
                {
                    //skip alerts which don't required parcel proceed.
                    alerts = alerts.Where(x => x.RecommendationStatus != ERecommendationStatus.NotEligible.ToString());
                }
                
                if (alerts != null && alerts.Any())
                {
                    // An empty batch still reaches Complete, with no rows changed.
                    foreach (var alert in alerts)
                    {
                        // Under an expired warranty every alert in the batch is visited, including
                        // NotEligible ones. Each first gets the requested status and then drops
                        // back to NotSent unless RecommendedForPurchage is set. For example, with
                        // Sent requested, an alert saved with isExpiredWarranty true becomes Sent,
                        // and one saved with false stays NotSent.
                        alert.AlertStatus = alertStatus.ToString();
                        //alerts not recommended for purchase stay unsent when the warranty has expired
                        if (isExpiredWarranty && !alert.RecommendedForPurchage)
                        {
                            alert.AlertStatus = EAlertStatus.NotSent.ToString();
                        }
                    }
                }

                this.UnitOfWork.Complete();
            }
            catch (System.Exception e)
            {
                Logger.Error("An exception occured While Reading the alert details : " + e.Message);
                this.UnitOfWork.Rollback();
            }
        }

        /// <summary>
        ///  Update alert parcel status to Processed.
        /// </summary>
        public void UpdateAlertStatusToProcessed(bool isManual = false)
        {
            try
            {
                this.UnitOfWork.BeginTransaction();
                // Manual mode changes one alert; the other mode changes every matching alert.
                if (isManual)
                {
                    // The manual-case alert with the newest ModifiedTimeUnixFormat is chosen.
                    // OrderByDescending is stable, so on equal times the first in source order
                    // wins. Older manual alerts are left as they are.
                    var alert = UnitOfWork.AlertDetails.GetAll().Where(x => x.IsManualCase).OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).FirstOrDefault();
                    if(alert != null)
                    {
                        alert.AlertStatus = EAlertStatus.Processed.ToString();
                        // Clearing IsEnqued together with the status change marks the alert as no
                        // longer waiting in the queue.
                        alert.IsEnqued = false;
                    }
                }
                else
                {
                    // Statuses are compared by parsing the stored enum names, and only Sent alerts
                    // whose recommendation is not NotEligible move to Processed. Sent alerts
                    // marked NotEligible stay Sent.
                    var alerts = UnitOfWork.AlertDetails.GetAll()
                        .Where(x => EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Sent && EnumUtility<ERecommendationStatus>.Parse(x.RecommendationStatus) != ERecommendationStatus.NotEligible);
                    if (alerts != null && alerts.Any())
                    {
                        foreach (var alert in alerts)
                        {
                            alert.AlertStatus = EAlertStatus.Processed.ToString();
                            alert.IsEnqued = false;
                        }
                    }
                }

                // Complete is called even when no alert matched in either mode.
                this.UnitOfWork.Complete();
            }
            catch (System.Exception e)
            {
                Logger.Error("An exception occured While Reading the alert details : " + e.Message);
                this.UnitOfWork.Rollback();
            }
        }
    }
}
