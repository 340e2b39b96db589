/*
 * Runs a DIY network troubleshooting flow on top of a shared diagnostics scan. UITroubleshoot,
 * Wired, Wireless and UIRecheck each take the message ID and command from their command table
 * entry, store them in DiagnosticsScanManager.ScanningInfo.BaseInfo, and start the DIY
 * troubleshoot scan factory. Troubleshoot, TroubleshootWired, TroubleshootWireless and Recheck
 * each register an SRE timeout and forward the request. Ack resets that timeout's progress. The
 * four completion handlers unregister the timeout, then either report error details to the UI and
 * resume the scan, or persist the analysis through ProcessComplete. The DIY type that
 * UITroubleshoot stores in BaseInfo is what ProcessComplete later saves.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using Logger = Torritix.Services.SupportAssist.Logger;
using System.Collections.Generic;
using ScanType = Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager.ScanType;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Common request handler for all redirecting page actions
    /// </summary>
    public class DIY1Handler : IRequestHandler, IAckHandler
    {
        static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DIY1Handler), "");

        /// <summary>
        /// Workflow Engine Manager instance
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// DataAccess instance
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        ///  DiagnosticsManager instance
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// MessageTracker instance
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// AppErrorHandler instance
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Acknowledge message for all request
        /// </summary>
        /// <param name="request">Request message from UI</param>
        public void Ack(BaseModel request)
        {
            try
            {
                // Progress is reset before the error check, so every acknowledgement resets the
                // SRE tracker, including one that carries error details.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                // An acknowledgement with error details is reported to the UI, and the method
                // returns without touching the current job ID.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);
                    return;
                }
                // Otherwise the shared job ID information is refreshed from this request.
                // ProcessComplete does the same for every completion command except
                // RecheckComplete.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
            }
            catch (Exception exception)
            {
                // Failures here are only logged. Nothing is sent to the UI or passed to the
                // application error handler.
                Logger.Error("Error occurred in while processing Ack request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// trigger a new start scan for request
        /// </summary>
        /// <param name="request">Message from UI for all Request</param>
        public void UITroubleshoot(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                // An acknowledgement is sent only when the client asked for one, and it goes out
                // before any shared state is changed or the scan starts.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The message ID and command stored in the shared BaseInfo come from the command
                // table, not from the request. Later readers of BaseInfo therefore see the
                // DIY1SRETroubleShootHandler entry whatever the client sent.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID =
                CommandTable.DIY1SRETroubleShootHandler.MessageID.ToString();
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command =
                    CommandTable.DIY1SRETroubleShootHandler.Command.ToString();
                // The request's Message must be a Dictionary<string, object> with a Type entry.
                // Otherwise the cast throws InvalidCastException or the lookup throws
                // KeyNotFoundException, the catch logs it, and no scan starts. This is the only
                // method that writes DIYHandlerName.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.Type.ToString()].ToString();
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: " + LaunchContext.UI);
                // Scan information is built from the request for the Diagnostic flow type, with
                // null as the third argument.
                var diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request,
                    DiagnosticFlowType.Diagnostic, null);
                // The "finished" log below is written only after StartAndRunScanFactory returns,
                // and it is skipped if that call throws.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI,
                    diagnosticScanInformation);
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: " + LaunchContext.UI);
            }
            catch (Exception exception)
            {
                // The DIY type is not looked up again here, since that lookup may be what failed.
                Logger.Error("Exception occurred in while processing UITroubleshoot request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// trigger a new start scan for request
        /// </summary>
        /// <param name="request">Message from UI for all Request</param>
        public void Wired(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // This works like UITroubleshoot with the DIY1SRETroubleshootWiredHandler entry,
                // but it does not set DIYHandlerName. The name therefore keeps whatever value an
                // earlier UITroubleshoot stored.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID =
                CommandTable.DIY1SRETroubleshootWiredHandler.MessageID.ToString();
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command =
                    CommandTable.DIY1SRETroubleshootWiredHandler.Command.ToString();
                Logger.Info("Scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command
                    + " with LaunchContext: " + LaunchContext.UI);
                var diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request,
                    DiagnosticFlowType.Diagnostic, null);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI,
                    diagnosticScanInformation);
                Logger.Info("Scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command
                    + " with LaunchContext: " + LaunchContext.UI);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing UITroubleshoot request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// trigger a new start scan for request
        /// </summary>
        /// <param name="request">Message from UI for all Request</param>
        public void Wireless(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // This mirrors Wired with the DIY1SRETroubleshootWirelessHandler entry and starts
                // the same DIY troubleshoot factory.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID =
                CommandTable.DIY1SRETroubleshootWirelessHandler.MessageID.ToString();
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command =
                    CommandTable.DIY1SRETroubleshootWirelessHandler.Command.ToString();
                Logger.Info("Scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command
                    + " with LaunchContext: " + LaunchContext.UI);
                var diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request,
                    DiagnosticFlowType.Diagnostic, null);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI,
                    diagnosticScanInformation);
                Logger.Info("Scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command
                    + " with LaunchContext: " + LaunchContext.UI);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing UITroubleshoot request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// trigger a new start scan for request
        /// </summary>
        /// <param name="request">Message from UI for all Request</param>
        public void UIRecheck(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Recheck also runs through DIYTroubleShootFactory. Only the stored message ID and
                // command, taken from DIY1SRERecheckHandler, set it apart from the other UI entry
                // points.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID =
                    CommandTable.DIY1SRERecheckHandler.MessageID.ToString();
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command =
                    CommandTable.DIY1SRERecheckHandler.Command.ToString();
                Logger.Info("Scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command
                    + " with LaunchContext: " + LaunchContext.UI);
                var diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request,
                    DiagnosticFlowType.Diagnostic, null);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI,
                    diagnosticScanInformation);
                Logger.Info("Scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command
                    + " with LaunchContext: " + LaunchContext.UI);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing UITroubleshoot request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// Handles complete command of request
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void TroubleshootComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The SRE timeout registered by Troubleshoot or its siblings is unregistered
                // first, ahead of both the error branch and the success branch.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // A completion with error details is reported to the UI and the scan resumed,
                // without saving results.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    // Without error details, ProcessComplete saves the analysis, informs the UI
                    // and resumes the scan itself.
                    ProcessComplete(request);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing TroubleshootComplete request. Details: " + exception.Message);
                // Unlike the UI entry points, a failure here also goes to the application error
                // handler, with the same call that HandleTimeOutMessage makes on timeout.
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Handles complete command of request
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void TroubleshootWiredComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // This branches the same way as TroubleshootComplete. For a
                // TroubleshootWiredComplete command, ProcessComplete takes the update path rather
                // than the insert path.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    ProcessComplete(request);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing TroubleshootWiredComplete request. Details:" + exception.Message);
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Handles complete command of request
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void TroubleshootWirelessComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // Same branching again. A TroubleshootWirelessComplete command also ends in an
                // update of the analysis record.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    ProcessComplete(request);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing TroubleshootWirelessComplete request. Details:" + exception.Message);
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Handles complete command of request
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void RecheckComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // For a RecheckComplete command, ProcessComplete also skips the job ID refresh, so
                // the scanning ID it stores is whichever one BaseInfo already holds.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    ProcessComplete(request);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing TroubleshootWiredComplete request. Details:" + exception.Message);
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Handles complete command of request
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void Troubleshoot(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // The timeout is registered under the SRE key with HandleTimeOutMessage as its
                // callback before the request is forwarded. Ack resets it and the completion
                // handlers unregister it.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
                // The client's own request object is handed to SendResponse. No new message is
                // built here.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing Troubleshoot request. Details: " + exception.Message);
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// This is the timeout callback registered by Troubleshoot, TroubleshootWired,
        /// TroubleshootWireless and Recheck. It reports the flow failure to the application error
        /// handler with a newly created exception and the same code the catch blocks use.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            AppErrorHandler.HandleError("20005", true, new Exception("Progress Timeout for DIY1 flow"));
        }

        /// <summary>
        /// Potentially prepare response to be sent from service to client
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void TroubleshootWired(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // Same timeout registration and forwarding as Troubleshoot.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing TroubleshootWired request. Details: " + exception.Message);
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Potentially prepare response to be sent from service to client
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void TroubleshootWireless(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing TroubleshootWired request. Details: " + exception.Message);
                // On failure this handler unregisters the SRE timeout and does not call the
                // application error handler, unlike Troubleshoot, TroubleshootWired and Recheck.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
            }
        }

        /// <summary>
        /// Potentially prepare response to be sent from service to client
        /// </summary>
        /// <param name="request">MEssage from client</param>
        public void Recheck(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Message received from client: {0} for {1}-{2}", request.MetaData.Source,
                    request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source,
                        request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // Same timeout registration as Troubleshoot, made before the request is forwarded.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
                WorkflowEngineManager.SendResponse(request);

                Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing Recheck request. Details: " + exception.Message);
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        ///  Sends Troubleshoot status to UI
        /// </summary>
        /// <param name="request">Request message from UI</param>
        private void SendTroubleShootStatusToUi(BaseModel request)
        {
            // Builds a new service-to-UI message with Status true that asks for acknowledgement
            // and reuses the request's message ID and version. Its command comes from
            // SREMessageProducer, based on the request, rather than from the command table.
            var message = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.Service,
                    Target = ClientSource.UI,
                    AckRequired = true,
                    MessageType = MessageType.UI,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = SREMessageProducer.GetCommandMessageID(request),
                    MessageID = request.MessageHeader.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>(),
                }
            };

            ((Dictionary<string, object>)message.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), SREMessageProducer.GetInfoReceived(request));

            // The Info entry added above holds whatever SREMessageProducer.GetInfoReceived
            // extracts from the request.
            WorkflowEngineManager.SendResponse(message);
            Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }

        /// <summary>
        /// Send error to UI
        /// </summary>
        /// <param name="request">request message</param>
        private void SendErrorStatusToUi(BaseModel request)
        {
            // The error reply to the UI has Status false, uses the DIY1UIErrorHandler command from
            // the command table, and keeps the request's message ID and version.
            var message = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.Service,
                    Target = ClientSource.UI,
                    AckRequired = true,
                    MessageType = MessageType.UI,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.DIY1UIErrorHandler.Command,
                    MessageID = request.MessageHeader.MessageID,
                    Status = false,
                    Message = new Dictionary<string, object>()
                }
            };

            // The request's error details are attached to the reply together with a fixed Info
            // code, so the UI receives the client's own error rather than one built here.
            message.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
            ((Dictionary<string, object>)message.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), "DIY005");

            WorkflowEngineManager.SendResponse(message);
            Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }

        /// <summary>
        /// Updates the Scan status and forms the message for respective testcase that has been verified post overridden scan to UI
        /// </summary>
        /// <param name="request">Message form UI</param>
        private void ProcessComplete(BaseModel request)
        {
            // Any failure below is caught, including a null command, a Message that is not a
            // dictionary, or a data access error. It leads to an error status and a cancel request
            // instead of a resume.
            try
            {

                // The slot order of this array is what SaveDIYNetworkAnalysis and
                // UpdateDIYNetworkAnalysis receive, so the slots must not be reordered.
                string[] stmtInfoCollection = new string[4];

                // The command is compared after ToLower, so "RecheckComplete" in any letter case
                // skips the job ID refresh. Every other command refreshes it before the scanning
                // ID is read below.
                if (!request.MessageHeader.Command.ToLower().Equals("recheckcomplete"))
                {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                }

                // The DIY type comes from the shared BaseInfo, where only UITroubleshoot writes
                // it, not from this request.
                stmtInfoCollection[0] = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName;  //DIYType
                stmtInfoCollection[1] = SREMessageProducer.GetAnalysisStatus(request);  // AnalysisStatus
                stmtInfoCollection[2] = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID;   //ScanningId
                // The info slot defaults to an empty string, so a message without an Info entry
                // stores empty info instead of failing.
                stmtInfoCollection[3] = string.Empty;
                if (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.Info.ToString()))
                {
                    stmtInfoCollection[3] = ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.Info.ToString()].ToString();
                }

                // For example, "TroubleshootComplete" inserts a new record.
                // "TroubleshootWiredComplete", "TroubleshootWirelessComplete" and
                // "RecheckComplete" all fall through to the update path.
                if (request.MessageHeader.Command.ToLower().Equals("troubleshootcomplete"))
                {
                    DataAccess.SaveDIYNetworkAnalysis(stmtInfoCollection);
                }

                else
                {
                    DataAccess.UpdateDIYNetworkAnalysis(stmtInfoCollection);
                }

                // The UI status is sent only after the record is written. A data access failure
                // therefore sends the catch block's error status instead.
                SendTroubleShootStatusToUi(request);
                
                // Message details are serialized only when present, tagged with the DIY scan type
                // and the stored DIY type.
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

                // The scan resumes only after every step above succeeds. On failure the catch
                // requests cancellation instead.
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // The fallback error status is built from fixed values rather than from the
                // request.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(
                    CommandTable.DIY1UIErrorHandler.Command, "DIY1", "DIY005"));
                Logger.Error("Exception occurred in while processing ProcessComplete. Details:" + exception.Message);
                // The cancel message uses the SoftwareScanHanlder message ID and command from the
                // command table, not the DIY1 entries.
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
            }
        }
    }
}
