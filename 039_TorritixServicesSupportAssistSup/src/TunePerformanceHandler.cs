/*
 * Drives the tune-performance step of a diagnostic run by handling messages routed through the
 * workflow engine. Start runs the tune-performance scan factory, and Scan and Fix forward requests
 * to their target. The status and completion handlers relay progress to the UI, and the completion
 * handlers store results. Scan registers a progress timeout under MessageTrackerTimeOutKey.SRE,
 * the later handlers reset it, and early exits, error acks and FixComplete unregister it.
 * ScanComplete and FixComplete read the reported fixes from a JArray, save a TunePerformance
 * record with its detail rows, and call ResumeScan so the diagnostics run carries on. ScanComplete
 * also tells the factory to skip its next step when there is nothing to fix or auto scan does not
 * apply.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DataAccessLayer;
    using DiagnosticManager;
    using DomainModel;
    using Logger;
    using Unity;
    using Newtonsoft.Json.Linq;
    using PcDr.Info;
    using Persistence.Helpers;
    using SupportAssistUtilities.Utilities;
    using UtilityFiles;
    using WorkflowEngine;
    using WorkflowEngine.Handler;
    using ErrorCodeHandler;
    using ScanController;

    /// <summary>
    ///  TunePerformanceHandler class
    /// </summary>
    public class TunePerformanceHandler : IRequestHandler, IAckHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TunePerformanceHandler));
        /// <summary>
        /// Base names handed to HandlerUtility.SerializeMessageDetails: this one when a scan
        /// completes, the next one when a fix completes.
        /// </summary>
        private const string ScanTunePermanceFileName = "TunePerformanceScan";
        private const string FixTunePermanceFileName = "TunePerformanceFix";
        #region IRequestHandler Properties
        /// <summary>
        /// Gets or sets WorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets DataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets Entitlement
        /// </summary>
        [Dependency]
        public IEntitlementChecker Entitlement { get; set; }

        /// <summary>
        /// Gets or sets DiagnosticsManager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsManager { get; set; }

        /// <summary>
        /// Gets or sets HandlerUtilityHelper
        /// </summary>
        [Dependency]
        public IHandlerUtilityHelper HandlerUtilityHelper { get; set; }

        /// <summary>
        /// Holds the SRE progress timeout that these handlers share; Scan registers it, most
        /// incoming messages reset it, and the end-of-step paths unregister it.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }
        
        /// <summary>
        /// Gets or sets AppErrorHandler
        /// </summary>
       [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        #endregion

        #region IAckHandler Methods
        /// <summary>
        /// Acknowledgement
        /// </summary>
        /// <param name="request">Baemodel request</param>
        public void Ack(BaseModel request)
        {
            // Every ack first resets the progress timeout and records the request's job id, before
            // it is routed by error state and command.
            try
            {
                //reset eventwaiter time
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                DiagnosticsManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                // An ack carrying error details is reported to the UI through the fix-status path
                // whatever its command, and the timeout is dropped because the step will not
                // progress further.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    this.SendFixStatusToUi(request);
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    return;
                }
                // Only successful acks for SCAN, compared after ToUpper so case does not matter,
                // are relayed as scan status; other successful acks only reset the timer.
                if (request.MessageHeader.Command.ToUpper() == "SCAN")
                {
                    this.SendScanStatusToUi(request);
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed, so a malformed ack never reaches
                // AppErrorHandler.
                Logger.Error("Exception occurred in while processing Ack request", ex);
            }          
        }
        #endregion

        #region Start
        /// <summary>
        /// Start Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void Start(BaseModel request)
        {
            try
            {
                Logger.Info($"Request received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // The ack goes out asynchronously, and only when the sender asked for one, before
                // the scan factory is started.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }

                LaunchContext launchContext = HandlerUtility.GetLaunchContextFromModel(request);
                // Builds the scan information for the SRE flow from the request; the launch
                // context above is read from the same request.
                DiagnosticScanInformation diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.SREFlow, null);
                Logger.Info("TunePerformance started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: " + launchContext.ToString());
                // Runs the tune-performance factory; the "finished" log line is written only after
                // this call returns.
                DiagnosticsManager.StartAndRunScanFactory(ScanFactoryType.TunePerformanceFactory, launchContext, diagnosticScanInformation);
                Logger.Info("TunePerformance finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: " + launchContext.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing Start request for TunePerformance Handler. Details: " + exception.Message);
                // Start failures are reported under code 20011; the Scan, Fix and completion
                // handlers use 20012 instead.
                AppErrorHandler.HandleError("20011", true, exception);
            }
        }
        #endregion

        #region Scan
        /// <summary>
        /// Scan Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void Scan(BaseModel request)
        {
            try
            {
                // Registers the timeout with a value of 300 and
                // HandleTimeOutErrorForTunePerfomance as its callback before the request is sent,
                // so replies that call ResetProgress find an entry to reset.
                this.MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutErrorForTunePerfomance, 300);
                // Forwards the scan request as it arrived to its target client.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info("Request sent to Client: " + request.MetaData.Target + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing TunePerformance Scan request. Details: " + exception.Message);
                AppErrorHandler.HandleError("20012", true, exception);
            }
        }

        /// <summary>
        /// Invokes on timeout
        /// </summary>
        private void HandleTimeOutErrorForTunePerfomance()
        {
            // Timeout callback: reports code 20004 with an exception built here, because no real
            // exception exists when progress simply stops.
            AppErrorHandler.HandleError("20004", true, new Exception("Progress Timeout for Tune Performance"));
        }
        #endregion

        #region ScanStatus
        /// <summary>
        /// ScanStatus Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void ScanStatus(BaseModel request)
        {
            try
            {
                // Each progress message resets the timeout, sends an ack if one is requested, and
                // is relayed to the UI as scan status.
                Logger.Info($"TunePerformance scan progress received from client: {request.MetaData.Source} for {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");

                //reset eventwaiter time
                this.MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                this.SendScanStatusToUi(request);
                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while processing TunePerformance ScanStatus request. Details: " + exception.Message);
                // Failures here do not go to AppErrorHandler; they are recorded as a processing
                // error and trigger the failure callback instead.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.ProcessingErrors, "Error occurred while running TD scan");
            }

        }

        /// <summary>
        /// ScanComplete Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void ScanComplete(BaseModel request)
        {
            try
            {
                Logger.Info($"Tuneperformance scan complete received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // Resets rather than unregisters, because the timeout may still cover a fix step
                // that follows.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                this.SendScanStatusToUi(request);

                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);

                // The message must be a Dictionary<string, object> with a FixesAvailable entry; a
                // missing key or a value that is not a JArray throws, which lands in the catch
                // that marks the run failed and cancels it.
                object fixes = ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FixesAvailable.ToString()];
                // ElapsedTime falls back to 0 when the key is absent; ScanningID and LaunchContext
                // come from the diagnostics manager's current state, not from the message.
                TunePerformance tunePerformance = new TunePerformance
                {
                    ElapsedTime = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = Convert.ToString(UtilityFiles.ScanType.TunePerformanceScan),
                    ScanningID = DiagnosticsManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = Convert.ToString(ScanFinalResult.Success),
                    DIY = string.Empty,
                    LaunchContext = DiagnosticsManager.LaunchContext.ToString()
                };
                // Each array element becomes one detail row; for example {ID:"a1",
                // Description:"Temp", Count:3} gives ID "a1" and Count 3. A missing field yields a
                // null token, which Convert turns into an empty string or 0.
                List<TunePerformanceDetails> tunePerformanceDetailsList = ((JArray)fixes).Select(x => new TunePerformanceDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = Convert.ToInt64(x["Count"])
                }).ToList();

                // The summary and its details are saved before the branch below, so a scan record
                // exists even when the fix step is skipped.
                DataAccess.SaveTunePerformance(tunePerformance, tunePerformanceDetailsList);
                if (request.MessageDetails != null)
                {
                    // Raw message details are serialized only when the request carries them.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.TunePerformance, ScanTunePermanceFileName);
                }
                // Marks the tune-performance optimization as succeeded with status 7; the catch
                // sets 1002 and false instead.
                HandlerUtility.SetOptimizationResultStatus(7, true, EOptimizationType.TunePerformance);
                // The fix step is skipped when no fix rows came back or when
                // IsAutoScanEnabledOrNonScheduleScan is false. The timeout is dropped and a
                // scan-complete message for the fix UI status handler is sent.
                // SkipNextStepFromFactory is called before ResumeScan so that the resumed run does
                // not start the next step.
                if (tunePerformanceDetailsList.Count <= 0 || HandlerUtilityHelper.IsAutoScanEnabledOrNonScheduleScan() == false)
                {
                    Logger.Info("No fix available.");
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID, CommandTable.TunePerformanceFixUIStatusSREHandler.Command));
                    this.DiagnosticsManager.SkipNextStepFromFactory();
                    DiagnosticsManager.ResumeScan();
                }
                else
                {
                    // Otherwise the timeout stays registered and the factory continues with its
                    // next step.
                    DiagnosticsManager.ResumeScan();
                }
            }
            catch (Exception exception)
            {
                // On any failure the optimization is marked failed (1002, false). A
                // cancel-on-error message for the software scan handler is executed, and the error
                // is reported as 20012.
                HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.TunePerformance);
                Logger.Error("Error occurred in while processing ScanCompleted request. Details " + exception.Message);
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20012", true, exception);
            }
        }
        #endregion

        #region Fix
        /// <summary>
        /// Fix Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void Fix(BaseModel request)
        {
            try
            {
                this.MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                // When the service is not entitled, the fix is skipped the same way ScanComplete
                // skips it: a scan-complete message goes to the fix UI status handler, the timeout
                // is dropped and the run resumes.
                if (!Entitlement.IsServiceEntitled(StepType.TunePerformanceFixFlow, DiagnosticsManager.LaunchContext))
                {
                    Logger.Info("TunePerformance Fix is not entitled to run");
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID, CommandTable.TunePerformanceFixUIStatusSREHandler.Command));
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    DiagnosticsManager.ResumeScan();
                    return;
                }

                // Read up front, but used only when the run was launched from a schedule and the
                // feature is entitled.
                string autoUpgradeAppSetting = DataAccess.GetAppSettingValue(EAppSetting.AutoTuningOn);
                if (HandlerUtility.IsScheduleScanContext(DiagnosticsManager.LaunchContext) &&
                   DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.TunePerformance))
                {
                    // In a scheduled, entitled run the fix goes ahead only if AutoTuningOn parses
                    // as true; null, empty or "false" skips it. Text that Convert.ToBoolean cannot
                    // parse throws and is reported as 20012.
                    if (string.IsNullOrEmpty(autoUpgradeAppSetting) || !Convert.ToBoolean(autoUpgradeAppSetting))
                    {
                        WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID, CommandTable.TunePerformanceFixUIStatusSREHandler.Command));
                        MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                        DiagnosticsManager.ResumeScan();
                        return;
                    }
                }
                // In every other case the fix request is forwarded as it arrived, with the timeout
                // left registered.
                WorkflowEngineManager.SendResponse(request);

                Logger.Info($"Request inititated for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in while processing TunePerformance Fix request. Details: " + ex.Message);
                AppErrorHandler.HandleError("20012", true, ex);
            }

        }
        #endregion

        #region FixStatus
        /// <summary>
        /// FixStatus Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void FixStatus(BaseModel request)
        {
            try
            {
                // Mirrors ScanStatus: it resets the timeout, sends an ack if one is requested, and
                // relays the message through the fix-status path.
                Logger.Info($"Fix status progress received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                //reset eventwaiter time
                this.MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                this.SendFixStatusToUi(request);
                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in while processing TunePerformance FixStatus request. Details: " + ex.Message);
                // As in ScanStatus, failures raise a processing error through HandlerUtility
                // instead of AppErrorHandler.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.ProcessingErrors, "Error occurred while running TD scan");
            }
        }
        #endregion

        #region FixCompleted
        /// <summary>
        /// FixCompleted Request
        /// </summary>
        /// <param name="request">BaseMode request</param>
        public void FixComplete(BaseModel request)
        {
            try
            {
                // The timeout is unregistered first, so no late progress event can fire the
                // timeout callback while the completed fix is being saved.
                Logger.Info($"Fix complete progress received from client: {request.MetaData.Source} for : {request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                // As fix completed why cares for status progress events ?
                // to avoid any unwanted step to run in Fix wait state
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to client: {request.MetaData.Source} for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
                }
                this.SendFixStatusToUi(request);
                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                // The same parsing rules as ScanComplete apply, but fixes are read from the
                // FixesDone key and the record is saved with the TunePerformanceFix scan type.
                object fixes = ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FixesDone.ToString()];
                TunePerformance tunePerformance = new TunePerformance
                {
                    ElapsedTime = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = Convert.ToString(UtilityFiles.ScanType.TunePerformanceFix),
                    ScanningID = DiagnosticsManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = Convert.ToString(ScanFinalResult.Success),
                    DIY = string.Empty,
                    LaunchContext = DiagnosticsManager.LaunchContext.ToString()
                };

                List<TunePerformanceDetails> tunePerformanceDetailsList = ((JArray)fixes).Select(x => new TunePerformanceDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = Convert.ToInt64(x["Count"])
                }).ToList();

                DataAccess.SaveTunePerformance(tunePerformance, tunePerformanceDetailsList);

                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.TunePerformance, FixTunePermanceFileName);
                }
                // Sets the same success status (7) as ScanComplete, overwriting it after the fix.
                HandlerUtility.SetOptimizationResultStatus(7, true, EOptimizationType.TunePerformance);
                // Resumes the run; unlike ScanComplete, no step is skipped here.
                DiagnosticsManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // The failure handling matches ScanComplete: status 1002, a cancel-on-error
                // message, and error code 20012.
                HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.TunePerformance);
                Logger.Error("Error occurred in while processing TunePerformance FixComplete request. Details: " + exception.Message);
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20012", true, exception);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Send Scan Status to UI
        /// </summary>
        /// <param name="request">BaseModel</param>
        private void SendScanStatusToUi(BaseModel request)
        {
            // Messages without metadata or a header are dropped without sending anything to the
            // UI.
            if (request.MetaData == null || request.MessageHeader == null)
            {
                return;
            }
            // Builds an unacknowledged request from the SRE service to the UI service. It keeps
            // the sender's version and reuses its Progress, which must be a Dictionary or null.
            // Status is false exactly when error details are present.
            BaseModel responseToUi = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.LocalSupportAssistSREService,
                    Target = ClientSource.LocalSupportAssistUIService,
                    AckRequired = false,
                    MessageType = MessageType.Request,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.TunePerformanceScanUIStatusHandler.Command,
                    MessageID = CommandTable.TunePerformanceScanUIStatusHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails != null ? false : true,
                    Progress = (Dictionary<string, object>)request.MessageHeader.Progress,
                    Message = new Dictionary<string, object>()
                }
            };
            // On error the details are passed through and CurrentTask is set to the literal
            // "SCANERROR".
            if (request.MessageHeader.ErrorDetails != null)
            {
                responseToUi.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                responseToUi.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), "SCANERROR");
            }
            else
            {
                // Otherwise CurrentTask is copied as a string, or left empty when the key is
                // missing or null; for example a value of 5 becomes "5".
                responseToUi.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), ((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.CurrentTask.ToString()) && ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.CurrentTask.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.CurrentTask.ToString()].ToString() : string.Empty);
            }
            // ScanName is added in both branches, so the UI can tell which scan the status belongs
            // to.
            responseToUi.MessageHeader.Message.Add(ECleanFiles.ScanName.ToString(),"TunePerformance");
            HandlerUtility.CheckUIOpenAndSendResponse(responseToUi);
        }

        /// <summary>
        /// Send Fix Status to UI
        /// </summary>
        /// <param name="request">BaseModel</param>
        private void SendFixStatusToUi(BaseModel request)
        {
            if (request.MetaData == null || request.MessageHeader == null)
            {
                return;
            }
            // Unlike the scan version, this copies SequenceNumber and SessionSignature and starts
            // from an empty Progress dictionary instead of reusing the request's.
            BaseModel responseToUi = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = MessageType.Request,
                    Target = ClientSource.LocalSupportAssistUIService,
                    Source = ClientSource.LocalSupportAssistSREService,
                    Version = request.MetaData.Version,
                    SequenceNumber = request.MetaData.SequenceNumber,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.TunePerformanceFixUIStatusSREHandler.Command,
                    MessageID = CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails != null ? false : true,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };
            if (request.MessageHeader.ErrorDetails != null)
            {
                responseToUi.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                responseToUi.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), "SCANERROR");
            }
            else
            {
                // On success CurrentTask is copied, and MaxValue and CurrValue are copied from the
                // request's progress, each falling back to an empty string. For example {MaxValue:
                // 10} gives MaxValue 10 and CurrValue "". The error branch sends no progress
                // values.
                responseToUi.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), ((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.CurrentTask.ToString()) && ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.CurrentTask.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.CurrentTask.ToString()].ToString() : string.Empty);
                ((Dictionary<string, object>)responseToUi.MessageHeader.Progress).Add(ECleanFiles.MaxValue.ToString(), ((Dictionary<string, object>)request.MessageHeader.Progress).ContainsKey(ECleanFiles.MaxValue.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Progress)[ECleanFiles.MaxValue.ToString()] : string.Empty);
                ((Dictionary<string, object>)responseToUi.MessageHeader.Progress).Add(ECleanFiles.CurrValue.ToString(), ((Dictionary<string, object>)request.MessageHeader.Progress).ContainsKey(ECleanFiles.CurrValue.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Progress)[ECleanFiles.CurrValue.ToString()] : string.Empty);
            }
            // Both status paths deliver through CheckUIOpenAndSendResponse, not through
            // WorkflowEngineManager directly.
            HandlerUtility.CheckUIOpenAndSendResponse(responseToUi);
        }
        #endregion
    }
}
