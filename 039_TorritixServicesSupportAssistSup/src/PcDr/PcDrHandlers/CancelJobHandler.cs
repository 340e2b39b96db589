#region Namespace Declarations

using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

#endregion

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// Cancel Job handler is to control the cancellation of the remote session
    /// </summary>
    public class CancelJobHandler : IRequestHandler, IAckHandler
    {
        #region Private Variables

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CancelJobHandler), "");

        #endregion Private Variables

        #region Properties

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        #endregion Properties
        #region Public Methods

        /// <summary>
        /// Ack method for the PcDr Cancel Job request
        /// This method will process ack detail and if a sequence number error is present
        /// terminate the PcDr session and redirect to error page
        /// </summary>
        /// <param name="data">PcDr CancelJob Ack Request from PcDr</param>
        public void Ack(BaseModel data)
        {
            // Failures are only logged, so a bad acknowledgement never propagates back into the
            // workflow engine that dispatched it.
            try
            {
                // An acknowledgement without metadata or header carries nothing to act on and is
                // ignored.
                if (data.MetaData == null || data.MessageHeader == null)
                {
                    return;
                }
                // Error details arrive as an untyped object, so they are serialized back to text
                // and deserialized into the typed error shape.
                PcDrErrorDetails ackMessage = data.MessageHeader.ErrorDetails != null ? JsonConvert.DeserializeObject<PcDrErrorDetails>(data.MessageHeader.ErrorDetails.ToString()) : null;
                // Only error 20010, a sequence number mismatch, ends the session; every other
                // error code in an acknowledgement is ignored here.
                if (ackMessage != null && ackMessage.ErrorNumber == 20010)
                {
                    Logger.Error($"Sequence no synchronized error occured with PcDr: {ackMessage.Description}");
                    DiagnosticsScanManager.TerminatePcDrSessionOnError();
                    DiagnosticsScanManager.RedirectToErrorPage();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing Ack request: {ex.Message} ");
            }
        }

        /// <summary>
        /// Stop method to send a cancel job request to PcDr for the running notification or hardware job
        /// </summary>
        /// <param name="request">PcDr Stop Request from SD UI</param>
        public void Stop(BaseModel request)
        {
            try
            {
                // The cancel command asks for an acknowledgement, so the reply comes back through
                // Ack on this handler.
                BaseModel cancelModel = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        MessageType = MessageType.Command,
                        Target = ClientSource.PcDr,
                        Source = ClientSource.SupportAssistUI,
                        Version = "1.0.0"
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = Utilities.CommandTable.PcDrCancelJob.Command,
                        MessageID = Utilities.CommandTable.PcDrCancelJob.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                //Check and cancel diagnostics job
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID != null && DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID != null)
                {
                    // The scan record is marked canceled before any job is cancelled, whether or
                    // not a job is found below.
                    DataAccess.UpdateScanStatus(DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID, ScanFinalResult.Canceled);
                }

                // Stays false when neither a notification nor a hardware job ID is found, which
                // means no cancel command goes out.
                bool isCancelTriggered = false;

                //Check and cancel the notification jobs
                string notificationJobID = request.MessageHeader.Message.ContainsKey(ECleanFiles.NotoficatonJobID.ToString()) ? Convert.ToString(request.MessageHeader.Message[ECleanFiles.NotoficatonJobID.ToString()]) : string.Empty;
                if (!string.IsNullOrEmpty(notificationJobID))
                {
                    Logger.Info("Cancelling PcDr notification call");
                    // The key is removed from the incoming request so the same notification job is
                    // not cancelled twice if the request is processed again.
                    request.MessageHeader.Message.Remove(ECleanFiles.NotoficatonJobID.ToString());
                    isCancelTriggered = true;
                    cancelModel.MessageHeader.Message.Add("JobID", notificationJobID);
                }
                else
                {
                    //Check and cancel the hardware jobs
                    string hardwareJobID = DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr);
                    if (!string.IsNullOrEmpty(hardwareJobID))
                    {
                        Logger.Info("Cancelling hardware scan");
                        isCancelTriggered = true;
                        cancelModel.MessageHeader.Message.Add("JobID", hardwareJobID);
                    }
                }
                //Check to send cancel request, so that on notification job completion it calls back cancel job handler to trigger ack on the same.
                if (isCancelTriggered)
                {
                    WorkflowEngineManager.SendResponse(cancelModel);
                    Logger.Info($"Cancel request processed for MessageID-{cancelModel.MessageHeader.MessageID} and Command-{cancelModel.MessageHeader.Command}");
                }
                else
                {
                    //Called where cancel job request received but if enum is in progress
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                    DiagnosticsScanManager.ResumeScan();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing Ack request: {ex.Message} ");
            }
        }

        /// <summary>
        /// Resume Esupport Cancel,  In case of esupport cancel, will trigger cancell after 100% progress
        /// </summary>
        /// <param name="request">Hardware complete model for cancel job</param>
        public void ResumeESupportCancel(BaseModel request)
        {
            Logger.Info("ResumeESupportCancel Called");
            // Runs only if Complete deferred an eSupport cancellation; the stored model stays set
            // while it is replayed, so Complete knows it and does not defer it a second time, and
            // is cleared afterwards.
            if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ESupportCancelCompleteModel != null)
            {
                BaseModel clientRequest = DiagnosticsScanManager.ScanningInfo.BaseInfo.ESupportCancelCompleteModel;
                Complete(clientRequest);
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ESupportCancelCompleteModel = null;
            }
        }

        /// <summary>
        /// Cancel Complete handler will be called when notification job is cancelled
        /// It will post ack for the cancel job as success on the same.
        /// </summary>
        /// <param name="request">Notification complete model for cancelling job</param>
        public void Complete(BaseModel request)
        {
            try
            {
                Logger.Info($"Cancel Trigger point: {DiagnosticsScanManager.ScanningInfo.BaseInfo.CancelTriggerPoint.ToString()}");
                // The job ID is looked up using the sender of the completion and is used only in
                // the log messages below.
                string jobID = DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(request.MetaData.Source);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }

                string scanFlowType = DiagnosticsScanManager.CurrentScanFlowType.ToString().ToLower();

                // A successful eSupport cancel outside enumeration is stored and finished later by
                // ResumeESupportCancel (which replays the stored model), so no acknowledgement to
                // the UI and no session handling happen yet.
                if (request.MessageHeader.ErrorDetails == null && DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked && DiagnosticsScanManager.CurrentFactoryType != ScanFactoryType.PcDrEnemuration  && scanFlowType.Contains("esupport")
                    && request != DiagnosticsScanManager.ScanningInfo.BaseInfo.ESupportCancelCompleteModel)
                {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ESupportCancelCompleteModel = request;
                    Logger.Info("Setting Cancel Timer to wait for 100/100 progress");
                    return;
                }
                // A failed eSupport cancel reports failure and closes the UI, then still continues
                // with the normal completion steps below.
                if (request.MessageHeader.ErrorDetails != null && scanFlowType.Contains("esupport"))
                {
                    HandlerUtility.ConstructESupportResponse(string.Empty, (int)CustomResultCode.FAILED, "Error Occured while cancelling the scan");
                    HandlerUtility.CloseUI(DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType.ToString());
                }
                Logger.Info(string.Format("Sucessfully job cancelled by source {0} and jobid: {1}", request.MetaData.Source.ToString(), jobID));
                #region Sending cancel ack for UI
                Logger.Info("Cancel completed message send to UI");
                // Automatic cancellations were not requested from the UI, and with no web UI
                // socket session there is nobody to notify, so both cases skip the
                // acknowledgement.
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.CancelTriggerPoint != CancelTriggerPoint.Auto && WorkflowEngineManager.SessionManager.GetWebSocketSessionId(ClientSource.WebUI) != null)
                {
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetCancelScanAckMessage("SoftwareScan", "CancelScan"));
                }
                #endregion
                // Set after any deferral check, so a cancellation that reaches this point always
                // leaves the cancel flag raised.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                Logger.Info(string.Format("All operation sucessfull after job cancelled by {0} and jobid: {1}", request.MetaData.Source.ToString(), jobID));
                // Resuming scan post canceling the context switched session
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanSwitchingModel != null)
                {
                    // The saved model is cleared before it is executed so the switched scan is
                    // resumed only once.
                    BaseModel clientRequest = DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanSwitchingModel;
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanSwitchingModel = null;
                    Logger.Info("Resuming scan for the context switching model");
                    WorkflowEngineManager.Execute(clientRequest);
                }
                // If the UI is closing while PcDr is still connected, the session is terminated
                // through the workflow engine after cancellation.
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrConnState == PcDrConnectionState.Connected && DiagnosticsScanManager.ScanningInfo.BaseInfo.IsUITerminating)
                {
                    BaseModel closeSessionModel = SREMessageProducer.GetSRECancelScanOnErrorMessage("Terminate", "Session");
                    WorkflowEngineManager.Execute(closeSessionModel);
                }
            }
            catch (Exception ex)
            {
                // Every exception is swallowed, so a failure partway through can leave the cancel
                // acknowledgement, the resume or the session close undone.
                Logger.Error(string.Format("Exception occurred in while processing Ack request: {0} ", ex.Message));
            }
        }

        #endregion Public Methods
    }
}
