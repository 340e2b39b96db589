/*
 * Handles pairing messages that arrive from CDM. Each public handler first sends an
 * acknowledgement built by PairingApi when the request asks for one. It then lets ErrorHandlerApi
 * decide whether processing continues, and finally forwards selected payload fields to the UI or
 * updates the shared MigrationData held on DiagnosticsScanManager.ScanningInfo. Every handler
 * catches all exceptions and only logs them, so a malformed payload ends processing of that one
 * message without reaching the caller.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System.Collections.Concurrent;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>
    /// Unity fills the [Dependency] properties by property injection, so all four must be set
    /// before any handler method runs.
    /// </summary>
    public class PairingHandler : IRequestHandler
    {
        #region Data members

        /// <summary>
        /// All Logger operations will use this Log instance
        /// </summary>
        private static readonly ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(PairingHandler), "");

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

        /// <summary>
        /// Supplies the acknowledgement messages, the job id update and the pairing timeout error
        /// message used below.
        /// </summary>
        [Dependency]
        public IPairingHandlerApi PairingApi { get; set; }

        /// <summary>
        /// Decides through ProcessErrorDetails whether a CDM request may be processed further, and
        /// sends pairing failures to the UI.
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }
        #endregion

        #region Public member functions

        /// <summary>
        /// Handles CDM asking for a verification code: ack, error check, job id update, then a
        /// prompt to the UI carrying the code length, validation pattern and NewPC flag.
        /// </summary>
        public void VerificationCodeRequest(BaseModel request)
        {
            try
            {
                // The ack is sent before the error check, so CDM is acknowledged even when the
                // request is then rejected.
                if (request.MetaData.AckRequired)
                {
                    BaseModel AckMessage = PairingApi.GetAckMessage(CommandTable.PairingVerificationCodeRequestHandler);
                    WorkflowEngineManager.SendResponse(AckMessage);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Passes true here, while Confirmation passes false; a false result stops
                // processing before the job id is updated or the UI is told.
                if (!(ErrorHandlerApi.ProcessErrorDetails(request, true)))
                    return;

                PairingApi.UpdateJobID(request);
                // Only a request with a payload is forwarded, because the UI sender reads three
                // keys from that dictionary.
                if (request.MessageHeader.Message != null)
                {
                    // send message to the UI
                    SendPairingVerificationCodeRequestToUI(request);
                }
                // Reached even when the payload was null, but skipped when the error check returns
                // false or an earlier call throws.
                DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = false;
            }
            catch (Exception )
            {
                // The exception itself is not logged, only the fact that the handler failed.
                Logger.Error("VerificationCodeRequest from CDM failed.");
            }
        }


        /// <summary>
        /// Builds a command to CDM carrying the verification code, reusing the request's sequence
        /// number, version and session signature so the reply matches the request it answers.
        /// </summary>
        public void SendVerificationCodeAsResponse(BaseModel request)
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
                        MessageType = MessageType.Command,
                        AckRequired = true,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = CommandTable.PairingVerificationCodeResponse.MessageID,
                        Command = CommandTable.PairingVerificationCodeResponse.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                // NewPC and Component come from the shared MigrationData, not from the request.
                AckMessage.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                AckMessage.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                // A request without a VerificationCode key throws KeyNotFoundException here, so
                // nothing is sent and only the catch below logs it.
                AckMessage.MessageHeader.Message.Add(ECDMRequestMessage.VerificationCode.ToString(), request.MessageHeader.Message[ECDMRequestMessage.VerificationCode.ToString()]);
                WorkflowEngineManager.SendResponse(AckMessage);
                Logger.Info("Suessfully send Verification code to CDM");
            }
            catch (Exception )
            {
                Logger.Error("SendVerificationCodeAsResponse TO CDM failed.");
            }
        }


        /// <summary>
        /// Handles CDM's answer to the verification code sent earlier: it acknowledges the answer
        /// and runs the error check, and changes no state.
        /// </summary>
        public void VerificationCodeResponse(BaseModel request)
        {
            try
            {
                Logger.Info("VerificationCodeResponse Recieved: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                if (request.MetaData.AckRequired)
                {
                    BaseModel AckMessage = PairingApi.GetAckMessage(CommandTable.PairingVerificationCodeResponse);
                    WorkflowEngineManager.SendResponse(AckMessage);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                if (!(ErrorHandlerApi.ProcessErrorDetails(request, true)))
                    return;

                Logger.Info("VerificationCodeResponse Ack received.");
            }
            catch (Exception )
            {
                Logger.Error("VerificationCodeResponse FROM CDM failed.");
            }
        }

        /// <summary>
        /// Handles CDM's pairing result. A failed pairing with a nonzero failure code is handled
        /// here and not shown as a confirmation; every other result reaches
        /// SendPairingConfirmationToUI.
        /// </summary>
        public void Confirmation(BaseModel request)
        {
            try
            {
                Logger.Info("PairingConfirmation Recieved: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                //Send Acknowledgement as as response if it is required
                if (request.MetaData.AckRequired)
                {
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                    BaseModel AckMessage = PairingApi.GetAckMessage(CommandTable.PairingConfirmation);
                    WorkflowEngineManager.SendResponse(AckMessage);
                }
                // Unlike the other two handlers, this passes false to ProcessErrorDetails.
                if (!(ErrorHandlerApi.ProcessErrorDetails(request, false)))
                    return;

                // A missing PairingStatus key throws and ends the handler in the catch block, so
                // the UI gets nothing.
                if (Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.PairingStatus.ToString()]) == false)
                {
                    // A false status with no FailureCode key, or with code "0", falls through to
                    // the UI confirmation with PairingStatus false.
                    if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.FailureCode.ToString()))
                    {
                        if (request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()].ToString() != "0")
                        {
                            string failureCode = request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()].ToString();
                            // Codes are compared as strings: "2500" sends the pairing timeout
                            // error, "2497" sets RestartPairingInit, and any other code goes to
                            // the UI as an error.
                            if (failureCode == 2500.ToString())
                            {
                                Logger.Info("No device found");
                                //Pairing timeout error message will be send after migration promt time out
                                PairingApi.PairingTimeOutErrorMessage(request);
                            }
                            else if (failureCode == 2497.ToString())
                            {
                                Logger.Info("Error code 2497 found.Will restart pairing once Network is back");
                                // Only sets a flag on the shared MigrationData; this class starts
                                // no new pairing itself.
                                DiagnosticsScanManager.ScanningInfo.MigrationData.RestartPairingInit = true;
                            }
                            else
                            {
                                Logger.Debug("Error happened while trying to pair the device, FailureCode : " + failureCode);
                                // int.Parse throws FormatException for a non-numeric code, which
                                // is caught below, and then no error reaches the UI.
                                ErrorHandlerApi.SendErrorDetailsToUI(new Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities.FailureCodeDetails { ErrorDetails = "Pairing failed due to unexpected issues", FailureCode = int.Parse(failureCode), Status = false });
                            }
                            // The return keeps a failed pairing from also being sent to the UI as
                            // a confirmation.
                            return;
                        }
                    }
                }
                SendPairingConfirmationToUI(request);
            }
            catch (Exception)
            {
                Logger.Error("Confirmation from CDM failed.");
            }
        }

        /// <summary>
        /// Send message to UI.
        /// </summary>
        /// <param name="request">Contains model objects which is provided by CDM.</param>
        private void SendPairingConfirmationToUI(BaseModel request)
        {
            try
            {
                // Uses a new core sequence number instead of CDM's, because this is a fresh
                // command to the UI, while the version is copied from the request.
                BaseModel messageToUI = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssistCore),
                        Source = ClientSource.SupportAssistCore,
                        Target = ClientSource.UI,
                        AckRequired = true,
                        MessageType = MessageType.Command,
                        Version = request.MetaData.Version
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PairingUICDMPairingConfirmationRequest.Command,
                        MessageID = CommandTable.PairingUICDMPairingConfirmationRequest.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                // NewPC, PairingStatus and RetryDelayInSeconds must all be present; a missing key
                // throws and no confirmation is sent.
                messageToUI.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()];
                messageToUI.MessageHeader.Message[ECDMRequestMessage.PairingStatus.ToString()] = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.PairingStatus.ToString()].ToString().ToLower());
                messageToUI.MessageHeader.Message[ECDMRequestMessage.RetryDelayInSeconds.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.RetryDelayInSeconds.ToString()].ToString();
                // On success the hostname and model of the paired PC are sent to the UI and stored
                // as SourcePC and SourcePCModel in the shared MigrationData.
                if (Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.PairingStatus.ToString()].ToString()) == true)
                {
                    messageToUI.MessageHeader.Message[ECDMRequestMessage.HostnameOfPairedPC.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.HostnameOfPairedPC.ToString()].ToString();
                    messageToUI.MessageHeader.Message[ECDMRequestMessage.ModelOfPairedPC.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.ModelOfPairedPC.ToString()].ToString();
                    DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePCModel = request.MessageHeader.Message[ECDMRequestMessage.ModelOfPairedPC.ToString()].ToString();
                    DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePC = request.MessageHeader.Message[ECDMRequestMessage.HostnameOfPairedPC.ToString()].ToString();

                }
                WorkflowEngineManager.SendResponse(messageToUI);
                Logger.Info("Sucessfully send Pairing confirmation to UI");
                Logger.Debug(messageToUI);
            }
            catch (Exception exception)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.Error("Failed to send precheck CDMVerificationCodeRequest message from core to UI: " + exception.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Send message to UI.
        /// </summary>
        /// <param name="request">Contains model objects which is provided by CDM.</param>
        private void SendPairingVerificationCodeRequestToUI(BaseModel request)
        {
            // Reads all three payload keys before building anything, so one missing key throws and
            // the UI gets no prompt.
            try
            {
                string validationRegEx = request.MessageHeader.Message[ECDMRequestMessage.ValidationRegEx.ToString()].ToString();
                string verificationCodeLength = request.MessageHeader.Message[ECDMRequestMessage.VerificationCodeLength.ToString()].ToString();
                string newPC = request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()].ToString();

                Logger.Info("VerificationCodeLength is recived : " + verificationCodeLength);
                Logger.Info("ValidationRegEx is recived : " + validationRegEx);
                Logger.Info("newPC is recived : " + newPC);

                // Unlike the confirmation message, the version is fixed as "1.0.0" rather than
                // copied from the request.
                BaseModel messageToUI = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssistCore),
                        Source = ClientSource.SupportAssistCore,
                        Target = ClientSource.UI,
                        AckRequired = true,
                        MessageType = MessageType.Command,
                        Version = "1.0.0"
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PairingUICDMVerificationCodeRequest.Command,
                        MessageID = CommandTable.PairingUICDMVerificationCodeRequest.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                messageToUI.MessageHeader.Status = true;
                messageToUI.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()] = newPC;
                messageToUI.MessageHeader.Message[ECDMRequestMessage.VerificationCodeLength.ToString()] = verificationCodeLength;
                messageToUI.MessageHeader.Message[ECDMRequestMessage.ValidationRegEx.ToString()] = validationRegEx;
                Logger.Debug(messageToUI);
                WorkflowEngineManager.SendResponse(messageToUI);
                Logger.Info("Sucessfully send CDMVerificationCodeRequest to UI");
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to send precheck CDMVerificationCodeRequest message from core to UI: " + exception.StackTrace.ToString());
            }
        }
        #endregion
    }
}
