/*
 * Handles battery-status messages from CDM during migration. Status may send an acknowledgement,
 * then lets ErrorHandlerApi decide whether to continue, records the job ID, and copies the
 * reported battery fields into the shared NetworkBatteryStatusDetails under
 * DiagnosticsScanManager.ScanningInfo.MigrationData. From that shared state it builds a UI
 * migration event naming the failure category, unless IgnoreBatteryNetworkEvents is set. It then
 * forwards a stored compatibility response once the compatibility stage has finished. Ack only
 * records the job ID. Collaborators are set by Unity through [Dependency] properties, so they must
 * be resolved before either method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System.Net.NetworkInformation;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class BatteryHandler: IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BatteryHandler));

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IBaseHandlerApi BaseApi { get; set; }

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public ICompatibilityHandlerApi CompatibilityApi { get; set; }

        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }


        /// <summary>
        /// Records the job ID from an acknowledgement; any failure is logged and passed to
        /// ErrorHandlerApi.HandleCDMException rather than rethrown.
        /// </summary>
        public void Ack(BaseModel request)
        {
            try
            {
                BaseApi.UpdateJobID(request);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in while processing Ack request {0}", ex.Message.ToString()));
                ErrorHandlerApi.HandleCDMException();
            }
        }
        /// <summary>
        /// Ack for Command execution for Battery Status from CDM
        /// </summary>
        /// <param name="request"></param>

        public void Status(Torritix.Services.SupportAssist.DomainModel.BaseModel request)
        {
            try
            {
                // The acknowledgement goes out before error processing, so CDM receives it even
                // when the early return below fires.
                if (request.MetaData.AckRequired)
                {
                    BaseModel response = BaseApi.GetAckMessage(CommandTable.BatteryStatusHandler);

                    WorkflowEngineManager.SendResponse(response);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // A false result from ProcessErrorDetails ends handling here, leaving the job ID
                // and the stored battery details unchanged.
                if (!ErrorHandlerApi.ProcessErrorDetails(request, false))
                {
                    return;
                }

                BaseApi.UpdateJobID(request);
                // Must run before the two checks below, since both read the fields it writes into
                // NetworkBatteryStatusDetails.
                BatteryStatusErrorObjectConstruction(request);

                Logger.Debug(String.Format(" IgnoreBatteryNetworkEvents: {0}", DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents));
                // PreCheckHandlerApi sets IgnoreBatteryNetworkEvents to true when it builds its
                // precheck command, so battery messages handled after that point produce no UI
                // event here unless the flag is cleared again.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails != null &&
                    DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents == false)
                {
                    Logger.Debug("Initiating Battery Status Response to UI");
                    SendBatteryStatusResponseToUI(request);
                }

                // The stored compatibility response is forwarded only when the compatibility stage
                // reports SUCCESS or FAILURE, the battery check passed, and a response has been
                // saved; otherwise nothing is resent.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted == ECDMCompatibilityStatus.SUCCESS || DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted == ECDMCompatibilityStatus.FAILURE)
                {
                    if (DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IsBatteryStatusSuccess && DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse != null)
                    {
                        WorkflowEngineManager.SendResponse(DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse);
                        Logger.Debug("Sending the Compatibility Status Details to UI");
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions stop processing without reaching the caller; only the stack trace is
                // logged, and unlike Ack no CDM exception handling is triggered.
                Logger.Error("Unable to retrieve Battery Status: " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Constructing Battery status Error Object
        /// </summary>
        /// <param name="request"></param>
        private void BatteryStatusErrorObjectConstruction(BaseModel request)
        {
            Logger.Info("Battery response From CDM: ");
            Logger.Debug(request.ToString());
            // When the message dictionary is null nothing is updated, so values from an earlier
            // message stay in NetworkBatteryStatusDetails.
            if (request.MessageHeader.Message != null)
            {
                // Battery status defaults to true when the message has no BatteryStatus key;
                // Convert.ToBoolean accepts a bool or a "True"/"False" string.
                bool batteryStatus = true;
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.BatteryStatus.ToString()))
                {
                    batteryStatus = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.BatteryStatus.ToString()]);
                }
                NetworkBatteryStatusDetails networkBatteryStatusDetails = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails;
                networkBatteryStatusDetails.IsBatteryStatusSuccess = batteryStatus;
                // NewPC, JobID, Details and FailureCode are indexed directly, so the message must
                // contain all four keys; otherwise the exception ends up in the catch in Status.
                networkBatteryStatusDetails.NewPC = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()]);
                networkBatteryStatusDetails.JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
                networkBatteryStatusDetails.Details = request.MessageHeader.Message[ECDMRequestMessage.Details.ToString()].ToString();
                networkBatteryStatusDetails.FailureCode = request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()].ToString();
                DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails = networkBatteryStatusDetails;
            }
        }

        /// <summary>
        /// Sending Battery Status Response to UI
        /// </summary>
        /// <param name="request"></param>
        private void SendBatteryStatusResponseToUI(BaseModel request)
        {
            //Battery error response Sent to UI
            BaseModel response = new BaseModel();
            response.MetaData = new MetaData
            {
                Source = ClientSource.SupportAssist,
                Target = ClientSource.UI,
                AckRequired = true,
                MessageType = MessageType.Event,
                Version = "1.0.0",
                SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssist),
                SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssist)
            };
            // The header status mirrors the battery result just stored, so a failed battery check
            // gives a false Status.
            response.MessageHeader = new MessageHeader
            {
                MessageID = CommandTable.MigrationEventUIHandler.MessageID,
                Command = CommandTable.MigrationEventUIHandler.Command,
                Status = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IsBatteryStatusSuccess,
                Message = new Dictionary<string, object>()
            };
            if (DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails != null)
            {
                // FailureCode is stored as a string and converted here; Convert.ToInt32 gives 0
                // for a null string and throws on non-numeric text. A battery failure code adds
                // only ErrorCategory BATTERY_STATUS. A network failure code adds NETWORK_STATUS
                // plus the source PC model. Any other code adds no category.
                if (Convert.ToInt32(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.FailureCode) == (int)ECDMFailureCode.BatteryStatusFailure)
                {
                    response.MessageHeader.Message[EErrorDetails.ErrorCategory.ToString()] = ECDMErrorCategory.BATTERY_STATUS.ToString();
                }
                else if (Convert.ToInt32(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.FailureCode) == (int)ECDMFailureCode.NetworkStatusFailure)
                {
                    response.MessageHeader.Message[EErrorDetails.ErrorCategory.ToString()] = ECDMErrorCategory.NETWORK_STATUS.ToString();
                    response.MessageHeader.Message[ECDMRequestMessage.SourcePCModel.ToString()] = DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePCModel;
                }
                // Recoverable is set to true for every code, including one that matches neither
                // branch.
                response.MessageHeader.Message[ECDMRequestMessage.Recoverable.ToString()] = true;
                WorkflowEngineManager.SendResponse(response);
            }
        }
    }
}
