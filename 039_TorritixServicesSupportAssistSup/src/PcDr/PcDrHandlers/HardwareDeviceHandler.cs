/*
 * Answers an enumeration request in one of two ways: it sends back a combined enumeration result
 * that the diagnostics manager already holds, or it asks the PcDr connection manager to start a
 * new enumeration. DoEnumeration first sends an acknowledgement if the command asks for one. It
 * then reads the enumeration type from the request's Type entry, writes it into the shared
 * scanning info and chooses between the two paths. If any step throws, it sends the stored result
 * instead, so the requester still gets a reply.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    ///  The class handles hardware Run diags *Enumeration* request.
    /// </summary>
    public class HardwareDeviceHandler : BaseHandler, IRequestHandler
    {
        #region Private Variables
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDeviceHandler), "");
        #endregion

        #region IRequestHandler Implementation
        /// <summary>
        /// It handles the incoming request message.
        /// </summary>
        /// <param name="request">The request to process.</param>
        public void DoEnumeration(BaseModel request)
        {
            try
            {
                Logger.Info($"Request received from {request.MetaData.Source.ToString()} with MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
                // Only commands flagged AckRequired are acknowledged, and this happens before any
                // enumeration work starts.
                if (request.MetaData.MessageType == MessageType.Command && request.MetaData.AckRequired)
                {
                    WFEManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send to {request.MetaData.Source.ToString()} for MessageID - {request.MessageHeader.MessageID} and Command - {request.MessageHeader.Command}");
                }

                // The type is reset to Normal on every request, so a Force left in the shared
                // scanning info by an earlier request does not carry over.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrEnumerationType = EnumerationType.Normal;
                if (request.MessageHeader.Message.ContainsKey(ERunDiags.Type.ToString()))
                {
                    // The match ignores case, so "Force" or "FORCE" selects Force and any other
                    // value stays Normal. A null value makes ToString throw, which lands in the
                    // catch and the stored result is sent.
                    if (request.MessageHeader.Message[ERunDiags.Type.ToString()].ToString().ToLower().Equals("force"))
                    {
                        DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrEnumerationType = EnumerationType.Force;
                    }
                }
                // && binds tighter than ||, so this reads (Normal and Completed) or not
                // SoftwareUI. For example, a Force request from SoftwareUI with status Completed
                // runs a new enumeration, while a request from any other launch context gets the
                // stored result even if it asks for Force.
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrEnumerationType == EnumerationType.Normal && DiagnosticsScanManager.ScanningInfo.BaseInfo.EnumerationStatus == PcDrEnumerationStatus.Completed || DiagnosticsScanManager.LaunchContext != LaunchContext.SoftwareUI)
                {
                    SendDefaultCompletedEnumerationResult(request);
                }
                else
                {
                    RunEnumeration(request, DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrEnumerationType);
                }
            }
            catch (Exception ex)
            {
                // The fallback result is sent outside the try, so an exception thrown while
                // sending it reaches the caller.
                DiagnosticsScanManager.AppErrorHandler.LogError("10003", ex);
                SendDefaultCompletedEnumerationResult(request);
            }
        }

        /// <summary>
        /// Send Default completed Enumeration Result
        /// </summary>
        /// <param name="clientRequest">Base model request</param>
        private void SendDefaultCompletedEnumerationResult(BaseModel clientRequest)
        {
           PcdrUtilityHelper helper = new PcdrUtilityHelper();
            // The result is built from the diagnostics manager's current state, not from a fresh
            // PcDr run.
            List<EnumerationDiagCategory> enumerationResponseData = helper.GetCombinedEnumerationInformation(DiagnosticsScanManager);
            BaseModel baseModel = helper.ConstructEnumerationResponse(enumerationResponseData, WFEManager);
            // The reply is addressed back to whichever client sent the request.
            baseModel.MetaData.Target = clientRequest.MetaData.Source;
            WFEManager.SendResponse(baseModel);
            Logger.Info("Enumeration result send successfully");
        }

        /// <summary>
        /// Invoke PcDr to run enumeration
        /// </summary>
        /// <param name="request">Base model request</param>
        /// <param name="enumerationMode">Enumeration type</param>
        private void RunEnumeration(BaseModel request, EnumerationType enumerationMode)
        {
            Logger.Info($"Enumeration call stared with mode: {enumerationMode.ToString()}");
            // The force-enumeration command entry is used for both modes; the chosen mode goes to
            // the connection manager as a separate argument, with ForceCall as the requesting
            // point.
            BaseModel clientRequest = PcDrMessageProducer.GetHardwareTestRunDiagsMessage(SupportAssistUtilities.Utilities.CommandTable.PcDrForceEnumeration.MessageID, SupportAssistUtilities.Utilities.CommandTable.PcDrForceEnumeration.Command);
            DiagnosticsScanManager.PcDrConnManager.InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint.ForceCall, clientRequest, true, enumerationMode);
        }
        #endregion
    }
}
