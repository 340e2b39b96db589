/*
 * Handles pairing messages that come from the UI. A submit request starts pairing through
 * PairingApi.SendPairingMessage, but only when the precheck recorded in the shared MigrationData
 * succeeded and was not cancelled in the UI. A verification code entered by the user is
 * acknowledged to the UI and then forwarded to CDM as a verification code response. As in
 * PairingHandler, exceptions are caught and logged, never rethrown.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>
    /// Class is used to receive/handle messages from UI, and prepare message as per request command.
    /// </summary>
    public class PairingUIHandler : IRequestHandler
    {
        #region Data members

        /// <summary>
        /// Declares ILogger instance Logger to support logging for trace or debug.
        /// </summary>
        private static readonly ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(PairingUIHandler), "");

        /// <summary>
        /// Gets or sets the Workflow Engine Manager Instance
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticsScanManager Instance
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IBaseHandlerApi BaseApi { get; set; }

        [Dependency]
        public IPairingHandlerApi PairingApi { get; set; }
        #endregion


        #region Public member functions


        /// <summary>
        /// Sends no acknowledgement to the UI; it only gates the start of pairing on the precheck
        /// state.
        /// </summary>
        public void CDMVerificationCodeRequest(BaseModel request)
        {
            try
            {
                Logger.Info("CDMVerificationCodeRequest  from UI: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                if ((DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.IsPreCheckSuccess))
                {
                    // On receiving submit code command from UI the ignore battery and network status will become false to process events happened after migration prompt message.
                    DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = false;
                    // Reached only after IgnoreBatteryNetworkEvents has been cleared, so a
                    // cancelled precheck still resumes battery and network event handling.
                    if (!(DiagnosticsScanManager.ScanningInfo.MigrationData.IsPreCheckCancelledInUI))
                    {
                        PairingApi.SendPairingMessage();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while processing CDMVerificationCodeRequest :" + exception.Message);
            }
        }


        /// <summary>
        /// Carries the user's verification code, which is relayed to CDM using the UI request's
        /// sequence number, version and session signature.
        /// </summary>
        public void VerificationCodeResponse(BaseModel request)
        {
            try
            {
                Logger.Info("VerificationCodeResponse: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                Logger.Info(string.Format("Acknowledge received for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                // Both keys must exist; a missing one throws before the ack is sent and the code
                // is not forwarded.
                string validationRegEx = request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()].ToString();
                string verificationCodeLength = request.MessageHeader.Message[ECDMRequestMessage.VerificationCode.ToString()].ToString();
                if (request.MetaData.AckRequired)
                {
                    // The ack is sent asynchronously, so forwarding to CDM does not wait for it.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack request message send for Message:" + request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command);
                }
                SendPairingVerificationMessageToCDM(request);
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Data Migration: Exception occurred while processing View Summary request: {0}", exception.Message));
            }
        }
        #endregion

        #region Private member functions
        /// <summary>
        /// Builds the same message as PairingHandler.SendVerificationCodeAsResponse, except that
        /// Component is sent as a string here.
        /// </summary>
        private void SendPairingVerificationMessageToCDM(BaseModel request)
        {
            try
            {
                BaseModel AckMessage = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = ClientSource.SupportAssistCore,
                        Target = ClientSource.Cdm,
                        AckRequired = true,
                        MessageType = MessageType.Command,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PairingVerificationCodeResponse.Command,
                        MessageID = CommandTable.PairingVerificationCodeResponse.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                AckMessage.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());
                AckMessage.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                // A missing VerificationCode key throws, so nothing is sent to CDM and only the
                // stack trace is logged.
                AckMessage.MessageHeader.Message.Add(ECDMRequestMessage.VerificationCode.ToString(), request.MessageHeader.Message[ECDMRequestMessage.VerificationCode.ToString()]);
                Logger.Debug(AckMessage);
                WorkflowEngineManager.SendResponse(AckMessage);
                Logger.Info("VerificationResponse Send to CDM");
            }
            catch (Exception exception)
            {

                Logger.Error("VerificationResponse Send to CDM failed: " + exception.StackTrace.ToString());
            }
        }

        #endregion
        
    }
}
