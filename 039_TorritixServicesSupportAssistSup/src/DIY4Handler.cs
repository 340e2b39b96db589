/*
 * Handles the DIY4 troubleshoot exchange in the same sequence as DIY3Handler. UITroubleshoot
 * writes the DIY4 SRE command and the handler name into the shared
 * DiagnosticsScanManager.ScanningInfo.BaseInfo and runs the DIY troubleshoot scan factory.
 * Troubleshoot arms an SRE progress watch and forwards the request, and Ack resets that watch and
 * stores the job id. TroubleshootComplete disarms the watch before relaying an error or saving
 * results through ProcessComplete. BaseInfo carries DIYHandlerName and the scanning id between
 * these calls; ProcessComplete is public here and reads CurrentScanningID without calling
 * UpdateCurrentJobId itself.
 */
using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.Logger;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using ScanType = Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager.ScanType;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// DIY4 troubleshoot handler
    /// </summary>
    public class DIY4Handler : IRequestHandler, IAckHandler
    {
        #region Private Constants
        /// <summary>
        /// Static logger instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DIY4Handler));
        #endregion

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

        #endregion

        #region Public Methods

        /// <summary>
        /// Acknowledgment handler for SRE commands
        /// </summary>
        /// <param name="request">request base object</param>
        public void Ack(BaseModel request)
        {
            // Exceptions are logged together with the exception object and otherwise swallowed;
            // nothing is reported to AppErrorHandler.
            try
            {
                //Failed to responding for SRE async task
                //Report to the waiting async method
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                // if generic failure received from
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // An error reply is sent to the UI as DIY005, and the return skips the job id
                    // update.
                    SendErrorStatusToUi(request);
                    return;
                }

                // Only a reply without ErrorDetails updates the current job id, and in this class
                // this is the only place that update happens.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Ack request",ex);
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
                // The acknowledgement is requested before any other work, so it is sent even if a
                // later step throws.
                if (request.MetaData.AckRequired)
                {
                    // Send Ack for received request to the client
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                // Overwrites the shared BaseInfo MessageID and Command with the DIY4 SRE
                // troubleshoot entry.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = CommandTable.DIY4SRETroubleShootHandler.MessageID;
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = CommandTable.DIY4SRETroubleShootHandler.Command;
                // Reads the Type entry of the request message. A missing key or a null value
                // throws before the assignment, so DIYHandlerName keeps its earlier value and no
                // scan starts.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = request.MessageHeader.Message[EDIYMessage.Type.ToString()].ToString();
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: UI");
                // Builds scan info for the DIY start-diagnostic flow and runs the DIY troubleshoot
                // factory with the UI launch context; the next log runs only after that call
                // returns.
                var scanInfo = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.DIYStartDiagnosticFlow);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI, scanInfo);
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: UI");
            }

            catch (Exception ex)
            {
                // The log reads DIYHandlerName from BaseInfo, so if the Type lookup failed it
                // shows the name left by an earlier flow.
                Logger.Error($"Exception occurred in while processing {DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName} UITroubleshoot request: {ex} ");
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
                // The SRE watch is unregistered before the result is inspected, on both branches.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // if generic failure received from
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // An error result is forwarded to the UI and the scan is resumed; nothing is
                    // saved.
                    SendErrorStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                    ProcessComplete(request);

            }

            catch (Exception ex)
            {
                Logger.Error($"Error occurred in while processing {DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName} TroubleshootComplete request: {ex} ");
                // Failures outside ProcessComplete are reported with code 20005; ProcessComplete
                // handles its own exceptions.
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
                // The SRE watch (callback HandleTimeOutMessage, value 300) is registered before
                // forwarding, so replies that reset or unregister it find it in place. The request
                // itself is forwarded unchanged.
                WorkflowEngineManager.SendResponse(request);

                Logger.Info($"Formed message for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing {DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName} Troubleshoot request: {ex} ");
                // Uses the same 20005 code as the timeout callback and TroubleshootComplete.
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
            // Passed to MessageTracker.Register as the timeout callback; the exception text names
            // the DIY4 flow.
            AppErrorHandler.HandleError("20005", true, new Exception("Progress Timeout for DIY4 flow"));
        }

        /// <summary>
        /// Method to Send TroubleShoot Status to UI
        /// </summary>
        /// <param name="request"></param>
        private void SendTroubleShootStatusToUi(BaseModel request)
        {
            // Success status for the UI: Status is true, Version is copied from the request,
            // Command is derived from the request by SREMessageProducer, and MessageID comes from
            // the DIY1 UI error handler entry.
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
            // Info holds what SREMessageProducer extracts from the request; the dictionary is new,
            // so Add never meets a duplicate key.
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
            
            // Status is computed as ErrorDetails == null, and both callers invoke this only when
            // ErrorDetails is set. Example: an incoming reply with ErrorDetails present yields
            // Status false.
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
                    Status = request.MessageHeader.ErrorDetails == null,
                    Message = new Dictionary<string, object>()
                }
            };
            // The request's ErrorDetails object is attached, and Info is fixed to DIY005.
            troubleshootError.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
            troubleshootError.MessageHeader.Message.Add(EDIYMessage.Info.ToString(), "DIY005");
            WorkflowEngineManager.SendResponse(troubleshootError);
            Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
        }

        /// <summary>
        /// Process complete to handle SRE result
        /// </summary>
        /// <param name="request"></param>
        public void ProcessComplete(BaseModel request)
        {
            // This method is public here, so it can be called outside the TroubleshootComplete
            // path; it catches its own exceptions.
            try
            {
                // The slots follow the save order: handler name, analysis status, current scanning
                // id, info text.
                var analysisResult = new string[4];

                analysisResult[0] = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName;
                analysisResult[1] = SREMessageProducer.GetAnalysisStatus(request);
                // CurrentScanningID is read as it stands, because this method performs no job id
                // update.
                analysisResult[2] = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID;
                // Example: an Info entry of "done" is stored as "done", and a Message with no Info
                // key stores an empty string. An Info key with a null value throws into the catch.
                analysisResult[3] = request.MessageHeader.Message.ContainsKey(EDIYMessage.Info.ToString()) ? request.MessageHeader.Message[EDIYMessage.Info.ToString()].ToString() : string.Empty;

                DataAccess.SaveDIYNetworkAnalysis(analysisResult);

                // Message details are serialized, keyed by ScanType.DIY and the handler name, only
                // when they are present.
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }
                // Reached only if saving and serialization succeed, so any earlier failure skips
                // both the UI update and ResumeScan.
                SendTroubleShootStatusToUi(request);
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // On failure the UI receives a DIY4 DIY005 error status and the session is
                // terminated; the scan is not resumed here.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY1UIErrorHandler.Command, "DIY4", "DIY005"));
                WorkflowEngineManager.TerminateSession(request);
                // Only the exception message is logged; the exception object itself is not passed
                // to the logger.
                Logger.Error($"Exception occurred in while processing ProcessComplete. Details: {exception.Message}");
            }
        }

        #endregion

    }
}
