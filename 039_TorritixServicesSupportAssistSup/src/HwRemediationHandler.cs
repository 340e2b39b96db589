/*
 * Answers hardware-remediation commands from a client. Each public handler checks that the request
 * has metadata and a header, then builds a new BaseModel reply addressed back to the request's
 * Source and sends it through WorkflowEngineManager. The replies are filled from the same private
 * helpers: GetHwIssueDetails lists one issue per trap, GetLastHwIssueTime formats the latest
 * alert's timestamp, and GetCaseCreatedDetails lists cases with their closed state.
 * OnProductPurchased and NeverRemindMe update stored purchase details by splitting the alert id on
 * underscores. Every handler catches and logs any exception, so a failed request gets no reply.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Model = Torritix.Services.SupportAssist.DomainModel;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;


namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Handles the hardware-remediation commands. Each public method takes one request and sends
    /// its replies through WorkflowEngineManager, with the target taken from the request's Source.
    /// </summary>
    public class HwRemediationHandler : IRequestHandler
    {
        #region Variables
        /// <summary>
        /// One logger shared by all instances. It records sends and failures, since the handlers
        /// never rethrow.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HwRemediationHandler));

        #endregion

        #region Dependencies

        /// <summary>
        /// The dependencies are filled by Unity property injection when the handler is resolved
        /// through the container. The handlers use them without null checks, so a missing one
        /// causes an exception that the handler's catch block logs.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        [Dependency]
        public ICommunication Communicaiton { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsManager { get; set; }

        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }
        #endregion

        #region Public functions
        /// <summary>
        /// Replies to a fix request with the time of the latest hardware issue, the current issue
        /// list and any purchase URLs. A null request, or a request without a message dictionary,
        /// throws inside the try and is only logged.
        /// </summary>
        public void Fix(Model.BaseModel request)
        {
            try
            {
                // A request without metadata or a header is dropped silently. No reply is sent in
                // that case.
                if (request.MetaData == null || request.MessageHeader == null) return;

                // Only Target, Source, Version and MessageType are set on the reply. Unlike
                // ViewDetails, no sequence number or session signature is copied from the request.
                Model.BaseModel remediationHardwareFix = new Model.BaseModel
                {
                    MetaData = new Model.MetaData
                    {
                        Target = request.MetaData.Source,
                        Source = ClientSource.Pulse,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new Model.MessageHeader
                    {
                        MessageID = Utilities.CommandTable.HwRemediationFixHandler.MessageID,
                        Command = Utilities.CommandTable.HwRemediationFixHandler.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                if (request.MessageHeader.Message.ContainsKey(EHardwareIssue.BatchId.ToString()))
                {
                    var batchId = request.MessageHeader.Message[EHardwareIssue.BatchId.ToString()].ToString();
                }


                // The list is fetched once, so the same instances go into the reply and to the
                // purchase-URL helper that follows.
                List<HwIssue> hwIssueAndSolutions = GetHwIssueDetails();
                remediationHardwareFix.MessageHeader.Message.Add(EHardwareIssue.LastHwIssueTime.ToString(), GetLastHwIssueTime());
                remediationHardwareFix.MessageHeader.Message.Add(EHardwareIssue.HwIssue.ToString(), hwIssueAndSolutions);
                // The response is passed by ref, so the helper can change it before it is sent. It
                // receives the same issue list that was just added.
                HandlerHelper.AddPurchaseUrlMessageToResponce(ref remediationHardwareFix, hwIssueAndSolutions);
                WorkflowEngineManager.SendResponse(remediationHardwareFix);
                Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID}" +
                    $" and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Fix request", ex);
            }
        }

        /// <summary>
        /// Records that a product was bought for an alert, then replies. The stored purchase
        /// details are only updated when an alert id is present and the network is available. The
        /// two messages are sent in every other case.
        /// </summary>
        public void OnProductPurchased(Model.BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null) return;
                // A missing AlertId key gives an empty string, which skips the update below.
                string alertId = request.MessageHeader.Message.ContainsKey(EHardwareIssue.AlertId.ToString()) ? request.MessageHeader.Message[EHardwareIssue.AlertId.ToString()].ToString() : "";
                if (!string.IsNullOrEmpty(alertId))
                {
                    if (Communicaiton.IsNetworkConnectionAvailable())
                    {
                        string productId = string.Empty;
                        string trapId = string.Empty;
                        // The alert id is split on underscores: the second part becomes the trap
                        // id and the third the product id. For example, "A_12_345" gives trapId
                        // "12" and productId "345". "A_12" leaves productId empty, and "A" leaves
                        // both empty.
                        string[] splittedStrings = alertId.Split('_');
                        if (splittedStrings.Length > 1)
                            trapId = splittedStrings[1];
                        if (splittedStrings.Length > 2)
                            productId = splittedStrings[2];
                        // The third argument is false here. NeverRemindMe makes the same call with
                        // true.
                        DataAccess.UpdatePurchaseDetailsForAlert(productId, trapId, false);
                    }
                }

                Model.BaseModel remediationHardwarePurchage = new Model.BaseModel
                {
                    MetaData = new Model.MetaData
                    {
                        Target = request.MetaData.Source,
                        Source = ClientSource.Pulse,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new Model.MessageHeader
                    {
                        MessageID = Utilities.CommandTable.HwRemediationPurchageHandler.MessageID,
                        Command = Utilities.CommandTable.HwRemediationPurchageHandler.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                // The init-extension message from DiagnosticsManager is sent before the purchase
                // reply, so the client receives it first.
                WorkflowEngineManager.SendResponse(DiagnosticsManager.GetInitExtensionMessage(null, false));
                WorkflowEngineManager.SendResponse(remediationHardwarePurchage);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, unlike the other handlers, which pass
                // the exception object to the logger.
                Logger.Error("Error occurred while sending ack" + ex.Message);
            }
        }

        /// <summary>
        /// Creates a support case and sends its status. If the request asks for an acknowledgement,
        /// the acknowledgement is sent before case creation starts.
        /// </summary>
        public void CreateCase(Model.BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null) return;
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }
                // CreateCaseStatus does the actual case creation through
                // SupportAssistAlertProcessor, and the result decides the reply's Status.
                Model.BaseModel createCaseStatus = CreateCaseStatus(request);
                WorkflowEngineManager.SendResponse(createCaseStatus);
                Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID}" +
                    $" and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing CreateCase request", ex);
            }
        }

        /// <summary>
        /// Replies with the latest issue time, the issue list, the case details and chat settings.
        /// Chat is always reported as off, with an empty chat URL.
        /// </summary>
        public void ViewDetails(Model.BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null) return;

                // The sequence number and session signature are copied from the request, so the
                // reply matches the session it answers.
                Model.BaseModel remediationHardwareViewDetails = new Model.BaseModel
                {
                    MetaData = new Model.MetaData
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Target = request.MetaData.Source,
                        Source = ClientSource.Pulse,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response,
                        AckRequired = false,
                        SessionSignature = request.MetaData.SessionSignature,
                    },
                    MessageHeader = new Model.MessageHeader
                    {
                        MessageID = Utilities.CommandTable.HwRemediationViewDetailsHandler.MessageID,
                        Command = Utilities.CommandTable.HwRemediationViewDetailsHandler.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                if (request.MessageHeader.Message.ContainsKey(EHardwareIssue.BatchId.ToString()))
                {
                    var batchId = request.MessageHeader.Message[EHardwareIssue.BatchId.ToString()].ToString();
                }

                remediationHardwareViewDetails.MessageHeader.Message.Add(EHardwareIssue.LastHwIssueTime.ToString(), GetLastHwIssueTime());
                remediationHardwareViewDetails.MessageHeader.Message.Add(EHardwareIssue.HwIssue.ToString(), GetHwIssueDetails());
                // The CRU flag here is read from the request.
                remediationHardwareViewDetails.MessageHeader.Message.Add(EHardwareIssue.IssueCaseDetails.ToString(), GetCaseCreatedDetails(HandlerHelper.IsCRUOnsiteChecked(request)));
                remediationHardwareViewDetails.MessageHeader.Message.Add(EHardwareIssue.ShowChat.ToString(), false);
                remediationHardwareViewDetails.MessageHeader.Message.Add(EHardwareIssue.ChatUrl.ToString(), string.Empty);
                WorkflowEngineManager.SendResponse(remediationHardwareViewDetails);
                Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID}" +
                    $" and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing ViewDetails request", ex);
            }
        }

        /// <summary>
        /// Sends a "never remind me" reply. When an alert id is given, it also updates the stored
        /// purchase details for that alert.
        /// </summary>
        public void NeverRemindMe(Model.BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null) return;

                Model.BaseModel remediationHardwareNeverRemindMe = new Model.BaseModel
                {
                    MetaData = new Model.MetaData
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Target = request.MetaData.Source,
                        Source = ClientSource.Pulse,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response,
                        AckRequired = false,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new Model.MessageHeader
                    {
                        MessageID = Utilities.CommandTable.HwRemediationNeverRemindMeHandler.MessageID,
                        Command = Utilities.CommandTable.HwRemediationNeverRemindMeHandler.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Same alert-id parsing as OnProductPurchased: "A_12_345" gives trapId "12" and
                // productId "345". Missing parts stay empty.
                string alertId = request.MessageHeader.Message.ContainsKey(EHardwareIssue.AlertId.ToString()) ? request.MessageHeader.Message[EHardwareIssue.AlertId.ToString()].ToString() : "";
                if (!string.IsNullOrEmpty(alertId))
                {
                    string productId = string.Empty;
                    string trapId = string.Empty;
                    string[] splittedStrings = alertId.Split('_');
                    if (splittedStrings.Length > 1)
                        trapId = splittedStrings[1];
                    if (splittedStrings.Length > 2)
                        productId = splittedStrings[2];
                    // Passes true as the third argument, where OnProductPurchased passes false for
                    // the same parsed ids.
                    DataAccess.UpdatePurchaseDetailsForAlert(productId, trapId, true);
                }

                // The reply is sent whether or not an alert id was present.
                WorkflowEngineManager.SendResponse(remediationHardwareNeverRemindMe);
                Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID}" +
                    $" and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing NeverRemindMe request", ex);
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Builds one HwIssue per trap id from the active alerts, skipping those whose EventSource
        /// is "MANUAL". The Issue, SolutionTitle and SolutionDescription fields hold keys built
        /// from the ids, not finished text.
        /// </summary>
        private List<HwIssue> GetHwIssueDetails()
        {
            // GetAlertDetailsForProcess is called with false, the same argument GetLastHwIssueTime
            // uses. Manual alerts are dropped only here.
            var activeAlerts = DataAccess.GetAlertDetailsForProcess(false).Where(x => x.EventSource != "MANUAL");
            if (activeAlerts == null) return null;

            //Take the first details for each group
            var groupedAlerts = activeAlerts.GroupBy(x => x.TrapId).Select(x => x.FirstOrDefault());
            List<HwIssue> hwIssueAndSolutions = new List<HwIssue>();
            HwIssue hwIssueDetails = null;
            // GroupBy keeps groups in the order their trap id first appears, and FirstOrDefault
            // takes the earliest alert in each group.
            foreach (var alert in groupedAlerts)
            {
                // Without an EventId the keys use only the trap id, so trap "T1" gives
                // "IssueTitle_T1". With EventId "E5" the else branch gives "IssueTitle_T1_E5", and
                // the same pattern applies to both solution keys.
                if (alert != null && string.IsNullOrEmpty(alert.EventId))
                {
                    hwIssueDetails = new HwIssue
                    {
                        Issue = "IssueTitle_" + alert.TrapId,
                        SolutionTitle = "SolutionTitle_" + alert.TrapId,
                        SolutionDescription = "SolutionDescription_" + alert.TrapId,
                        Commodity = alert.Commodity
                    };
                    hwIssueAndSolutions.Add(hwIssueDetails);
                }
                else
                {
                    if (alert != null)
                        hwIssueDetails = new HwIssue
                        {
                            Issue = "IssueTitle_" + alert.TrapId + "_" + alert.EventId,
                            SolutionTitle = "SolutionTitle_" + alert.TrapId + "_" + alert.EventId,
                            SolutionDescription = "SolutionDescription_" + alert.TrapId + "_" + alert.EventId,
                            Commodity = alert.Commodity
                        };

                    hwIssueAndSolutions.Add(hwIssueDetails);
                }
            }

            return hwIssueAndSolutions;
        }

        /// <summary>
        /// Asks SupportAssistAlertProcessor to create a case and builds the status message. The
        /// status is sent as a Request with AckRequired true, unlike the other replies, which are
        /// Responses.
        /// </summary>
        private Model.BaseModel CreateCaseStatus(Model.BaseModel request)
        {
            Logger.Info($"Forming message for MessageID-{request.MessageHeader.MessageID}" +
                    $" and Command-{request.MessageHeader.Command}");
            Model.BaseModel remediationCreateCaseStatus = new Model.BaseModel
            {
                MetaData = new Model.MetaData
                {
                    SequenceNumber = request.MetaData.SequenceNumber,
                    Target = request.MetaData.Source,
                    Source = ClientSource.Pulse,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Request,
                    AckRequired = true,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new Model.MessageHeader
                {
                    MessageID = Utilities.CommandTable.HwRemediationCaseCreateStatusHandler.MessageID,
                    Command = Utilities.CommandTable.HwRemediationCaseCreateStatusHandler.Command,
                    Message = new Dictionary<string, object>()
                }
            };

            // The CRU/onsite choice comes from the request. The same value drives case creation
            // and the summary text of the returned case details.
            bool cruIsChecked = HandlerHelper.IsCRUOnsiteChecked(request);
            Logger.Info("Get chat url");
            var isChatAvilable = false;
            // The out flag for chat availability is filled by the processor but not read
            // afterward. Convert.ToBoolean on a bool returns the value unchanged.
            IEnumerable<Model.CaseDetails> caseDetails = SupportAssistAlertProcessor.CreateCase(out isChatAvilable, Convert.ToBoolean(cruIsChecked));
            string chatUrl = string.Empty;
            Logger.Info("Get create case");
            // Counts as created only when the result is non-null, non-empty, and its first entry
            // has a non-empty CaseId. Any later entries are not checked.
            var bCaseCreated = caseDetails == null ? false : caseDetails.Any() ? !string.IsNullOrEmpty(caseDetails.FirstOrDefault().CaseId) : false;
            remediationCreateCaseStatus.MessageHeader.Status = bCaseCreated;
            // On failure, Status is false and the message dictionary stays empty.
            if (bCaseCreated)
            {
                remediationCreateCaseStatus.MessageHeader.Message.Add(EHardwareIssue.LastHwIssueTime.ToString(), GetLastHwIssueTime());
                remediationCreateCaseStatus.MessageHeader.Message.Add(EHardwareIssue.HwIssue.ToString(), GetHwIssueDetails());
                remediationCreateCaseStatus.MessageHeader.Message.Add(EHardwareIssue.IssueCaseDetails.ToString(), GetCaseCreatedDetails(cruIsChecked));
                remediationCreateCaseStatus.MessageHeader.Message.Add(EHardwareIssue.ShowChat.ToString(), !string.IsNullOrEmpty(chatUrl));
                remediationCreateCaseStatus.MessageHeader.Message.Add(EHardwareIssue.ChatUrl.ToString(), string.IsNullOrEmpty(chatUrl) ? "" : chatUrl);
            }

            return remediationCreateCaseStatus;
        }

        /// <summary>
        /// Returns the TimeStamp of the alert with the latest ModifiedTime, or an empty string when
        /// there are no alerts. Manual alerts are included here.
        /// </summary>
        private string GetLastHwIssueTime()
        {
            Logger.Info("GetAlertDetailsForProcess");
            var activeAlert = DataAccess.GetAlertDetailsForProcess(false).OrderByDescending(x => x.ModifiedTime).FirstOrDefault();
            if (activeAlert == null) return string.Empty;

            var timeStamp = activeAlert.TimeStamp;
            // Uses month/day/year with a 12-hour clock and an AM/PM marker. The invariant culture
            // keeps the output the same on any machine locale.
            return timeStamp.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A case counts as closed when its first matching record has a ClosedOn value. An unknown
        /// case id returns false.
        /// </summary>
        private bool IsCaseClosed(string caseId)
        {
            var caseDetails = DataAccess.GetCaseDetailsForCaseId(caseId).FirstOrDefault();
            if (caseDetails == null) return false;

            return caseDetails.ClosedOn != null;
        }
        /// <summary>
        /// Lists each case from GetUniqueCaseDetails with its summary text and closed state. It
        /// returns null when the data layer returns null, and it runs one closed-state query per
        /// case.
        /// </summary>
        private object GetCaseCreatedDetails(bool cruIsChecked)
        {
            Logger.Info("GetUniqueCaseDetails");
            var groupedCaseDetails = DataAccess.GetUniqueCaseDetails();
            if (groupedCaseDetails == null) return null;

            bool isCruSummaryAttached;

            List<IssueCaseDetails> issueCaseDetails = new List<IssueCaseDetails>();
            IssueCaseDetails caseDetails = null;
            foreach (var caseDetail in groupedCaseDetails)
            {
                if (caseDetail != null)
                {
                    // Initializers run in the order written, so SummaryDescription fills
                    // isCruSummaryAttached before FRUMail reads it. Moving FRUMail above it would
                    // not compile, because the out variable would not be definitely assigned.
                    caseDetails = new IssueCaseDetails
                    {
                        SRNumber = caseDetail.CaseId.ToString(),
                        SummaryDescription = HandlerUtility.GetSummaryDescription(cruIsChecked, out isCruSummaryAttached),
                        IsThisClosed = IsCaseClosed(caseDetail.CaseId.ToString()),
                        FRUMail = isCruSummaryAttached
                    };

                    issueCaseDetails.Add(caseDetails);
                }
            }
            return issueCaseDetails;
        }

        #endregion

    }
}
