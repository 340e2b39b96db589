/*
 * Coordinates a DIY storage-cleanup troubleshooting flow between the UI, the diagnostics scan
 * manager, a remote client and the database. UITroubleshoot starts a silent DIY scan and writes
 * the command, message ID and DIY handler name into the shared
 * DiagnosticsScanManager.ScanningInfo.BaseInfo. Every later handler reads those values for its
 * logs, its saved rows and its result lookups. Troubleshoot forwards the request and registers a
 * progress timeout under the SRE key. Ack, ScanStatus, ScanComplete and FixStatus reset that
 * timeout, while FixComplete and TroubleshootComplete unregister it, send results to the UI and
 * resume the scan. ScanComplete and FixComplete persist the reported file lists, which
 * SendCompleteStatusToUi later reads back to build the UI summary.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
    using Unity;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Handler class for DIY 13
    /// </summary>
    public class DIY13Handler : IRequestHandler, IAckHandler
    {
        /// <summary>
        ///  Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DIY13Handler), "");

        /// <summary>
        /// Gets or sets the workflow
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets data access
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets the software scan manager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets the message tracker
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Gets or sets the Application error code handler
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Handle the ack request
        /// </summary>
        /// <param name="request">The acknowledgment request</param>
        public void Ack(BaseModel request)
        {
            // Each ack resets the SRE progress timeout, so an ack counts as progress even when it
            // reports an error. A clean ack updates the current job ID from the request. An ack
            // that carries error details is passed on to the UI instead.
            try
            {
                //Restting the timer.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // if ack doesn't contain error then need to update the current job id.
                if (request.MessageHeader.ErrorDetails == null)
                {
                    // Updating current job id according to active host.
                    this.DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                }
                else
                {
                    // With error details present, SendCompleteStatusToUi sends a failed status
                    // carrying those details and the "DIY005" info code, and it reads nothing from
                    // the database.
                    this.SendCompleteStatusToUi(request);
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged here, and only their message, not the stack. The
                // caller never sees the failure, and no error handler or cancel message is
                // triggered.
                Logger.Error("Error occurred in while processing Ack request. Details: " + e.Message);
            }
        }

        /// <summary>
        /// For executing UI troubleshoot
        /// </summary>
        /// <param name="request">incoming request</param>
        public void UITroubleshoot(BaseModel request)
        {
            // The ack, if one is requested, goes out before any scan state is set. The shared
            // BaseInfo fields are then filled in before the scan is started, because the later
            // handlers depend on them.
            try
            {
                // log the request with details
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture, 
                    "Request received from client: {0} for : {1}-{2}", 
                    request.MetaData.Source, 
                    request.MessageHeader.MessageID, 
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture, 
                        "Ack message send to client: {0} for : {1}-{2}", 
                        request.MetaData.Source, 
                        request.MessageHeader.MessageID, 
                        request.MessageHeader.Command));
                }

                // set initial values.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = CommandTable.DIY13TroubleShootHandler.MessageID.ToString();
                // These values overwrite whatever a previous run left in the shared BaseInfo.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = CommandTable.DIY13TroubleShootHandler.Command.ToString();
                // The handler name comes from the "Type" entry of the message dictionary, or is
                // empty when that key is absent. If Message is not a Dictionary<string, object>,
                // the cast throws, and control goes to the catch below. Later handlers use this
                // name in their logs, as the DIY value of saved CleanFile rows and as the lookup
                // key in SendCompleteStatusToUi.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = ((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.Type.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.Type.ToString()].ToString() : string.Empty;

                // The name logged here is the one just read from the request.
                Logger.Info(string.Concat(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, " scan started for: ", request.MessageHeader.MessageID, "-", request.MessageHeader.Command));

                // The scan information is built for the silent flow type, and null is passed as
                // the third argument.
                var diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Silent, null);

                // start and run the diagnostic
                this.DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.Diy, diagnosticScanInformation);

                // This line is logged once StartAndRunScanFactory returns.
                Logger.Info(string.Concat(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, " scan finished for: ", request.MessageHeader.MessageID, " -", request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                // Unlike Troubleshoot, a failure here is only logged. No error code is raised and
                // no UI message is sent.
                Logger.Error("Exception occurred in while processing " + DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " UITroubleshoot. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// Begin storage scan request
        /// </summary>
        /// <param name="request">The request model</param>
        public void Troubleshoot(BaseModel request)
        {
            // Runs after the ack: it registers the progress timeout and then forwards the request
            // unchanged through SendResponse. The timeout stays active until FixComplete or
            // TroubleshootComplete unregisters it. Until then, each ScanStatus, ScanComplete,
            // FixStatus or Ack call resets it.
            try
            {
                // log the request
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} scan progress received from client: {1} for {2}-{3}",
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    request.MetaData.Source,
                    request.MessageHeader.MessageID,
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture, 
                        "Ack message send to client: {0} for :{1}-{2}", 
                        request.MetaData.Source, 
                        request.MessageHeader.MessageID, 
                        request.MessageHeader.Command));
                }

                // Registers HandleTimeOutMessage as the callback for the SRE key, with the value
                // 300. If no reset arrives in time, the tracker is expected to invoke the
                // callback.
                this.MessageTracker.Register(MessageTrackerTimeOutKey.SRE, this.HandleTimeOutMessage, 300);

                // The incoming request model itself is sent onward; no new message is built.
                this.WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture, "Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception ex)
            {
                // The handler name in this log comes from the shared state set by UITroubleshoot,
                // not from this request.
                Logger.Error("Error occurred in while processing " + DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " Scan request. Details: " + ex.Message);
                // Reports application error "20005" with the flag true. The timeout callback and
                // the other completion handlers report the same code.
                AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Handle the timeout set for the handler
        /// </summary>
        private void HandleTimeOutMessage()
        {
            // Sends a timeout through the same error path as handler failures. It wraps a newly
            // created exception, because no real exception exists at this point.
            this.AppErrorHandler.HandleError("20005", true, new Exception("Progress Timeout for DIY13 flow"));
        }

        /// <summary>
        /// Storage scan status
        /// </summary>
        /// <param name="request">scan status request</param>
        public void ScanStatus(BaseModel request)
        {
            // A successful progress message produces no UI response here. It only acknowledges the
            // request, if asked, and resets the SRE timeout.
            try
            {
                // log the request with details
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} scan progress received from client: {1} for {2}-{3}",
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    request.MetaData.Source,
                    request.MessageHeader.MessageID,
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture, 
                        "Ack message send to client: {0} for :{1}-{2}", 
                        request.MetaData.Source, 
                        request.MessageHeader.MessageID, 
                        request.MessageHeader.Command));
                }

                // Restting the timer.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // Only an error report is relayed to the UI, as a failed status.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    this.SendCompleteStatusToUi(request);
                }

                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing " + DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " ScanStatus. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// scan complete progress
        /// </summary>
        /// <param name="request">scan complete request</param>
        public void ScanComplete(BaseModel request)
        {
            // Records the scan phase. An error report is relayed to the UI and ends the method
            // with nothing saved. In both cases the timeout is reset, not unregistered, so the
            // flow still expects further messages.
            try
            {
                // log the request with details
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0} scan complete received from client: {1} for : {2}-{3}", 
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    request.MetaData.Source, 
                    request.MessageHeader.MessageID, 
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture, 
                        "Ack message send to client: {0} for :{1}-{2}", 
                        request.MetaData.Source, 
                        request.MessageHeader.MessageID, 
                        request.MessageHeader.Command));
                }

                // Restting the timer.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // The early return skips both the CleanFile save and the message-details update.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    this.SendCompleteStatusToUi(request);
                    return;
                }

                // The dictionary indexer is used without ContainsKey, so a missing FixesAvailable
                // entry throws KeyNotFoundException. That takes the catch path, which sends the
                // error status, cancels the scan and raises "20005". The value must also be a
                // JArray for the cast below.
                object fixesAvailable = ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FixesAvailable.ToString()];

                // The RetreiveContent scan type marks this row as the scan-phase result, and
                // FixComplete writes a DeleteContent row under the same ScanningID and DIY name.
                // ElapsedTime falls back to 0 when the key is absent; a reported 12 becomes 12.
                CleanFile clnFile = new CleanFile()
                {
                    ElapsedTime = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.RetreiveContent.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Success.ToString(),
                    DIY = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    LaunchContext = LaunchContext.Diy.ToString()
                };

                // Each array element becomes one detail row. A missing Size or Count becomes 0,
                // and a missing ID or Description becomes an empty string through
                // Convert.ToString. For example, {"ID":"a","Size":10} gives ID "a", Size 10,
                // Description "" and Count 0. An empty array yields an empty list.
                List<CleanFileDetails> lstFileDetails = new List<CleanFileDetails>(((JArray)fixesAvailable).Select(x => new CleanFileDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Size = x["Size"] == null ? 0 : Convert.ToInt32(x["Size"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = x["Count"] == null ? 0 : Convert.ToInt32(x["Count"])
                }));

                // The header row and its detail rows are passed to SaveCleanFile in one call.
                this.DataAccess.SaveCleanFile(clnFile, lstFileDetails);

                // Update the message in the database
                if (request.MessageDetails != null)
                {
                    // Message details are serialized only when the request carries them, tagged
                    // with the DIY scan type and the current handler name.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

            }
            catch (Exception ex)
            {
                // On any failure, the UI first gets a DIY error status for the DIY13 UI status
                // command with the code "DIY005". This is the same info code the error branch of
                // SendCompleteStatusToUi uses.
                this.WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi( CommandTable.DIY13ScanUIStatus.Command, "DIY13", "DIY005"));

                Logger.Error("Error occurred in while processing " + DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " ScanComplete request. Details: " + ex.Message);

                // A cancel-scan-on-error message built for the software scan handler's command is
                // passed to the workflow engine's Execute, so the running scan is cancelled rather
                // than resumed.
                this.WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));

                // The same application error code as the other failure paths is raised last, after
                // the UI update and the cancel.
                this.AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Fix status progress
        /// </summary>
        /// <param name="request">fix status progress</param>
        public void FixStatus(BaseModel request)
        {
            // Follows the same pattern as ScanStatus. The SRE timeout is reset, and only an error
            // report reaches the UI.
            try
            {
                // log the request with details
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture, 
                    "Fix status progress received from client: {0} for : {1}-{2}", 
                    request.MetaData.Source, 
                    request.MessageHeader.MessageID, 
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture, 
                        "Ack message send to client: {0} for : {1}-{2}", 
                        request.MetaData.Source, 
                        request.MessageHeader.MessageID, 
                        request.MessageHeader.Command));
                }

                // Restting the timer.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // A successful fix progress message is not relayed; only the timeout is reset.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    this.SendCompleteStatusToUi(request);
                }

                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing " + DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " FixStatus request. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// Fix complete status progress
        /// </summary>
        /// <param name="request">fix complet status progress</param>
        public void FixComplete(BaseModel request)
        {
            // Records the delete phase, then reports the combined results and resumes the scan.
            // This is the point where the progress timeout set in Troubleshoot is dropped.
            try
            {
                // log the request with details
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture, 
                    "Fix complete progress received from client: {0} for : {1}-{2}", 
                    request.MetaData.Source, 
                    request.MessageHeader.MessageID, 
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture, 
                        "Ack message send to client: {0} for :{1}-{2}", 
                        request.MetaData.Source, 
                        request.MessageHeader.MessageID, 
                        request.MessageHeader.Command));
                }

                // Stopping the timer.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                // The timer has already been unregistered at this point. An error report from the
                // client therefore ends the flow after the UI update with no save, and the scan
                // resumes.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    this.SendCompleteStatusToUi(request);
                    this.DiagnosticsScanManager.ResumeScan();
                    return;
                }

                // As in ScanComplete, a missing FixesDone entry throws and takes the catch path,
                // which cancels the scan instead of resuming it.
                object fixesDone = ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FixesDone.ToString()];

                // This row records the delete phase, and its status is always Success.
                // SendCompleteStatusToUi reads the saved rows back, so this save has to happen
                // before that call.
                CleanFile clnFile = new CleanFile()
                {
                    ElapsedTime = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.DeleteContent.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Success.ToString(),
                    DIY = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    LaunchContext = LaunchContext.Diy.ToString()
                };

                // This mapping matches the one in ScanComplete; missing Size or Count values
                // become 0. A change to the detail format has to be made in both places.
                List<CleanFileDetails> lstFileDetails = new List<CleanFileDetails>(((JArray)fixesDone).Select(x => new CleanFileDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Size = x["Size"] == null ? 0 : Convert.ToInt32(x["Size"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = x["Count"] == null ? 0 : Convert.ToInt32(x["Count"])
                }));

                this.DataAccess.SaveCleanFile(clnFile, lstFileDetails);

                // On the success path, SendCompleteStatusToUi looks up results by the current
                // ScanningID and DIY name. The deleted-file and recovered-space figures the UI
                // receives therefore include the rows just saved.
                this.SendCompleteStatusToUi(request);

                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "Response sent to UI for MessageID-{0} and Command-{1}", 
                    request.MessageHeader.MessageID, 
                    request.MessageHeader.Command));

                // Update the message in the database
                if (request.MessageDetails != null)
                {
                    // Serialization happens after the UI response, so a failure here still takes
                    // the catch path even though the UI already received a success status.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

                // Send the resume signal
                this.DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                // The catch path does not call ResumeScan. Instead it sends the DIY error status,
                // logs the full exception and cancels the scan.
                this.WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY13ScanUIStatus.Command, "DIY13", "DIY005"));

                // Unlike most handlers here, this log formats the whole exception, not just its
                // message.
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Exception occurred in while processing {0} FixComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));

                this.WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));

                this.AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Troubleshoot complete
        /// </summary>
        /// <param name="request">As Base model</param>
        public void TroubleshootComplete(BaseModel request)
        {
            // Ends the troubleshoot flow without saving anything. No error check is made here,
            // because SendCompleteStatusToUi itself sends either a failed status or the saved
            // results, depending on the request's ErrorDetails.
            try
            {
                //// log the request
                Logger.Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} scan progress received from client: {1} for {2}-{3}",
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    request.MetaData.Source,
                    request.MessageHeader.MessageID,
                    request.MessageHeader.Command));

                // check ack is required.
                if (request.MetaData.AckRequired)
                {
                    // send thte ack.
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);

                    // log the message along with message ID and command
                    Logger.Info(string.Format(
                        CultureInfo.InvariantCulture,
                        "Ack message send to client: {0} for :{1}-{2}",
                        request.MetaData.Source,
                        request.MessageHeader.MessageID,
                        request.MessageHeader.Command));
                }

                // Stopping the timer.
                this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                // On success, the figures sent to the UI come from rows saved earlier by
                // ScanComplete and FixComplete for the current scanning ID.
                this.SendCompleteStatusToUi(request);

                // Update the message in the database
                if (request.MessageDetails != null)
                {
                    // Message details are stored only when present, as in the other completion
                    // handlers.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

                // Send the resume signal
                this.DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                // A failure at any step, including the UI send or serialization, leads to the DIY
                // error status, a cancel message and error "20005" instead of a resume.
                this.WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY13ScanUIStatus.Command, "DIY13", "DIY005"));

                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Exception occurred in while processing {0} TroubleshootComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));

                this.WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));

                this.AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Sends the complete status to ui.
        /// </summary>
        private void SendCompleteStatusToUi(BaseModel request)
        {
            // Builds a response from Torritix to the UI that needs no ack. It reuses the request's
            // version and progress. Status is true only when the request has no error details. If
            // Progress is not a Dictionary<string, object>, the cast throws, and the exception
            // reaches the calling handler's catch.
            BaseModel uiResponse = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.Torritix,
                    Target = ClientSource.UI,
                    AckRequired = false,
                    MessageType = MessageType.Response,
                    Version = request.MetaData.Version
                },

                MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.DIY13ScanUIStatus.Command,
                    MessageID = CommandTable.DIY13ScanUIStatus.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null ? true : false,
                    Progress = (Dictionary<string, object>)request.MessageHeader.Progress,
                    Message = new Dictionary<string, object>()
                }
            };
             
            // An error report copies the request's ErrorDetails, sets Info to "DIY005" and skips
            // the database read.
            if (request.MessageHeader.ErrorDetails != null)
            {
                uiResponse.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), "DIY005");
            }
            else
            {
                ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.CurrentTask.ToString(), 
                    (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.CurrentTask.ToString()) && (((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.CurrentTask.ToString()] != null)) 
                    ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.CurrentTask.ToString()].ToString() : string.Empty );

                ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), "DIY0013");

                // fetch data from DB
                ScanResult clnFile = DataAccess.GetCleanFileResult(this.DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID, this.DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);

                // When no stored result exists for the current scanning ID and DIY name, the
                // message carries only CurrentTask and Info.
                if (clnFile != null )
                {
                    ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.ScannedFiles.ToString(), clnFile.ScannedFiles);
                    ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.DeletedFiles.ToString(), clnFile.DeletedFiles);
                    ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.DeletedFilesList.ToString(), clnFile.DeletedFilesList);
                    ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.ScannedSpace.ToString(), clnFile.PotentialRecoveryInMB);
                    ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.SpaceRecovered.ToString(), clnFile.RecoveredStorageInMB);
                    ((Dictionary<string, object>)uiResponse.MessageHeader.Message).Add(EDIYMessage.SpaceRecoveredList.ToString(), clnFile.RecoveredStorageInMBList);

                }
                
            }

            // This method catches nothing, so a failure in the lookup or the send goes to the
            // caller's handler. From Ack, ScanStatus or FixStatus it is only logged. From the
            // completion handlers it triggers a scan cancel.
            this.WorkflowEngineManager.SendResponse(uiResponse);

            // The IDs logged are those of the incoming request, not those of the DIY13 UI status
            // response just sent.
            Logger.Info(string.Format(
                    CultureInfo.InvariantCulture,
                    "Response sent to UI for MessageID-{0} and Command-{1}",
                    request.MessageHeader.MessageID,
                    request.MessageHeader.Command));
        }
    }
}
