/*
 * Runs the clean-files diagnostic step and relays its progress between the scanning client and the
 * UI. Start builds scan information and runs the clean-files scan factory. Scan registers a
 * progress timeout under the SRE tracker key and forwards the request. Each later status, complete
 * and ack callback resets that timeout or unregisters it. ScanComplete and FixComplete save the
 * reported items to the database and resume the shared DiagnosticsScanManager, while Fix may skip
 * the fix entirely depending on entitlement and an app setting. All handlers share the static
 * scan-manager state (launch context, current scanning ID), so they rely on Start having set it up
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Dependencies are property-injected by Unity, so they are null until the container builds the
    /// handler; a missing one surfaces as a NullReferenceException inside each method's try block.
    /// </summary>
    public class CleanFilesHandler : BaseHandler, IRequestHandler, IAckHandler
    {
        #region Variable Declarations

        /// <summary>
        /// To get class's name in logs
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CleanFilesHandler), "");

        /// <summary>
        /// Name passed to SerializeMessageDetails when ScanComplete carries message details;
        /// FixCleanFileName plays the same role for FixComplete.
        /// </summary>
        private const string ScanCleanFileName = "CleanFilesScan";

        private const string FixCleanFileName = "CleanFilesFix";
        #endregion

        #region Dependencies

        /// <summary>
        /// Used both to answer clients (acks, responses) and to run cancel-on-error messages from
        /// the catch blocks of ScanComplete and FixComplete.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IEntitlementChecker Entitlement { get; set; }

        [Dependency]
        public IHandlerUtilityHelper HandlerUtilityHelper { get; set; }

        /// <summary>
        /// Holds the single timeout registered under MessageTrackerTimeOutKey.SRE; Scan registers
        /// it, the progress callbacks reset it, and the completion or skip paths unregister it.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Function to Acknowledge CleanFIles
        /// </summary>
        /// <param name="request">The acknowledgement message</param>
        public void Ack(BaseModel request)
        {
            // The timeout is reset before anything else, so even an error ack counts as activity
            // and does not leave a timeout pending while the error is handled.
            try
            {
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // An error ack is shown to the UI through the fix-status path whatever the
                    // command was. The method then returns, so the current job ID is not updated
                    // for a failed ack.
                    SendFixStatusToUi(request);
                    AppErrorHandler.HandleError("20010", true, new Exception("Error received on Ack message."));
                    return;
                }
                //Intimate caller with CurrentScanningID created in handler,so that future callbacks can be matched accurately. 
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                // A null Command makes ToUpper throw, which the catch only logs. Acks for any
                // command other than SCAN update the job ID but send nothing to the UI.
                if (request.MessageHeader.Command.ToUpper() == "SCAN")
                {
                    //Ack with status indicates cfUI's Progress should be shown in UI
                    SendScanStatusToUi(request);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in while processing Ack request. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// Function to handle Start request from UI
        /// </summary>
        /// <param name="request">Start command request</param>
        public void Start(BaseModel request)
        {
            // The ack goes out asynchronously before the scan is built, so the client is answered
            // even if building the scan info later fails.
            try
            {
                Logger.Info(String.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                //Send Ack message to appropriate client
                if (request.MetaData.AckRequired)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(String.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // The launch context read from the request is what the scan factory receives.
                // Later handlers read it back through DiagnosticsScanManager.LaunchContext.
                LaunchContext launchContext = HandlerUtility.GetLaunchContextFromModel(request);
                DiagnosticScanInformation diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.CleanFilesScan, null);
                Logger.Info("CleanFiles scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: " + launchContext.ToString());
                // The "finished" log below is written once this call returns. Any exception from
                // building or running the factory goes to the catch and is reported with code
                // 20011.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.CleanFilesFactory, launchContext, diagnosticScanInformation);
                Logger.Info("CleanFiles scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: " + launchContext.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in while processing Start request for CleanFiles Handler. Details: " + ex.Message);
                AppErrorHandler.HandleError("20011", true, ex);
            }
        }

        /// <summary>
        /// Handles SRE handler for scan step
        /// </summary>
        /// <param name="request">SRE base model request</param>
        public void Scan(BaseModel request)
        {
            try
            {
                // The timeout is armed with a value of 300 before the request is forwarded, so a
                // client that never reports back still triggers HandleTimeOutMessage. Each later
                // ScanStatus, ScanComplete, FixStatus or Fix call pushes it back through
                // ResetProgress.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);

                // Send the request to the the appropriate end points
                WorkflowEngineManager.SendResponse(request);

                Logger.Info("Request sent to Client: " + request.MetaData.Target + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in while processing CleanFiles Scan request. Details: " + ex.Message);
                AppErrorHandler.HandleError("20010", true, ex);
            }
        }

        /// <summary>
        /// Function to handle Fix request from UI
        /// </summary>
        /// <param name="request">Start command request</param>
        public void Fix(BaseModel request)
        {
            try
            {
                // Arriving at Fix counts as progress, so the timeout left armed by ScanComplete is
                // reset here rather than registered again.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);


                //Skip fix flow
                if (!this.Entitlement.IsServiceEntitled(StepType.CleanFilesFixFlow, DiagnosticsScanManager.LaunchContext))
                {
                    Logger.Info("CleanFiles Fix is not entitled to run");
                    // When the fix is not entitled, the UI gets a scan-complete message under the
                    // fix UI status command. The timeout is then dropped and the scan manager
                    // resumed, so the workflow moves on without sending the fix request.
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.CleanFilesFixUIStatusSREHandler.MessageID, CommandTable.CleanFilesFixUIStatusSREHandler.Command));
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    DiagnosticsScanManager.ResumeScan();
                    return;

                }

                // The setting is read in every context but only consulted for scheduled launches
                // where the diagnostic feature is available. Other launches go straight to sending
                // the fix request.
                string isFixEnabled = DataAccess.GetAppSettingValue(EAppSetting.CleanFilesFixEnabled);
                if (HandlerUtility.IsScheduleScanContext(DiagnosticsScanManager.LaunchContext) && DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.DiagnosticFeature))
                {
                    //Cleanup is not enabled by default. This should be enabled manually in app settings.
                    if (string.IsNullOrEmpty(isFixEnabled) || !Convert.ToBoolean(isFixEnabled))
                    {
                        // Takes the same skip path as the entitlement check when the setting is
                        // empty or false. Convert.ToBoolean accepts "True" or "false" (any case),
                        // but a value such as "1" throws FormatException, which reaches the catch
                        // and reports status 1002 for Cleanup.
                        WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.CleanFilesFixUIStatusSREHandler.MessageID, CommandTable.CleanFilesFixUIStatusSREHandler.Command));
                        MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                        DiagnosticsScanManager.ResumeScan();
                        return;
                    }
                }
                // Only reached when the fix is entitled and either the context is not scheduled or
                // the setting is true; the timeout stays registered for the coming FixStatus
                // messages.
                WorkflowEngineManager.SendResponse(request);

                Logger.Info("Request inititated for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                //Update previous scan results to DB when fix initiation fails.
                HandlerUtility.SetOptimizationResultStatus(1002, true, EOptimizationType.Cleanup);
                Logger.Error("Error occurred in while processing CleanFiles Fix request. Details: " + ex.Message);
                AppErrorHandler.HandleError("20010", true, ex);
            }
        }

        /// <summary>
        /// Function responsible to process CleanFile ScanStatus request
        /// </summary>
        /// <param name="request">CleanFile ScanStatus request</param>
        public void ScanStatus(BaseModel request)
        {
            try
            {
                // Every progress message keeps the SRE timeout alive and is forwarded to the UI as
                // a scan status. An ack is sent back first when the client requests one.
                Logger.Info(String.Format("CleanFiles scan progress received from client: {0} for {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                //reset timeout
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                //Return Back Ack message to client
                if (request.MetaData.AckRequired)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(String.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                //Send message to UI
                SendScanStatusToUi(request);
                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing CleanFiles ScanStatus request. Details: " + ex.Message);
                // Unlike the other handlers, a failure here is reported through the scan-failure
                // callback rather than AppErrorHandler, and the timeout is left as it was.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.FlowLauncherEngineScanError, "Error occurred while running TD scan");
            }
        }

        /// <summary>
        /// Function responsible to process CleanFile scancomplete request
        /// </summary>
        /// <param name="request">CleanFile scancomplete request</param>
        public void ScanComplete(BaseModel request)
        {
            try
            {
                // Completion is handled in a fixed order: ack, UI update, database save, optional
                // message-detail serialization, result status, and finally either skipping the fix
                // step or resuming into it.
                Logger.Info(String.Format("CleanFiles scan complete received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                //reset timeout
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                //Return Back Ack message to client
                if (request.MetaData.AckRequired)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(String.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                //Send message to UI
                SendScanStatusToUi(request);
                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);

                //Save the results in db
                JArray fixesAvailable = (JArray)request.MessageHeader.Message[ECleanFiles.FixesAvailable.ToString()];
                // ElapsedTime falls back to 0 when the key is absent. A FixesAvailable key that is
                // missing or not a JSON array raises an exception, which the catch turns into
                // status 1002, a cancel message and an error.
                CleanFile cleanFile = new CleanFile
                {
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Scan.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.NonCompliant.ToString(),
                    DIY = string.Empty,
                    LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                };

                // Each array entry becomes one detail row. Missing ID or Description become empty
                // strings, and missing Size or Count become 0. For example, {"ID":"a","Size":120}
                // gives ID "a", Size 120, Count 0, Description "". A Size outside the Int32 range
                // makes the conversion throw.
                List<CleanFileDetails> cleanFileDetailsList = fixesAvailable.Select(x => new CleanFileDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Size = x["Size"] == null ? 0 : Convert.ToInt32(x["Size"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = x["Count"] == null ? 0 : Convert.ToInt32(x["Count"])
                }).ToList();

                //Save to DB
                DataAccess.SaveCleanFile(cleanFile, cleanFileDetailsList);

                // Message details are serialized only when the client sent them, under the scan
                // file name rather than the fix one.
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.CleanFiles, ScanCleanFileName);
                }

                //Report Scan result status, which is successful here.                
                HandlerUtility.SetOptimizationResultStatus(6, true, EOptimizationType.Cleanup);

                //If cleanable files are not found in the scan, then TD should be unregistered and sre should return to UI
                if (cleanFileDetailsList.Count <= 0 || !HandlerUtilityHelper.IsAutoScanEnabledOrNonScheduleScan())
                {
                    // This path runs when the scan found nothing to clean or the helper's
                    // auto-scan check returns false. The timeout is unregistered and the UI told
                    // the fix is complete. SkipNextStepFromFactory is called before ResumeScan so
                    // the following fix step is not run.
                    Logger.Info("No fix available for clean files.");
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.CleanFilesFixUIStatusSREHandler.MessageID, CommandTable.CleanFilesFixUIStatusSREHandler.Command));
                    DiagnosticsScanManager.SkipNextStepFromFactory();
                    DiagnosticsScanManager.ResumeScan();
                    return;
                }

                //Send Scan complete status to flow launcher, so that UI and CCU can be informed
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                //Update previous scan reports to DB when scan fails.
                HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.Cleanup);
                Logger.Error("Error occurred in while processing ScanCompleted request. Details " + ex.Message);
                // The cancel message is built from the SoftwareScanHanlder command table entry and
                // executed through the workflow engine before the error is raised.
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20010", true, ex);
            }
        }

        /// <summary>
        /// Function responsible to process CleanFile FixStatus request
        /// </summary>
        /// <param name="request">CleanFile FixStatus request</param>
        public void FixStatus(BaseModel request)
        {
            try
            {
                // Mirrors ScanStatus but forwards through SendFixStatusToUi, which also copies the
                // MaxValue and CurrValue progress fields.
                Logger.Info(String.Format("Fix status progress received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                //reset timeout
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                //Return Back Ack message to client
                if (request.MetaData.AckRequired)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(String.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                //Send message to UI
                SendFixStatusToUi(request);
                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred in while processing CleanFiles FixStatus request. Details: " + ex.Message);
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.FlowLauncherEngineScanError, "Error occurred while running TD scan");
            }
        }

        /// <summary>
        /// Function responsible to process CleanFile FixComplete request
        /// </summary>
        /// <param name="request">CleanFile FixComplete request</param>
        public void FixComplete(BaseModel request)
        {
            try
            {
                Logger.Info(String.Format("Fix complete progress received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                // The timeout is unregistered first because this is the last message of the fix.
                // An exception later in the method therefore cannot leave a timeout that would
                // fire afterwards.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                //Return Back Ack message to client
                if (request.MetaData.AckRequired)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(String.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                //Send message to UI
                SendFixStatusToUi(request);
                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);

                //Save the results in db
                JArray fixesDone = (JArray)request.MessageHeader.Message[ECleanFiles.FixesDone.ToString()];
                // Saved like the scan result, but marked as a Fix run with Compliant status. The
                // FixesDone array replaces FixesAvailable and follows the same null and cast
                // rules.
                CleanFile cleanFile = new CleanFile
                {
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Fix.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Compliant.ToString(),
                    DIY = string.Empty,
                    LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                };

                // Uses the same mapping and defaults as ScanComplete: missing Size or Count give
                // 0, and missing ID or Description give an empty string.
                List<CleanFileDetails> cleanFileDetailsList = fixesDone.Select(x => new CleanFileDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Size = x["Size"] == null ? 0 : Convert.ToInt32(x["Size"]),
                    Description = Convert.ToString(x["Description"]),
                    Count = x["Count"] == null ? 0 : Convert.ToInt32(x["Count"])
                }).ToList();

                //Save to DB
                DataAccess.SaveCleanFile(cleanFile, cleanFileDetailsList);

                if (request.MessageDetails != null)
                {
                    // Fix details are stored under FixCleanFileName so they do not overwrite the
                    // scan's serialized details.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.CleanFiles, FixCleanFileName);
                }

                //Report fix result status, which is successful here.                
                HandlerUtility.SetOptimizationResultStatus(6, true, EOptimizationType.Cleanup);

                // No skip is requested here; the scan manager simply continues with whatever step
                // follows the fix.
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                //Update previous scan report to DB when fix fails.
                HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.Cleanup);
                Logger.Error("Error occurred in while processing CleanFiles FixComplete request. Details: " + ex.Message);
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20010", true, ex);
            }
        }

        /// <summary>
        /// Throws error when timeout occurs
        /// </summary>
        private void HandleTimeOutMessage()
        {
            // Called by MessageTracker when no ResetProgress arrives within the window registered
            // in Scan, and reported with code 20004.
            AppErrorHandler.HandleError("20004", true, new Exception("Progress Timeout for Clean Files"));
        }

        /// <summary>
        /// Creates message for CleanFile's Scanstatus & forwards it to UI
        /// </summary>
        /// <param name="request"></param>
        private void SendScanStatusToUi(BaseModel request)
        {
            // Without MetaData or MessageHeader the UI receives nothing and no error is raised, so
            // the caller's flow continues silently.
            if (null == request.MetaData || null == request.MessageHeader)
            {
                return;
            }

            // Sequence number, version and session signature are copied from the request so the UI
            // can match the update to the client message. Progress is passed through as the
            // request's own object, and Status is true only when no ErrorDetails came in.
            BaseModel model = new BaseModel
            {
                MetaData = new MetaData
                {
                    SequenceNumber = request.MetaData.SequenceNumber,
                    Source = ClientSource.SRE,
                    Target = ClientSource.UI,
                    AckRequired = false,
                    MessageType = MessageType.RESPONSE,
                    Version = request.MetaData.Version,
                    SessionSignature = request.MetaData.SessionSignature,
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.CleanFilesScanUIStatusHandler.Command,
                    MessageID = CommandTable.CleanFilesScanUIStatusHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = request.MessageHeader.Progress,        // Pass request's progress to response directly
                    Message = new Dictionary<string, object>(),
                },
            };

            // Handle scan error case
            if (request.MessageHeader.ErrorDetails != null)
            {
                model.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                // On error, the error details are attached and CurrentTask is replaced with the
                // SCANERROR marker instead of the client's task text.
                model.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), "SCANERROR");
            }
            else
            {
                // CurrentTask is copied as a string and becomes empty when the key is missing or
                // null. A null Message dictionary on the request would throw here, which lands in
                // the caller's catch.
                model.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), request.MessageHeader.Message.ContainsKey(ECleanFiles.CurrentTask.ToString()) && request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()] != null ? request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()].ToString() : string.Empty);
            }

            // ScanName is added in both the success and error cases, after CurrentTask.
            model.MessageHeader.Message.Add(ECleanFiles.ScanName.ToString(), "CleanFiles");
            // Whether the response is actually delivered depends on HandlerUtility finding the UI
            // open.
            HandlerUtility.CheckUIOpenAndSendResponse(model);
        }

        /// <summary>
        /// Creates message for CF's FixStatus & forwards it to UI
        /// </summary>
        /// <param name="request"></param>
        private void SendFixStatusToUi(BaseModel request)
        {
            if (null == request.MetaData || null == request.MessageHeader)
            {
                return;
            }

            // Unlike the scan variant, Progress starts as a new dictionary. Only the two known
            // counters are copied into it later, and other progress keys from the client are
            // dropped.
            BaseModel model = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = MessageType.RESPONSE,
                    Target = ClientSource.UI,
                    Source = ClientSource.SRE,
                    Version = request.MetaData.Version,
                    SequenceNumber = request.MetaData.SequenceNumber,
                    SessionSignature = request.MetaData.SessionSignature,
                },
                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.CleanFilesFixUIStatusSREHandler.Command,
                    MessageID = CommandTable.CleanFilesFixUIStatusSREHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>(),
                },
            };

            //Handle fix error case
            if (request.MessageHeader.ErrorDetails != null)
            {
                model.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                model.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), "SCANERROR");
                // The error response is sent with an empty Progress and without the counters, and
                // the method returns before the success-path fields are added.
                HandlerUtility.CheckUIOpenAndSendResponse(model);
                return;
            }

            model.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), request.MessageHeader.Message.ContainsKey(ECleanFiles.CurrentTask.ToString()) && request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()] != null ? request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()].ToString() : string.Empty);
            // Each counter is copied when present and otherwise set to an empty string. For
            // example, a request Progress of {MaxValue:10} yields MaxValue 10 and CurrValue "".
            model.MessageHeader.Progress.Add(ECleanFiles.MaxValue.ToString(), request.MessageHeader.Progress.ContainsKey(ECleanFiles.MaxValue.ToString()) ? request.MessageHeader.Progress[ECleanFiles.MaxValue.ToString()] : string.Empty);
            model.MessageHeader.Progress.Add(ECleanFiles.CurrValue.ToString(), request.MessageHeader.Progress.ContainsKey(ECleanFiles.CurrValue.ToString()) ? request.MessageHeader.Progress[ECleanFiles.CurrValue.ToString()] : string.Empty);

            // Sent through the same UI-open check as the scan status, so the update is dropped
            // when the UI is not open.
            HandlerUtility.CheckUIOpenAndSendResponse(model);
        }

        #endregion
    }
}
