using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Torritix.Services.SupportAssist.Logger;
using System.Diagnostics.CodeAnalysis;
namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Abstraction of Data access layer. Has methods to be used by DAL only.
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Get alert details for processing and uploading alert details to DB
        /// </summary>
        /// <param name="showSkip">Flag to check whether we need to filter the list with ShowSkip as false or not</param>
        /// <returns>List of Alert objets</returns>
        public List<Alert> GetAlertDetailsForProcess(bool showSkip = false)
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                // Retrieve all the alerts from Alert Details table with status as "Synced" modified within the last 28 days
                var alertDetails = this.UnitOfWork.AlertDetails.GetAll().Where(x => !string.IsNullOrEmpty(x.AlertStatus) && EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Synced && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > System.DateTime.Now.AddDays(-28));

                // When no recent Synced alerts exist, the fallback is alerts that already have a
                // case and are still flagged ShowSkip.
                if (alertDetails == null || !alertDetails.Any())
                {
                    alertDetails = this.UnitOfWork.AlertDetails.GetAll().Where(x => !string.IsNullOrEmpty(x.AlertStatus) && EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.CaseCreated && x.ShowSkip == true);                
                }

                // If there is no cases that can be uploaded
                if (alertDetails == null || !alertDetails.Any())
                {
                    // Whatever happens, alertDetails ends up non-null here, so the Select below
                    // never runs on null.
                    var alerts = new List<AlertDetails>();

                    // Set the alerts to skippable. If there are valid alerts exists, then one of the alert will need to be skipped
                    // This call is set only once per session
                    if (showSkip)
                    {
                        // With showSkip set, the newest alert row by Id is returned even though it
                        // matched neither filter. On an empty table FirstOrDefault adds null, and
                        // the Select below then throws, ending in the catch and a null result.
                        alerts.Add(this.UnitOfWork.AlertDetails.GetAll().OrderByDescending(x => x.Id).FirstOrDefault());
                    }
                    
                    alertDetails = alerts;
                }

                this.UnitOfWork.Complete();

                // The query is lazy, so the rows are enumerated here, after Complete has run. Any
                // parse failure in this projection still lands in the catch.
                return alertDetails.Select(alert => new Alert(alert.ServiceTag)
                {
                    //// Basic alert properties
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
                    CaseId = alert.CaseId,
                    //// Recommendation Details
                    RecommendationDetails = !string.IsNullOrEmpty(alert.RecommendationCode) ?
                                            new RecommendationDetails
                                            {
                                                RecommendationId = alert.RecommendationId,
                                                Code = alert.RecommendationCode,
                                                Message = alert.RecommendationMessage,
                                                Status = EnumUtility<ERecommendationStatus>.Parse(alert.RecommendationStatus),
                                                RecommendedServiceType = alert.RecommendedServiceType,
                                                ReplacebleUnit = alert.ReplacebleUnit,
                                                ServiceType = alert.ServiceType
                                            } : new RecommendationDetails()
                }).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the alert details : " + ex.Message);
                this.UnitOfWork.Rollback();
            }

            // Null means failure; an empty list means nothing qualified.
            return null;
        }

        /// <summary>
        /// Get alert details for creating case in Aarya
        /// </summary>
        /// <returns>List of filtered Alert objets</returns>
        public List<Alert> GetAlertDetailsForCaseCreation()
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                // Only Synced alerts with a recommendation, modified within the last 28 days,
                // qualify. Each TrapID/EventID/EventSource group contributes its oldest row by
                // modified time, and at most 10 groups are taken. For example, 3 rows of the same
                // trap and 12 other distinct traps give 10 alerts, one per group.
                var filteredAlerts = this.UnitOfWork.AlertDetails.GetAll()
                                             .Where(x => EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Synced 
                                                    && EnumUtility<ERecommendationStatus>.Parse(x.RecommendationStatus) != ERecommendationStatus.None
                                                    && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > System.DateTime.Now.AddDays(-28)).ToList()
                                             .GroupBy(x => new { TrapID = x.TrapID, EventID = x.EventID, EventSource = x.EventSource })
                                             .Select(grp => grp.OrderBy(x => x.ModifiedTimeUnixFormat).First()).Take(10).ToList()
                                             .Select(alert =>
                                             {
                                                 // The file upload row is matched by batch; when none
                                                 // exists the alert's fusId is left empty rather than
                                                 // null.
                                                 var fileData = this.UnitOfWork.FileUpload.GetAll().FirstOrDefault(x => x.BatchDetails == alert.BatchDetails);
                                                                       
                                                 return  new Alert(alert.ServiceTag)
                                                 {
                                                     //// Basic alert properties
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
                                                     //// file metadata properties  
                                                     fusId = fileData != null ? fileData.FusToken : string.Empty,
                                                     batchId = alert.BatchDetails.BatchID,                                                    
                                                     //// Make sure Alert Type is not null by defaults
                                                     AlertType = !string.IsNullOrEmpty(alert.AlertType) ? alert.AlertType : string.Empty,
                                                     //// Recommendation Details
                                                     RecommendationDetails = !string.IsNullOrEmpty(alert.RecommendationId) ?
                                                             new RecommendationDetails
                                                             {
                                                                 RecommendationId = alert.RecommendationId,
                                                                 Code = alert.RecommendationCode,
                                                                 Message = alert.RecommendationMessage,
                                                                 Status = EnumUtility<ERecommendationStatus>.Parse(alert.RecommendationStatus),
                                                             } : new RecommendationDetails()
                                                 }; 
                                            }).ToList().Where(x => x != null).ToList();
                this.UnitOfWork.Complete();
                return filteredAlerts;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the alert details : " + ex.Message);
                this.UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// Update case details in alert table
        /// </summary>
        /// <param name="caseId">Case Identifier details</param>
        /// <param name="filteredAlerts">Alert details</param>
        public void UpdateCaseDetailsInAlerts(string caseId, IEnumerable<Alert> filteredAlerts)
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                // Every alert row sharing a TrapID/EventID/EventSource triple with any passed
                // alert gets the case id, not just the single representative picked for case
                // creation. This is how the grouped duplicates get linked to the same case.
                foreach (var alert in this.UnitOfWork.AlertDetails.GetAll().Where(x => filteredAlerts.Any(item => x.TrapID == item.TrapId && x.EventID == item.EventId && x.EventSource == item.EventSource)))
                {
                    alert.CaseId = caseId;
                    // Clearing IsEnqued after a case is linked.
                    alert.IsEnqued = false;
                }

                this.UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Updating the alert details : " + ex.Message);
                this.UnitOfWork.Rollback(); 
            }
        }

        /// <summary>
        /// Update case details in case table
        /// </summary>
        /// <param name="caseDetails">Case Identifier details</param>
        /// <returns>Returns true when the value is updated sucessfully and returns false when it is failed</returns>
        public bool UpdateCaseDetails(List<DomainModel.CaseDetails> caseDetails)
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                // Only cases that are still open (closed date 0) are touched. The list is
                // materialised because these rows are edited inside the loop.
                foreach (var cas in this.UnitOfWork.CaseDetails.GetAll().Where(x => x.CaseClosedDateUnixFormat == 0).ToList())
                {
                    // CaseDetails from AF will be null or empty in 3 scearios
                    // 1. User filtered with UI as well as API.
                    // 2. API returned empty list
                    // 3. API call failed
                    if (caseDetails == null)
                    {
                        // A null reply means the backend call failed, so local case state is left as is.
                        continue;
                    }

                    if (!caseDetails.Any())
                    {
                        // An empty reply from the backend closes every open local case.
                        cas.CaseClosedDateUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        cas.Status = "Closed";
                        continue;
                    }

                    // Backend cases are matched to local rows by CaseId against SRNo.
                    var item = caseDetails.FirstOrDefault(x => x.CaseId == cas.SRNo);

                    if (item != null)
                    {
                        cas.SRNo = item.CaseId;
                        cas.ServiceRequestType = item.ServiceRequestType.ToString();

                        cas.Status = item.Status;
                        cas.SubStatus = item.SubStatus;

                        // An empty ClosedOn keeps or reopens the case as open (0).
                        // Convert.ToDateTime throws on an unparseable value, which rolls back the
                        // whole sync.
                        cas.CaseClosedDateUnixFormat = !string.IsNullOrEmpty(item.ClosedOn) ? Convert.ToDateTime(item.ClosedOn).ToUnixTimeStamp() : 0;
                        cas.Title = item.Title;
                        cas.Severity = item.Severity;

                        cas.DispatchNumber = item.DispatchNumber;
                        cas.DispatchStatus = item.DispatchStatus;
                        cas.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        cas.IsClosedByUser = item.IsClosedByUser;                      
                    }
                    else
                    {
                        // If the case is not coming from Aarya, that means the case is closed from UI. So set the closed date as current day. 
                        cas.CaseClosedDateUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        // The Status text "Closed" is written by hand here and must stay
                        // consistent with the value the backend sends.
                        cas.Status = "Closed";
                    }
                }

                // Set ShowSkip to false for the alerts of the returned cases
                foreach (var cas in caseDetails ?? Enumerable.Empty<DomainModel.CaseDetails>())
                {
                    // Every alert linked to a returned case stops being offered for skipping, so
                    // the ShowSkip fallback in GetAlertDetailsForProcess no longer selects it.
                    var alert = this.UnitOfWork.AlertDetails.GetAll().Where(x => x.CaseId == cas.CaseId).ToList();

                    if (alert.Any())
                    {
                        alert.ForEach(x => x.ShowSkip = false);
                    }
                }

                this.UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Updating the case details : " + ex.Message);
                this.UnitOfWork.Rollback();
            }

            // False is returned only when an exception occurred; an empty input still returns true
            // after closing the cases.
            return false;
        }

        /// <summary>
        /// Check whether chat URL needs to be shown. If there are no open cases, then chat URL will not be shown
        /// </summary>
        /// <returns>true or false</returns>
        public bool ShowChatUrl()
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                // The query is lazy; Any below runs it after Complete. An open case means any row
                // whose closed date is still 0.
                var caseDetails = this.UnitOfWork.CaseDetails.GetAll().Where(x => x.CaseClosedDateUnixFormat == 0);
                this.UnitOfWork.Complete();

                if(caseDetails.Any())
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While Reading the case details for char URL : " + ex.Message);
                this.UnitOfWork.Rollback(); 
            }

            return false;
        }

        /// <summary>
        /// Retrieve Base Hash DB Version details
        /// </summary>
        /// <returns>Returns the Base Hash DB Version detiles</returns>
        public AntiVirusHashDb GetBaseHashDbDetails()
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                var item = this.UnitOfWork.HashDbDetails.GetAll();
                this.UnitOfWork.Complete();

                // With no Base row present, version "0" with no path or date stands for a missing
                // database.
                var baseHashDb = new AntiVirusHashDb() { DbType = EHashEbType.Base, Version = "0" };

                if (item != null)
                {
                    // DbType is stored as the enum name and compared case-sensitively here; the base
                    // database is written under the Differential type (UpdateHashDbDetails).
                    var hashDbDetails = item.Where(x => x.DbType == EHashEbType.Differential.ToString()).FirstOrDefault();

                    if (hashDbDetails != null)
                    {
                        baseHashDb = new AntiVirusHashDb() { DbType = EHashEbType.Base, LastUpdatedDate = hashDbDetails.LastUpdatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(), Version = hashDbDetails.Version, Path = hashDbDetails.Path, IsSREShared = hashDbDetails.IsSREShared == true };
                    }
                }

                return baseHashDb;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While getting the hash db details : " + ex.Message);
                this.UnitOfWork.Rollback();
            }

            // Null signals a read failure, distinct from the version "0" default.
            return null;
        }

        /// <summary>
        /// Retrieve Update Hash DB Version details
        /// </summary>
        /// <returns>Returns the Update Hash DB Version details</returns>
        public AntiVirusHashDb GetUpdateHashDbDetails()
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                var item = this.UnitOfWork.HashDbDetails.GetAll();

                var updateHashDb = new AntiVirusHashDb() { DbType = EHashEbType.Update, Version = "0" };

                if (item != null)
                {
                    // The update database is written under the Hourly type (UpdateHashDbDetails);
                    // Complete runs after the read, unlike in GetBaseHashDbDetails.
                    var hashDbDetails = item.ToList().FirstOrDefault(x => x.DbType == EHashEbType.Hourly.ToString());

                    if (hashDbDetails != null)
                    {
                        updateHashDb = new AntiVirusHashDb() { DbType = EHashEbType.Update, LastUpdatedDate = hashDbDetails.LastUpdatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(), Version = hashDbDetails.Version, Path = hashDbDetails.Path, IsSREShared = hashDbDetails.IsSREShared == true };
                    }
                }

                this.UnitOfWork.Complete();
                return updateHashDb;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While getting the hash db details : " + ex.Message);
                this.UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// Retrieve Hash DB Version details
        /// </summary>
        /// <returns>Returns the Hash DB Version detiles</returns>
        public AntiVirusHashDb GetLatestHashDbDetails()
        {
            try
            {
                this.UnitOfWork.BeginTransaction();

                var item = this.UnitOfWork.HashDbDetails.GetAll();

                AntiVirusHashDb hashDbDetails;

                if (item == null || !item.Any())
                {
                    // An empty table reports an Update database at version "0".
                    hashDbDetails = new AntiVirusHashDb() { DbType = EHashEbType.Update, Version = "0" };
                }
                else
                {
                    //Sort the data and Get the latest Uploaded File
                    var hashDb = item.OrderByDescending(x => Convert.ToDateTime(x.LastUpdatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp())).FirstOrDefault();

                    //Assign the data to the Antivirus db model
                    hashDbDetails = new AntiVirusHashDb()
                    {
                        DbType = (EHashEbType)Enum.Parse(typeof(EHashEbType), hashDb.DbType, true),
                        LastUpdatedDate = hashDb.LastUpdatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        Version = hashDb.Version,
                        Path = hashDb.Path
                    };
                }

                this.UnitOfWork.Complete();
                return hashDbDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While getting the hash db details : " + ex.Message);
                this.UnitOfWork.Rollback();
            }

            return null;
        }
    }
}
