/*
 * Maps string error codes reported during a scan run to recovery steps. Depending on the code, it
 * unregisters message-tracker timeouts, saves fallback results, redirects the UI to an error page,
 * or completes the current scan factory so the diagnostics manager resumes with the next one.
 * HandleError dispatches by code, and several branches first offer the failure to
 * HandleESupportFlowOnError. When the eSupport flow is active, that method builds an eSupport
 * response, completes the factory and resumes the scan itself, so the branch returns early. All
 * shared state lives in the diagnostics manager, workflow engine, message tracker and error
 * handler API passed in or set on the properties.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
    using UtilityFiles;
    using WorkflowEngine;
    using System.Collections.Generic;

    public class ConsumerErrorHandler : IProductErrorHandler
    {
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        public IWorkflowEngineManager WorkFlowEngine { get; set; }

        public IMessageTracker MessageTracker { get; set; }

        public ILaunchCDMApi LaunchCDMApi { get; set; }

        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerErrorHandler), string.Empty);

        /// <summary>
        /// Only the diagnostics manager has no default. The other collaborators default to null,
        /// but the branches that use WorkFlowEngine, MessageTracker or ErrorHandlerApi dereference
        /// them directly, so any caller that reaches those codes must supply them. LaunchCDMApi is
        /// not assigned here and stays unset unless its setter is used.
        /// </summary>
        public ConsumerErrorHandler(IDiagnosticsManager diagManager, IWorkflowEngineManager workFlowEngine = null, IMessageTracker messageTracker = null, IErrorHandlerApi errorHandlerApi = null)
        {
            this.DiagnosticsScanManager = diagManager;
            this.WorkFlowEngine = workFlowEngine;
            this.MessageTracker = messageTracker;
            this.ErrorHandlerApi = errorHandlerApi;
        }

        /// <summary>
        /// Codes 10001 to 10003 are matched but need no action. Matching them keeps them out of the
        /// default branch, which would log them and show the error page.
        /// </summary>
        public void HandleError(string errorCode)
        {
            switch (errorCode)
            {
                case "10001":
                case "10002":
                case "10003":
                    break;

                case "10004":
                    this.HandleEnumerationError();
                    break;

                case "10005":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
                    // The || short-circuits. In the hardware test factory the branch returns at
                    // once, without consulting eSupport or completing the factory. Otherwise the
                    // eSupport path is tried, and only when it is inactive does the code save a
                    // fallback hardware result and advance. Example: CleanFilesFactory with
                    // eSupport off gives save, complete, send status, resume.
                    if (this.DiagnosticsScanManager.CurrentFactoryType == ScanFactoryType.HardwareTestFactory || this.HandleESupportFlowOnError(string.Empty, (int)ErrorCode.PipeConnectionFailed, "Name Pipe Connection Failure"))
                    {
                        return;
                    }

                    HandlerUtility.SaveHardwareTestResultOnFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "10006":
                    HandlerUtility.SendJobStatusMessageForPcDr();
                    break;

                case "10007":
                    // Outside eSupport a diagnostic-scan timeout only redirects to the error page.
                    // The factory is not completed and the scan is not resumed here.
                    if (this.HandleESupportFlowOnError(string.Empty, (int)ErrorCode.TimeOutInDiagnosticScan, "Time out in diagnostics scan"))
                    {
                        return;
                    }

                    this.DiagnosticsScanManager.RedirectToErrorPage();

                    break;

                case "10010":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);

                    // Codes 10010 and 10011 run the same recovery; only 10010 unregisters the
                    // RunDiags timeout first.
                    if (this.HandleESupportFlowOnError(string.Empty, (int)ErrorCode.UnexpectedErrorWithException, "Error occured, while triggering hardware daignostics scan."))
                    {
                        return;
                    }

                    HandlerUtility.SaveHardwareTestResultOnFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "10011":
                    if (this.HandleESupportFlowOnError(string.Empty, (int)ErrorCode.UnexpectedErrorWithException, "Error occured, while triggering hardware daignostics scan."))
                    {
                        return;
                    }

                    HandlerUtility.SaveHardwareTestResultOnFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20001":
                case "20002":
                case "20003":
                    // Codes 20001 to 20003 unregister the SREInit timeout rather than SRE. Both
                    // the unexpected-error redirect and the factory's failed-status message are
                    // sent, in that order.
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SREInit);
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.HandleDefatultErrorWithErrorPage();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20004":
                    // Codes 20004 and 20011 save the default result and advance without touching
                    // the message tracker. Codes 20010 and 20012 to 20014 do the same after
                    // unregistering SRE.
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20005":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    this.HandleDefatultErrorWithErrorPage();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20006":
                    // Code 20006 advances without saving a default optimization result, unlike its
                    // neighbours.
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20010":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20011":
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20012":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20013":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "20014":
                    this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case "30001":
                    // Code 30001 only redirects; the current factory is left uncompleted.
                    this.DiagnosticsScanManager.RedirectToErrorPage();
                    break;

                case "40001":
                    this.ErrorHandlerApi.SendJobStatusMessageForCDM();
                    break;
                default:
                    // Unknown codes are logged and the user is redirected, but the scan is neither
                    // completed nor resumed.
                    Logger.Error("Failed to do error handling for error code: " + errorCode);
                    this.HandleDefatultErrorWithErrorPage();
                    break;
            }
        }

        /// <summary>
        /// Returns true when the eSupport flow is active and the error has been fully handled,
        /// including completing and resuming the scan, so callers must return without further
        /// steps. The path argument is passed through unchanged; every caller here passes an empty
        /// string.
        /// </summary>
        private bool HandleESupportFlowOnError(string path, int errorCode, string errorDescription)
        {
            if (ApplicationConstant.IsESupportFlow)
            {
                HandlerUtility.ConstructESupportResponse(path, errorCode, errorDescription);
                this.DiagnosticsScanManager.SetCurrentFactoryCompleted();
                this.DiagnosticsScanManager.ResumeScan();
                return true;
            }

            return false;
        }

        private void HandleDefatultErrorWithErrorPage()
        {
            // Uses the same UIInstance/Redirect pair that GetFailedStatusMessage falls back to for
            // unknown factory types.
            this.WorkFlowEngine.SendResponse(SREMessageProducer.GetUnexpectedScanErrorMessage("UIInstance", "Redirect", string.Empty));
        }

        private void CompleteCurrentScanFactoryAndContinueNextFactory()
        {
            // The factory must be marked completed before ResumeScan, and the failed status is
            // sent between the two, so the UI gets the status before the next factory starts.
            this.DiagnosticsScanManager.SetCurrentFactoryCompleted();
            BaseModel message = this.GetFailedStatusMessage();
            this.WorkFlowEngine.SendResponse(message);
            this.DiagnosticsScanManager.ResumeScan();
        }

        /// <summary>
        /// Builds an information message for the UI client that needs no acknowledgement. Progress
        /// is set to 100 of 100, and the command and message ID are chosen from the current factory
        /// type. Unknown types get a redirect to the scan error page.
        /// </summary>
        private BaseModel GetFailedStatusMessage()
        {
            BaseModel baseStatusModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = MessageType.Information,
                    Target = ClientSource.UIClient,
                    Source = ClientSource.Server,
                    Version = "1.0.0"
                },

                MessageHeader = new MessageHeader
                {
                    Status = true,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };

            // The progress keys are the enum member names as strings, and both values are the
            // string "100", not numbers.
            baseStatusModel.MessageHeader.Progress.Add(ERunDiagsProgress.CurrValue.ToString(), "100");
            baseStatusModel.MessageHeader.Progress.Add(ERunDiagsProgress.MaxValue.ToString(), "100");

            switch (this.DiagnosticsScanManager.CurrentFactoryType)
            {
                // Only the hardware test factory gets a fixed command, RunDefaultStatus, and extra
                // Message entries: the current task is ValidatingResult and the running-tests text
                // is empty.
                case ScanFactoryType.HardwareTestFactory:
                    baseStatusModel.MessageHeader.MessageID = CommandTable.RunDiagnostics.MessageID;
                    baseStatusModel.MessageHeader.Command = "RunDefaultStatus";

                    baseStatusModel.MessageHeader.Message.Add(ERunDiagsProgress.CurrentTask.ToString(), ETitleCode.ValidatingResult);
                    baseStatusModel.MessageHeader.Message.Add(ERunDiagsProgress.TestsRunning.ToString(), string.Empty);
                    break;
                case ScanFactoryType.CleanFilesFactory:
                    baseStatusModel.MessageHeader.Command = CommandTable.CleanFilesFixUIStatusSREHandler.Command;
                    baseStatusModel.MessageHeader.MessageID = CommandTable.CleanFilesFixUIStatusSREHandler.MessageID;
                    break;
                case ScanFactoryType.TunePerformanceFactory:
                    baseStatusModel.MessageHeader.Command = CommandTable.TunePerformanceFixUIStatusSREHandler.Command;
                    baseStatusModel.MessageHeader.MessageID = CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID;
                    break;
                case ScanFactoryType.OptimizeNetworkFactory:
                    baseStatusModel.MessageHeader.Command = CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command;
                    baseStatusModel.MessageHeader.MessageID = CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID;
                    break;
                case ScanFactoryType.SecurityFactory:
                    baseStatusModel.MessageHeader.Command = CommandTable.SecurityFixUIStatusHandler.Command;
                    baseStatusModel.MessageHeader.MessageID = CommandTable.SecurityFixUIStatusHandler.MessageID;
                    break;
                case ScanFactoryType.DriverAndDownloadFactory:
                    baseStatusModel.MessageHeader.Command = CommandTable.DriversDownloadScanStatusHandler.Command;
                    baseStatusModel.MessageHeader.MessageID = CommandTable.DriversDownloadScanStatusHandler.MessageID;
                    break;
                default:
                    baseStatusModel.MessageHeader.MessageID = "UIInstance";
                    baseStatusModel.MessageHeader.Command = "Redirect";
                    break;
            }

            // The redirect pair set in the default branch needs a Page entry, here
            // scanerroroccured, to tell the UI which page to show.
            if (baseStatusModel.MessageHeader.Command == "Redirect" && baseStatusModel.MessageHeader.MessageID == "UIInstance")
            {
                baseStatusModel.MessageHeader.Message.Add(EUIInstance.Page.ToString(), "scanerroroccured");
            }

            return baseStatusModel;
        }

        /// <summary>
        /// Stops the RunDiags timeout and resets the enumeration status to YetToRun before acting
        /// on where the enumeration request came from. Requesting points not listed get only this
        /// reset.
        /// </summary>
        private void HandleEnumerationError()
        {
            this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
            this.DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.YetToRun;

            switch (this.DiagnosticsScanManager.PcDrConnManager.EnumerationRequestingPoint)
            {
                case EnumerationRequestingPoint.FromScanFactory:

                    // The hardware result is saved before the eSupport check, so it is stored even
                    // when the eSupport path then handles the error and returns.
                    HandlerUtility.SaveHardwareTestResultOnFailure();
                    if (this.HandleESupportFlowOnError(string.Empty, (int)ErrorCode.EnumerationFailure, "Enumeration failed."))
                    {
                        return;
                    }

                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case EnumerationRequestingPoint.OnNotification:

                    // A notification-triggered enumeration advances without saving a fallback
                    // hardware result.
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case EnumerationRequestingPoint.OnScheduleScan:

                    HandlerUtility.SaveHardwareTestResultOnFailure();
                    this.CompleteCurrentScanFactoryAndContinueNextFactory();
                    break;

                case EnumerationRequestingPoint.ESupportDiagnostics:
                    // Only the eSupport response is built; the factory is not completed and the
                    // scan is not resumed.
                    HandlerUtility.ConstructESupportResponse(string.Empty, (int)ErrorCode.EnumerationFailure, "Enumeration failed.");
                    break;

                case EnumerationRequestingPoint.ForceCall:
                    this.DiagnosticsScanManager.PcDrConnManager.InvokeCallBackModel();
                    break;
                case EnumerationRequestingPoint.OnSessionConnected:
                    // Clears the enumeration data and copies the connection manager's current
                    // state into the shared scan info. It then signals the enumeration event,
                    // which a waiting handler may be blocked on.
                    this.DiagnosticsScanManager.PcDrConnManager.FlushEnumerationData();
                    this.DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrConnState = this.DiagnosticsScanManager.PcDrConnManager.PcDrConnectionState;
                    this.DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Set();
                    this.DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Reset();
                    break;
            }
        }
    }
}
