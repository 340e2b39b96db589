/*
 * Drives the DIY3 troubleshoot exchange between the UI, the diagnostics manager and the SRE side.
 * UITroubleshoot writes the DIY3 SRE command and the handler name into the shared BaseInfo, then
 * runs the DIY troubleshoot scan factory. Troubleshoot registers an SRE progress watch and
 * forwards the request, and Ack resets that watch and records the job id. TroubleshootComplete
 * unregisters the watch and then either relays an error or, through ProcessComplete, saves a
 * four-field analysis row and informs the UI. DiagnosticsScanManager.ScanningInfo.BaseInfo is the
 * state shared across these calls, so the DIYHandlerName that ProcessComplete saves is the one
 * UITroubleshoot last stored.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.Logger;
using Unity;
using ScanType = Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager.ScanType;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// DIY3 troubleshoot handler
    /// </summary>
    public class DIY3Handler : IRequestHandler, IAckHandler
    {

        #region Private variables
        /// <summary>
        /// Workflow Engine Manager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        /// <summary>
        /// Dataccess layer
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        /// <summary>
        /// Diagnostics Scan Manager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }
        /// <summary>
        /// Message Tracker for Session
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }
        /// <summary>
        /// Application Error Handler
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }
        /// <summary>
        /// Static logger instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DIY3Handler));
        #endregion

        #region Public Methods
        /// <summary>
        /// Acknowledgment handler for SRE commands
        /// </summary>
        /// <param name="request">request base object</param>
        public void Ack(BaseModel request)
        {
            // Any exception here is only logged; unlike Troubleshoot and TroubleshootComplete, Ack
            // does not report to AppErrorHandler.
            try
            {
                //Failed to responding for SRE async task
                //Report to the waiting async method
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                // if generic failure received from
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // A reply carrying ErrorDetails is passed to the UI as a DIY005 error, and the
                    // return skips the job id update.
                    SendErrorStatusToUi(request);
                    return;
                }

                // Only a reply without ErrorDetails updates the current job id; ProcessComplete
                // runs the same update again when the completion arrives.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in while processing Ack request. Details: {ex.Message}");
            }
        }

        /// <summary>
        /// Called when UI Troubleshoot is processed
        /// </summary>
        /// <param name="request">request base object</param>
        public void UITroubleshoot(BaseModel request)
        {
            try
            {
                Logger.Info($"Request received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // The acknowledgement is requested before any other work, so it goes out even when
                // a later step throws.
                if (request.MetaData.AckRequired)
                {
                    // Send Ack for received request to the client
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                // The shared BaseInfo MessageID and Command are overwritten with the DIY3 SRE
                // troubleshoot entry, replacing whatever an earlier flow stored there.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = CommandTable.DIY3SRETroubleShootHandler.MessageID;
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = CommandTable.DIY3SRETroubleShootHandler.Command;
                // The handler name comes from the request's Type entry. A missing key or a null
                // value throws, the catch only logs it, and no scan starts. The stored name later
                // becomes field 0 of the saved analysis row.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = request.MessageHeader.Message[EDIYMessage.Type.ToString()].ToString();
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: UI");
                // Scan info is built for the DIY start-diagnostic flow and handed to the DIY
                // troubleshoot factory under the UI launch context.
                var scanInfo = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.DIYStartDiagnosticFlow);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI, scanInfo);
                // This "finished" log runs only after StartAndRunScanFactory returns, so it marks
                // the end of that call.
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan finished for: " + request.MessageHeader.MessageID +" -"+ request.MessageHeader.Command + " with LaunchContext: UI");
            }

            catch (Exception ex)
            {
                // Errors on this path are logged but not passed to AppErrorHandler, so no error
                // message reaches the UI from here.
                Logger.Error($"Error occurred in while processing UITroubleshoot request. Details: {ex.Message}");
            }
        }

        /// <summary>
        /// Called when DIY TroubleshootComplete is processed
        /// </summary>
        /// <param name="request">request base object</param>
        public void TroubleshootComplete(BaseModel request)
        {
            try
            {
                Logger.Info($"Request received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                if (request.MetaData.AckRequired)
                {
                    // Send Ack for received request to the client
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                // The SRE progress watch registered in Troubleshoot is removed before the result
                // is inspected, on both the error and the success branch.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // if generic failure received from
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // On an error result the UI is told and the scan is resumed without saving any
                    // analysis.
                    SendErrorStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                    ProcessComplete(request);

            }

            catch (Exception ex)
            {
                Logger.Error($"Error occurred in while processing TroubleshootComplete request. Details: {ex.Message}");
                // Exceptions raised outside ProcessComplete arrive here and are reported with code
                // 20005. ProcessComplete catches its own exceptions, so its failures take the
                // DIY005 path instead.
                AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Troubleshoot request handler
        /// </summary>
        /// <param name="request">request model</param>
        public void Troubleshoot(BaseModel request)
        {
            try
            {
                Logger.Info($"Request received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                if (request.MetaData.AckRequired)
                {
                    // Send Ack for received request to the client
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                //Register the Progress for Troubleshoot
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);

                // The watch (key SRE, callback HandleTimeOutMessage, value 300) is registered
                // before the request is forwarded, so it is already in place when Ack or
                // TroubleshootComplete call ResetProgress or UnRegister. The request object is
                // sent on unchanged.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info($"Formed message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred in while processing Troubleshoot request. Detials: {ex.Message}");
                // A failure is reported with code 20005, the same code the timeout callback uses.
                AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Handle Time Out Method to send error Response to UI   
        /// </summary>
        private void HandleTimeOutMessage()
        {
            // Passed to MessageTracker.Register as the callback; the new exception names the DIY3
            // flow, so the 20005 report shows which flow timed out.
            AppErrorHandler.HandleError("20005", true, new Exception("Progress Timeout for DIY3 flow"));
        }

        /// <summary>
        /// Method to Send TroubleShoot Status to UI
        /// </summary>
        /// <param name="request"></param>
        private void SendTroubleShootStatusToUi(BaseModel request)
        {
            // The status message goes from the monitoring service to the UI with Status true and
            // the request's Version. Its Command is derived from the request by
            // SREMessageProducer, while its MessageID comes from the DIY1 UI error handler entry.
            var troubleshootStatus = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.WMIBasedMonitoringService,
                    Target = ClientSource.SupportAssistUI,
                    AckRequired = true,
                    MessageType = MessageType.Command,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = SREMessageProducer.GetCommandMessageID(request),
                    MessageID = CommandTable.DIY1UIErrorHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            // Info holds what SREMessageProducer reads from the incoming request; the dictionary
            // was just created, so Add cannot meet a duplicate key.
            troubleshootStatus.MessageHeader.Message.Add(EDIYMessage.Info.ToString(), SREMessageProducer.GetInfoReceived(request));
            WorkflowEngineManager.SendResponse(troubleshootStatus);
            Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
        }

        /// <summary>
        /// Method to send error status to UI
        /// </summary>
        /// <param name="request">BaseModel request</param>
        private void SendErrorStatusToUi(BaseModel request)
        {
            
            // Built like the status message, but it uses the fixed DIY1 UI error handler command
            // and Status false.
            var troubleshootError = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.WMIBasedMonitoringService,
                    Target = ClientSource.SupportAssistUI,
                    AckRequired = true,
                    MessageType = MessageType.Command,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.DIY1UIErrorHandler.Command,
                    MessageID = CommandTable.DIY1UIErrorHandler.MessageID,
                    Status = false,
                    Message = new Dictionary<string, object>()
                }
            };
            // The incoming ErrorDetails object is attached as is, and Info is set to the fixed
            // code DIY005.
            troubleshootError.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
            troubleshootError.MessageHeader.Message.Add(EDIYMessage.Info.ToString(), "DIY005");
            WorkflowEngineManager.SendResponse(troubleshootError);
            Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
        }

        /// <summary>
        /// Process complete to handle SRE result
        /// </summary>
        /// <param name="request"></param>
        private void ProcessComplete(BaseModel request)
        {
            try
            {
                // The four slots are filled in the order SaveDIYNetworkAnalysis receives them:
                // handler name, analysis status, scanning id and info text.
                var analysisResult = new string[4];

                // The job id is updated from this completion request before the row is built.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);

                analysisResult[0] = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName;
                analysisResult[1] = SREMessageProducer.GetAnalysisStatus(request);
                analysisResult[2] = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID;
                // Example: a Message with Info "ok" gives "ok", and a Message with no Info key
                // gives an empty string. An Info key with a null value throws and falls into the
                // catch.
                analysisResult[3] = request.MessageHeader.Message.ContainsKey(EDIYMessage.Info.ToString()) ? request.MessageHeader.Message[EDIYMessage.Info.ToString()].ToString() : string.Empty;

                DataAccess.SaveDIYNetworkAnalysis(analysisResult);

                // Message details are serialized under ScanType.DIY and the handler name, but only
                // when they are present.
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }
                // The UI is told and the scan is resumed only after the save succeeds; any failure
                // above skips both.
                SendTroubleShootStatusToUi(request);
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // On failure the UI receives a DIY3 DIY005 error status and the session is
                // terminated; ResumeScan is not reached on this path.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY1UIErrorHandler.Command, "DIY3", "DIY005"));
                WorkflowEngineManager.TerminateSession(request);
                Logger.Error($"Exception occurred in while processing ProcessComplete: ", exception);
            }
        }

        #endregion

    }
}
