/*
 * Processes a network status message, which the logs attribute to CDM, and keeps the shared
 * migration state in DiagnosticsScanManager.ScanningInfo.MigrationData in step with it. Status
 * acknowledges the message if asked, checks its error details, updates the job ID and copies the
 * network fields into the shared NetworkBatteryStatusDetails object. From that stored state it may
 * send a migration event to the UI, restart pairing, set DataMigrationNetworkName with Wi-Fi ahead
 * of LAN, replay a held compatibility response and pass the network name to PreCheckApi. The steps
 * must run in this order, because each one reads what the one before it stored.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using CDM.API;
    using DomainModel;
    using Logger;
    using Unity;
    using Newtonsoft.Json;
    using ScanController;
    using SupportAssistUtilities;
    using System;
    using System.Collections.Generic;
    using UtilityFiles;
    using WorkflowEngine;
    using WorkflowEngine.Handler;
    using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
    /// <summary>
    /// Handles Network Status Response message.
    /// </summary>
    public class NetworkHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(NetworkHandler), string.Empty);
        /// <summary>
        /// Gets or sets the diagnostics scan manager.
        /// </summary>
        /// <value>
        /// The diagnostics scan manager.
        /// </value>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets BaseAPIHandler.
        /// </summary>
        /// <value>
        /// The base handler API.
        /// </value>
        [Dependency]
        public IBaseHandlerApi BaseApi { get; set; }

        /// <summary>
        /// Gets or sets the manager that knows about all the request-response messages.
        /// </summary>
        /// <value>
        /// The handler manager.
        /// </value>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the error handler API.
        /// </summary>
        /// <value>
        /// The error handler API.
        /// </value>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// Gets or sets the pairing handler API.
        /// </summary>
        /// <value>
        /// The pairing handler API.
        /// </value>
        [Dependency]
        public IPairingHandlerApi PairingHandlerApi { get; set; }

        /// <summary>
        /// Gets or sets the pre check API.
        /// </summary>
        /// <value>
        /// The pre check API.
        /// </value>
        [Dependency]
        public IPreCheckHandlerApi PreCheckApi { get; set; }

        /// <summary>
        /// Status message handler.
        /// </summary>
        /// <param name="request">Message instance</param>
        public void Status(BaseModel request)
        {
            // Any exception stops processing at the failing step and is logged with its message
            // only. Steps already done, such as a sent acknowledgement or partly updated network
            // details, stay in effect.
            try
            {
                Logger.Info(string.Format("Network Error Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

                // The acknowledgement goes out before any validation, so even a message that fails
                // the error check below has been acknowledged.
                if (request.MetaData.AckRequired)
                {
                    BaseModel Acknowledgement = BaseApi.GetAckMessage(Utilities.CommandTable.NetworkStatusHandler);
                    WorkflowEngineManager.SendResponse(Acknowledgement);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // On failure, nothing below runs. The job ID, stored network details and
                // DataMigrationNetworkName keep the values left by the previous message.
                if (!ErrorHandlerApi.ProcessErrorDetails(request, false))
                {
                    Logger.Error("Network Status -> Status message is false!");
                    //// PR - 968: Error Handling, send the message to UI to bring the Migration Event Tile with appropriate error message and status.
                    ErrorHandlerApi.ProcessErrorDetails(request, true);
                    return;
                }

                // The job ID is updated before the network fields are copied, so it is set even if
                // that copying throws.
                BaseApi.UpdateJobID(request);
                //// PR 624 and 625
                this.NetworkStatusErrorObjectConstruction(request);
                // The UI event is skipped when the details object is absent or
                // IgnoreBatteryNetworkEvents is set. The pairing, network-name and compatibility
                // steps below still run.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails != null && !DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents)
                {
                    Logger.Debug("Initiating Network Status Response to UI");
                    this.SendNetworkStatusResponseToUI(request);
                }

                // Pairing restarts only when a restart is pending and this message reported
                // success. The flag is cleared right after sending, so a later successful message
                // does not pair again.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.RestartPairingInit == true && DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IsNetworkStatusSuccess == true)
                {
                    Logger.Info("Network changed.Restart Pairing again");
                    PairingHandlerApi.SendPairingMessage(); //// Fixing TFS-15291
                    DiagnosticsScanManager.ScanningInfo.MigrationData.RestartPairingInit = false;
                }

                //// Move the network name to data source directive class.
                this.UpdateNetworkName();
                Logger.Debug(string.Format("DataMigrationNetworkName: {0}", DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName));

                //// PR - 730: If Compatibility status response was received before this Network message, trigger the same after completing the network names update.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted == ECDMCompatibilityStatus.Continue ||
                    DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted == ECDMCompatibilityStatus.Delay)
                {
                    if (DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IsNetworkStatusSuccess
                        && DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse != null)
                    {
                        Logger.Debug("Sending the Compatibility Status Details to UI");
                        WorkflowEngineManager.SendResponse(DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse);
                    }
                }

                //// PR - 997 Sending ApInformation only when we have a network name/string.
                Logger.Debug($"Network Name: {DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName} ");
                // Only an exact empty string is skipped. If neither name was set by this message,
                // the value left from an earlier message is sent again.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName != string.Empty)
                {
                    PreCheckApi.NetworkNameToUi(DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName);
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, without the stack trace.
                Logger.Error(" Failed to receive network GetResponse from CDM." + ex.Message);
            }
        }

        /// <summary>
        /// Network status error message construction.
        /// </summary>
        /// <param name="request">Request message instance</param>
        private void NetworkStatusErrorObjectConstruction(BaseModel request)
        {
            Logger.Info("Network Status response From CDM: ");
            Logger.Debug(request.ToString());

            // With no message dictionary, the stored details are left as they were, and Status
            // still goes on with its later steps using them.
            if (request.MessageHeader.Message == null)
            {
                return;
            }

            // NetworkStatus defaults to true when the key is absent. So a message without that key
            // counts as a successful network check in the pairing and compatibility steps.
            bool status = true;
            if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.NetworkStatus.ToString()))
            {
                status = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.NetworkStatus.ToString()]);
            }

            // NetworkBatteryStatusDetails is a reference type (Status compares it to null). Writes
            // through this local change the shared object at once, not a copy.
            NetworkBatteryStatusDetails BatteryNetworkSettings = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails;
            BatteryNetworkSettings.IsNetworkStatusSuccess = status;
            //// Here we are storing the NetworkResultCDM object just for the sake of deserialization validation against schema.
            NetworkResultCDM networkResult = new NetworkResultCDM();
            // These four keys are read without a ContainsKey check. A missing key or a null value
            // throws, which Status logs. By then IsNetworkStatusSuccess has already been updated
            // but the later fields have not.
            BatteryNetworkSettings.NewPC = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()]);
            BatteryNetworkSettings.JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
            BatteryNetworkSettings.Details = request.MessageHeader.Message[ECDMRequestMessage.Details.ToString()].ToString();
            BatteryNetworkSettings.FailureCode = request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()].ToString();

            if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.Wifi.ToString()))
            {
                // The Wi-Fi entry is a JSON string. A null result clears the name and type. If the
                // key is absent, both fields keep their earlier values.
                networkResult.Wifi = JsonConvert.DeserializeObject<WifiResult>(request.MessageHeader.Message[ECDMRequestMessage.Wifi.ToString()].ToString());
                if (networkResult.Wifi != null)
                {
                    BatteryNetworkSettings.WifiName = networkResult.Wifi.WifiName;
                    BatteryNetworkSettings.WifiType = networkResult.Wifi.Type;
                }
                else
                {
                    BatteryNetworkSettings.WifiName = string.Empty;
                    BatteryNetworkSettings.WifiType = string.Empty;
                }
            }

            if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.Lan.ToString()))
            {
                // LAN follows the same rules as Wi-Fi: a null result clears LanName and LanType,
                // and an absent key leaves the earlier values.
                networkResult.Lan = JsonConvert.DeserializeObject<LanResult>(request.MessageHeader.Message[ECDMRequestMessage.Lan.ToString()].ToString());
                if (networkResult.Lan != null)
                {
                    BatteryNetworkSettings.LanName = networkResult.Lan.LanName;
                    BatteryNetworkSettings.LanType = networkResult.Lan.Type;
                }
                else
                {
                    BatteryNetworkSettings.LanName = string.Empty;
                    BatteryNetworkSettings.LanType = string.Empty;
                }
            }

            // This assigns back the same reference taken at the start of the method, so the stored
            // object does not change identity.
            DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails = BatteryNetworkSettings;
        }

        /// <summary>
        /// Send network status response to UI.
        /// </summary>
        /// <param name="request">Request model.</param>
        private void SendNetworkStatusResponseToUI(BaseModel request)
        {
            // Builds a migration event from MigrationEngine to the UI that requires an
            // acknowledgement. Its sequence number and session signature come from the session
            // manager for the MigrationEngine source, and its Status mirrors the stored network
            // success flag.
            BaseModel Response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.MigrationEngine,
                    Target = ClientSource.UI,
                    AckRequired = true,
                    MessageType = MessageType.Event,
                    Version = "1.0.0",
                    SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.MigrationEngine),
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.MigrationEngine)
                },

                MessageHeader = new MessageHeader()
                {
                    MessageID = Utilities.CommandTable.MigrationEventUIHandler.MessageID,
                    Command = Utilities.CommandTable.MigrationEventUIHandler.Command,
                    Status = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IsNetworkStatusSuccess,
                    Message = new Dictionary<string, object>()
                }
            };

            if (DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails != null)
            {
                // FailureCode is stored as a string. Convert.ToInt32 turns null into 0 and throws
                // on non-numeric text, and then the event is not sent. The two not-available codes
                // get the MigrationNetwork category and DONT_HAVE_ADAPTER gets MigrationBattery.
                // Any other code adds no Category entry.
                if (Convert.ToInt32(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.FailureCode) == (int)ECDMErrorCodes.WI_FI_NOT_AVAILABLE)
                {
                    /// PR - 660, Wherever the error message is sent to UI as true, before that the error categiory
                    /// should be mentioned in message.
                    Response.MessageHeader.Message[EErrorDetails.Category.ToString()] = ECDMErrorCategory.MigrationNetwork.ToString();
                }
                else if (Convert.ToInt32(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.FailureCode) == (int)ECDMErrorCodes.ETHERNET_NOT_AVAILABLE)
                {
                    Response.MessageHeader.Message[EErrorDetails.Category.ToString()] = ECDMErrorCategory.MigrationNetwork.ToString();
                }
                else if (Convert.ToInt32(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.FailureCode) == (int)ECDMErrorCodes.DONT_HAVE_ADAPTER)
                {
                    Response.MessageHeader.Message[EErrorDetails.Category.ToString()] = ECDMErrorCategory.MigrationBattery.ToString();
                }

                // A non-empty Wi-Fi name is added with its type and also becomes
                // DataMigrationNetworkName.
                if (!string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiName))
                {
                    Response.MessageHeader.Message[ECDMRequestMessage.WifiName.ToString()] = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiName;
                    Response.MessageHeader.Message[ECDMRequestMessage.WifiType.ToString()] = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiType;
                    //// Move the network name to data source directive class.
                    DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiName;
                }

                if (!string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.LanName))
                {
                    Response.MessageHeader.Message[ECDMRequestMessage.LanName.ToString()] = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.LanName;
                    Response.MessageHeader.Message[ECDMRequestMessage.LanType.ToString()] = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.LanType;
                }

                // With no Wi-Fi name, the LAN name is copied even when it is empty or null. Here,
                // unlike in UpdateNetworkName, the network name can be cleared. For example, with
                // WifiName "" and LanName "Office" the name becomes "Office", and with both empty
                // it becomes the empty or null LanName.
                if (string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiName))
                {
                    //// Move the network name to data source directive class.
                    DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.LanName;
                }

                // Recoverable is set to true whenever details exist, whatever the failure code.
                Response.MessageHeader.Message[ECDMRequestMessage.Recoverable.ToString()] = true;
            }

            // The event is sent even when the details object is null, carrying only the header
            // fields.
            WorkflowEngineManager.SendResponse(Response);
        }

        /// <summary>
        /// Update network name.
        /// </summary>
        private void UpdateNetworkName()
        {
            // Wi-Fi wins over LAN. For example, Wi-Fi "Home" with LAN "Office" gives "Home", and
            // Wi-Fi "" with LAN "Office" gives "Office". When both are empty, the name keeps its
            // previous value, which may have been set by SendNetworkStatusResponseToUI just before
            // this call.
            if (!string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiName))
            {
                DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.WifiName;
            }
            else if (!string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.LanName))
            {
                DiagnosticsScanManager.ScanningInfo.MigrationData.DataMigrationNetworkName = DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.LanName;
            }
        }
    }
}
