/*
 * Handles diagnostics messages during a hardware test run. Start acknowledges the request, builds
 * the launch context and scan information and starts the hardware test scan factory through
 * DiagnosticsScanManager. GetDiagsInfoStatus tracks enumeration progress and, when CurrValue is
 * "100", stores the returned scripts and categories on the shared scan info, serializes the
 * message, unregisters the RunDiags timeout and marks enumeration completed; ResumeFactory then
 * resumes the scan. Ack records the current job id and, on error number 20010, ends the session
 * and redirects to the error page.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController.PcDr
{
    public class HwDiagListHandler : BaseHandler, IRequestHandler
    {
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        static readonly ILogger Logger = LogManager.GetLogger(typeof(HwDiagListHandler));

        public void Ack(BaseModel data)
        {
            try
            {
                // The job id is updated before the error check, so even an acknowledgement that
                // carries an error updates it.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(data);
                // ErrorDetails is turned into text and parsed as PcDrErrorDetails; malformed JSON
                // throws and is only logged by the catch below.
                PcDrErrorDetails errorDetails = data.MessageHeader.ErrorDetails != null
                  ? JsonConvert.DeserializeObject<PcDrErrorDetails>(data.MessageHeader.ErrorDetails.ToString()) : null;

                // Error 20010 is logged as a sequence number synchronization error. The session is
                // terminated first, then the UI is redirected to the error page.
                if (errorDetails != null && errorDetails.ErrorNumber == 20010)
                {
                    Logger.Error(string.Format("Sequence no synchronized error occured with PcDr: {0}",
                        errorDetails.Description));
                    DiagnosticsScanManager.TerminatePcDrSessionOnError();
                    DiagnosticsScanManager.RedirectToErrorPage();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in while processing Ack request: {0} ", ex.Message));
            }
            finally
            {
                // Runs on every acknowledgement, including failed or erroring ones, so the
                // RunDiags timeout progress is always reset.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.RunDiags);
            }
        }

        public void Start(BaseModel request)
        {
            try
            {
                // A request without MetaData throws here and goes to HandleError like any other
                // failure in Start.
                if (request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack send for Message: " + request.MessageHeader.MessageID + " and Command: " +
                                   request.MessageHeader.Command);
                }

                LaunchContext launchContext = HandlerUtility.GetLaunchContextFromModel(request);
                Logger.Info("Hardware diagnostics initiated for Message: " + request.MessageHeader.MessageID + " , Command: " + request.MessageHeader.Command + " and LaunchContext: " + launchContext.ToString());
                
                DiagnosticScanInformation diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Default);
                DiagnosticsScanManager.StartAndRunScanFactory(DiagnosticManager.ScanFactoryType.HardwareTestFactory, launchContext, diagnosticScanInformation);

                Logger.Info(string.Format("Hardware diagnostics finished for Message: {0} and Command: {1}, LaunchContext: {2}", request.MessageHeader.MessageID, request.MessageHeader.Command, launchContext.ToString()));
            }
            catch (Exception ex)
            {
                // Every failure in Start, including a null launch context or scan info build
                // error, is reported through HandleError with code "10004" and true.
                AppErrorHandler.HandleError("10004", true, ex);
            }
        }

        public void GetDiagsInfoStatus(BaseModel request)
        {
            // Declared outside the try so the catch can tell whether the failure happened during
            // the final storing step.
            string currValue = string.Empty;
            try
            {
                // The reset comes first, so every status message resets the RunDiags progress,
                // even ones that carry no progress data.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.RunDiags);
                if (request.MetaData.AckRequired)
                {
                    Logger.Info(string.Format("Ack message send MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                    WFEManager.SendAcknowledgementAsync(request);
                }

                if (request.MessageHeader.Progress == null ||
                    !request.MessageHeader.Progress.ContainsKey(ESysInfoStatus.CurrValue.ToString()))
                {
                    Logger.Info("DiagsInfo status message does not contain progress message");
                    return;
                }
                currValue = request.MessageHeader.Progress[ESysInfoStatus.CurrValue.ToString()].ToString();
                if (string.IsNullOrEmpty(currValue))
                {
                    Logger.Info("DiagsInfo status progress message does not have CurrValue");
                    return;
                }
                // Only the exact string "100" goes on; any other value, such as "99", returns
                // after the acknowledgement and the reset.
                if (currValue != "100")
                {
                    return;
                }
                Logger.Info("GetDiagsInfoStatus: storing enumeration data");
                // Order matters: the data is stored and serialized before the timeout is
                // unregistered and enumeration is marked complete.
                PersistEnumeratedData(request);
                HandlerUtility.SerializeHarwareMessageDetails(request);
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
                DiagnosticsScanManager.PcDrConnManager.SetEnumerationCompleted();
            }
            catch (Exception ex)
            {
                // A failure at "100" is treated as fatal through HandleError; failures at any
                // other progress value are only logged.
                if (currValue == "100")
                {
                    AppErrorHandler.HandleError("10004", true, ex);
                }
                else
                {
                    Logger.Error("Exception occurred in while processing GetDiagsInfoStatus request. Details:" + ex.Message);
                }
            }
        }

        public void ResumeFactory(BaseModel request)
        {
            // Sends no acknowledgement and checks nothing in the request before resuming.
            Logger.Info("Resumng scan after enumeration");
            DiagnosticsScanManager.ResumeScan();
        }

        #region Private methods

        private void PersistEnumeratedData(BaseModel request)
        {
            DiagsListMessage diagsListMessage = GetDiagScripts(request);
            // The first call creates the SystemInformation; later calls replace only its
            // DiagsListMessage and keep its other fields. ModifiedDate is updated in both cases.
            if (DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData == null)
            {
                SystemInformation sysInfo = new SystemInformation
                {
                    DiagsListMessage = diagsListMessage
                };
                DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData = sysInfo;
            }
            else
            {
                DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData.DiagsListMessage = diagsListMessage;
            }

            DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumeratedData.ModifiedDate = DateTime.Now;
        }

        private DiagsListMessage GetDiagScripts(BaseModel request)
        {
            // JobID falls back to an empty string and Scripts to an empty list when the key is
            // missing or null, and Duration falls back to 0 when the key is missing.
            // DiagCategories has no fallback: a missing key or null value throws, and at "100" the
            // caller handles that through HandleError.
            DiagsListMessage diagsListMessage = new DiagsListMessage
            {
                JobID = request.MessageHeader.Message.ContainsKey(EDiagList.JobId.ToString()) && request.MessageHeader.Message[EDiagList.JobId.ToString()] != null ? request.MessageHeader.Message[EDiagList.JobId.ToString()].ToString() : string.Empty,
                Duration = request.MessageHeader.Message.ContainsKey(EDiagList.Duration.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[EDiagList.Duration.ToString()]) : 0,
                Scripts = request.MessageHeader.Message.ContainsKey(EDiagList.Scripts.ToString()) && request.MessageHeader.Message[EDiagList.Scripts.ToString()] != null ? JsonConvert.DeserializeObject<List<SystemScript>>(request.MessageHeader.Message[EDiagList.Scripts.ToString()].ToString()) : new List<SystemScript>(),
                DiagCategories = JsonConvert.DeserializeObject<List<DiagCategory>>(request.MessageHeader.Message[EDiagList.DiagCategories.ToString()].ToString())
            };

            return diagsListMessage;
        }

        #endregion
    }
}
