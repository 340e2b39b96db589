/*
 * Handles cancel requests and acknowledgements for running scans. The cancel route depends on the
 * diagnostics manager's current factory type: it stops an enumeration in progress, sends a stop
 * message to SRE, sends a cancel job to PC-DR, or, for driver and download, finishes locally.
 * Shared scan state lives in DiagnosticsManager.ScanningInfo.BaseInfo: the held-back
 * ScanSwitchingModel, the IsCancelClicked flag and the CancelTriggerPoint that separates user
 * cancels from automatic ones. Paths that resume a paused scan set IsCancelClicked before calling
 * ResumeScan, and a held-back switching request is cleared before it is executed.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Implements both handler interfaces, so the workflow engine can hand it cancel requests
    /// through CancelScan and acknowledgements through Ack.
    /// </summary>
    public class SoftwareScanHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Property to indicate IWorkflowEngineManager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// IDataAccess object
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Property to get IDiagnosticsManager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsManager { get; set; }

        /// <summary>
        /// Property to indicate MessageTracker 
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }


        /// <summary>
        /// Static, so one logger is shared by every handler instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SoftwareScanHandler));

        /// <summary>
        /// This method to resume the pending scan after closing CTA message
        /// </summary>
        public void Ack(BaseModel data)
        {
            try
            {
                // The SRE timeout entry is removed first, so the tracker stops waiting for SRE
                // once any acknowledgement arrives.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                // Only acknowledgements that come from SRE tell the UI that the cancel finished;
                // acknowledgements from other sources skip that notice.
                if (data.MetaData.Source == ClientSource.SRE)
                {
                    HandleResponseToUI();
                }

                // The held-back request is copied and its slot cleared before it is executed, so a
                // second Ack call cannot run the same request twice.
                if (DiagnosticsManager.ScanningInfo.BaseInfo.ScanSwitchingModel != null)
                {
                    Logger.Info("Scan switch Model exist.");
                    BaseModel requestModel = DiagnosticsManager.ScanningInfo.BaseInfo.ScanSwitchingModel;
                    DiagnosticsManager.ScanningInfo.BaseInfo.ScanSwitchingModel = null;
                    Logger.Info("Resuming scan for the context switching model");
                    WorkflowEngineManager.Execute(requestModel);
                }
                // The flag is set before ResumeScan so that the resumed scan sees it was
                // cancelled.
                DiagnosticsManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                DiagnosticsManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so Ack never throws back to the engine, but
                // every step after the failing one is skipped.
                Logger.Error("Exception occurred in while processing Ack request", exception);
            }
        }

        /// <summary>
        /// This method will be used to respond to the cancel request calls from the UI.
        /// </summary>
        /// <param name="request">Contains Request details with MessageID and Command</param>
        public void CancelScan(BaseModel request)
        {
            try
            {
                Logger.Info("Scan Cancel Request received");

                // The enumeration shortcut applies only to these two factory types, and only while
                // enumeration is actually running.
                if(DiagnosticsManager.CurrentFactoryType == DiagnosticManager.ScanFactoryType.HardwareTestFactory || DiagnosticsManager.CurrentFactoryType == DiagnosticManager.ScanFactoryType.PcDrEnemuration)
                {
                    //Scanning is in progress with type Enumeration
                    if (DiagnosticsManager.PcDrConnManager.IsEnumerationRunning())
                    {
                        Logger.Info("Exception occurred in while cancelling scan");
                        // Pending enumeration data is flushed, the cancel flag is set and the
                        // paused scan is resumed before anyone is told, so the scan can wind down
                        // on its own.
                        DiagnosticsManager.PcDrConnManager.FlushEnumerationData();
                        DiagnosticsManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                        DiagnosticsManager.ResumeScan();
                        // A user-triggered cancel sends the UI an unexpected-error redirect and
                        // builds an eSupport response. An automatic cancel only signals
                        // AutoCancelScanCompleted, which a caller can wait on.
                        if (DiagnosticsManager.ScanningInfo.BaseInfo.CancelTriggerPoint != CancelTriggerPoint.Auto)
                        {
                            WorkflowEngineManager.SendResponse(SREMessageProducer.GetUnexpectedScanErrorMessage("UIInstance", "Redirect", ""));
                            HandlerUtility.ConstructESupportResponse(string.Empty, 1, "Scanning cancelled during Enumeration flow");
                        }
                        else
                        {
                            DiagnosticsManager.ScanningInfo.BaseInfo.AutoCancelScanCompleted.Set();
                        }

                        // Returning here skips the optimization status update, the factory switch
                        // and the final log line.
                        return;
                    }             
                }


                // Only cancels not triggered automatically record a Cancelled optimization result.
                if (DiagnosticsManager.ScanningInfo.BaseInfo.CancelTriggerPoint != CancelTriggerPoint.Auto)
                {
                    HandlerUtility.SetOptimizationResultStatus(OptimizationResult.Cancelled, true);
                }

                // Scanning job is not started, so not required to send cancel message to SRE Or PCDR.
                if (DiagnosticsManager.CurrentFactoryType == DiagnosticManager.ScanFactoryType.None)
                {
                    Logger.Info("Current executing factory is none, dropping the request.");
                    // This early return also skips the closing log line, because nothing was sent.
                    return;
                }

                // Scanning job is started, so need to sen cancel message to SRE Or PCDR
                switch (DiagnosticsManager.CurrentFactoryType)
                {
                    // These five factories all run their scans through SRE, so they share one stop
                    // message.
                    case DiagnosticManager.ScanFactoryType.CleanFilesFactory:
                    case DiagnosticManager.ScanFactoryType.TunePerformanceFactory:
                    case DiagnosticManager.ScanFactoryType.OptimizeNetworkFactory:
                    case DiagnosticManager.ScanFactoryType.SecurityFactory:
                    case DiagnosticManager.ScanFactoryType.DIYTroubleShootFactory:
                            SendCancelMessageToSRE();
                        break;
                    // A hardware test reaches this case only when enumeration is not running,
                    // because a running enumeration returned earlier.
                    case DiagnosticManager.ScanFactoryType.HardwareTestFactory:
                            SendCancelMessageToPcDr(request);
                        break;
                    case DiagnosticManager.ScanFactoryType.DriverAndDownloadFactory:
                            // Driver and download has no external job to stop. The flag is set and
                            // the UI is told directly, then any held-back request runs, just as in
                            // Ack.
                            DiagnosticsManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                            HandleResponseToUI();
                            //Checking for requests in queue when currently running request is Driver and Download flow
                        if (DiagnosticsManager.ScanningInfo.BaseInfo.ScanSwitchingModel != null)
                        {
                            Logger.Info("Scan switch Model exist.");
                            BaseModel requestModel = DiagnosticsManager.ScanningInfo.BaseInfo.ScanSwitchingModel;
                            DiagnosticsManager.ScanningInfo.BaseInfo.ScanSwitchingModel = null;
                            Logger.Info("Resuming scan for the context switching model");
                            WorkflowEngineManager.Execute(requestModel);
                        }
                        break;
                    // Any other factory type ends up here and nothing is sent. An example is
                    // PcDrEnemuration with no enumeration running.
                    default:
                        break;
                }

            }
            catch (Exception exception)
            {
                // Even when cancelling fails partway, the flag is set and ResumeScan is called, so
                // a scan waiting to resume is released.
                DiagnosticsManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                DiagnosticsManager.ResumeScan();
                Logger.Error("Exception occurred in while cancelling scan", exception);
            }
            // Runs after the switch or after a caught exception, but not after either early
            // return. It logs the incoming request's IDs, not those of the message that was sent.
            Logger.Info(string.Format("Request sucessfully send for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }

        /// <summary>
        /// This method will be used to send cancel scan message to SRE on error from PCDR
        /// </summary>
        /// <param name="request">Contains Request details with MessageID and Command</param>
        public void SendCancelScanMessageToSREonError(BaseModel request)
        {
            Logger.Info("Sending cancel scan message to SRE");
            string messageId = null;
            string command = null;
            // Chooses the UI status command for the running factory. DIY troubleshooting reuses
            // the scan's own stored MessageID and Command. Any other factory type leaves both
            // null, and they go out as null in the header.
            switch (DiagnosticsManager.CurrentFactoryType)
            {
                case ScanFactoryType.DIYTroubleShootFactory:
                    messageId = DiagnosticsManager.ScanningInfo.BaseInfo.MessageID;
                    command = DiagnosticsManager.ScanningInfo.BaseInfo.Command;
                    break;
                case ScanFactoryType.CleanFilesFactory:
                    messageId = CommandTable.CleanFilesScanUIStatusHandler.MessageID;
                    command = CommandTable.CleanFilesScanUIStatusHandler.Command;
                    break;
                case ScanFactoryType.OptimizeNetworkFactory:
                    messageId = CommandTable.OptimizeNetworkFixUIStatusSREHandler.MessageID;
                    command = CommandTable.OptimizeNetworkFixUIStatusSREHandler.Command;
                    break;
                case ScanFactoryType.SecurityFactory:
                    messageId = CommandTable.SecurityFixUIStatusHandler.MessageID;
                    command = CommandTable.SecurityFixUIStatusHandler.Command;
                    break;
                case ScanFactoryType.TunePerformanceFactory:
                    messageId = CommandTable.TunePerformanceFixUIStatusSREHandler.MessageID;
                    command = CommandTable.TunePerformanceFixUIStatusSREHandler.Command;
                    break;
                default:
                    break;
            }

            // The message is marked as coming from PCDR to the UI, asynchronous, with no
            // acknowledgement and Status false. It copies the incoming request's version.
            BaseModel baseModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.PCDR,
                    Target = ClientSource.UIInstance,
                    AckRequired = false,
                    MessageType = MessageType.ASYNC,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader()
                {
                    Command = command,
                    MessageID = messageId,
                    Status = false,
                    Message = new Dictionary<string, object>()
                }
            };

            // Sending an error scan response to UI that scan is cancelled
            WorkflowEngineManager.SendResponse(baseModel);

            // Sending cancel scan message to SRE and changing Scan final result to cancelled
            SendCancelMessageToSRE();
        }
        /// <summary>
        /// Saves one history row that records a failed run with duration "0" and no result details.
        /// It adds a device description or scan type when the trigger info allows.
        /// </summary>
        private void SaveDiagHistory()
        {
                DiagHistory diagHistoryData = new DiagHistory
                {
                    CreatedDateTime = DateTime.Now,
                    ScriptDuration = "0",
                    DiagDetails = null,
                    ScriptFullResultsLocation = string.Empty,
                    ScriptResult = EDiagHistoryStatus.Failure.ToString(),
                    ScriptResultKey = EDiagHistoryStatus.Failure.ToString(),
                    SourceType = DiagnosticsManager.TriggerScanInfo != null ? DiagnosticsManager.TriggerScanInfo.DiagnosticFlowType.ToString() : string.Empty,
                    LaunchContext = DiagnosticsManager.ScanningInfo.BaseInfo != null ? DiagnosticsManager.LaunchContext.ToString() : LaunchContext.ESupport.ToString()
                };
                if (DiagnosticsManager.TriggerScanInfo != null)
                {
                    string flowType = DiagnosticsManager.TriggerScanInfo.DiagnosticFlowType.ToString();
                    // Both sides are upper-cased, so the flow type is compared without regard to
                    // case.
                    if (flowType.ToUpper().Equals(DiagnosticFlowType.DIRECTDEVICEDIAG.ToString().ToUpper()))
                    {
                        BaseModel baseModel = DiagnosticsManager.TriggerScanInfo.CurrentProcessingRequest;
                        string deviceId = string.Empty;
                        if (baseModel != null)
                        {
                            // If the DeviceID key is missing, IndividualScanType stays unset for a
                            // direct device run.
                            if (baseModel.MessageHeader.Message.ContainsKey(ERunDiags.DeviceID.ToString()))
                            {
                                deviceId = baseModel.MessageHeader.Message[ERunDiags.DeviceID.ToString()].ToString();
                                diagHistoryData.IndividualScanType = GetDeviceDescription(deviceId);
                            }
                        }
                    }
                    // This test excludes DIRECTDEVICEDIAG, so it never overwrites the device
                    // description set above. It copies the scan type only when BaseInfo exists.
                    if (flowType.ToUpper().EqualsAny(DiagnosticFlowType.ESUPPORT.ToString().ToUpper(), DiagnosticFlowType.RUNDIAGS.ToString().ToUpper())
                        && DiagnosticsManager.ScanningInfo.BaseInfo != null)
                    {
                        diagHistoryData.IndividualScanType = DiagnosticsManager.ScanningInfo.BaseInfo.IndividualScanType;
                    }
                }

                if (diagHistoryData != null)
                    DataAccess.SaveDiagHistoryDetails(diagHistoryData);
        }

        /// <summary>
        /// Returns an empty string for a null or empty ID. It first looks for an exact match in the
        /// top-level device list. Otherwise it asks HandlerUtility.GetDeviceDetails about each
        /// top-level device in turn and keeps the first non-null result. If nothing matches, it
        /// returns an empty string.
        /// </summary>
        private string GetDeviceDescription(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return "";
            // Only the nested device list of the first entry in Devices is searched.
            List<Device> deviceLists = DiagnosticsManager.ScanningInfo.BaseInfo.EnumeratedData.DeviceListMessage.Devices.FirstOrDefault().Devices;
            Device deviceFound = deviceLists.Where(x => x.DeviceID.Equals(deviceId)).FirstOrDefault();
            if (deviceFound == null)
            {
                foreach (Device deviceX in deviceLists)
                {
                    deviceFound = HandlerUtility.GetDeviceDetails(deviceId, deviceX);
                    // Stops at the first device that yields a match, so later devices are never
                    // examined.
                    if (deviceFound != null)
                        break;
                }
            }

            if (deviceFound == null)
                return string.Empty;

            return deviceFound.Description;
        }

        /// <summary>
        /// This method will be used to send cancel scan message to SRE when there is no response received from SRE on cancel validation
        /// with any one of the cancel criteria
        /// </summary>
        private void SendCancelMessageToSRE()
        {
            // The stop message asks for an acknowledgement, which SRE answers through Ack. It uses
            // a fixed version "1.0.0", unlike the error path, which echoes the request's version.
            BaseModel sreBaseModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    MessageType = MessageType.ASYNC,
                    Target = ClientSource.SRE,
                    Source = ClientSource.PCDR,
                    Version = "1.0.0"
                },
                MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.SoftwareScanStopSREHandler.Command,
                    MessageID = CommandTable.SoftwareScanStopSREHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };

            // The final result is written only when a scanning ID is recorded. The stop message is
            // sent either way.
            if (DiagnosticsManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID != null)
            {
                // Update the scan final result
                DataAccess.UpdateScanStatus(DiagnosticsManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID, ScanFinalResult.CancelledByUser);
            }

            // Get the cleanfiles scanning job id and add to Scanning cancel packet.
            sreBaseModel.MessageHeader.Message.Add(ECleanFiles.ScanJobId.ToString(), DiagnosticsManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.SRE));
            // The message carries the job ID that was recorded for SRE, so SRE knows which job to
            // stop.
            WorkflowEngineManager.SendResponse(sreBaseModel);
            Logger.Info(string.Format("Cancel request processed for MessageID-{0} and Command-{1}", sreBaseModel.MessageHeader.MessageID, sreBaseModel.MessageHeader.Command));
        }

        /// <summary>
        /// This method will be used to send cancel scan message to PC-DR.
        /// </summary>
        private void SendCancelMessageToPcDr(BaseModel request)
        {
            // The PC-DR cancel needs no acknowledgement, and both its source and its target are
            // PCDR.
            BaseModel pcDrBaseModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = false,
                    MessageType = MessageType.ASYNC,
                    Target = ClientSource.PCDR,
                    Source = ClientSource.PCDR,
                    Version = "1.0.0"
                },
                MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.PcDrCancelJob.Command,
                    MessageID = CommandTable.PcDrCancelJob.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };

            // Get the PcDR scanning job id and add to Scanning cancel packet.
            pcDrBaseModel.MessageHeader.Message.Add(ECleanFiles.ScanJobId.ToString(), DiagnosticsManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PCDR));
            // Dispatched with Execute, the same call that runs held-back requests, rather than
            // SendResponse as the SRE stop message is.
            WorkflowEngineManager.Execute(pcDrBaseModel);
        }

        /// <summary>
        /// This method to construct UI request UI response.
        /// </summary>
        private void HandleResponseToUI()
        {
            // Both conditions must hold: the launch context must allow user interaction and the UI
            // instance must be connected. Otherwise the cancel completes without telling the UI.
            if (HandlerUtility.IsUserInteractableLaunchContext() && WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.UIInstance))
            {
                Logger.Info("Cancel completed message send to UI");

                // The acknowledgement reuses the SoftwareScanCancelScan message ID and command, so
                // the UI can match it to its cancel request.
                WorkflowEngineManager.SendResponse(SREMessageProducer.GetCancelScanAckMessage(CommandTable.SoftwareScanCancelScan.MessageID, CommandTable.SoftwareScanCancelScan.Command));
            }
        }
    }
}
