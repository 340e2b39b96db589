/*
 * Sends two pairing messages through WorkflowEngineManager.SendResponse: the pairing start request
 * to the data manager, and a failure notice to the UI when pairing times out. Both take the
 * sequence number and session signature from the session manager's data manager entry. Both log
 * and swallow exceptions, so neither reports failure to its caller.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    #region Doxygen comments
    /// @file "PairingHandlerApi.cs"
    #endregion "Doxygen comments"
    /// <summary>
    /// Api responsible for send/receive for pairing process
    /// </summary>
    public class PairingHandlerApi : BaseHandlerApi, IPairingHandlerApi
    {
        #region Private Members
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PairingHandlerApi));
        #endregion

        #region Methods
        /// <summary>
        /// Send Pairing message
        /// </summary>
        public void SendPairingMessage()
        {
            try
            {
                // The message is stamped with a sequence number, version 1.0.0 and a session
                // signature, all drawn for the data manager client.
                BaseModel request = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.DELLDATAMANAGER),
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.DELLDATAMANAGER,
                        Version = "1.0.0",
                        MessageType = MessageType.PUT,
                        AckRequired = true,
                        SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.DELLDATAMANAGER)

                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = CommandTable.PairingInitHanlder.MessageID,
                        Command = CommandTable.PairingInitHanlder.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                // Component goes as the enum value and NewPC as its string form, True or False.
                request.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                request.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration.ToString());

                WorkflowEngineManager.SendResponse(request);
                // Set only after SendResponse returns without throwing. Because the method returns
                // nothing, this flag is the only trace that the send succeeded.
                DiagnosticsScanManager.ScanningInfo.MigrationData.IsPairingStarted = true;
                Logger.Info("Sucessfully send pairing init message to CDM");
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Pairing Init failed. {0} ", exception.Message.ToString()));
            }
        }

        /// <summary>
        /// Tells the UI that no other PC answered, reusing the verification-code command with
        /// Status false and copying FailureCode and Details from the timeout request.
        /// </summary>
        public void PairingTimeOutErrorMessage(BaseModel request)
        {
            try
            {
                // Although this message targets the base UI, its sequence number and signature
                // still come from the data manager session.
                BaseModel notification = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.DELLDATAMANAGER),
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.BASEUI,
                        Version = "1.0.0",
                        MessageType = MessageType.PUT,
                        AckRequired = true,
                        SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.DELLDATAMANAGER)
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PairingUICDMVerificationCodeRequest.Command,
                        MessageID = CommandTable.PairingUICDMVerificationCodeRequest.MessageID,
                        Status = false,
                        Message = new Dictionary<string, object>()
                    }
                };
                // ErrorCategory is the NoOtherPCFound name as a string, whereas the folder-tree
                // error builder stores its category as an enum value.
                notification.MessageHeader.Message[EErrorDetails.ErrorCategory.ToString()] = ECDMRequestMessage.NoOtherPCFound.ToString();
                // Both keys must be present in the request. A missing one throws, nothing is sent
                // and the catch logs the error.
                notification.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()];
                notification.MessageHeader.Message[ECDMRequestMessage.Details.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.Details.ToString()];
                WorkflowEngineManager.SendResponse(notification);
                Logger.Info("Sucessfully send pairing CDMVerificationCode to UI");
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Pairing Init failed. {0} ", exception.Message.ToString()));
            }
        }

        #endregion
    }
}
