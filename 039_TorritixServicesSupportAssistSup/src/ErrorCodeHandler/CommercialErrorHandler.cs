/*
 * Maps string error codes to recovery steps for the diagnostic scan that is running. HandleError
 * picks a handler for each code. Most handlers remove a timeout key from the message tracker and
 * save a default failure result. They then either pass the failure to the tech-direct callback, or
 * mark the current scan factory completed, send failure status to the UI and resume the scan. All
 * of these steps act on the DiagnosticsScanManager and MessageTracker given to the constructor,
 * and any exception raised while handling is logged and kept from the caller.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.ErrorCode;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    /// <summary>
    /// This Claas would handle the Common ErrorCodes 
    /// </summary>
    public class CommercialErrorHandler : IProductErrorHandler
    {

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialErrorHandler));

        #region Field

        /// <summary>
        /// Reference for the workeng engine manager 
        /// </summary>
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        ///Instance of diagnostic manager
        /// </summary>
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// The enumeration, run-diags and SRE paths call UnRegister on this tracker, but the
        /// constructor defaults it to null, so it must be supplied for codes that reach those
        /// paths.
        /// </summary>
        public IMessageTracker MessageTracker { get; set; }
        #endregion

        /// <summary>
        /// This constructor will be used for the commercial implementation 
        /// </summary>
        /// <param name="diagManager"></param>
        public CommercialErrorHandler(IDiagnosticsManager diagManager, IWorkflowEngineManager workFlowEngineManager = null, IMessageTracker messageTracker = null)
        {
            // Only the diagnostics manager is required; the workflow engine and message tracker
            // parameters default to null.
            DiagnosticsScanManager = diagManager;
            WorkflowEngineManager = workFlowEngineManager;
            this.MessageTracker = messageTracker;

        }

        /// <summary>
        /// This would be the interfacing method between Error and the Handler. 
        /// </summary>
        /// <param name="errorCode">Error Code </param>
        public void HandleError(string errorCode)
        {
            // Every handler runs inside this try, so an exception from any of them is logged by
            // the catch below and HandleError still returns normally.
            try
            {
                switch (errorCode)
                {
                    // Codes 10001, 10002 and 10003 share one empty case, so they end with no
                    // recovery action at all.
                    case "10001": //enumeration call failed
                    case "10002": //enumeration call failed
                    case "10003":
                        break;
                    case "10004":
                        HandleEnumerationError();
                        break;

                    case "10005": // Hardware test call failed

                        HandleRunDiagsError();
                        break;
                    case "10006": //// Device not completed  from Device Diagnostic

                        // For 10006, a PcDr connection in the Connected state only sends a job
                        // status message and leaves the current factory running; any other state
                        // takes the same path as a failed hardware test.
                        if (DiagnosticsScanManager.PcDrConnManager.PcDrConnectionState == PcDrConnectionState.Connected)
                        {
                            HandlerUtility.SendJobStatusMessageForPcDr();
                        }
                        else
                        {
                            HandleRunDiagsError();
                        }

                        break;
                    case "10007":
                        //Other PD Error

                        DefaultErrorHandler();

                        break;
                    case "10010":
                        // Hardware test was either canceled or aborted.

                        HandleRunDiagsError();

                        break;
                    case "10011":
                        // Session environment is not of Windows PE
                        HandleRunDiagsError();

                        break;
                    case "20001":
                    case "20002":
                    case "20003":
                        // Both 20001–20003 and 20005 redirect to the error page; the first group
                        // clears the SREInit timeout key, 20005 the SRE key, while 20004 and 20011
                        // clear no key and skip the redirect.
                        HandleSREScanError(true, MessageTrackerTimeOutKey.SREInit);
                        break;
                    case "20004":
                        HandleSREScanError(false);
                        break;
                    case "20005":
                        HandleSREScanError(true, MessageTrackerTimeOutKey.SRE);
                        break;
                    case "20006":
                        HandleSREScanError(false, MessageTrackerTimeOutKey.SRE);
                        break;
                    case "20010":
                        HandleSREScanError(false, MessageTrackerTimeOutKey.SRE);

                        break;
                    case "20011":
                        HandleSREScanError(false);
                        break;

                    case "20012":
                    case "20013":
                    case "20014":
                        HandleSREScanError(false, MessageTrackerTimeOutKey.SRE);
                        break;

                    case "30001":
                        DefaultErrorHandler();
                        break;
                    default:
                        // An unknown code is logged and then treated like 10007 and 30001.
                        Logger.Error("Failed to do error handling for error code: " + errorCode);
                        DefaultErrorHandler();
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred while handling error scenario", e);
            }
        }

        /// <summary>
        /// Handle tech-direct diagnostic error scenario
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        private bool HandleErrorForTechDirectScan(string errorCode = null)
        {
            // Returns true only when the helper reports that the running factory is the
            // tech-direct one, after raising its failure callback; callers then return at once, so
            // they do not complete the factory or resume the scan themselves.
            if (HandlerUtility.CheckIfCurrentRunningFactoryIsTD())
            {
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.Failure, errorCode);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Complete Current Scan Factory and Continue Next Factory
        /// </summary>
        private void CompleteCurrentScanFactoryAndContinueNextFactory()
        {
            // The factory is marked completed before any status is sent, and ResumeScan runs last,
            // so the next factory starts only after the UI has been told of the failure.
            DiagnosticsScanManager.SetCurrentFactoryCompleted();

            //To Check if UI is open in Invisible mode and Send the response accordingly
            if (DiagnosticsScanManager.CurrentFactoryType.EqualsAny(new ScanFactoryType[] { ScanFactoryType.CleanFilesFactory, ScanFactoryType.OptimizeNetworkFactory ,
            ScanFactoryType.TunePerformanceFactory, ScanFactoryType.SecurityFactory}))
            {
                // For these four factory types the UI gets two messages, the scan-status failure
                // first and then the fix-status failure; every other type gets only the second.
                HandlerUtility.CheckUIOpenAndSendResponse(GetFailedScanStatusMessage());
            }

            HandlerUtility.CheckUIOpenAndSendResponse(GetFailedStatusMessage());

            DiagnosticsScanManager.ResumeScan();
        }

        /// <summary>
        /// Gets the response to UI base model.
        /// </summary>
        /// <returns></returns>
        private BaseModel GetResponseToUIBaseModel()
        {
            var responseToScanUI = new BaseModel();

            // Marks the message as an event from SA to the UI client that needs no
            // acknowledgement.
            responseToScanUI.MetaData = new MetaData { AckRequired = false, MessageType = MessageType.EventMessage, Target = ClientSource.UIClient, Source = ClientSource.SA, Version = "1.0.0" };
            responseToScanUI.MessageHeader = new MessageHeader
            {
                Status = true,
                Progress = new Dictionary<string, object>(),
                Message = new Dictionary<string, object>()
            };
            // CurrValue and MaxValue are both set to "100", so the UI shows the progress as
            // finished even though the step failed.
            responseToScanUI.MessageHeader.Progress.Add(ERunDiagsProgress.CurrValue.ToString(), "100");
            responseToScanUI.MessageHeader.Progress.Add(ERunDiagsProgress.MaxValue.ToString(), "100");
            return responseToScanUI;
        }

        /// <summary>
        /// Gets the failed scan status message.
        /// </summary>
        /// <returns></returns>
        private BaseModel GetFailedScanStatusMessage()
        {
            var responseToScanUI = GetResponseToUIBaseModel();

            // A factory type outside these four cases leaves Command and MessageID unset; the only
            // caller reaches this method just for those four types.
            switch (DiagnosticsScanManager.CurrentFactoryType)
            {
                case ScanFactoryType.CleanFilesFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.CleanFilesScanUIStatusHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.CleanFilesScanUIStatusHandler.MessageID;
                    break;

                case ScanFactoryType.TunePerformanceFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.TunePerformanceScanUIStatusHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.TunePerformanceScanUIStatusHandler.MessageID;
                    break;

                case ScanFactoryType.OptimizeNetworkFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.OptimizeNetworkScanUIStatusHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.OptimizeNetworkScanUIStatusHandler.MessageID;
                    break;

                case ScanFactoryType.SecurityFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.SecurityScanUIStatusHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.SecurityScanUIStatusHandler.MessageID;
                    break;
            }

            return responseToScanUI;
        }

        /// <summary>
        /// Gets the failed status message.
        /// </summary>
        /// <returns></returns>
        private BaseModel GetFailedStatusMessage()
        {
            var responseToScanUI = GetResponseToUIBaseModel();

            switch (DiagnosticsScanManager.CurrentFactoryType)
            {
                case ScanFactoryType.HardwareTestFactory:
                    responseToScanUI.MessageHeader.MessageID = CommandTable.RunDiagnostics.MessageID;
                    // The hardware test factory uses the RunDiagnostics message ID with the
                    // literal command "RunDefaultStatus". It also sets the current task to
                    // ValidatingResult and leaves TestsRunning empty.
                    responseToScanUI.MessageHeader.Command = "RunDefaultStatus";
                    responseToScanUI.MessageHeader.Message.Add(Torritix.Services.SupportAssist.SupportAssistHandlers.ERunDiagsProgress.CurrentTask.ToString(), Torritix.Services.SupportAssist.SupportAssistHandlers.ETitleCode.ValidatingResult);
                    responseToScanUI.MessageHeader.Message.Add(Torritix.Services.SupportAssist.SupportAssistHandlers.ERunDiagsProgress.TestsRunning.ToString(), string.Empty);
                    break;

                case ScanFactoryType.CleanFilesFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.CleanFilesFixUIStatusSREHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.CleanFilesFixUIStatusSREHandler.MessageID;
                    break;

                case ScanFactoryType.TunePerformanceFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.TunePerformanceFixUIStatusSREHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID;
                    break;

                case ScanFactoryType.OptimizeNetworkFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID;
                    break;

                case ScanFactoryType.SecurityFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.SecurityFixUIStatusHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.SecurityFixUIStatusHandler.MessageID;
                    break;

                case ScanFactoryType.DriverAndDownloadFactory:
                    responseToScanUI.MessageHeader.Command = CommandTable.DriversDownloadScanStatusHandler.Command;
                    responseToScanUI.MessageHeader.MessageID = CommandTable.DriversDownloadScanStatusHandler.MessageID;
                    break;

                default:
                    // Any factory type not listed above gets a redirect aimed at the UI instance.
                    responseToScanUI.MessageHeader.MessageID = EUIInstance.UIInstance.ToString();
                    responseToScanUI.MessageHeader.Command = "Redirect";
                    break;
            }

            // This holds for the default branch: for an unlisted factory, Command is "Redirect",
            // MessageID is the UIInstance name, and Message gets one entry mapping Page to
            // "scanerroroccured".
            if (responseToScanUI.MessageHeader.Command == "Redirect" && responseToScanUI.MessageHeader.MessageID == EUIInstance.UIInstance.ToString())
            {
                responseToScanUI.MessageHeader.Message.Add(EUIInstance.Page.ToString(), "scanerroroccured");
            }

            return responseToScanUI;
        }

        #region Handle Errors

        /// <summary>
        /// Handle Core DM Enumeration error
        /// </summary>
        private void HandleEnumerationError()
        {
            // The RunDiags timeout key is removed first, whichever requesting point follows.
            MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);

            // Sets the enumeration status back to YetToRun, so it is not recorded as having run.
            DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationStatus = PcDrEnumerationStatus.YetToRun;

            // What happens next depends on which caller asked for enumeration.
            switch (DiagnosticsScanManager.PcDrConnManager.EnumerationRequestingPoint)
            {
                case EnumerationRequestingPoint.ForceCall:

                    /* There is no need to do HardwareTest validation, since the enumeration call is made only for getting PcDrConnectionState and 
                    this condition will be hit only if there is an issue with PcDr connection */

                    DiagnosticsScanManager.PcDrConnManager.InvokeCallBackModel();

                    break;

                case EnumerationRequestingPoint.FromScanFactory:

                    // The failed hardware result is saved before the tech-direct check, so it is
                    // stored whether or not that check returns early.
                    HandlerUtility.SaveHardwareTestResultOnFailure();

                    if (HandleErrorForTechDirectScan())
                    {
                        return;
                    }

                    CompleteCurrentScanFactoryAndContinueNextFactory();

                    break;

                // A request made on notification completes the factory without saving a hardware
                // result.
                case EnumerationRequestingPoint.OnNotification:

                    CompleteCurrentScanFactoryAndContinueNextFactory();

                    break;

                case EnumerationRequestingPoint.OnScheduleScan:

                    HandlerUtility.SaveHardwareTestResultOnFailure();
                    CompleteCurrentScanFactoryAndContinueNextFactory();

                    break;
                case EnumerationRequestingPoint.OnSessionConnected:
                case EnumerationRequestingPoint.OnServiceUpgrade:
                case EnumerationRequestingPoint.ESupportDiagnostics:
                case EnumerationRequestingPoint.OnServiceStart:

                    // For session, upgrade, eSupport and service-start requests, no factory is
                    // completed. Instead, the failure result is saved, the enumeration data is
                    // flushed, and the current connection state is copied into the scanning info
                    // before the waiter is signalled.
                    HandlerUtility.SaveHardwareTestResultOnFailure();

                    DiagnosticsScanManager.PcDrConnManager.FlushEnumerationData();
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrConnState = DiagnosticsScanManager.PcDrConnManager.PcDrConnectionState;
                    // Set releases a thread waiting on the event. The Reset that follows at once
                    // leaves the event unsignalled, so a later wait does not pass on this same
                    // signal.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Set();
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationHandlerAutoResetEvent.Reset();

                    break;

            }
        }

        /// <summary>
        /// Handle Core DM run hardware test error
        /// </summary>
        private void HandleRunDiagsError()
        {
            MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);

            // When the current factory is the hardware test itself, only the timeout key is
            // cleared. For any other factory, the result is saved and then either handed to the
            // tech-direct callback or the factory is completed and the scan resumed.
            if (DiagnosticsScanManager.CurrentFactoryType != ScanFactoryType.HardwareTestFactory)
            {
                HandlerUtility.SaveHardwareTestResultOnFailure();

                if (HandleErrorForTechDirectScan())
                {
                    return;
                }

                CompleteCurrentScanFactoryAndContinueNextFactory();
            }
        }

        /// <summary>
        /// Handle Core DM or SRE scan error
        /// </summary>
        /// <param name="isErrorRedirectionRequired">if set to <c>true</c> [is error redirection required].</param>
        private void HandleSREScanError(bool isErrorRedirectionRequired, MessageTrackerTimeOutKey? messageTrackerTimeOutKey = null)
        {
            // A null key means there is no tracker entry to clear, as with codes 20004 and 20011.
            if (messageTrackerTimeOutKey != null)
            {
                MessageTracker.UnRegister((MessageTrackerTimeOutKey)messageTrackerTimeOutKey);
            }

            // The default optimization result is saved before the tech-direct check, so both
            // outcomes have it stored.
            HandlerUtility.SaveDefaultOptimizationResultOnScanFailure();

            if (HandleErrorForTechDirectScan())
            {
                return;
            }

            // When a redirect is asked for, it happens before the factory is completed, so the
            // error page is requested before the failure status messages are sent and the scan
            // resumes.
            if (isErrorRedirectionRequired)
            {
                DiagnosticsScanManager.RedirectToErrorPage();
            }

            CompleteCurrentScanFactoryAndContinueNextFactory();
        }

        /// <summary>
        /// Error Code Handling Implementation for Default error Code
        /// </summary>
        private void DefaultErrorHandler()
        {
            // This path never completes the factory or resumes the scan; outside tech-direct it
            // only redirects to the error page.
            if (HandleErrorForTechDirectScan())
            {
                return;
            }

            DiagnosticsScanManager.RedirectToErrorPage();
        }

        #endregion
    }//class ends
}
