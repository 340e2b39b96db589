/*
 * Runs the hardware-test exchange between the UI and PcDr and reports its progress and results.
 * Start acknowledges the request and launches the HardwareTestFactory scan. RunDiags registers a
 * progress timeout and sends PcDr one request picked by scan flow type: a BSOD request, the first
 * queued script, or the default hardware-test message. RunDiagsProgress takes each progress
 * update, forwards a rescaled copy to the UI and, at 100, saves results, drops the finished
 * script, then starts the next one or finishes the flow. Steps share state through
 * DiagnosticsScanManager's TriggerScanInfo (script list, results, alert status) and
 * ScanningInfo.BaseInfo (cancel flag), and through the RunDiags timeout in MessageTracker, which
 * progress and acks reset and completion or errors unregister.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// Serves both request messages (Start, RunDiags, RunDiagsProgress,
    /// SendForceEnumeratedRestultToUI) and acknowledgements (Ack) for the hardware-test flow. Its
    /// public methods catch their own exceptions and report them through AppErrorHandler, logging,
    /// or ResponseHelper.HandleError, so a faulty message does not escape to the caller.
    /// </summary>
    public class HardwareTestHandler : BaseHandler, IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Result file location kept on the instance between progress messages: set from
        /// SaveResultFileInfo after each finished script, or from the offline logs path. It is then
        /// passed to HandleFinalESupportResponse when the eSupport flow ends.
        /// </summary>
        private string fullResultLocation = string.Empty;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareTestHandler));

        /// <summary>
        /// Gets or sets property to call SupportAssistAlertProcessor instance using Dependancy Injection
        /// </summary>
        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor
        {
            // The Unity container fills this and the other [Dependency] properties through
            // property injection when it builds the handler. The methods below use them without
            // null checks, so the handler must come from the container.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets property to call DiagnosticDataReader instance using Dependancy Injection
        /// </summary>
        [Dependency]
        public IDiagnosticDataReader DiagnosticDataReader { get; set; }

        /// <summary>
        /// Gets or sets property to call IHandlerUtilityWrapper instance using Dependancy Injection
        /// </summary>
        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }

        /// <summary>
        /// Gets or sets property to call ResponseHelper instance using Dependancy Injection
        /// </summary>
        [Dependency]
        public IHardwareScanResponseHelper ResponseHelper { get; set; }

        /// <summary>
        /// Gets or sets property to call MessageTracker instance using Dependancy Injection
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        #region Methods

        /// <summary>
        /// Method to process Ack Request
        /// </summary>
        /// <param name="request">BaseModel request</param>
        public void Ack(BaseModel request)
        {
            try
            {
                // Resetting the RunDiags timeout first makes any acknowledgement from PcDr count
                // as activity, so the timeout registered in RunDiags does not fire while PcDr is
                // still answering.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.RunDiags);
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                PcDrErrorDetails pcdrError = null;
                // Both header fields are lowercased before the match, so MessageID "HardwareTest"
                // with Command "RunDiags" gives "hardwaretest-rundiags" and matches in any casing.
                if (string.Format("{0}-{1}", request.MessageHeader.MessageID.ToLower(), request.MessageHeader.Command.ToLower()).Equals("hardwaretest-rundiags"))
                {
                    if (request.MessageHeader.ErrorDetails != null)
                    {
                        // Only an errored RunDiags ack during a DDV scan gets here. The scan is
                        // resumed and the DDV flow continued with null and an empty string, so DDV
                        // processing goes on without waiting for progress that will not come.
                        if (DiagnosticsScanManager.CurrentScanFlowType == DiagnosticFlowType.DdvScan)
                        {
                            DiagnosticsScanManager.ResumeScan();
                            SupportAssistAlertProcessor.ProceedDdvFlow(null, string.Empty);
                        }
                    }
                }

                if (request.MessageHeader.ErrorDetails != null)
                {
                    // Error details are read for every ack, not only RunDiags. Their text form is
                    // parsed as JSON into PcDrErrorDetails.
                    pcdrError = JsonConvert.DeserializeObject<PcDrErrorDetails>(request.MessageHeader.ErrorDetails.ToString());
                }

                // Error number 20010, which the log calls a sequence-synchronization error, ends
                // the PcDr session and sends the UI to the error page. The timeout is unregistered
                // so it cannot raise a second error afterwards.
                if (pcdrError != null && pcdrError.ErrorNumber == 20010)
                {
                    Logger.Error(string.Format("Sequence no synchronized error occured with PcDr: {0}", pcdrError.Description));
                    DiagnosticsScanManager.TerminatePcDrSessionOnError();
                    DiagnosticsScanManager.RedirectToErrorPage();
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
                }
            }
            catch (Exception ex)
            {
                // Any failure above, such as a missing header field, is logged. The RunDiags
                // timeout is then unregistered so no timeout error follows the failed ack.
                Logger.Error("Exception occurred in while processing Ack request. Details: " + ex.Message);
                this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
            }
        }

        /// <summary>
        /// Method to process Request Start
        /// </summary>
        /// <param name="request">BaseModel request</param>
        public void Start(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request message received for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                // An acknowledgement goes back only for Request messages that ask for one. Other
                // message types are processed without replying.
                if (request.MetaData.MessageType == MessageType.Request && request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                LaunchContext launchContext = HandlerUtility.GetLaunchContextFromModel(request);
                Logger.Info(string.Format("Hardware-Test started for Message: {0} and Command: {1}, LaunchContext: {2}", request.MessageHeader.MessageID, request.MessageHeader.Command, launchContext.ToString()));
                // Scan information is built with the Default flow type and no third argument.
                // Together with the launch context from the request, it starts the
                // HardwareTestFactory scan, which later leads to RunDiags.
                DiagnosticScanInformation triggerScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Default, null);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.HardwareTestFactory, launchContext, triggerScanInformation);
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleError("10011", true, ex);
            }
        }

        /// <summary>
        /// Sends request to PCDr to get system enumeration information
        /// </summary>
        /// <param name="request">the message <see cref="BaseModel"/></param>
        public void RunDiags(BaseModel request)
        {
            try
            {
                // The launch context comes from the scan manager state set up at Start, not from
                // this request.
                LaunchContext launchContext = this.DiagnosticsScanManager.LaunchContext;
                Logger.Info(string.Format("Hardware-Test started for Message: {0} and Command: {1}, LaunchContext: {2}", request.MessageHeader.MessageID, request.MessageHeader.Command, launchContext));

                // Registers TimeoutExceptionForRunDiags under the RunDiags key with the value
                // 1200. Ack and RunDiagsProgress reset it on each message, and completion, PcDr
                // errors and fatal acks unregister it.
                MessageTracker.Register(MessageTrackerTimeOutKey.RunDiags, TimeoutExceptionForRunDiags, 1200);

                switch (DiagnosticsScanManager.CurrentScanFlowType)
                {
                    // The BSOD flow always sends the BSOD request, whatever is in the script list.
                    case DiagnosticFlowType.BsodScan:
                        WFEManager.SendResponse(ResponseHelper.GetBsodRequestMessageForPcdr());
                        break;

                    case DiagnosticFlowType.Esupport:
                    case DiagnosticFlowType.TtkScan:
                    case DiagnosticFlowType.DdvScan:
                        // Only the head of the script list is sent now. After it finishes,
                        // RunDiagsProgress removes it and starts the next through
                        // HandleMultipleScriptsExecution. With an empty list nothing is sent to
                        // PcDr, although the timeout is already registered.
                        List<string> scriptList = DiagnosticsScanManager.TriggerScanInfo.ScriptList;
                        if (scriptList.Any())
                        {
                            // A leading "bsod" entry gets the BSOD request only in the Esupport
                            // flow, and it is taken off the list right away. In TtkScan or DdvScan
                            // the same entry would go to PcDr as a script name.
                            if (scriptList.First() == "bsod" && DiagnosticsScanManager.CurrentScanFlowType == DiagnosticFlowType.Esupport)
                            {
                                WFEManager.SendResponse(ResponseHelper.GetBsodRequestMessageForPcdr());
                                DiagnosticsScanManager.TriggerScanInfo.ScriptList.RemoveAt(0);
                            }
                            else
                            {
                                RunPcDrScript(scriptList.First());
                            }
                        }

                        break;

                    default:
                        // Any other flow, such as Default or DeviceCheck, gets the hardware-test
                        // message built from the incoming request.
                        WFEManager.SendResponse(ResponseHelper.GetHardwareTestMessage(request));
                        break;
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleError("10010", true, ex);
            }
        }

        private void TimeoutExceptionForRunDiags()
        {
            // Called by MessageTracker when no progress arrives in time. It reports error "10006"
            // with a built exception, since no real exception exists.
            AppErrorHandler.HandleError("10006", true, new Exception("Progress Timeout for PCDR"));
        }

        /// <summary>
        /// Method to invoke TriggerPcDrEnumeration method in supportassist utiliy class to trigger PcDrEnumeration
        /// </summary>
        /// <param name="request">BaseModel request</param>
        public void RunDiagsProgress(BaseModel request)
        {
            // Declared outside the try block so the catch can still tell whether the failing
            // message carried the 100 value.
            string progressValue = string.Empty;

            try
            {
                // Each progress message resets the RunDiags timeout before anything else, so even
                // a message that is dropped below counts as activity.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.RunDiags);
                if (request.MetaData.MessageType == MessageType.Request && request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                IBaseScnFlowInfo flowInfo = DiagnosticsScanManager.ScanningInfo.BaseInfo;
                DiagnosticScanInformation triggerScanInfo = DiagnosticsScanManager.TriggerScanInfo;
                // Without trigger scan info there is nothing to update. The message is dropped
                // after the ack, and the timeout stays registered.
                if (triggerScanInfo == null)
                {
                    Logger.Info("Diagnostic Info is null");
                    return;
                }

                // A message without CurrValue is ignored. It cannot be placed on the progress
                // scale.
                progressValue = ResponseHelper.GetProgressValue(request, ESysInfoStatus.CurrValue.ToString());
                if (string.IsNullOrEmpty(progressValue))
                {
                    //// case when we received progress data with missing values
                    return;
                }

                Logger.Info("Run Diags Progress received. Progress : " + progressValue);
                // MaxValue is required too. A message carrying only CurrValue is dropped here
                // before any UI response is sent.
                if (string.IsNullOrEmpty(ResponseHelper.GetProgressValue(request, ESysInfoStatus.MaxValue.ToString())))
                {
                    return;
                }

                // handling pcdr errors
                if (ResponseHelper.HasScanError(request))
                {
                    // A scan error reported by PcDr ends the wait for progress. HandleError is
                    // told whether the error came with the final 100 value.
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
                    bool isScanCompleted = progressValue == "100";
                    ResponseHelper.HandleError(isScanCompleted);
                    return;
                }

                // Sends the rescaled progress to the UI (except in DDV) and returns the parsed
                // running information. At 100 it also runs Handle100PctResponse, which can set
                // AlertFlowStatus and the cancel flag read below, so it must run before the
                // completion branch.
                DiagsRunningInformation runDiagsResult = ProcessRunDiagsProgressMessage(request);

                //// Check the flow type and handle accordingly
                if (progressValue.Equals("100"))
                {
                    Logger.Info("Received 100/100 progress from PcDr");
                    // The timeout is unregistered before saving, so slow result saving cannot
                    // raise a timeout error.
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
                    ResponseHelper.SaveHardwareTestResult(request);
                    HandlerUtility.SerializeHarwareMessageDetails(request);

                    if (!string.IsNullOrEmpty(runDiagsResult.Scripts.FullResultsLocation))
                    {
                        // Each finished script adds its own results path, so ResultsPath ends with
                        // one entry per script that reported a location.
                        triggerScanInfo.ResultsPath.Add(runDiagsResult.Scripts.FullResultsLocation);
                    }
                  
                    if (triggerScanInfo != null)
                    {
                        if (triggerScanInfo.ScriptList != null)
                        {
                            if (triggerScanInfo.ScriptList.Count > 0)
                            {
                                // Removes the head entry, the script RunDiags or the
                                // multiple-script handler sent last. This keeps the list to the
                                // scripts still waiting.
                                triggerScanInfo.ScriptList.RemoveAt(0);
                            }

                            // Updated after every script, so the final eSupport response gets the
                            // location saved for the last completed script.
                            fullResultLocation = ResponseHelper.SaveResultFileInfo(runDiagsResult);
                            Logger.Debug("first script is executed.");
                            // The next script starts only when scripts remain and the cancel flag
                            // is clear. Setting IsCancelClicked stops the remaining scripts after
                            // the current one.
                            if (triggerScanInfo.ScriptList.Any() && !flowInfo.IsCancelClicked)
                            {
                                Logger.Info("More than one script is available so runing the next script");
                                ResponseHelper.HandleMultipleScriptsExecution();
                            }
                            else
                            {
                                // Handling Prepare final result 
                                if (triggerScanInfo.DiagnosticFlowType.ToString().ToLower().Contains("esupport"))
                                {
                                    if (!triggerScanInfo.ScriptList.Any() || flowInfo.IsCancelClicked)
                                    {
                                        ResponseHelper.HandleFinalESupportResponse(fullResultLocation);
                                    }
                                }

                                // Non-DDV flows resume the scan here. The DDV flow hands over to
                                // ProcessDDVFlow instead.
                                if (triggerScanInfo.DiagnosticFlowType != DiagnosticFlowType.DdvScan)
                                {
                                    // if LC is Run All setting so far to false
                                    if (DiagnosticsScanManager.LaunchContext.Equals(LaunchContext.RunAllDiags) && flowInfo.IsCancelClicked && DiagnosticsScanManager.TriggerScanInfo.AlertFlowStatus != null && !DiagnosticsScanManager.TriggerScanInfo.AlertFlowStatus.IsSuccess)
                                    {
                                        flowInfo.IsCancelClicked = false;
                                    }

                                    // AlertFlowStatus was set during this same message by
                                    // CheckforHardwareFailuare, which runs inside
                                    // ProcessRunDiagsProgressMessage.
                                    AlertFlowStatus alertFlowStatus = DiagnosticsScanManager.TriggerScanInfo.AlertFlowStatus;
                                    // For a scheduled scan whose remediation points to a hardware
                                    // information page, the cancel flag is set, the scan resumed
                                    // and the UI sent to that page. The return skips the second
                                    // ResumeScan below.
                                    if (DiagnosticsScanManager.LaunchContext == LaunchContext.Schedule && alertFlowStatus != null)
                                    {
                                        if (alertFlowStatus.Page == EPage.HardwareCachedInformation || alertFlowStatus.Page == EPage.HardwareInformation)
                                        {
                                            flowInfo.IsCancelClicked = true;
                                            DiagnosticsScanManager.ResumeScan();
                                            RedirectToUIPage(alertFlowStatus.Page);
                                            Logger.Info(string.Format("Redirecting to the {0}", alertFlowStatus.Page));
                                            return;
                                        }
                                    }

                                    // Reached by every other non-DDV completion, including a
                                    // scheduled scan with no alert status.
                                    DiagnosticsScanManager.ResumeScan();
                                }
                                else
                                {
                                    ResponseHelper.ProcessDDVFlow();
                                }
                            }
                        }
                    }
                    else
                    {
                        //saving the result at prescribed location
                        if (flowInfo.DiagLog != null)
                        {
                            // The report path is the offline logs setting plus a fixed relative
                            // part. A setting of C:\Logs gives
                            // C:\Logs\reports\MultipleIndividualScanResult.xml, where the scan's
                            // DiagLog is written.
                            fullResultLocation =
                              DataAccess.GetAppSettingValue(EAppSetting.EAS_OfflineLogsXMLPath) + "\\reports\\MultipleIndividualScanResult.xml";
                            DiagnosticDataReader.WriteDiagnostic(fullResultLocation, DiagnosticsScanManager.ScanningInfo.BaseInfo.DiagLog);
                        }

                        // Uses the application-wide eSupport flag, not the trigger flow type,
                        // because no trigger information is available on this path.
                        if (ApplicationConstant.IsESupportFlow)
                        {
                            ResponseHelper.HandleFinalESupportResponse(fullResultLocation);
                        }

                        DiagnosticsScanManager.ResumeScan();
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses the raw value read before the failure. If the exception came before
                // CurrValue was read, progressValue is still empty, so only HandleError(false,
                // true) runs and no app error "10010" is raised.
                bool isScanCompleted = progressValue == "100";

                ResponseHelper.HandleError(isScanCompleted, true);

                if (isScanCompleted)
                {
                    AppErrorHandler.HandleError("10010", true, ex);
                }
            }
        }

        /// <summary>
        /// Method to process SendForceEnumeratedRestultToUI
        /// </summary>
        /// <param name="request">BaseModel request</param>
        public void SendForceEnumeratedRestultToUI(BaseModel request)
        {
            try
            {
                // Merges the enumeration data held by the scan manager into one category list. It
                // then builds the UI enumeration response, using WFEManager, and sends it.
                PcdrUtilityHelper utility = new PcdrUtilityHelper();
                var combinedCategoryList = utility.GetCombinedEnumerationInformation(DiagnosticsScanManager);
                WFEManager.SendResponse(utility.ConstructEnumerationResponse(combinedCategoryList, this.WFEManager));
                Logger.Info("Force enumerated message send to UI");
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleError("10004", true, ex);
            }
        }

        private void Handle100PctResponse(ref BaseModel response, ref DiagsRunningInformation diagRunningInfo)
        {
            try
            {
                // The latest results path is saved only when the info, its Scripts and a non-empty
                // FullResultsLocation are all present.
                if (diagRunningInfo != null && diagRunningInfo.Scripts != null && !string.IsNullOrEmpty(diagRunningInfo.Scripts.FullResultsLocation))
                {
                    Logger.Info(string.Format("Saving value for EAppSetting.LatestDiagsInfoFilePath. FullResultsLocation is {0}", diagRunningInfo.Scripts.FullResultsLocation));
                    DataAccess.SaveAppSettingValue(EAppSetting.LatestDiagsInfoFilePath, diagRunningInfo.Scripts.FullResultsLocation, false);
                }
                else
                {
                    Logger.Info(string.Format("EAppSetting.LatestDiagsInfoFilePath value not saved"));
                }

                if (DiagnosticsScanManager.TriggerScanInfo != null)
                {
                    // Esupport and TtkScan build their own completion content and return early, so
                    // they never reach the hardware-failure check below.
                    if (DiagnosticsScanManager.CurrentScanFlowType == DiagnosticFlowType.Esupport
                        || DiagnosticsScanManager.CurrentScanFlowType == DiagnosticFlowType.TtkScan)
                    {
                        Logger.Info("Diag Result flow : Esupport IndividualScan or TTK");
                        DiagnosticScanInformation triggerScanInfo = DiagnosticsScanManager.TriggerScanInfo;

                        // More than one entry left in the list means more scripts will run. The UI
                        // then gets the test name and running-device info rather than a final
                        // result.
                        if (triggerScanInfo.ScriptList != null && triggerScanInfo.ScriptList.Count > 1)
                        {
                            if (diagRunningInfo.TestsCompleted != null
                            && diagRunningInfo.TestsCompleted.Count > 0
                            && diagRunningInfo.TestsCompleted[0].Tests != null
                            && diagRunningInfo.TestsCompleted[0].Tests.Count > 0)
                            {
                                response.MessageHeader.Message.Add(ERunDiagsProgress.CurrentTask.ToString(), diagRunningInfo.TestsCompleted[0].Tests[0].Name);
                                response.MessageHeader.Message.Add(ERunDiagsProgress.TestsRunning.ToString(), ResponseHelper.GetCurrentRunningDeviceTestInfo(diagRunningInfo, DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData));
                            }
                            else
                            {
                                // A single space stands in for the task name when PcDr reported no
                                // completed test.
                                response.MessageHeader.Message.Add(ERunDiagsProgress.CurrentTask.ToString(), " ");
                                response.MessageHeader.Message.Add(ERunDiagsProgress.TestsRunning.ToString(), ResponseHelper.GetCurrentRunningDeviceTestInfo(diagRunningInfo, DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData));
                            }

                            return;
                        }

                        // On the last script the raw result is reported with its mapped key. A
                        // missing Scripts gives a null result and the ERROR key.
                        string result = diagRunningInfo.Scripts != null ? diagRunningInfo.Scripts.Result : null;
                        PcdrScanResults resultKey = diagRunningInfo.Scripts != null ? ResponseHelper.GetPcdrResultKeyCategory(diagRunningInfo.Scripts.ResultKey) : PcdrScanResults.ERROR;
                        response.MessageHeader.Message.Add(ERunDiagsProgress.Result.ToString(), result);
                        response.MessageHeader.Message.Add(ERunDiagsProgress.ResultKey.ToString(), resultKey);
                        return;
                    }
                }

                if (DiagnosticsScanManager.TriggerScanInfo != null && DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.DeviceCheck)
                {
                    // DeviceCheck reports the same pair, but with an empty string rather than null
                    // when Scripts is missing.
                    string result = diagRunningInfo.Scripts != null ? diagRunningInfo.Scripts.Result : string.Empty;
                    PcdrScanResults resultKey = diagRunningInfo.Scripts != null ? ResponseHelper.GetPcdrResultKeyCategory(diagRunningInfo.Scripts.ResultKey) : PcdrScanResults.ERROR;
                    response.MessageHeader.Message.Add(ERunDiagsProgress.Result.ToString(), result);
                    response.MessageHeader.Message.Add(ERunDiagsProgress.ResultKey.ToString(), resultKey);
                }
                else
                {
                    // Every other flow shows ValidatingResult as the current task along with the
                    // running-device info.
                    response.MessageHeader.Message.Add(ERunDiagsProgress.CurrentTask.ToString(), ETitleCode.ValidatingResult);
                    response.MessageHeader.Message.Add(ERunDiagsProgress.TestsRunning.ToString(), ResponseHelper.GetCurrentRunningDeviceTestInfo(diagRunningInfo, DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData));
                }

                // DDV flows and any flow whose name contains "esupport" skip the hardware-failure
                // check and remediation below.
                Boolean isESupportOrDDVFlows = false;
                if (DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.DdvScan || DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString().ToLower().Contains("esupport"))
                {
                    isESupportOrDDVFlows = true;
                }

                if (!isESupportOrDDVFlows)
                {
                    // Must run before AlertFlowStatus is read below, since a FAILURE result stores
                    // a new remediation status there.
                    CheckforHardwareFailuare(diagRunningInfo);
                }

                AlertFlowStatus alertFlowStatus = DiagnosticsScanManager.TriggerScanInfo.AlertFlowStatus;
                if (alertFlowStatus != null)
                {
                    // Remediation counts as available only when the status points to
                    // HardwareCachedInformation or HardwareInformation.
                    bool isRemediationAvailable = alertFlowStatus.Page == EPage.HardwareCachedInformation || alertFlowStatus.Page == EPage.HardwareInformation;
                    response.MessageHeader.Message.Add(ERunDiagsProgress.IsRemediationAvailable.ToString(), isRemediationAvailable);
                    response.MessageHeader.Message.Add(ERunDiagsProgress.HardwareErrorCodeList.ToString(), GetFailureErrorCodes(diagRunningInfo));
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged. The caller still sends the response with whatever
                // fields were added before the failure.
                Logger.Error("Error occured at Handle100PctResponse method", ex);
                Logger.Debug(ex.StackTrace);
            }
        }

        private List<HardwareErrorCodeDetails> GetFailureErrorCodes(DiagsRunningInformation diagRunningInfo)
        {
            // Created before the try block so the caller always gets a list, empty or partly
            // filled, even when reading the results fails.
            List<HardwareErrorCodeDetails> response = new List<HardwareErrorCodeDetails>();
            try
            {
                // A null TestsCompleted throws here. The catch logs it and the empty list is
                // returned.
                if (diagRunningInfo.TestsCompleted.Any())
                {
                    diagRunningInfo.TestsCompleted.ForEach(p =>
                    {
                        // Only devices whose ResultKey is not PASS are collected here. The name
                        // is compared, as PASS shares its value 0 with other keys and ToString
                        // may give one of those.
                        if (p.ResultKey != nameof(PcDrResultKey.PASS))
                        {
                            HardwareErrorCodeDetails ErrorCodeObj = new HardwareErrorCodeDetails();
                            ErrorCodeObj.TestErrorCodes = new Dictionary<string, string>();

                            // Each non-passing device gets one entry keyed by its DeviceID, with
                            // the test key mapped to its customer error code.
                            ErrorCodeObj.DevideID = p.DeviceID;
                            if (p.Tests.Any())
                            {
                                p.Tests.ForEach(ts =>
                                {
                                    // Duplicate test keys keep the first code. Tests A:"x" then
                                    // A:"y" give {A:"x"} rather than failing on Add.
                                    if (!ErrorCodeObj.TestErrorCodes.ContainsKey(ts.Key))
                                    {
                                        ErrorCodeObj.TestErrorCodes.Add(ts.Key, ts.CustomerErrorCode);
                                    }
                                });
                            }
                            response.Add(ErrorCodeObj);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured at GetFailureErrorCodes method", ex);
            }
            // After an exception partway through the devices, the entries collected so far are
            // still returned.
            return response;
        }

        private DiagsRunningInformation ProcessRunDiagsProgressMessage(BaseModel request)
        {
            string progressValue;

            string maxValue = string.Empty;

            try
            {
                DiagsRunningInformation diagRunningInfo = new DiagsRunningInformation();

                //// Constructing response message for UI

                //// Standard SupportAssist UI send RunDiagsProgress (Not RunDefaultProgress) for Default flow too, So here its handling.
                string commandName = "RunDefaultStatus";
                DiagnosticFlowType? flowType = this.DiagnosticsScanManager.TriggerScanInfo?.DiagnosticFlowType;
                // A missing TriggerScanInfo leaves flowType null. It then equals none of the
                // values and its ToString is empty, so commandName stays RunDefaultStatus.
                // DeviceCheck, any name containing "Esupport" (case-sensitive) and TtkScan use
                // RunComponentStatus.
                if (flowType == DiagnosticFlowType.DeviceCheck || flowType.ToString().Contains("Esupport") || flowType == DiagnosticFlowType.TtkScan)
                {
                    commandName = "RunComponentStatus";
                }

                Logger.Debug(string.Format("Start processing run diags response of flow type {0}", commandName));

                // The UI response is signed with the UI session signature. Its status is true only
                // when PcDr sent no error details.
                BaseModel runDiagResponse = PcDrMessageProducer.GetUIResponseMessage(
                                                WFEManager.SessionManager.GetSessionSignature(ClientSource.UI),
                                                commandName,
                                                request.MessageHeader.ErrorDetails == null);

                // Setting progress
                int iTotalScript = 1, iExecutedScript = 0;
                // Without script information the defaults give a total of 1 and 0 executed, which
                // leaves PcDr's value unchanged on the scale.
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo != null && DiagnosticsScanManager.TriggerScanInfo != null && DiagnosticsScanManager.TriggerScanInfo.ScriptList != null)
                {
                    // An empty list counts as one script, so the divisor below stays at least 1
                    // while ScriptExecuted is 0.
                    iTotalScript = DiagnosticsScanManager.TriggerScanInfo.ScriptList.Count > 0 ? DiagnosticsScanManager.TriggerScanInfo.ScriptList.Count : 1;
                    iExecutedScript = DiagnosticsScanManager.TriggerScanInfo.ScriptExecuted;
                }

                // MaxValue is passed to the UI as received. Only CurrValue is rescaled.
                maxValue = ResponseHelper.GetProgressValue(request, ERunDiagsProgress.MaxValue.ToString());

                runDiagResponse.MessageHeader.Progress.Add(ERunDiagsProgress.MaxValue.ToString(), maxValue);
                // Maps one script's 0-100 onto the whole run with integer division. With 2 entries
                // in ScriptList, ScriptExecuted 1 and CurrValue 50, the divisor is 3: 50/3=16 plus
                // (100/3)*1=33 gives 49.
                progressValue = ((Convert.ToInt16(request.MessageHeader.Progress[ERunDiagsProgress.CurrValue.ToString()])) / (iTotalScript + iExecutedScript) + ((100 / (iTotalScript + iExecutedScript)) * iExecutedScript)).ToString();
                runDiagResponse.MessageHeader.Progress.Add(ERunDiagsProgress.CurrValue.ToString(), progressValue);

                // The running information is parsed from the same request and returned to
                // RunDiagsProgress for the completion steps.
                diagRunningInfo = ResponseHelper.GetDiagsRunningInfo(request);

                if (request.MessageHeader.Progress.ContainsKey(ERunDiagsProgress.CurrValue.ToString()))
                {
                    // Before 100, the UI gets the first running test's name and device info only
                    // when PcDr lists a running test. Otherwise the progress goes out without task
                    // fields.
                    if (request.MessageHeader.Progress[ERunDiagsProgress.CurrValue.ToString()].ToString() != "100")
                    {
                        if (diagRunningInfo.TestsRunning != null && diagRunningInfo.TestsRunning.Count > 0 && diagRunningInfo.TestsRunning[0].Tests != null && diagRunningInfo.TestsRunning[0].Tests.Count > 0)
                        {
                            runDiagResponse.MessageHeader.Message.Add(ERunDiagsProgress.CurrentTask.ToString(), diagRunningInfo.TestsRunning[0].Tests[0].Name);
                            runDiagResponse.MessageHeader.Message.Add(ERunDiagsProgress.TestsRunning.ToString(), ResponseHelper.GetCurrentRunningDeviceTestInfo(diagRunningInfo, DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData));
                        }
                    }
                    else
                    {
                        // Handling 100% response.
                        Handle100PctResponse(ref runDiagResponse, ref diagRunningInfo);
                    }
                }

                //// AlertProcessor will send Progress Response in RunDdvFlow()
                if (flowType != DiagnosticFlowType.DdvScan)
                {
                    Logger.Debug("Sending run diags progress response to UI as it is not DDV flow.");
                    HandlerUtility.CheckUIOpenAndSendResponse(runDiagResponse);
                }

                return diagRunningInfo;
            }
            catch (Exception ex)
            {
                // The error is logged, then the TD failure callback is tried. If it reports the
                // error as set, null is returned for the caller. Otherwise the exception is
                // rethrown unchanged to RunDiagsProgress, whose catch handles it.
                Logger.Error(ex);
                Logger.Debug(ex.StackTrace);

                if (HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.FailureInstallOrRunningPcDr, "Error occurred while running TD scan"))
                {
                    return null; // Error is set so return values to Trigger UI redirecting to error page.
                }

                // Default Error will be used to trigger the UI error page.
                throw;
            }
        }

        private RunDiagsCompletionMessage GetRunDiagFinalResponse(BaseModel response)
        {
            RunDiagsCompletionMessage runDiagsCompletedMessage = new RunDiagsCompletionMessage();

            // An absent or null JobID entry gives an empty string rather than null.
            runDiagsCompletedMessage.JobID = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.JobID.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.JobID.ToString()] != null ? response.MessageHeader.Message[ERunDiagsProgress.JobID.ToString()].ToString() : string.Empty;
            // Script arrives as JSON text and is parsed into RunDiagsCompletionScript. An absent
            // or null entry leaves Script null.
            runDiagsCompletedMessage.Script = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.Script.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.Script.ToString()] != null ? JsonConvert.DeserializeObject<RunDiagsCompletionScript>(response.MessageHeader.Message[ERunDiagsProgress.Script.ToString()].ToString()) : null;
            // DeviceResults is parsed the same way into a list. A missing entry gives null, not an
            // empty list.
            runDiagsCompletedMessage.DeviceResults = response.MessageHeader.Message.ContainsKey(ERunDiagsProgress.DeviceResults.ToString()) && response.MessageHeader.Message[ERunDiagsProgress.DeviceResults.ToString()] != null ? JsonConvert.DeserializeObject<List<RunDiagsCompletionDeviceResult>>(response.MessageHeader.Message[ERunDiagsProgress.DeviceResults.ToString()].ToString()) : null;

            return runDiagsCompletedMessage;
        }

        /// <summary>
        /// Method to check Hardware is failure or not
        /// </summary>
        /// <param name="runDiagsResult">PCDR response details</param>
        private void CheckforHardwareFailuare(DiagsRunningInformation runDiagsResult)
        {
            try
            {
                Logger.Debug("Starting check for hardware failure.");

                // Null results, or null Scripts below, return before anything is stored, so
                // TriggerScanInfo.RunDiagsResult keeps its earlier value.
                if (runDiagsResult == null)
                {
                    Logger.Debug("diags result is null so not checking for Hw failure.");
                    return;
                }

                if (runDiagsResult.Scripts == null)
                {
                    Logger.Debug("script is null of diags result so not checking for Hw failure.");
                    return;
                }

                if (DiagnosticsScanManager.TriggerScanInfo != null)
                {
                    // The results are kept on the trigger info so later steps of the flow can use
                    // the latest PcDr outcome.
                    DiagnosticsScanManager.TriggerScanInfo.RunDiagsResult = runDiagsResult;
                }

                Logger.Debug("Result Key Got from PCDr is " + runDiagsResult.Scripts.ResultKey);
                // PcDr's ResultKey is mapped to a category. Only FAILURE leads to remediation, and
                // every other category is saved as a pass.
                PcdrScanResults resultKeyCategory = ResponseHelper.GetPcdrResultKeyCategory(runDiagsResult.Scripts.ResultKey);
                Logger.Debug("Mapped Result Key Got from mapping is " + resultKeyCategory.ToString());

                if (resultKeyCategory == PcdrScanResults.FAILURE)
                {
                    // A FAILURE without an enumerated device list runs no remediation and stores
                    // no alert status.
                    if (DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData.DeviceListMessage != null)
                    {
                        string deviceListFilePath = DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData.DeviceListMessage.FilteredResultsLocation;
                        string failedScriptFilePath = runDiagsResult.Scripts != null ? runDiagsResult.Scripts.FullResultsLocation : null;
                        AlertFlowStatus status = null;

                        bool isScheduleScan = HandlerUtility.IsScheduleScanContext(DiagnosticsScanManager.LaunchContext);

                        // DeviceCheck uses its own remediation source and, unlike the other two
                        // branches, does not set the hardware optimization status.
                        if (DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.DeviceCheck)
                        {
                            Logger.Debug("Calling alert remediation flow for individual scan.");
                            status = SupportAssistAlertProcessor.Remediate(deviceListFilePath, failedScriptFilePath, EAlertFlowSource.DeviceCheck, isScheduleScan);
                            Logger.Debug("Page value got from remediation is " + status.Page.ToString());
                        }
                        else if (DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.Default)
                        {
                            Logger.Debug("Calling alert remediation flow for default scan.");
                            status = SupportAssistAlertProcessor.Remediate(deviceListFilePath, failedScriptFilePath, EAlertFlowSource.Default, isScheduleScan);
                            Logger.Debug("Page value got from remediation is " + status.Page.ToString());

                            HandlerUtility.SetOptimizationResultStatus(status.TitleCode, status.IsTitleBringsToNormal, EOptimizationType.Hardware);
                        }
                        else
                        {
                            Logger.Info("Calling alert remediation flow for run all scan.");
                            // Run-all scans choose the source from the context:
                            // AutoUpgradeExecution when scheduled, IndividualDiagScan otherwise.
                            EAlertFlowSource source = isScheduleScan ? EAlertFlowSource.AutoUpgradeExecution : EAlertFlowSource.IndividualDiagScan;
                            status = SupportAssistAlertProcessor.Remediate(deviceListFilePath, failedScriptFilePath, source, isScheduleScan);
                            Logger.Debug("Page value got from remediation is " + status.Page.ToString());
                            HandlerUtility.SetOptimizationResultStatus(status.TitleCode, status.IsTitleBringsToNormal, EOptimizationType.Hardware);
                        }

                        // The stored status is read back in Handle100PctResponse for the
                        // remediation fields and in RunDiagsProgress for the scheduled redirect.
                        DiagnosticsScanManager.TriggerScanInfo.AlertFlowStatus = status;

                        // Setting the cancel flag here runs inside the same 100 message, so
                        // RunDiagsProgress then starts no further scripts and takes the scheduled
                        // redirect path.
                        if (isScheduleScan)
                        {
                            // For schedule scan, title page no need to bring UI, anyhow we are bringing at page at last 25s.
                            DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                        }
                    }
                }
                else
                {
                    Logger.Info("pcdr Did not return any failure.");

                    // Every category other than FAILURE, including ERROR, is saved as a Pass
                    // hardware result.
                    DataAccess.SaveAppSettingValue(EAppSetting.Pcdr_LastScanHardwareResult, EHardwareStatus.Pass.ToString(), false);

                    // NO_FAILURES passes 3 to SetOptimizationResultStatus, and any other
                    // non-failure category passes 4.
                    if (resultKeyCategory == PcdrScanResults.NO_FAILURES)
                    {
                        HandlerUtility.SetOptimizationResultStatus(3, true, EOptimizationType.Hardware);
                    }
                    else
                    {
                        HandlerUtility.SetOptimizationResultStatus(4, true, EOptimizationType.Hardware);
                    }
                }

                // The scan timestamp is saved only for flows other than the four listed, such as
                // Default, and only when trigger info exists.
                if (DiagnosticsScanManager.TriggerScanInfo != null
                    && DiagnosticsScanManager.CurrentScanFlowType != DiagnosticFlowType.DeviceCheck
                    && DiagnosticsScanManager.CurrentScanFlowType != DiagnosticFlowType.Esupport
                    && DiagnosticsScanManager.CurrentScanFlowType != DiagnosticFlowType.TtkScan
                    && DiagnosticsScanManager.CurrentScanFlowType != DiagnosticFlowType.DdvScan)
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.Pcdr_LastTimeScanTriggeredTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and reported through the TD failure callback. The callback's
                // return value is not used here.
                Logger.Error("Exception occured while checking hardware failure." + ex.Message);
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.FailureInstallOrRunningPcDr, "Error occurred while running TD scan");
            }
        }

        private void RedirectToUIPage(EPage page)
        {
            // A request to the UI from the HardwareTest source that needs no ack, signed with the
            // HardwareTest session signature and using the redirection handler's command and ID.
            BaseModel redirectToPageResponse = new BaseModel()
            {
                MetaData = new MetaData
                {
                    MessageType = MessageType.Request,
                    Target = ClientSource.UI,
                    Source = ClientSource.HardwareTest,
                    Version = "1.0.0",
                    AckRequired = false,
                    SessionSignature = WFEManager.SessionManager.GetSessionSignature(ClientSource.HardwareTest)
                },

                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.HardwareRedirectionHandler.Command,
                    MessageID = CommandTable.HardwareRedirectionHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };

            Logger.Info("Redirecting to " + page.ToString());
            // The page is sent by its enum name, for example "HardwareInformation".
            redirectToPageResponse.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), page.ToString());
            WFEManager.SendResponse(redirectToPageResponse);
        }

        private void RunPcDrScript(string script)
        {
            // The hardware-test message is built without a source request. The parent process ID,
            // parent window handle and script name are then added so PcDr runs that script.
            BaseModel response = ResponseHelper.GetHardwareTestMessage(null);
            response.MessageHeader.Message.Add(ERunDiags.ParentPID.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.PID);
            response.MessageHeader.Message.Add(ERunDiags.ParentWindowHandle.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.ParentWindowHandle);
            response.MessageHeader.Message.Add(ERunDiags.Script.ToString(), script);
            WFEManager.SendResponse(response);
        }
        #endregion
    }
}
