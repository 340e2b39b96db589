/*
 * Runs the prep-step stage of an SRE scan through message callbacks. Scan echoes an
 * acknowledgement back when one is required and arms an SRE progress timeout that calls
 * HandleTimeOutMessage. Status and Ack each push that timeout back. Complete disarms it, saves the
 * reported prep-step times and resumes the scan. Ack with a false status cancels the software scan
 * and redirects to the error page. Each entry point catches any exception, logs it and unregisters
 * the SRE tracker, so a failed step does not later raise the timeout error as well.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The [Dependency] properties are filled by Unity property injection, so they stay null unless
    /// the instance is resolved or built up through the container.
    /// </summary>
    public class PrepStepHandler : IRequestHandler, IAckHandler
    {
        #region Properties
        /// <summary>
        /// Gets or sets Workflowengine manager variable
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets DataAccess variable
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        /// <summary>
        /// Gets or sets DiagnosticsScanManager variable
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets messageTracker variable
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Gets or Sets IApplicationErrorHandler
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }
        #endregion
        /// <summary>
        /// One static logger is shared by every instance of the handler.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PrepStepHandler), string.Empty);

        /// <summary>
        /// Ack Implementation for PrepStepHandler.
        /// SRE dut issue reported as TimeOutError in case of acknowledge (Status value is false) failure for commandID-11.
        /// To handle the acknowledge failure scenario the error will be logged and cancelscan command will be sent to SRE when acknowledgement fails.
        /// </summary>
        public void Ack(BaseModel request)
        {
            try
            {
                // A null request or a request with missing parts ends the call without resetting
                // the timeout or logging anything.
                if (request == null || request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // Reset Timeout
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // A false status means the other side reported failure.
                if (!request.MessageHeader.Status)
                {
                    Logger.Error("Error encountered during SRE scan. SRE returned Status value as false");
                    // Unregistering before the cancel stops the pending progress timeout from also
                    // firing error 20006 after the scan has been cancelled.
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    // The cancel message is built from the software scan handler's message ID and
                    // command, not from the prep step's own values.
                    WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(CommandTable.SoftwareScanHanlder.MessageID,
                                                                                                    CommandTable.SoftwareScanHanlder.Command));
                    // Re-direct to error page
                    DiagnosticsScanManager.RedirectToErrorPage();
                    return;
                }
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                // Any failure here, including one from the cancel or redirect calls, only logs the
                // error and disarms the timeout; no cancel is retried.
                Logger.Error("Exception occurred in while processing Ack request", exception);
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
            }
        }

        /// <summary>
        /// Scan Implementation for PrepStepHandler
        /// </summary>
        /// <param name="request"></param>
        public void Scan(BaseModel request)
        {
            try
            {
                // The request itself is not checked for null, so a null request throws and is
                // handled by the catch below, which unregisters the tracker.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // With no acknowledgement required the method returns before Register, so no
                // timeout is armed for this flow.
                if (!request.MetaData.AckRequired)
                {
                    return;
                }
                // The incoming request object is sent back unchanged as the response.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

                // This arms the SRE timeout with a value of 300. Status and Ack delay it through
                // ResetProgress, and Complete removes it through UnRegister.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing Scan request", exception);
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
            }
        }

        /// <summary>
        /// Handles the time out message.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            // This is the timeout callback. It reports application error "20006" with the flag set
            // to true and an exception naming the PrepStep flow.
            AppErrorHandler.HandleError("20006", true, new Exception("Progress Timeout for PrepStep flow"));
        }

        /// <summary>
        /// Status Implementation for PrepStepHandler
        /// </summary>
        /// <param name="request"></param>
        public void Status(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }

                // Reset Timeout
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // The reply uses the fixed PrepStepScanStatusHandler command and message ID,
                // whatever the incoming header carries.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendResponse(SendPrepStepStatusAckMessage(request, CommandTable.PrepStepScanStatusHandler.Command,
                                                                               CommandTable.PrepStepScanStatusHandler.MessageID));
                }
                // The log line is written even when no acknowledgement was sent.
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing Status request", exception);
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
            }
        }

        /// <summary>
        /// Complete Implementation for PrepStepHandler
        /// </summary>
        /// <param name="request"></param>
        public void Complete(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    return;
                }
                // The acknowledgement is sent before the tracker is unregistered and the details
                // are saved, so it goes out even if those later steps throw.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendResponse(SendPrepStepStatusAckMessage(request, CommandTable.PrepStepCompletehandler.Command,
                                                                              CommandTable.PrepStepCompletehandler.MessageID));
                }

                //Unregister message tracker after PrepStep flow completed.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                // Each of the four prep types takes its ApproxTime from the header's Message
                // dictionary. If the key is present with a non-null value, that value's string
                // form is used; otherwise the time is an empty string. For example, Message
                // {"FileCleanup": 120} yields "120" for FileCleanup and "" for the other three. A
                // null Message dictionary throws and goes to the catch.
                List<PrepDetails> prepDetailsList = new List<PrepDetails>()
                {
                    new PrepDetails(){PrepType=EPrepStep.FileCleanup.ToString(),
                        ApproxTime= ((request.MessageHeader.Message.ContainsKey(EPrepStep.FileCleanup.ToString())) && (request.MessageHeader.Message[EPrepStep.FileCleanup.ToString()]!= null))? request.MessageHeader.Message[EPrepStep.FileCleanup.ToString()].ToString():string.Empty},

                    new PrepDetails(){PrepType=EPrepStep.PerformanceTuneup.ToString(),
                        ApproxTime= ((request.MessageHeader.Message.ContainsKey(EPrepStep.PerformanceTuneup.ToString()))&& (request.MessageHeader.Message[EPrepStep.PerformanceTuneup.ToString()]!= null))? request.MessageHeader.Message[EPrepStep.PerformanceTuneup.ToString()].ToString():string.Empty},

                    new PrepDetails(){PrepType=EPrepStep.NetworkTuneup.ToString(),
                        ApproxTime= ((request.MessageHeader.Message.ContainsKey(EPrepStep.NetworkTuneup.ToString()))&& (request.MessageHeader.Message[EPrepStep.NetworkTuneup.ToString()]!= null))? request.MessageHeader.Message[EPrepStep.NetworkTuneup.ToString()].ToString():string.Empty},

                    new PrepDetails(){PrepType=EPrepStep.VirusScan.ToString(),
                        ApproxTime= ((request.MessageHeader.Message.ContainsKey(EPrepStep.VirusScan.ToString()))&& (request.MessageHeader.Message[EPrepStep.VirusScan.ToString()]!= null))? request.MessageHeader.Message[EPrepStep.VirusScan.ToString()].ToString():string.Empty},
                };

                // save prep details
                DataAccess.SavePrepDetails(prepDetailsList);

                // resume the scan
                DiagnosticsScanManager.ResumeScan();
                // Only the ResumeScanFlow name is logged here; the resume itself was started by
                // the call above.
                Logger.Info(string.Format("ExecuteSREFlow for :{0}", ESREFlowName.ResumeScanFlow));
            }
            catch (Exception exception)
            {
                // Unregistering again here is harmless when the tracker was already removed above,
                // and it also covers failures that happen before that point.
                Logger.Error("Exception occurred in while processing Complete request", exception);
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
            }
        }

        #region Helper methods

        /// <summary>
        /// Send PrepStep Ack Message for Status and Complete Request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="command"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        private BaseModel SendPrepStepStatusAckMessage(BaseModel request, string command, string messageId)
        {
            // The log shows the incoming request's IDs, not the command and message ID of the
            // reply being built.
            Logger.Info(string.Format("Sending Ack for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            // AckRequired is false, so the receiver does not acknowledge this reply. Version and
            // SequenceNumber are copied from the request so the reply can be matched to it. Status
            // is always true, and Progress is an empty dictionary rather than null.
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = MessageType.Scan,
                    Target = ClientSource.Consumer,
                    Source = ClientSource.SRE,
                    Version = request.MetaData.Version,
                    SequenceNumber = request.MetaData.SequenceNumber
                },
                MessageHeader = new MessageHeader
                {
                    Command = command,
                    MessageID = messageId,
                    Status = true,
                    Progress = new Dictionary<string, object>()
                }
            };
        }

        #endregion

    }
}
