/*
 * Asks PcDr for the state of the current diagnostics job and reacts to its reply. GetPcDrJobStatus
 * sends a GetJobStatus request carrying the recorded PcDr job ID. Ack handles the acknowledgement:
 * it stops the job-status timeout and reads "JobStatus". A running job re-arms the RunDiags
 * timeout; failures go to LogErrorAndFlushScan. That method is the shared teardown path: it clears
 * RunDiags tracking, logs any PcDr error details, marks the scan cancelled and completed, and
 * notifies the UI and eSupport. TimeoutExceptionForRunDiags is the callback the tracker runs when
 * the re-armed RunDiags timeout expires.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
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

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// JobStatusHandler class handles the all JobStatus messages
    /// </summary>
    public class JobStatusHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Instance of <see cref="IWorkflowEngineManager"/>
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Instance of <see cref="IDiagnosticsManager"/>
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Instance of <see cref="IMessageTracker"/>
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Instance of <see cref="IApplicationErrorHandler"/>
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Instance of DiagnosticsManager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsManager { get; set; }

        /// <summary>
        /// Log details to log file
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(JobStatusHandler));

        /// <summary>
        /// Ack response message for PcDr Job Status response
        /// </summary>
        /// <param name="data">Ack message</param>
        public void Ack(BaseModel data)
        {
            try
            {
                // Unregistering first means the JobStatusForPcDr timeout cannot fire after a reply
                // has arrived, whichever branch below is taken.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.JobStatusForPcDr);

                // A reply without a payload cannot carry a job status, so it is handled as a
                // failed scan.
                if (data.MessageHeader.Message == null)
                {
                    Logger.Warn("Unexpected Ack message received for PcDr JobStatus");
                    LogErrorAndFlushScan(data);
                    return;
                }

                // A missing key yields an empty string. Together with a false Status flag, this
                // sends the reply to the failure path. A present key with a null value throws on
                // ToString and reaches the catch, which also flushes.
                var scanJobStatus = data.MessageHeader.Message.ContainsKey("JobStatus") ? data.MessageHeader.Message["JobStatus"].ToString() : string.Empty;
                if (!data.MessageHeader.Status || string.IsNullOrEmpty(scanJobStatus))
                {
                    LogErrorAndFlushScan(data);
                    return;
                }

                Logger.Info("Current JobStatus:-> " + scanJobStatus);

                // Matching is on the lower-cased text, so "Running" and "RUNNING" both hit the
                // first case. Any value other than the two cases is only logged.
                switch (scanJobStatus.ToLower())
                {
                    case "running":
                        Logger.Info("Current job is still running, JobId->" + DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr));
                        // Re-arms RunDiags tracking with a value of 1200. If the tracker's limit
                        // passes with no progress, TimeoutExceptionForRunDiags is invoked.
                        MessageTracker.Register(MessageTrackerTimeOutKey.RunDiags, TimeoutExceptionForRunDiags, 1200);
                        break;

                    case "notrunning":
                        // The scan is torn down only while a PcDr job ID is still recorded and the
                        // active factory is HardwareTestFactory. Otherwise "notrunning" is treated
                        // as a job that already finished.
                        if (!string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr)) && DiagnosticsScanManager.CurrentFactoryType == DiagnosticManager.ScanFactoryType.HardwareTestFactory)
                        {
                            LogErrorAndFlushScan(data);
                        }
                        else
                        {
                            Logger.Info("Previous scan might already completed");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in while processing Ack request: {0} ", ex.Message));
                // Any exception while reading the reply is handled like a failed status, so the
                // scan does not stay waiting.
                LogErrorAndFlushScan(data);
            }
        }

        /// <summary>
        /// Get Job status from PCDr
        /// </summary>
        /// <param name="request"></param>
        public void GetPcDrJobStatus(BaseModel request)
        {
            try
            {
                // AckRequired is set so PcDr answers. The "JobStatus" field that Ack reads comes
                // back in that acknowledgement.
                var reqMessage = new BaseModel()
                {
                    MetaData = new MetaData
                    {
                        AckRequired = true,
                        MessageType = MessageType.Request,
                        Target = ClientSource.PcDr,
                        Source = ClientSource.SupportAssist,
                        Version = "1.0.0"
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = Utilities.CommandTable.PcDrGetJobStatus.Command,
                        MessageID = Utilities.CommandTable.PcDrGetJobStatus.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                // The job ID is sent as recorded; no check is made here that one exists.
                reqMessage.MessageHeader.Message.Add("JobID", DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr));
                Logger.Info("Checking job Status for JobID: " + DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr) + " with client: PcDr");
                WorkflowEngineManager.SendResponse(reqMessage);
            }
            catch (Exception ex)
            {
                // Send failures are only logged. No timeout is registered and scan state is left
                // unchanged.
                Logger.Error(string.Format("Exception occurred while Sending PcDr get job status message: {0} ", ex.Message));
            }
        }

        /// <summary>
        /// If scan failed than Log error to Log file and update UI with Job cancellation
        /// </summary>
        /// <param name="jobStatusResponse"></param>
        private void LogErrorAndFlushScan(BaseModel jobStatusResponse)
        {
            // Stops RunDiags tracking so a scan that is being torn down cannot later trigger
            // TimeoutExceptionForRunDiags.
            MessageTracker.UnRegister(MessageTrackerTimeOutKey.RunDiags);
            // ErrorDetails is turned to text and parsed as JSON into PcDrErrorDetails. When it is
            // absent, only a generic error line is logged.
            PcDrErrorDetails errorResponse = jobStatusResponse.MessageHeader.ErrorDetails != null ? JsonConvert.DeserializeObject<PcDrErrorDetails>(jobStatusResponse.MessageHeader.ErrorDetails.ToString()) : null;

            if (errorResponse != null)
            {
                Logger.Error(string.Format("JobStatus error id: {0} , Error Description : {1}", errorResponse.ErrorNumber, errorResponse.Description));
            }
            else
            {
                Logger.Error("Unable to process JobStatus message by PcDr");
            }
            // Both flags are set together, so other readers of ScanningInfo see the scan as
            // cancelled and its factory run as finished.
            DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
            DiagnosticsScanManager.ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
            // Tells the UI instance to redirect with an unexpected-scan-error message.
            WorkflowEngineManager.SendResponse(DiagnosticManager.SREMessageProducer.GetUnexpectedScanErrorMessage("UIInstance", "Redirect", string.Empty));
            // Reports code 107 with a fixed text to eSupport, whichever failure led here.
            HandlerUtility.ConstructESupportResponse(string.Empty, 107, "Progress response from PcDr didn't come in stipulated time");
        }

        /// <summary>
        /// Handles the timeout exception of the RunDiags
        /// </summary>
        private void TimeoutExceptionForRunDiags()
        {
            // Passes code "10006" and a timeout exception to the application error handler, which
            // receives true as its second argument.
            AppErrorHandler.HandleError("10006", true, new Exception("Progress Timeout for PCDR JobStatus"));
        }
    }
}
