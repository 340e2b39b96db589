/*
 * Runs the hardware enumeration exchange with PcDr and stores its result in the shared scan state.
 * GetSysInfo registers a RunDiags timeout, with MessageTimeOutException as its callback, and then
 * sends the enumeration event. Ack handles PcDr's acknowledgement of that event, and
 * GetSysInfoStatus handles the progress messages that follow. Both of these reset the RunDiags
 * tracking and settle the blocking-call wait kept by EnumerationBlockingCallHandler. When progress
 * reaches "100", the device list is stored in PcDrScanManager.ScanningInfo.BaseInfo.EnumeratedData
 * and a follow-up message built from the HwDiagListHandler command entry is sent to PcDr.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;
using Newtonsoft.Json;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class HwDeviceListHandler : BaseHandler, IRequestHandler, IAckHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HwDeviceListHandler));

        /// <summary>
        /// Owns the ScanningInfo.BaseInfo state this handler writes: the job id in Ack and the
        /// enumerated data in PersistEnumeratedData. It also ends the PcDr session when sequence
        /// numbers mismatch.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager PcDrScanManager { get; set; }

        [Dependency]
        public IWorkflowSessionManager WorkFlowSessionManager { get; set; }

        /// <summary>
        /// Start puts the agent into waiting when PcDr reports a recoverable lock or busy state.
        /// Stop ends that wait once the call is answered or given up.
        /// </summary>
        [Dependency]
        public IPcDrBlockingJobHandler EnumerationBlockingCallHandler { get; set; }

        /// <summary>
        /// Works on the key MessageTrackerTimeOutKey.RunDiags: GetSysInfo registers the timeout,
        /// and Ack and GetSysInfoStatus reset it.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Takes the job id from every ack before looking at its status. A failed ack without
        /// ErrorDetails changes no wait state and sends no response; only the finally step runs for
        /// it.
        /// </summary>
        public void Ack(BaseModel request)
        {
            try
            {
                PcDrScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                if (request.MessageHeader.Status)
                {
                    Logger.Info("Enumeration call successful");
                    EnumerationBlockingCallHandler.StopWaitingBlockingCall();
                }
                else
                {
                    // ErrorDetails arrives as an untyped object, so its ToString text is parsed as
                    // JSON into PcDrErrorDetails. Text that is not valid JSON throws, and the
                    // catch below logs it.
                    PcDrErrorDetails errorDetails = request.MessageHeader.ErrorDetails != null ? JsonConvert.DeserializeObject<PcDrErrorDetails>(request.MessageHeader.ErrorDetails.ToString()) : null;
                    if (errorDetails != null)
                    {
                        switch (errorDetails.ErrorNumber)
                        {
                            // Recovery true means PcDr expects the lock to clear, so the agent
                            // keeps waiting. Otherwise a HardwareDiagsBlock response is built and
                            // the wait stops.
                            case (int)ErrorStatus.EnumerationLockTimeout:
                                Logger.Error($"PcDr blocking call message: {errorDetails.Description}");
                                if (errorDetails.Recovery)
                                {
                                    EnumerationBlockingCallHandler.StartWaitingBlockingCall();
                                }
                                else
                                {
                                    HandlerUtility.ConstructESupportResponse(string.Empty, (int)SupportAssistUtilities.Utilities.CommandTable.HardwareDiagsInformation.HardwareDiagsBlock, "Enumeration blocked");
                                    EnumerationBlockingCallHandler.StopWaitingBlockingCall();
                                }
                                break;
                            // The session is ended before the error page is shown; no
                            // blocking-call state changes on this path.
                            case (int)ErrorStatus.EnumerationSequenceNumberMismatch:
                                Logger.Error($"Sequence no synchronized error occured with PcDr: {errorDetails.Description}");
                                PcDrScanManager.TerminatePcDrSessionOnError();
                                PcDrScanManager.RedirectToErrorPage();
                                break;
                            // Splits the same way as the lock timeout: a recoverable error keeps
                            // waiting, and any other is reported as blocked with its own text.
                            case (int)ErrorStatus.EnumerationCurrentlyBusy:
                                if (errorDetails.Recovery)
                                {
                                    Logger.Info("PcDr is currenly busy running in other task, stopping enumeration call tracking");
                                    EnumerationBlockingCallHandler.StartWaitingBlockingCall();
                                }
                                else
                                {
                                    HandlerUtility.ConstructESupportResponse(string.Empty, (int)SupportAssistUtilities.Utilities.CommandTable.HardwareDiagsInformation.HardwareDiagsBlock, "Enumeration blocked as already running");
                                    EnumerationBlockingCallHandler.StopWaitingBlockingCall();
                                }
                                break;
                            // Any other error number is treated as a block that cannot recover,
                            // whatever its Recovery flag says.
                            default:
                                HandlerUtility.ConstructESupportResponse(string.Empty, (int)SupportAssistUtilities.Utilities.CommandTable.HardwareDiagsInformation.HardwareDiagsBlock, "Enumeration blocked");
                                EnumerationBlockingCallHandler.StopWaitingBlockingCall();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing Ack request. " + ex.Message);
            }
            finally
            {
                // Runs on every path, exceptions included, so the RunDiags tracking that
                // GetSysInfo registered is reset once PcDr answers.
                this.MessageTracker.ResetProgress(MessageTrackerTimeOutKey.RunDiags);
            }
        }

        /// <summary>
        /// Registers the RunDiags timeout (value 120, callback MessageTimeOutException) before
        /// sending an event to PcDr that asks for an ack. The sequence number comes from the
        /// session manager for CoreSupportAgent. Any exception goes to AppErrorHandler as
        /// OperationFailed.
        /// </summary>
        public void GetSysInfo(BaseModel request)
        {
            try
            {
                Logger.Info("Get system Enumeration request received");
                this.MessageTracker.Register(MessageTrackerTimeOutKey.RunDiags, MessageTimeOutException, 120);

                var response = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        AckRequired = true,
                        Source = ClientSource.CoreSupportAgent,
                        Target = ClientSource.PcDr,
                        Version = "1.0.0.0",
                        MessageType = Torritix.Services.SupportAssist.UtilityFiles.MessageType.Event,
                        SequenceNumber = WorkFlowSessionManager.GetSequenceNumer(ClientSource.CoreSupportAgent)
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.HwDeviceListHandler.MessageID,
                        Command = SupportAssistUtilities.Utilities.CommandTable.HwDeviceListHandler.Command,
                        Message = new Dictionary<string, object>()
                    }
                };

                // nameof gives the literal "Type". It is the key read from the request and also
                // the key written to the outgoing message, and the caller's value is passed on as
                // text.
                const string eSysDiagInfoType = nameof(ESysInfoStatus.Type);
                //Default value in this case will be "Complete" -> shows full UI on Manual Scan
                string type = (request.MessageHeader.Message.ContainsKey(eSysDiagInfoType) && request.MessageHeader.Message[eSysDiagInfoType] != null
                    ? request.MessageHeader.Message[eSysDiagInfoType].ToString()
                    : EnumerationType.Complete.ToString());
                response.MessageHeader.Message.Add(eSysDiagInfoType, type);
                WFEManager.SendResponse(response);
                Logger.Info("Get system Enumeration request sent to PcDr.");
            }
            catch (Exception ex)
            {
                AppErrorHandler.HandleError(((int)ApplicationErrors.OperationFailed).ToString(), true, ex);
            }
        }

        /// <summary>
        /// Each progress message first resets the RunDiags tracking and stops the blocking wait,
        /// and is then acked if the sender asked for one. Only a CurrValue of "100" goes further:
        /// it stores the device list, serializes the hardware details and sends the follow-up
        /// message.
        /// </summary>
        public void GetSysInfoStatus(BaseModel request)
        {
            // Declared outside the try so the catch can tell a failure in the final "100"
            // processing from a failure on an earlier message.
            string progressValue = string.Empty;
            try
            {
                this.MessageTracker.ResetProgress(MessageTrackerTimeOutKey.RunDiags);
                EnumerationBlockingCallHandler.StopWaitingBlockingCall();
                if (request.MetaData.AckRequired)
                {
                    Logger.Info($"Ack message send for  MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
                    WFEManager.SendAcknowledgementAsync(request);
                }

                // A message with no Progress dictionary, or no CurrValue entry in it, is acked but
                // otherwise ignored.
                if (request.MessageHeader.Progress == null || !request.MessageHeader.Progress.ContainsKey(nameof(ESysInfoStatus.CurrValue)))
                {
                    Logger.Info("SysInfo status message does not contains progress message");
                    return;
                }

                // A null CurrValue throws here while progressValue is still empty, so the catch
                // only logs it.
                progressValue = request.MessageHeader.Progress[nameof(ESysInfoStatus.CurrValue)].ToString();
                if (string.IsNullOrEmpty(progressValue))
                {
                    Logger.Info("GetSysInfo status progress message does not have CurrValue");
                    return;
                }

                // Compares the exact text: "50" or "99" return silently, and a form such as
                // "100.0" would not count as complete either.
                if (progressValue != "100")
                {
                    return;
                }

                Logger.Info("GetSysInfoStatus:Calling PersistEnumeratedData");
                // Runs before serializing and sending, so the shared scan state already holds the
                // new device list when the follow-up message goes out.
                this.PersistEnumeratedData(request);

                HandlerUtility.SerializeHarwareMessageDetails(request);
                WFEManager.SendResponse(GetNextEnumeratedMessage());
            }
            catch (Exception ex)
            {
                // Failures while finishing a completed enumeration are escalated as
                // OperationFailed; failures on progress messages before that are only logged.
                if (progressValue == "100")
                {
                    AppErrorHandler.HandleError(((int)ApplicationErrors.OperationFailed).ToString(), true, ex);
                }
                else
                {
                    Logger.Error($"Exception occurred in while processing GetDiagsInfoStatus request. Details:{ex.Message}");
                }
            }
        }

        /// <summary>
        /// Callback that GetSysInfo hands to MessageTracker.Register; it raises OperationFailed
        /// with a progress-timeout exception.
        /// </summary>
        private void MessageTimeOutException()
        {
            AppErrorHandler.HandleError(((int)ApplicationErrors.OperationFailed).ToString(), true, new Exception("Progress timeout for enumeration call."));
        }

        private void PersistEnumeratedData(BaseModel request)
        {
            var deviceListMessage = this.GetDeviceDetails(request);

            // save the FilteredResultsLocation in appsetting table only when it is not null. On manual Diag run, last updated path is fetched and enumeration call is made . This is to avoid overwriting the location with null in this case.
            if (deviceListMessage != null && !string.IsNullOrEmpty(deviceListMessage.FullResultsLocation))
            {
                // Reached only when a non-empty FullResultsLocation was parsed, so a message
                // without one leaves the stored path as it was.
                Logger.Info("Saving value for EAppSetting.LatestSysInfoFilePath. FilteredResultsLocation is " + deviceListMessage.FilteredResultsLocation);
                DataAccess.SaveAppSettingValue(EAppSetting.LatestSysInfoFilePath, deviceListMessage.FilteredResultsLocation);
            }
            else
            {
                Logger.Info("EAppSetting.LatestSysInfoFilePath value not saved");
            }

            // An existing SystemInformation keeps its other fields and only has DeviceListMessage
            // replaced. A new one is created only when none exists yet.
            if (PcDrScanManager.ScanningInfo.BaseInfo.EnumeratedData == null)
            {
                PcDrScanManager.ScanningInfo.BaseInfo.EnumeratedData = new SystemInformation()
                {
                    DeviceListMessage = deviceListMessage
                };
            }
            else
            {
                PcDrScanManager.ScanningInfo.BaseInfo.EnumeratedData.DeviceListMessage = deviceListMessage;
            }

            PcDrScanManager.ScanningInfo.BaseInfo.EnumeratedData.ModifiedDate = DateTime.Now;
        }


        /// <summary>
        /// Missing or null string fields become empty strings. A missing Duration becomes 0, and a
        /// present null also gives 0 through Convert.ToInt32. Devices has no such guard: a missing
        /// key throws, and its value's text must deserialize as JSON into a list of Device.
        /// </summary>
        private DeviceListMessage GetDeviceDetails(BaseModel request)
        {
            return new DeviceListMessage()
            {
                JobID = request.MessageHeader.Message.ContainsKey(EDeviceList.JobId.ToString()) && request.MessageHeader.Message[EDeviceList.JobId.ToString()] != null ?
                         request.MessageHeader.Message[EDeviceList.JobId.ToString()].ToString() : string.Empty,
                Duration = request.MessageHeader.Message.ContainsKey(EDeviceList.Duration.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[EDeviceList.Duration.ToString()]) : 0,
                FilteredResultsLocation = request.MessageHeader.Message.ContainsKey(EDeviceList.FilteredResultsLocation.ToString()) && request.MessageHeader.Message[EDeviceList.FilteredResultsLocation.ToString()] != null ?
                         request.MessageHeader.Message[EDeviceList.FilteredResultsLocation.ToString()].ToString() : string.Empty,
                FullResultsLocation = request.MessageHeader.Message.ContainsKey(EDeviceList.FullResultsLocation.ToString()) && request.MessageHeader.Message[EDeviceList.FullResultsLocation.ToString()] != null ?
                         request.MessageHeader.Message[EDeviceList.FullResultsLocation.ToString()].ToString() : string.Empty,
                Devices = JsonConvert.DeserializeObject<List<Device>>(request.MessageHeader.Message[EDeviceList.Devices.ToString()].ToString())

            };
        }

        /// <summary>
        /// Builds the follow-up event sent to PcDr after enumeration completes: Status true, the
        /// HwDiagListHandler command entry, an ack request, and no Message dictionary.
        /// </summary>
        private BaseModel GetNextEnumeratedMessage()
        {
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.CoreSupportAgent,
                    Target = ClientSource.PcDr,
                    MessageType = Torritix.Services.SupportAssist.UtilityFiles.MessageType.Event,
                    AckRequired = true,
                    Version = "1.0.0.0"
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = SupportAssistUtilities.Utilities.CommandTable.HwDiagListHandler.MessageID,
                    Command = SupportAssistUtilities.Utilities.CommandTable.HwDiagListHandler.Command,
                    Status = true
                }
            };
        }
    }
}
