/*
 * Runs the network-optimization step of a diagnostic run by relaying messages between the SRE
 * side, the client that does the work, and the UI. Start builds scan info and launches the
 * optimize-network scan factory. Scan arms a 300-second progress timeout under the SRE key, and
 * each later status, completion and fix handler either resets that timer or unregisters it. Two
 * private builders turn client messages into UI status responses. ScanComplete and FixComplete
 * save a summary row and detail rows, record an optimization result and resume the diagnostics
 * manager. ScanComplete also decides whether the factory's next step is skipped.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Unity sets the [Dependency] properties below through property injection, so they are null
    /// when the handler is created without the container, and every handler method dereferences
    /// them.
    /// </summary>
    public class OptimizeNetworkHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// LogHelper
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(OptimizeNetworkHandler));

        /// <summary>
        /// Scan optimize network file name constant for serializing command details
        /// </summary>
        private const string ScanOptimizeNetworkFileName = "OptimizeNetworkScan";

        /// <summary>
        /// Fix optimize network file name constant for serializing command details
        /// </summary>
        private const string FixOptimizeNetworkFileName = "OptimizeNetworkFix";

        #region Properties

        /// <summary>
        /// WorkflowEngineManager Dependency
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Data access layer dependency
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Entitlement checker service manager dependency
        /// </summary>
        [Dependency]
        public IEntitlementChecker Entitlement { get; set; }

        /// <summary>
        /// Diagnostics scan manager dependency
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Handler utility helper dependency
        /// </summary>
        [Dependency]
        public IHandlerUtilityHelper HandlerUtilityHelper { get; set; }

        /// <summary>
        /// MessageTracker
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// IApplicationErrorHandler dependency
        /// </summary>  
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        #endregion

        /// <summary>
        /// Ack for OptimizeNetwork trigger from Client
        /// </summary>
        /// <param name="request"></param>
        public void Ack(BaseModel request)
        {
            try
            {
                // Any acknowledgement from the client counts as progress, so the SRE timer armed
                // in Scan is restarted before anything else can throw.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                // The job id is taken from the ack before branching, so both branches and later
                // handlers see the current job.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                // An ack that carries ErrorDetails goes through the fix-status builder whatever
                // its command is. That builder marks it SCANERROR for the UI. The timer is then
                // removed so the timeout callback does not also fire for this step.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendFixStatusToUi(request);
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                }
                else if (request.MessageHeader.Command.ToUpper() == "SCAN")
                {
                    // Only an error-free SCAN ack reaches the UI, and any other error-free ack
                    // produces no message. ToUpper makes the match case-insensitive, so "scan"
                    // also matches. A null Command throws and ends in the catch below.
                    SendScanStatusToUi(request);
                }
            }
            catch (Exception exception)
            {
                // Failures here are only logged. No error code is raised and the timer is left as
                // it was after ResetProgress.
                Logger.Error($"Error occurred in while processing Ack request. Details: {exception.Message}");
            }
        }

        /// <summary>
        /// Start for OptimizeNetwork
        /// </summary>
        /// <param name="request"></param>
        public void Start(BaseModel request)
        {
            try
            {
                // The log line dereferences MetaData and MessageHeader, so a request missing
                // either throws here and goes to HandleError with code 20011.
                Logger.Info($"Request received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");

                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement is not awaited, so starting the scan does not wait for
                    // the ack to be delivered.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                // The same launch context is passed to the factory and logged. A null result would
                // throw at the ToString call in the next line.
                var launchContext = HandlerUtility.GetLaunchContextFromModel(request);
                Logger.Info($"OptimizeNetwork started for: {request.MessageHeader.MessageID}-{request.MessageHeader.Command} with LaunchContext: {launchContext.ToString()}");
                // Scan info is built for the SupportAssist flow type and handed to the factory
                // together with the launch context.
                DiagnosticScanInformation scanInet = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.SupportAssist);
                // The "finished" log that follows runs as soon as this call returns, so it records
                // when the factory call came back.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.OptimizeNetworkFactory, launchContext, scanInet);
                Logger.Info($"OptimizeNetwork finished for: {request.MessageHeader.MessageID}-{request.MessageHeader.Command} with LaunchContext: {launchContext.ToString()}");
            }
            catch (Exception exception)
            {
                Logger.Error($"Exception occurred in while processing Start request for OptimizeNetwork Handler. Details: {exception.Message}");
                // Any failure in Start, including null request parts, is reported under 20011 with
                // the original exception attached.
                AppErrorHandler.HandleError("20011", true, exception);
            }

        }

        /// <summary>
        /// Scan for OptimizeNetwork
        /// </summary>
        /// <param name="request"></param>
        public void Scan(BaseModel request)
        {
            // The timer registered next calls HandleTimeOutErrorForNetworkOpt after 300 seconds.
            // ScanStatus, ScanComplete, Fix, FixStatus and Ack restart it with ResetProgress,
            // while FixComplete and the skip paths remove it with UnRegister.
            try
            {
                // sre progress timeout in seconds
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutErrorForNetworkOpt, 300);
                // The request is forwarded unchanged to the client only after the timer is armed,
                // so even a quick client reply finds the SRE key registered.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info($"Request sent to Client: {request.MetaData.Target} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                Logger.Error($"Error occurred in while processing OptimizeNetwork Scan request. Details: {exception.Message}");
                // Scan, ScanComplete, Fix and FixComplete all report through the same code, 20014.
                AppErrorHandler.HandleError("20014", true, exception);
            }
        }

        /// <summary>
        /// This is the timeout callback registered in Scan. No real exception exists at that point,
        /// so a new one is created to carry the message into error code 20004.
        /// </summary>
        private void HandleTimeOutErrorForNetworkOpt()
        {
            AppErrorHandler.HandleError("20004", true, new Exception("Progress Timeout for Network Optimize"));
        }

        /// <summary>
        /// Processes the progress notification and sets the progress information in workflow engine and triggers scan response
        /// for the request
        /// </summary>
        /// <param name="request"></param>
        public void ScanStatus(BaseModel request)
        {
            try
            {
                Logger.Info($"OptimizeNetwork scan progress received from client: {request.MetaData.Source} for {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // Each progress message restarts the 300-second window, so a long scan only times
                // out if the gap between two messages exceeds it.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if (request.MetaData.AckRequired)
                {
                    // The ack is sent before the UI update, and the ack call is not awaited.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                // The request's Progress dictionary is passed through to the UI as it is. If the
                // message has ErrorDetails, the UI receives SCANERROR as the current task instead.
                SendScanStatusToUi(request);
                Logger.Info($"Response sent to UI for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                Logger.Error($"Error occurred while processing OptimizeNetwork ScanStatus request. Details: {exception.Message}");
                // Unlike the completion handlers, a failure here goes to the scan-failure callback
                // with GenericException instead of AppErrorHandler, and the timer keeps running.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.GenericException, "Error occurred while running TD scan");
            }
        }

        /// <summary>
        /// Processes the scan complete notification from client, triggers application response. Sends an Ack for ScanComplete to client.
        /// </summary>
        /// <param name="request"></param>
        public void ScanComplete(BaseModel request)
        {
            try
            {
                Logger.Info($"OptimizeNetwork scan complete received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // The timer is only reset here. It is unregistered further down only on the no-fix
                // path, because otherwise the factory continues and the fix messages keep the same
                // timer alive.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                // The UI gets the completion status before anything is saved, so it is already
                // updated even if the save below throws.
                SendScanStatusToUi(request);
                Logger.Info($"Progress send to UI for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");

                //Save Details to DB
                var Details = request.MessageHeader.Message[ECleanFiles.FixesAvailable.ToString()];
                // The FixesAvailable entry was read above with the indexer, so a missing key
                // throws and is handled as a failure. ElapsedTime falls back to 0 when its key is
                // absent, so a message without it stores 0, while a value of 42 stores 42. Status
                // is NoFixRequired whatever the number of entries.
                OptimizeNetwork optimizeInetwork = new OptimizeNetwork
                {
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Scan.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.NoFixRequired.ToString(),
                    DIY = string.Empty,
                    LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                };
                // The FixesAvailable value must be a JArray, or the cast throws. Each element
                // becomes one detail row, and a missing Count converts to 0. For example,
                // [{"ID":"a","Description":"d","Count":3}] gives one row with Count 3, and []
                // gives no rows.
                List<OptimizeNetworkDetails> optimizeInetworkDetails = ((JArray)Details).Select(x => new OptimizeNetworkDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = Convert.ToInt64(x["Count"])
                }).ToList();

                // Both the summary and the detail rows are saved before the result status is set
                // and the branch runs. If a later step throws, the rows stay saved, but the status
                // is overwritten with GENERIC_FAILURE in the catch.
                DataAccess.SaveOptimizeNetwork(optimizeInetwork, optimizeInetworkDetails);

                if (request.MessageDetails != null)
                {
                    // Message details are written only when present, under the scan-side file
                    // name, which keeps them apart from the fix-side file.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.OptizeNetwork, ScanOptimizeNetworkFileName);
                }

                //For optimizenetwork success case
                HandlerUtility.SetOptimizationResultStatus((int)EGenericErrorCodes.OPTIMIZATION_SUCCESS, true, EOptimizationType.OptimizeNetwork);

                // Both conditions must hold for the factory to resume without a skip. With two
                // detail rows and the helper returning true, the next step runs. With zero rows,
                // or with the helper returning false, the else branch skips that step.
                if (optimizeInetworkDetails.Count > 0 && HandlerUtilityHelper.IsAutoScanEnabledOrNonScheduleScan())
                {
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    // On the no-fix path, the UI receives a fix-complete message so it does not
                    // stay in a fix state, and the timer is removed.
                    Logger.Info("No fix available for OptimizeNetwork.");
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID, CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command));
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    // SkipNextStepFromFactory has to come before ResumeScan so that resuming moves
                    // past the skipped step instead of running it.
                    DiagnosticsScanManager.SkipNextStepFromFactory();
                    DiagnosticsScanManager.ResumeScan();
                }
            }
            catch (Exception exception)
            {
                //For optimizenetwork failure case
                HandlerUtility.SetOptimizationResultStatus((int)EGenericErrorCodes.GENERIC_FAILURE, false, EOptimizationType.OptimizeNetwork);
                // On failure the result status is set to GENERIC_FAILURE first. Then the whole
                // scan is cancelled through the software-scan command, and finally 20014 is
                // reported.
                Logger.Error("Exception occurred in while processing OptimizeNetwork ScanComplete request", exception);
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20014", true, exception);
            }
        }

        /// <summary>
        /// Fix method for OptimizeNetwork
        /// </summary>
        /// <param name="request"></param>
        public void Fix(BaseModel request)
        {
            try
            {
                // The timer is reset before the entitlement and setting checks, so their lookups
                // do not count against the timeout.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                // Entitlement is checked for the fix flow in the current launch context. If the
                // fix is not entitled, the UI gets fix-complete, the timer is removed and the
                // factory resumes, and the request never reaches the client.
                if (!Entitlement.IsServiceEntitled(StepType.OptimizeNetworkFixFlow, DiagnosticsScanManager.LaunchContext))
                {
                    Logger.Info("OptimizeNetwork Fix is not entitled to run");
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID, CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command));
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    DiagnosticsScanManager.ResumeScan();
                    return;
                }
                // The setting is read before the context check, even though only the scheduled
                // branch uses it. An empty value or "false" counts as disabled, and any other text
                // that is not a boolean makes Convert.ToBoolean throw into the catch.
                string autoFixSetting = DataAccess.GetAppSettingValue(EAppSetting.IsAutoOptimizeNetworkEnabled);
                // The auto-fix gate applies only to scheduled-scan contexts where the
                // AutomaticOptimization feature is available. For example, scheduled with the
                // feature and a setting of "False" skips the fix, while scheduled without the
                // feature forwards the fix whatever the setting.
                if (HandlerUtility.IsScheduleScanContext(DiagnosticsScanManager.LaunchContext) && DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AutomaticOptimization))
                {
                    if (string.IsNullOrEmpty(autoFixSetting) || !Convert.ToBoolean(autoFixSetting))
                    {
                        MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                        WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID, CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command));
                        DiagnosticsScanManager.ResumeScan();
                        return;
                    }
                }
                // The fix request is forwarded unchanged, and the timer stays registered so that
                // FixStatus can reset it and FixComplete can remove it.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info($"Request inititated for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                Logger.Error($"Error occurred in while processing OptimizeNetwork Fix request. Details: {exception.Message}");
                AppErrorHandler.HandleError("20014", true, exception);
            }
        }


        /// <summary>
        /// Processes the progress notificationfor fix from UI for Optimize Network
        /// </summary>
        /// <param name="request"></param>
        public void FixStatus(BaseModel request)
        {
            try
            {
                Logger.Info($"Fix status progress received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // As with scan progress, each fix progress message restarts the 300-second window.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                // The fix-status builder copies only CurrentTask, MaxValue and CurrValue through
                // to the UI.
                SendFixStatusToUi(request);
                Logger.Info($"Progress send to UI for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                Logger.Error($"Error occurred in while processing OptimizeNetwork FixStatus request. Details: {exception.Message}");
                // Failures here use the scan-failure callback with GenericException, the same as
                // ScanStatus, and leave the timer running.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.GenericException, "Error occurred while running TD scan");
            }
        }

        /// <summary>
        /// FixComplete method for OptimizeNetwork
        /// </summary>
        /// <param name="request"></param>
        public void FixComplete(BaseModel request)
        {
            try
            {
                // The timer is unregistered first, so no timeout callback fires for this step even
                // if a later line throws into the catch.
                Logger.Info($"Fix complete progress received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                //  Stop progress timeout
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                // The UI is updated before the save, so it already shows completion if saving
                // fails.
                SendFixStatusToUi(request);
                Logger.Info($"Response sent to UI for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");

                //Save Details to DB
                var detailList = request.MessageHeader.Message[ECleanFiles.FixesDone.ToString()];
                // The FixesDone entry was read above with the indexer, so a missing key throws.
                // ElapsedTime defaults to 0 in the same way as in ScanComplete, and the row is
                // stored as a Fix with status FixSucceeded.
                OptimizeNetwork optimizeInetwork = new OptimizeNetwork
                {
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString())
                        ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Fix.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.FixSucceeded.ToString(),
                    DIY = string.Empty,
                    LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                };
                // The FixesDone value must be a JArray, and it is converted element by element
                // into detail rows exactly as in ScanComplete.
                List<OptimizeNetworkDetails> optimizeInetworkDetails = ((JArray)detailList).Select(x => new OptimizeNetworkDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = Convert.ToInt64(x["Count"])
                }).ToList();

                DataAccess.SaveOptimizeNetwork(optimizeInetwork, optimizeInetworkDetails);

                if (request.MessageDetails != null)
                {
                    // The fix-side file name keeps these details separate from the file written by
                    // ScanComplete.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.OptizeNetwork, FixOptimizeNetworkFileName);
                }

                //set status for optimizenetwork fix success
                HandlerUtility.SetOptimizationResultStatus((int)EGenericErrorCodes.OPTIMIZATION_SUCCESS, true, EOptimizationType.OptimizeNetwork);
                // The factory resumes only after the success status is recorded. No step is
                // skipped here.
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                //set status for optimizenetwork fix failure
                HandlerUtility.SetOptimizationResultStatus((int)EGenericErrorCodes.GENERIC_FAILURE, false, EOptimizationType.OptimizeNetwork);
                Logger.Error($"Error occurred in while processing OptimizeNetwork FixComplete request. Details: {exception.Message}");
                // A failure cancels the whole scan through the software-scan command after
                // recording GENERIC_FAILURE, and then reports 20014.
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20014", true, exception);
            }
        }

        /// <summary>
        /// Send the scan Status response to UI 
        /// </summary>
        /// <param name="request"></param>
        private void SendScanStatusToUi(BaseModel request)
        {
            // A request without MetaData or MessageHeader sends nothing to the UI and does not
            // throw, so callers carry on as if the update had been sent.
            if (request.MetaData == null || request.MessageHeader == null) return;

            // The sequence number, version and session signature are copied from the request.
            // Source and target are fixed to Sre and Ui, and no ack is requested. Status is true
            // only when the request has no ErrorDetails, and Progress is the request's own object.
            var statusModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    SequenceNumber = request.MetaData.SequenceNumber,
                    Source = ClientSource.Sre,
                    Target = ClientSource.Ui,
                    AckRequired = false,
                    MessageType = MessageType.Response,
                    Version = request.MetaData.Version,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.OptimizeNetworkScanUIStatusHandler.Command,
                    MessageID = CommandTable.OptimizeNetworkScanUIStatusHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = request.MessageHeader.Progress,
                    Message = new Dictionary<string, object>()
                }
            };

            // In the error case the UI gets the original ErrorDetails and the fixed task text
            // SCANERROR.
            if (request.MessageHeader.ErrorDetails != null)
            {
                statusModel.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                statusModel.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(),
                    "SCANERROR");
            }
            else
            {
                // A missing or null CurrentTask becomes an empty string, so {"CurrentTask": null}
                // sends "". A null Message dictionary throws here, and the exception reaches the
                // calling handler's catch.
                statusModel.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(),
                    request.MessageHeader.Message.ContainsKey(ECleanFiles.CurrentTask.ToString())
                        && request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()] != null
                        ? request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()].ToString()
                        : string.Empty);
            }
            // ScanName is always set, so the UI receives it on both the error and the normal path.
            statusModel.MessageHeader.Message.Add(ECleanFiles.ScanName.ToString(), "OptimizeNetwork");
            HandlerUtility.CheckUIOpenAndSendResponse(statusModel);
        }

        /// <summary>
        /// Send status to UI 
        /// </summary>
        /// <param name="request"></param>
        private void SendFixStatusToUi(BaseModel request)
        {
            // As with scan status, a request without MetaData or MessageHeader produces no UI
            // message.
            if (request.MetaData == null || request.MessageHeader == null) return;

            // Unlike the scan builder, this one starts from an empty Progress dictionary and
            // copies only selected keys into it.
            var statusModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = MessageType.Response,
                    Target = ClientSource.Ui,
                    Source = ClientSource.Sre,
                    Version = request.MetaData.Version,
                    SequenceNumber = request.MetaData.SequenceNumber,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command,
                    MessageID = CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };

            // The error path adds no Progress entries, so the UI receives an empty progress
            // dictionary together with SCANERROR.
            if (request.MessageHeader.ErrorDetails != null)
            {
                statusModel.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                statusModel.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(),
                    "SCANERROR");
            }
            else
            {
                statusModel.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(),
                    request.MessageHeader.Message.ContainsKey(ECleanFiles.CurrentTask.ToString())
                        && request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()] != null
                        ? request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()].ToString()
                        : string.Empty);
                // MaxValue and CurrValue are copied when present and sent as empty strings when
                // absent. For example, {MaxValue:10, CurrValue:4} is sent as it is, while {}
                // becomes two empty strings. A null request Progress throws here.
                statusModel.MessageHeader.Progress.Add(ECleanFiles.MaxValue.ToString(),
                    request.MessageHeader.Progress.ContainsKey(ECleanFiles.MaxValue.ToString())
                    ? request.MessageHeader.Progress[ECleanFiles.MaxValue.ToString()] : string.Empty);
                statusModel.MessageHeader.Progress.Add(ECleanFiles.CurrValue.ToString(),
                    request.MessageHeader.Progress.ContainsKey(ECleanFiles.CurrValue.ToString()) ?
                    request.MessageHeader.Progress[ECleanFiles.CurrValue.ToString()] : string.Empty);
            }


            // Both builders hand their finished model to the same HandlerUtility call for
            // delivery.
            HandlerUtility.CheckUIOpenAndSendResponse(statusModel);
        }
    }
}
