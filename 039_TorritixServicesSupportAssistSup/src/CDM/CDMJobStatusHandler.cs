/*
 * Handles the job-status exchange with CDM. GetJobStatus checks an incoming status request, passes
 * it through the error handler and acknowledges it when asked. Get answers with a response that
 * carries NewPC and a JobID copied from the request's sequence number. Ack reads the JobStatus
 * reply and either reports a timeout to the UI or starts a new wait. The three methods share the
 * MessageTracker timers: Ack removes the JobStatusForCDM timer on entry and may register a
 * Migration timer in its place.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    public class CDMJobStatusHandler : BaseHandler, IRequestHandler, IAckHandler
    {
        #region dependency injection

        /// <summary>
        /// Dependency injection for IErrorHandlerApi.
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IMessageTracker.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker
        {
            get; set;
        }
        #endregion dependency injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CDMJobStatusHandler));

        /// <summary>
        /// Acknowledges the impact.
        /// </summary>
        /// <param name="data">The object which holds the Acknowledgement data.</param>
        public void Ack(BaseModel data)
        {
            try
            {
                // Unregistering first means the JobStatusForCDM timeout cannot fire once any reply
                // has arrived, whatever that reply contains.
                this.MessageTracker.UnRegister(MessageTrackerTimeOutKey.JobStatusForCDM);

                // A missing JobStatus key yields an empty string, which the next check treats the
                // same as a failed reply.
                string jobstatus = (data.MessageHeader.Message.ContainsKey("JobStatus")) ? data.MessageHeader.Message["JobStatus"].ToString() : string.Empty;

                // A failed header status and an empty job status both end in the UI timeout
                // message; there is no retry.
                if (!data.MessageHeader.Status || string.IsNullOrEmpty(jobstatus))
                {
                    this.ErrorHandlerApi.SendTimeoutMessageToUI();
                }
                else
                {
                    Logger.Info("Current JobStatus:-> " + jobstatus);

                    // ToLower makes the match case-insensitive, so "Running" and "RUNNING" both
                    // take the first branch. Any value other than the two listed does nothing and
                    // leaves no timer registered, because the old one was removed above.
                    switch (jobstatus.ToLower())
                    {
                        case "running":
                            Logger.Info("Current job is still running, JobId->"+ this.DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.MigrationUI));
                            // A running job starts the wait again: a new Migration timer with the
                            // value 300 calls SendTimeoutMessageToUI unless something unregisters
                            // it first.
                            this.MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);
                            break;
                        case "notrunning":
                            this.ErrorHandlerApi.SendTimeoutMessageToUI();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception lands here, including one from a null header or a null message
                // dictionary, and is passed to HandleCDMException.
                Logger.Error("Exception occurred in while processing Ack request:  " + e.Message);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// to get Job status
        /// </summary>
        /// <param name="request"></param>
        public void Get(BaseModel request)
        {
            try
            {
                // The response echoes the request's sequence number, version and session signature
                // so it can be paired with the request. Its direction is reversed to go from
                // SACore to MigrationUI.
                BaseModel cdmRequest = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = ClientSource.SACore,
                        Target = ClientSource.MigrationUI,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = CommandTable.JobStatusGetHandler.MessageID,
                        Command = CommandTable.JobStatusGetHandler.Command,
                        Message = new Dictionary<string, object>()
                    }
                };

                // NewPC is always true here. JobID reuses the sequence number, not the job ID that
                // Ack logs.
                cdmRequest.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), true);
                cdmRequest.MessageHeader.Message.Add("JobID", cdmRequest.MetaData.SequenceNumber);

                WFEManager.SendResponse(cdmRequest);
                Logger.Info("Succefully send job status Get response  to CDM.");
            }
            catch (Exception)
            {
                // A failure here is only logged; unlike Ack, no error reaches the UI.
                Logger.Error("Failed send jobStatus Get response to CDM.");
            }
        }

        /// <summary>
        /// Process request received from CDM
        /// </summary>
        /// <param name="request"></param>
        public void GetJobStatus(BaseModel request)
        {
            try
            {
                // Every field checked here is read by the steps below. A request that lacks any of
                // them is logged and dropped without an acknowledgement.
                if (request == null || request.MessageHeader == null || request.MetaData == null || request.MessageHeader.MessageID == null || request.MessageHeader.Command == null)
                {
                    // hasHeader keeps the log line from dereferencing a null request or a null
                    // header.
                    bool hasHeader = request != null && request.MessageHeader != null;
                    Logger.Info(string.Format("can not process Message: {0} and Command: {1}", hasHeader ? request.MessageHeader.MessageID : null, hasHeader ? request.MessageHeader.Command : null));
                    return;
                }

                // When the error handler returns false, processing stops before the
                // acknowledgement, so a rejected request is never acknowledged.
                if (!this.ErrorHandlerApi.ProcessErrorDetails(request, true))
                {
                    return;
                }

                if (request.MetaData.AckRequired)
                {
                    this.WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to retrieve Battery Status: " + ex.StackTrace.ToString());
                return;
            }
        }
    }
}
