/*
 * Handles one DIY15 troubleshooting round between the UI and the SRE side, and stores its results.
 * UITroubleshoot fills the shared DiagnosticsScanManager.ScanningInfo.BaseInfo and starts the
 * troubleshoot scan factory. Troubleshoot forwards the request and starts an SRE timeout. Ack,
 * ScanStatus, ScanComplete and FixStatus reset that timeout, while FixComplete and
 * TroubleshootComplete unregister it and resume the paused scan. ScanComplete and FixComplete save
 * tune-performance records under the current scanning ID and DIY name. SendTroubleShootStatusToUi
 * reads those records back to build the UI reply, so UITroubleshoot must set DIYHandlerName before
 * the later handlers run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Handle all commands and messages related to DIY15 Troubleshooting
    /// </summary>
    public class DIY15Handler : IRequestHandler, IAckHandler
    {
        #region Private Member

        /// <summary>
        /// One static logger shared by every handler instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DIY15Handler), "");

        #endregion

        #region Dependancy

        /// <summary>
        /// Dependancy object to pass data to SRE and receive ack, progress
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Dependancy object for DataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Dependancy object to manage scanning process
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Dependancy class implementation to track the progress
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Dependency class implementation to handle all exception
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        #endregion

        /// <summary>
        /// process all request messages submitted from SRE
        /// </summary>
        /// <param name="request">request message</param>
        public void Ack(BaseModel request)
        {
            // Every failure here is only logged: the UI gets no error status and no cancel is sent
            // to SRE.
            try
            {
                // The SRE progress timer is reset before the error check, so an ack that carries
                // an error still counts as activity.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // An ack with error details is passed on to the UI, and the job ID is left
                // unchanged.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendTroubleShootStatusToUi(request);
                    return;
                }

                // Copies the job ID from the ack into the shared scanning info, where later scan
                // steps can read it.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing Ack request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// Process the UI request for troubleshoot device
        /// </summary>
        /// <param name="request"></param>
        public void UITroubleshoot(BaseModel request)
        {
            // Any exception, including a null MetaData or MessageHeader in the first log call,
            // ends up in the catch below and is only logged.
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                // When the sender asks for it, the acknowledgement goes out asynchronously, before
                // any scan work starts.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Records the SRE troubleshoot message ID and command in the shared scanning info
                // before the scan starts, so they are set during the run.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = CommandTable.DIY15SRETroubleShootHandler.MessageID;
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = CommandTable.DIY15SRETroubleShootHandler.Command;
                // Throws when the Type key is missing; the catch block only logs it.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = request.MessageHeader.Message[EDIYMessage.Type.ToString()].ToString();
                // DIYHandlerName, set just above, names the records the later handlers save and
                // read: it is used in their logs, in SerializeMessageDetails, in each
                // TunePerformance record and in the GetTunePerformanceResult lookup.
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: UI");

                // Builds the scan information with the Automatic flow type and no third argument.
                DiagnosticScanInformation scanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Automatic, null);

                // The finish message below is logged only after this call returns, and is not
                // logged if it throws.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI, scanInformation);
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: UI");
            }
            catch (Exception exception)
            {
                // The DIY type is not looked up again here, since that lookup may be what failed.
                Logger.Error("Exception occurred in while processing UITroubleshoot request. Details: " + exception.Message);
            }
        }

        /// <summary>
        /// Process the TroubleshootCompelte request from SRE
        /// </summary>
        /// <param name="request">request model</param>
        public void TroubleshootComplete(BaseModel request)
        {
            try
            {
                // Runs when SRE reports the end of the troubleshoot phase.
                Logger.Info(string.Format("{0} scan progress received from client: {1} for {2}-{3}", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Unregisters the SRE timeout that Troubleshoot registered, where other handlers
                // only reset it; after this no timeout callback is expected for the round.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                // The UI status goes out before serialization and resume. On success it reads the
                // stored tune-performance result for the current scanning ID.
                SendTroubleShootStatusToUi(request);

                // Message details are optional and are written only when present.
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

                // Resumes the scan that the DIY step paused, so the rest of the scan continues
                // after this handler.
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // On failure the steps run in order: the UI gets a DIY005 error under the DIY13 UI
                // status command, the error is logged, SRE is told to cancel using the software
                // scan handler IDs, and error 20005 goes to the application error handler.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY13ScanUIStatus.Command, "DIY15", "DIY005"));
                Logger.Error(string.Format("Exception occurred in while processing {0} TroubleshootComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, exception));
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Process the ScanStatus request from SRE
        /// </summary>
        /// <param name="request">request model</param>
        public void ScanStatus(BaseModel request)
        {
            try
            {
                // Mid-scan progress from SRE; its main effect is to keep the timeout from firing.
                Logger.Info(string.Format("{0} scan progress received from client: {1} for {2}-{3}", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Resets rather than unregisters, because more messages are expected in this
                // round.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // Only errors are forwarded to the UI. Progress without an error is acknowledged
                // and logged but not relayed.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendTroubleShootStatusToUi(request);
                }

                Logger.Info($"Response sent to UI for :{request.MessageHeader.MessageID}-{request.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred in while processing {0} ScanStatus request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, exception));
            }
        }

        /// <summary>
        /// Process the ScanComplete request from SRE
        /// </summary>
        /// <param name="request">request model</param>
        public void ScanComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("{0} scan complete received from client: {1} for : {2}-{3}", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The timer is reset, not removed, because the fix phase still follows and
                // FixComplete unregisters it.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // With error details the UI is told and the method returns early, so no record is
                // saved and nothing is serialized.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendTroubleShootStatusToUi(request);
                    return;
                }

                // FixesAvailable is required: if the key is missing the lookup fails and the catch
                // runs the cancel path.
                var fixesAvailable = request.MessageHeader.Message[ECleanFiles.FixesAvailable.ToString()];

                // A missing elapsed time is stored as 0. This record uses the Scan scan type and
                // Fail status, and is keyed by the current scanning ID and DIY name.
                var tunePerformance = new TunePerformance
                {
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Scan.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Fail.ToString(),
                    DIY = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    LaunchContext = LaunchContext.UI.ToString()
                };

                // Each JSON item becomes one detail row. For example,
                // {"ID":"a","Description":"b","Count":3} gives ID "a", Description "b" and Count
                // 3. A value that is not a JArray fails the cast and goes to the catch.
                var tunePerformanceOptDoneDetailsList = ((Newtonsoft.Json.Linq.JArray)fixesAvailable).Select(x => new TunePerformanceDetails { ID = Convert.ToString(x["ID"]), Description = Convert.ToString(x["Description"]), Count = Convert.ToInt64(x["Count"]) }).ToList();

                // The header record and its detail rows are saved in one call.
                DataAccess.SaveTunePerformance(tunePerformance, tunePerformanceOptDoneDetailsList);

                // Serializes only after the save succeeds, so a failed save writes no message
                // details.
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }
            }
            catch (Exception exception)
            {
                // Same failure sequence as TroubleshootComplete: UI error status, log, SRE cancel,
                // then error 20005.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY13ScanUIStatus.Command, "DIY15", "DIY005"));
                Logger.Error(string.Format("Exception occurred in while processing {0} ScanComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, exception));
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Process the FixStatus request from SRE
        /// </summary>
        /// <param name="request">request model</param>
        public void FixStatus(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Fix status progress received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Fix progress keeps the SRE timeout alive the same way ScanStatus does.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // As in ScanStatus, only an error status is passed on to the UI.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendTroubleShootStatusToUi(request);
                }

                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred in while processing {0} FixStatus request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, exception));
            }
        }

        /// <summary>
        /// Process the fixcomplete request from SRE
        /// </summary>
        /// <param name="request">request model</param>
        public void FixComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Fix complete progress received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The fix phase ends the round, so the SRE timeout is removed before the result is
                // handled.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                // An error skips storing, and the scan resumes straight away.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendTroubleShootStatusToUi(request);
                    DiagnosticsScanManager.ResumeScan();
                    return;
                }

                // FixesDone is required and is read before anything is saved; if it is missing,
                // the catch runs the cancel path.
                var fixesDone = request.MessageHeader.Message[ECleanFiles.FixesDone.ToString()];

                // This record uses the DIY scan type and Success status. Elapsed time is read from
                // the EDIYMessage key, where ScanComplete uses the ECleanFiles key, and defaults
                // to 0 when absent.
                var tunePerformance = new TunePerformance
                {
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(EDIYMessage.ElapsedTime.ToString()) ? request.MessageHeader.Message[EDIYMessage.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.DIY.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Success.ToString(),
                    DIY = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    LaunchContext = LaunchContext.UI.ToString()
                };

                // Uses the same item-to-row mapping as ScanComplete, applied here to the fixes
                // that were done.
                var tunePerformanceOptDoneDetailsList = ((Newtonsoft.Json.Linq.JArray)fixesDone).Select(x => new TunePerformanceDetails { ID = Convert.ToString(x["ID"]), Description = Convert.ToString(x["Description"]), Count = Convert.ToInt64(x["Count"]) }).ToList();

                // The save comes before the UI status, so the GetTunePerformanceResult call inside
                // SendTroubleShootStatusToUi can return the record written here.
                DataAccess.SaveTunePerformance(tunePerformance, tunePerformanceOptDoneDetailsList);

                SendTroubleShootStatusToUi(request);

                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

                // The scan resumes only after the result is saved and reported. On an error return
                // it is resumed before returning.
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY13ScanUIStatus.Command, "DIY15", "DIY005"));
                Logger.Error(string.Format("Exception occurred in while processing {0} FixComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, exception));
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID, CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        /// <summary>
        /// Process the troubleshoot request submitted from SRE
        /// </summary>
        /// <param name="request">request model</param>
        public void Troubleshoot(BaseModel request)
        {
            // Forwards an SRE troubleshoot request and starts the timeout that the later handlers
            // reset or remove.
            try
            {
                Logger.Info(string.Format("Fix complete progress received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for :{1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Registers the SRE timeout with a limit of 300 and HandleTimeOutMessage as its
                // callback. It is registered before the request is forwarded, so a quick reply
                // finds the key already registered.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);

                // The incoming request is forwarded unchanged through SendResponse.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                // Unlike the complete handlers, a failure here sends no UI error status and no SRE
                // cancel; it is logged and reported as 20005.
                Logger.Error(string.Format("Exception occurred in while processing {0} Troubleshoot request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, exception));
                AppErrorHandler.HandleError("20005", true, exception);
            }
        }

        #region private methods

        /// <summary>
        /// Builds and sends the DIY15 UI status reply for both success and error cases. It sends
        /// nothing when the request lacks MetaData or a MessageHeader.
        /// </summary>
        private void SendTroubleShootStatusToUi(BaseModel request)
        {
            if (request.MetaData == null || request.MessageHeader == null)
            {
                return;
            }

            // The reply goes from TrayApp to UI, asks for an ack and keeps the request's version.
            // Its Status is true exactly when the request has no error details.
            var response = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.TrayApp,
                    Target = ClientSource.UI,
                    AckRequired = true,
                    MessageType = UtilityFiles.MessageType.Response,
                    Version = request.MetaData.Version,
                },

                MessageHeader = new MessageHeader
                {
                    Command = CommandTable.DIY15UITroubleShootHandler.Command,
                    MessageID = CommandTable.DIY15UITroubleShootHandler.MessageID,
                    Status = !(request.MessageHeader.ErrorDetails != null),
                    Message = new Dictionary<string, object>()
                }
            };

            // On error the reply carries the request's error details and the DIY005 info code, and
            // nothing is read from storage.
            if (request.MessageHeader.ErrorDetails != null)
            {
                response.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                response.MessageHeader.Message.Add(EDIYMessage.Info.ToString(), "DIY005");
            }
            else
            {
                // On success the info code is DIY0015, and the stored result for the current
                // scanning ID and DIY name is added to the reply.
                response.MessageHeader.Message.Add(EDIYMessage.Info.ToString(), "DIY0015");

                var tunePerformanceResult = DataAccess.GetTunePerformanceResult(DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);

                // If no stored result is found, the reply still goes out with only the info code.
                if (tunePerformanceResult != null)
                {
                    response.MessageHeader.Message.Add(EDIYMessage.OptimizationsAvailable.ToString(), tunePerformanceResult.OptimizationsAvailable);
                    response.MessageHeader.Message.Add(EDIYMessage.OptimizationsDone.ToString(), tunePerformanceResult.OptimizationsDone);
                    response.MessageHeader.Message.Add(EDIYMessage.OptimizationsDoneList.ToString(), tunePerformanceResult.ScanIdAndCountList);
                }
            }

            // Sent through SendResponse, the same call Troubleshoot uses to forward SRE requests.
            WorkflowEngineManager.SendResponse(response);

            // The log names the incoming request's IDs, not the DIY15 UI IDs of the reply.
            Logger.Info(string.Format("Response sent to UI for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }

        /// <summary>
        /// Timeout callback registered by Troubleshoot. It reports error 20005 with a timeout
        /// exception and does not itself message the UI or cancel SRE.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            AppErrorHandler.HandleError("20005", true, new Exception("Progress Timeout for DIY15 flow"));
        }

        #endregion
    }
}
