/*
 * Answers two UI requests for the support history view. GetDetails reads a from/to date window
 * from the request, fetches each kind of past activity record for that window from the data access
 * layer, merges them into one untyped list and sends it back under the Details key; on any failure
 * it still sends the response, with an empty list. ReStore reads a restore point id, looks up its
 * record, deletes that record, asks the system to roll back to the named restore point and calls
 * DriverManager.RestartSystem only when that call returns 0, then replies. Both methods return
 * without any reply when the request has no metadata or message header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System.Globalization;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities.CDM.DriveDetails;
using Torritix.Services.SupportAssist.DriverManager;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.HistoryHandler
{
    /// <summary>
    /// Request handler for history and restore scenarios
    /// </summary>
    public class HistoryHandler : IRequestHandler
    {
        /// <summary>
        /// Unity sets these properties when it builds the handler; the methods below call
        /// DataAccess, WorkflowEngineManager, SupportAssistHelper and DriverManager without null
        /// checks, so the handler has to come from the container.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { set; get; }
        [Dependency]
        public IDataAccess DataAccess { set; get; }
        [Dependency]
        public IDriverManager DriverManager { set; get; }
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { set; get; }
        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { set; get; }

        static readonly ILogger Logger = LogManager.GetLogger(typeof(HistoryHandler));

        /// <summary>
        /// This function will unpack the received BaseModel and get the details of fromDate and toDate filter for all dashboard services
        /// It converts all the history into single list and sends the list in unified format
        /// </summary>
        /// <param name="request"></param>
        public void GetDetails(BaseModel request)
        {
            // This return sends nothing at all, unlike the catch path below; the check has to come
            // first because the response reads request.MetaData.Version.
            if (request.MetaData == null || request.MessageHeader == null)
            {
                return;
            }
            // The response is built before the try block so that the catch can still send it.
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.OPENMANAGE,
                    Target = ClientSource.SUPPORT_ASSIST_UI,
                    AckRequired = false,
                    MessageType = MessageType.RESPONSE,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.ViewHisoryHandler.Command,
                    MessageID = CommandTable.ViewHisoryHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            try
            {
                Logger.Info("BEGIN : Response creating for Get History Details.");
                // A missing key gives an empty string, which makes ParseExact below throw; that
                // error is only logged, and the dates keep DateTime.MinValue.
                string fromDateForFiltering = request.MessageHeader.Message.ContainsKey(EScanResult.FromDate.ToString()) ? Convert.ToString(request.MessageHeader.Message[EScanResult.FromDate.ToString()]) : string.Empty;
                string toDateForFiltering = request.MessageHeader.Message.ContainsKey(EScanResult.ToDate.ToString()) ? Convert.ToString(request.MessageHeader.Message[EScanResult.ToDate.ToString()]) : string.Empty;
                DateTime fromDate = DateTime.MinValue;
                DateTime toDate = DateTime.MinValue;
                // Both parses share one try, so if fromDate parses and toDate fails, fromDate
                // keeps its parsed value while toDate stays DateTime.MinValue. The format needs a
                // two-digit month and day, a four-digit year, a 12-hour clock without a leading
                // zero and an AM/PM designator.
                try
                {
                    fromDate = DateTime.ParseExact(fromDateForFiltering, "MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    toDate = DateTime.ParseExact(toDateForFiltering, "MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Error Occurred while getting history tab for startdate {0} and enddate {1}, Error: {2}", fromDateForFiltering, toDateForFiltering, e.Message));
                }
                var scanResultList = DataAccess.GetCleanFilesHistory(fromDate, toDate).ToList();
                var tunePerformanceDetail = DataAccess.GetTunePerformanceHistory(fromDate, toDate).ToList();
                var optimizeNetworkDetail = DataAccess.GetAggregatedOptimizeNetworkHistory(fromDate, toDate).ToList();
                var virusMalwareDetail = DataAccess.GetAntiVirusScanHistory(fromDate, toDate).ToList();
                var interNetScanDetail = DataAccess.GetDNDScanDetails(fromDate, toDate).ToList();
                var interNetResolutionDetail = DataAccess.GetDNDInstallationDetails(fromDate, toDate, false).ToList();
                var isAdminPrivilege = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
                // When the data safety feature is not available for the current user's privilege
                // level, every installation record is set to IsRestorePointUsed = false before it
                // is sent.
                if (!DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.DATA_SAFETY_OPERATION, isAdminPrivilege))
                {
                    interNetResolutionDetail.ForEach(x => x.IsRestorePointUsed = false);
                }
                var bSoDDetail = DataAccess.GetBSoDDetailsHistory(fromDate, toDate).ToList();
                var hardwareTestDetail = DataAccess.GetHardwareTestHistoryDetails(fromDate, toDate).ToList();
                var caseDetail = DataAccess.GetCaseDetailsHistory(fromDate, toDate).ToList();
                var takeOverNotification = DataAccess.GetPCDRNotificationDataFromDb(fromDate, toDate).ToList();
                var migrationDetails = DataAccess.GetDataMigrationHistory(fromDate, toDate).ToList();
                // Replaces each raw DataTransferred value with the Size and Suffix from
                // DriveInformation.SizeSuffix at two decimals, called twice on the same input.
                // Convert.ToInt64 throws on non-numeric text, which sends the whole request to the
                // catch and so to an empty list.
                migrationDetails.ForEach(s => s.DataTransferred = DriveInformation.SizeSuffix(Convert.ToInt64(s.DataTransferred), 2).Size.ToString() + DriveInformation.SizeSuffix(Convert.ToInt64(s.DataTransferred), 2).Suffix);
                // The list holds object so records of different types go out in one array. Their
                // order follows the AddRange calls: clean files, tune performance, network,
                // antivirus, DND scans, DND installations, BSoD, hardware tests, cases,
                // notifications, then migrations.
                List<object> recordForUI = new List<object>();
                recordForUI.AddRange(scanResultList ?? new List<ScanResult>());
                recordForUI.AddRange(tunePerformanceDetail ?? new List<ScanResult>());
                recordForUI.AddRange(optimizeNetworkDetail ?? new List<ScanResult>());
                recordForUI.AddRange(virusMalwareDetail ?? new List<ScanResult>());
                recordForUI.AddRange(interNetScanDetail ?? new List<DNDHistory>());
                recordForUI.AddRange(interNetResolutionDetail ?? new List<DNDHistory>());
                recordForUI.AddRange(bSoDDetail);
                recordForUI.AddRange(hardwareTestDetail ?? new List<HardwareTestHistory>());
                recordForUI.AddRange(caseDetail ?? new List<CaseDetails>());
                recordForUI.AddRange(takeOverNotification ?? new List<TakeOverNotification>());
                // Migration records are fetched and formatted every time, but they are added only
                // when the region/model version check for DataMigration passes.
                if (SupportAssistHelper.CheckRegionModelVersionDetails(EFeatureCollectionType.DataMigration))
                {
                    recordForUI.AddRange(migrationDetails ?? new List<MigrationResult>());
                }
                // Null entries that any source list may contain are dropped before sending.
                recordForUI.RemoveAll(item => item == null);
                // Add cannot collide here because Message was created empty for this response.
                response.MessageHeader.Message.Add(EHistory.Details.ToString(), recordForUI.ToList());
                Logger.Info("END : Response created for Get History Details.");
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent to UI for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception e)
            {
                // The catch assigns through the indexer, so it works whether or not the Details
                // key was already added before the failure.
                Logger.Error(string.Format("Error Occurred while getting history {0}", e.Message));
                // The empty list is put in the response and sent, so the UI still gets a reply
                // when an error happens.
                response.MessageHeader.Message[EHistory.Details.ToString()] = new List<ScanResult>();
                WorkflowEngineManager.SendResponse(response);
            }
        }

        /// <summary>
        /// This function get the details of restore point item
        /// It inokes the restore point and send the response to UI 
        /// </summary>
        /// <param name="request"></param>
        public void ReStore(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // The acknowledgement goes out before the id is checked, so a request can be
                // acknowledged and still get no response when it returns early below.
                if (request.MetaData.AckRequired)
                {
                    Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                // Unlike GetDetails, this response echoes the request's SequenceNumber and
                // SessionSignature.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = ClientSource.OPENMANAGE,
                        Target = ClientSource.SUPPORT_ASSIST_UI,
                        AckRequired = false,
                        MessageType = MessageType.RESPONSE,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.HistoryRestoreStatusHandler.Command,
                        MessageID = CommandTable.HistoryRestoreStatusHandler.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }

                };
                // A missing or null RestoreID becomes 0 and returns below. A non-numeric value
                // makes Convert.ToInt32 throw, which is only logged, so no response is sent.
                var restorePointId = request.MessageHeader.Message.ContainsKey(EHistory.RestoreID.ToString()) && request.MessageHeader.Message[EHistory.RestoreID.ToString()] != null
                    ? request.MessageHeader.Message[EHistory.RestoreID.ToString()]
                    : 0;
                int restoreIdFromUI = Convert.ToInt32(restorePointId);
                // Ids of zero or less end the request silently, with no response to the UI.
                if (restoreIdFromUI <= 0)
                {
                    return;
                }
                // Only the first returned record is used for the delete and the restore.
                List<RestorePoint> restorePoints = DataAccess.GetRestorePointDetails(restoreIdFromUI);
                if (restorePoints == null || restorePoints.Count <= 0)
                {
                    return;
                }
                // The record is deleted before the restore is tried, so it is gone even when
                // RestoreSystem returns a nonzero value.
                DataAccess.DeleteRestorePoint(restorePoints[0], true);
                Logger.Info(string.Format("Restore point deleted when Restore was Invoked: {0} with sequence number : {1}",
                    restorePoints[0].Name, restorePoints[0].SequenceNumber));
                Logger.Info("Restoring system : " + restorePoints[0].Name);
                // Zero counts as success and leads to the restart call. Any other value sets
                // Status to false and skips the restart, but the response is still sent.
                if (CommonUtilities.SystemRestore.RestoreSystem(restorePoints[0].Name) != 0)
                {
                    response.MessageHeader.Status = false;
                    Logger.Warn(string.Format("System restore did not happen for the restore point: {0}",
                        restorePoints[0].Name));
                }
                else
                {
                    Logger.Info("Restarting the system");
                    DriverManager.RestartSystem(true);
                }
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception e)
            {
                // Failures here are logged with the full exception and no response is sent.
                Logger.Error(string.Format("Exception occurred in while processing ReStore request {0}", e));
            }
        }
    }
}
